// Stand-in for Microsoft.Xna.Framework.Net.NetworkSession (XNA 3.1), rebuilt inside one process
// with no sockets. A session created here is listed for the whole process; BeginFind finds it and
// BeginJoin joins it from this process. Each creating or joining call gives its own NetworkSession,
// the session as that machine sees it; what the machines share is kept on the host's one. Packets
// go between the gamers through in-memory queues (LocalNetworkGamer). GamerJoined, GamerLeft and
// SessionEnded are raised from Update, as XNA did. The Begin/End pairs complete at once: the
// callback is called before Begin returns.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    /// <summary>
    /// A multiplayer session as one machine sees it.
    /// </summary>
    public sealed class NetworkSession : IDisposable
    {
        /// <summary>
        /// The sessions hosted in this process that have not ended (their hosts' NetworkSessions).
        /// </summary>
        static readonly List<NetworkSession> g_sessions = new List<NetworkSession>();

        // Kept on the host's NetworkSession for all machines of the session
        readonly NetworkSession m_host;
        NetworkSessionType m_sessionType;
        int m_maxGamers;
        int m_privateGamerSlots;
        bool m_bAllowHostMigration;
        bool m_bAllowJoinInProgress;
        LocalNetworkGamer m_hostGamer;
        List<NetworkSession> m_machines;
        List<LocalNetworkGamer> m_gamers;
        byte m_nextId;

        // This machine
        readonly NetworkMachine m_machine;
        readonly List<NetworkGamer> m_allGamers = new List<NetworkGamer>();
        readonly List<LocalNetworkGamer> m_localGamers = new List<LocalNetworkGamer>();
        readonly GamerCollection<LocalNetworkGamer> m_localGamerCollection;
        readonly Queue<EventArgs> m_events = new Queue<EventArgs>();
        NetworkSessionState m_sessionState;

        NetworkSession(NetworkSession host)
        {
            m_host = host ?? this;
            m_machine = new NetworkMachine(this);
            m_localGamerCollection = new GamerCollection<LocalNetworkGamer>(m_localGamers);
            m_sessionState = m_host.m_sessionState;
        }

        #region Create, find, join

        /// <summary>
        /// Creates a session hosted by the given local gamers and lists it for BeginFind.
        /// </summary>
        public static IAsyncResult BeginCreate(NetworkSessionType sessionType, IEnumerable<SignedInGamer> localGamers,
            int maxGamers, int privateGamerSlots, NetworkSessionProperties sessionProperties, AsyncCallback callback, object asyncState)
        {
            List<SignedInGamer> gamers = ToList(localGamers);

            NetworkSession session = new NetworkSession(null);
            session.m_sessionType = sessionType;
            session.m_maxGamers = maxGamers;
            session.m_privateGamerSlots = privateGamerSlots;
            session.m_machines = new List<NetworkSession>();
            session.m_gamers = new List<LocalNetworkGamer>();
            session.m_machines.Add(session);

            foreach (SignedInGamer gamer in gamers)
            {
                session.AddLocalGamer(gamer);
            }
            session.m_hostGamer = session.m_localGamers[0];

            g_sessions.Add(session);

            return GuideAsyncResult.Complete(asyncState, session, callback);
        }

        public static NetworkSession EndCreate(IAsyncResult result)
        {
            return (NetworkSession)GetResult(result);
        }

        /// <summary>
        /// Finds the sessions of the given type hosted in this process that the local gamers can join.
        /// </summary>
        public static IAsyncResult BeginFind(NetworkSessionType sessionType, IEnumerable<SignedInGamer> localGamers,
            NetworkSessionProperties searchProperties, AsyncCallback callback, object asyncState)
        {
            List<SignedInGamer> gamers = ToList(localGamers);
            List<AvailableNetworkSession> found = new List<AvailableNetworkSession>();

            foreach (NetworkSession session in g_sessions)
            {
                if (session.m_sessionType == sessionType && session.IsJoinable(gamers.Count))
                {
                    found.Add(new AvailableNetworkSession(session, gamers, session.OpenPublicGamerSlots));
                }
            }

            return GuideAsyncResult.Complete(asyncState, new AvailableNetworkSessionCollection(found), callback);
        }

        public static AvailableNetworkSessionCollection EndFind(IAsyncResult result)
        {
            return (AvailableNetworkSessionCollection)GetResult(result);
        }

        /// <summary>
        /// Joins a found session with the local gamers that found it. EndJoin throws when the
        /// session has ended, is full, or is playing and does not let gamers join in progress.
        /// </summary>
        public static IAsyncResult BeginJoin(AvailableNetworkSession availableSession, AsyncCallback callback, object asyncState)
        {
            NetworkSession host = availableSession.HostSession;
            object result;

            if (host.IsJoinable(availableSession.LocalGamers.Count))
            {
                NetworkSession session = new NetworkSession(host);
                host.m_machines.Add(session);

                foreach (LocalNetworkGamer gamer in host.m_gamers)
                {
                    session.Join(new NetworkGamer(session, gamer));
                }
                foreach (SignedInGamer gamer in availableSession.LocalGamers)
                {
                    session.AddLocalGamer(gamer);
                }

                result = session;
            }
            else
            {
                result = new InvalidOperationException("The network session can not be joined.");
            }

            return GuideAsyncResult.Complete(asyncState, result, callback);
        }

        public static NetworkSession EndJoin(IAsyncResult result)
        {
            return (NetworkSession)GetResult(result);
        }

        /// <summary>
        /// Joins the session a gamer was invited to. Nothing in this process sends invitations,
        /// so EndJoinInvited throws.
        /// </summary>
        public static IAsyncResult BeginJoinInvited(int maxLocalGamers, AsyncCallback callback, object asyncState)
        {
            return GuideAsyncResult.Complete(asyncState, new InvalidOperationException("There is no invitation to accept."), callback);
        }

        public static NetworkSession EndJoinInvited(IAsyncResult result)
        {
            return (NetworkSession)GetResult(result);
        }

        #endregion

        #region Session

        public NetworkSessionType SessionType { get { return m_host.m_sessionType; } }

        public NetworkSessionState SessionState { get { return m_sessionState; } }

        /// <summary>
        /// True on the machine that created the session.
        /// </summary>
        public bool IsHost { get { return m_host == this; } }

        /// <summary>
        /// The gamer hosting the session (the first gamer it was created with).
        /// </summary>
        public NetworkGamer Host { get { return FindGamerById(HostGamer.Id); } }

        /// <summary>
        /// Kept as set: the session ends with its host.
        /// </summary>
        public bool AllowHostMigration
        {
            get { return m_host.m_bAllowHostMigration; }
            set { m_host.m_bAllowHostMigration = value; }
        }

        /// <summary>
        /// Whether gamers can find and join the session while it is playing.
        /// </summary>
        public bool AllowJoinInProgress
        {
            get { return m_host.m_bAllowJoinInProgress; }
            set { m_host.m_bAllowJoinInProgress = value; }
        }

        /// <summary>
        /// Kept as set; the in-memory queues deliver at once.
        /// </summary>
        public TimeSpan SimulatedLatency { get; set; }

        /// <summary>
        /// Kept as set; the in-memory queues lose no packet.
        /// </summary>
        public float SimulatedPacketLoss { get; set; }

        /// <summary>
        /// The gamers playing on this machine.
        /// </summary>
        public GamerCollection<LocalNetworkGamer> LocalGamers { get { return m_localGamerCollection; } }

        public event EventHandler<GamerJoinedEventArgs> GamerJoined;
        public event EventHandler<GamerLeftEventArgs> GamerLeft;
        public event EventHandler<NetworkSessionEndedEventArgs> SessionEnded;

        /// <summary>
        /// Adds a gamer of this machine to the session.
        /// </summary>
        public void AddLocalGamer(SignedInGamer signedInGamer)
        {
            if (signedInGamer == null) throw new ArgumentNullException("signedInGamer");

            LocalNetworkGamer gamer = new LocalNetworkGamer(this, signedInGamer, m_host.NewId());
            m_host.m_gamers.Add(gamer);

            foreach (NetworkSession machine in m_host.m_machines)
            {
                machine.Join(machine == this ? gamer : new NetworkGamer(machine, gamer));
            }
        }

        /// <summary>
        /// The gamer with the given id, as this machine sees it; null when there is none.
        /// </summary>
        public NetworkGamer FindGamerById(byte gamerId)
        {
            foreach (NetworkGamer gamer in m_allGamers)
            {
                if (gamer.Id == gamerId)
                {
                    return gamer;
                }
            }
            return null;
        }

        /// <summary>
        /// Moves every machine of the session from the lobby into the game.
        /// </summary>
        public void StartGame()
        {
            SetSessionState(NetworkSessionState.Playing);
        }

        /// <summary>
        /// Moves every machine of the session back to the lobby.
        /// </summary>
        public void EndGame()
        {
            SetSessionState(NetworkSessionState.Lobby);
        }

        /// <summary>
        /// Makes every gamer of the session not ready.
        /// </summary>
        public void ResetReady()
        {
            foreach (LocalNetworkGamer gamer in m_host.m_gamers)
            {
                gamer.m_bIsReady = false;
            }
        }

        /// <summary>
        /// Raises the events of what happened since the last Update: gamers that joined and left
        /// (a gamer stays in the lists until its GamerLeft), and the end of the session.
        /// </summary>
        public void Update()
        {
            while (m_events.Count > 0)
            {
                EventArgs e = m_events.Dequeue();

                GamerJoinedEventArgs joined = e as GamerJoinedEventArgs;
                GamerLeftEventArgs left = e as GamerLeftEventArgs;

                if (joined != null)
                {
                    if (GamerJoined != null) GamerJoined(this, joined);
                }
                else if (left != null)
                {
                    m_allGamers.Remove(left.Gamer);
                    if (GamerLeft != null) GamerLeft(this, left);
                }
                else
                {
                    if (SessionEnded != null) SessionEnded(this, (NetworkSessionEndedEventArgs)e);
                }
            }
        }

        /// <summary>
        /// Leaves the session: the other machines see this machine's gamers leave. When the host
        /// leaves, the session ends for every machine.
        /// </summary>
        public void Dispose()
        {
            Leave();
        }

        #endregion

        #region Helpers

        internal NetworkMachine Machine { get { return m_machine; } }

        internal LocalNetworkGamer HostGamer { get { return m_host.m_hostGamer; } }

        /// <summary>
        /// Every gamer of the session, as its own machine sees it.
        /// </summary>
        internal List<LocalNetworkGamer> Gamers { get { return m_host.m_gamers; } }

        /// <summary>
        /// Puts this machine out of the session (NetworkMachine.RemoveFromSession); its session ends.
        /// </summary>
        internal void Remove()
        {
            if (Leave())
            {
                m_sessionState = NetworkSessionState.Ended;
                m_events.Enqueue(new NetworkSessionEndedEventArgs());
            }
        }

        /// <summary>
        /// Takes this machine and its gamers out of the session; false when it was out already.
        /// </summary>
        bool Leave()
        {
            if (!m_host.m_machines.Remove(this))
            {
                return false;
            }

            foreach (LocalNetworkGamer gamer in m_localGamers)
            {
                m_host.m_gamers.Remove(gamer);

                foreach (NetworkSession machine in m_host.m_machines)
                {
                    machine.m_events.Enqueue(new GamerLeftEventArgs(machine.FindGamerById(gamer.Id)));
                }
            }

            if (IsHost)
            {
                g_sessions.Remove(this);

                foreach (NetworkSession machine in m_machines)
                {
                    machine.m_sessionState = NetworkSessionState.Ended;
                    machine.m_events.Enqueue(new NetworkSessionEndedEventArgs());
                }
                m_machines.Clear();
                m_gamers.Clear();
            }

            return true;
        }

        /// <summary>
        /// Shows a gamer on this machine now; GamerJoined follows on Update.
        /// </summary>
        void Join(NetworkGamer gamer)
        {
            m_allGamers.Add(gamer);
            if (gamer.IsLocal)
            {
                m_localGamers.Add((LocalNetworkGamer)gamer);
            }
            m_events.Enqueue(new GamerJoinedEventArgs(gamer));
        }

        void SetSessionState(NetworkSessionState state)
        {
            foreach (NetworkSession machine in m_host.m_machines)
            {
                machine.m_sessionState = state;
            }
        }

        /// <summary>
        /// On the host's: whether that many gamers can join now.
        /// </summary>
        bool IsJoinable(int gamerCount)
        {
            return m_machines.Count > 0
                && OpenPublicGamerSlots >= gamerCount
                && (m_sessionState == NetworkSessionState.Lobby || m_bAllowJoinInProgress);
        }

        /// <summary>
        /// On the host's: the slots left to gamers that were not invited.
        /// </summary>
        int OpenPublicGamerSlots
        {
            get { return Math.Max(0, m_maxGamers - m_privateGamerSlots - m_gamers.Count); }
        }

        /// <summary>
        /// On the host's: an id that no gamer of the session has.
        /// </summary>
        byte NewId()
        {
            while (FindGamerById(m_nextId) != null)
            {
                m_nextId++;
            }
            return m_nextId++;
        }

        static List<SignedInGamer> ToList(IEnumerable<SignedInGamer> localGamers)
        {
            List<SignedInGamer> gamers = new List<SignedInGamer>(localGamers);

            if (gamers.Contains(null)) throw new ArgumentNullException("localGamers");

            return gamers;
        }

        /// <summary>
        /// The result of a Begin call; throws the exception the operation failed with.
        /// </summary>
        static object GetResult(IAsyncResult result)
        {
            object value = ((GuideAsyncResult)result).Result;

            Exception e = value as Exception;
            if (e != null) throw e;

            return value;
        }

        #endregion
    }
}
