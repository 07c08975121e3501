/*
 * Runs the server-side lobby on top of GenericLobby. A fixed pool of ConnectionRecordEx entries is
 * bound to gamers on connect and released on disconnect, and free entries get fake connection IDs
 * counted down from 0xff. Seat swaps and kicks arrive with the sender's connection ID and are
 * checked here before the game is touched. Update is the per-tick driver: it applies a deferred
 * ready reset, updates each record, mirrors GameState into the session state, feeds the award
 * manager, seats waiting humans into AI slots and then calls the subclass's UpdateNow.
 */
namespace Libs.Services.Net.Concepts.Server
{
    using Libs.Services.Net.Concepts.Facade;
    using Libs.Services.Net.Concepts.Shared;
    using Libs.Services.Net.Shadow;
    using Libs.Services.Net.Shadow.Server;
    using Libs.Util;
    using Libs.Util.Container;
    using System;

    public abstract class GenericLobbyEx<T> : GenericLobby<T>, IGenericGameStateEx, IGenericGameState, IServer where T: class,IGenericGame
    {
        private GenericConfig m_config;
        /// <summary>
        /// Typed view over the base's connection array; code here indexes it with positions found
        /// in base.Connections, so it relies on both listing the same records in the same order.
        /// </summary>
        private DynamicArrayWrapper<ConnectionRecordEx, IConnectionRecord> m_connectionsEx;
        /// <summary>
        /// State seen by the last Update; it starts at GameState's default value, so the first
        /// Update pushes a session state only if State differs from that default.
        /// </summary>
        private GameState m_previousGameState;
        private AwardInfoMgr m_awardInfoMgr = new AwardInfoMgr();
        private SyncLeaderboardEx m_syncLeaderboardEx = new SyncLeaderboardEx();
        /// <summary>
        /// Set by seat swaps and kicks, which have no server at hand; the next Update consumes and
        /// clears it.
        /// </summary>
        private bool m_bForceAllToNotReady;
        /// <summary>
        /// Reused on every Update to pass the current connection IDs to the award manager instead
        /// of building a new array; sized to the record capacity.
        /// </summary>
        private DynamicArray<byte> m_tmpConnIdArray;

        /// <summary>
        /// Shadow constructor: sets only the config, so the connection wrapper and ID buffer stay
        /// null on this path.
        /// </summary>
        public GenericLobbyEx(ShadowConstructorOnly v, GenericConfig config) : base(v)
        {
            this.m_config = config;
        }

        /// <summary>
        /// 5 is forwarded as the base's classIdConnectionRecord argument.
        /// </summary>
        public GenericLobbyEx(int maxPlayers, int maxSpectators, GenericConfig config) : base(maxPlayers, maxSpectators, 5)
        {
            this.DetectDevServer();
            this.m_config = config;
            this.m_connectionsEx = new DynamicArrayWrapper<ConnectionRecordEx, IConnectionRecord>(base.ConnectionsEx);
            this.m_tmpConnIdArray = new DynamicArray<byte>(this.m_connectionsEx.Capacity);
            // Fills every slot up front, so the pool size stays fixed and later lookups only scan
            // for free or matching records.
            for (int i = 0; i < this.m_connectionsEx.Capacity; i++)
            {
                this.m_connectionsEx.Add(new ConnectionRecordEx());
            }
            // Gives each record a fake ID before any gamer connects; the two helpers registered
            // next become part of the base's serialized state.
            this.UpdateConnectionIds();
            base.AwardInfoMgrEx = this.m_awardInfoMgr;
            this.SyncLeaderboardEx = this.m_syncLeaderboardEx;
        }

        /// <summary>
        /// Matches by reference against the pool and returns null when rec is not one of its
        /// records or the record has no gamer.
        /// </summary>
        protected IVirtualGamer GetGamer(IConnectionRecord rec)
        {
            for (int i = 0; i < this.m_connectionsEx.Count; i++)
            {
                if (rec == this.m_connectionsEx[i])
                {
                    return this.m_connectionsEx[i].Gamer;
                }
            }
            return null;
        }

        /// <summary>
        /// Same search as GetGamer, but an unknown record or one without a gamer yields an empty
        /// string rather than null.
        /// </summary>
        protected string GetGamerName(IConnectionRecord rec)
        {
            IVirtualGamer gamer = null;
            for (int i = 0; i < this.m_connectionsEx.Count; i++)
            {
                if (rec == this.m_connectionsEx[i])
                {
                    gamer = this.m_connectionsEx[i].Gamer;
                    break;
                }
            }
            return ((gamer == null) ? string.Empty : gamer.GamerName);
        }

        protected IConnectionRecordEx GetConnectionRecordEx(IConnectionRecord rec)
        {
            for (int i = 0; i < this.m_connectionsEx.Count; i++)
            {
                if (rec == this.m_connectionsEx[i])
                {
                    return this.m_connectionsEx[i];
                }
            }
            return null;
        }

        /// <summary>
        /// toPlayerIdx is a connection index, not a player index. The request is ignored unless the
        /// lobby is in GameState.Lobby, both IDs resolve, all indices are in range and the target
        /// differs from the source. A host may move anyone and a non-host only themselves: a sender
        /// at index 2 moving the connection at index 2 passes, but moving the one at index 3 does
        /// not.
        /// </summary>
        public void SelectSeat(byte senderConnId, byte fromPlayerConnId, int toPlayerIdx)
        {
            int num = this.ConnectionIndexOfGamer(senderConnId);
            int num2 = this.ConnectionIndexOfGamer(fromPlayerConnId);
            if (((base.State == GameState.Lobby) && (num2 != toPlayerIdx)) && ((((num >= 0) && (num < this.m_connectionsEx.Count)) && ((num2 >= 0) && (num2 < this.m_connectionsEx.Count))) && ((toPlayerIdx >= 0) && (toPlayerIdx < this.m_connectionsEx.Count))))
            {
                IVirtualGamer gamer = this.m_connectionsEx[num].Gamer;
                IConnectionRecord from = this.m_connectionsEx[num2];
                IConnectionRecord to = this.m_connectionsEx[toPlayerIdx];
                if ((gamer != null) && (gamer.IsHost || (!gamer.IsHost && (num2 == num))))
                {
                    // The swap needs a GenericGame; with another game type nothing moves, though
                    // the ready reset is still scheduled.
                    GenericGame game = base.Game as GenericGame;
                    if (game != null)
                    {
                        game.SwapSeats(from, to);
                    }
                    this.ScheduleForceAllNotReady();
                }
            }
        }

        /// <summary>
        /// Only a host may kick, never themselves and never another host; here the target record is
        /// only flagged with ForceDisconnect and a ready reset is scheduled.
        /// </summary>
        public void KickPlayer(byte connId, byte kickPlayerConnId)
        {
            if (connId != kickPlayerConnId)
            {
                ConnectionRecordEx ex = this.LocateConnectionRecord(connId);
                ConnectionRecordEx ex2 = this.LocateConnectionRecord(kickPlayerConnId);
                IVirtualGamer gamer = (ex == null) ? null : ex.Gamer;
                IVirtualGamer gamer2 = (ex2 == null) ? null : ex2.Gamer;
                if (((gamer != null) && (gamer2 != null)) && (gamer.IsHost && !gamer2.IsHost))
                {
                    ex2.ForceDisconnect = true;
                    this.ScheduleForceAllNotReady();
                }
            }
        }

        /// <summary>
        /// The sender-less overloads inherited from GenericLobby do nothing; only the overloads
        /// above, which carry the requester's ID for the host check, act.
        /// </summary>
        public override void SelectSeat(byte fromPlayerConnId, int toPlayerIdx)
        {
        }

        public override void KickPlayer(byte kickPlayerConnId)
        {
        }

        /// <summary>
        /// GenericConfig's Registry serves both registry interfaces.
        /// </summary>
        public IShadowRegistry GetShadowRegistry()
        {
            return this.m_config.Registry;
        }

        public IShadowProxyRegistry GetShadowProxyRegistry()
        {
            return this.m_config.Registry;
        }

        public IShadowable GetShadowRoot()
        {
            return this;
        }

        public int GetModelVersion()
        {
            return this.m_config.ModelVersion;
        }

        /// <summary>
        /// Binds the gamer to a pool record, then refreshes the fake IDs because the set of free
        /// records has changed.
        /// </summary>
        public void OnConnect(IVirtualGamer gamer)
        {
            this.AssignConnectionRecord(gamer);
            this.UpdateConnectionIds();
        }

        /// <summary>
        /// Unbinds the gamer, then refreshes the fake IDs so the freed record receives one.
        /// </summary>
        public void OnDisconnect(IVirtualGamer gamer)
        {
            this.FreeConnectionRecord(gamer);
            this.UpdateConnectionIds();
        }

        /// <summary>
        /// Each transition runs its subclass hook first and only then changes State, so the hook
        /// still sees the old state; calls made in any other state are ignored.
        /// </summary>
        public void StartGame()
        {
            if (base.State == GameState.Lobby)
            {
                this.DoStartGame();
                base.SetState(GameState.Playing);
            }
        }

        public void ContinueGame()
        {
            if (base.State == GameState.EndOfMatch)
            {
                this.DoContinueGame();
                base.SetState(GameState.Playing);
            }
        }

        /// <summary>
        /// From EndOfMatch, ContinueGame returns to Playing while this returns to Lobby.
        /// </summary>
        public void ContinueToLobby()
        {
            if (base.State == GameState.EndOfMatch)
            {
                this.DoContinueToLobby();
                base.SetState(GameState.Lobby);
            }
        }

        /// <summary>
        /// The steps run in a fixed order and end with UpdateNow, so the subclass sees the records,
        /// session state and seats already updated.
        /// </summary>
        public void Update(IVirtualConnection server)
        {
            // The flag is cleared even when the session is not in Lobby, so a reset requested
            // during play is dropped rather than carried over.
            if (this.m_bForceAllToNotReady)
            {
                this.m_bForceAllToNotReady = false;
                if (server.SessionState == VirtualSessionState.Lobby)
                {
                    server.ResetReady();
                }
            }
            for (int i = 0; i < this.m_connectionsEx.Count; i++)
            {
                this.m_connectionsEx[i].Update(server);
            }
            // Session state changes only when GameState changes: Lobby and EndOfMatch both map to
            // the session's Lobby state, and Playing maps to Playing.
            GameState state = base.State;
            if (state != this.m_previousGameState)
            {
                switch (state)
                {
                    case GameState.Lobby:
                    case GameState.EndOfMatch:
                        server.SessionState = VirtualSessionState.Lobby;
                        break;

                    case GameState.Playing:
                        server.SessionState = VirtualSessionState.Playing;
                        break;
                }
                this.m_previousGameState = state;
            }
            // Collects every ConnId in base.Connections, including the fake IDs of free records.
            this.m_tmpConnIdArray.Clear();
            IConstArray<IConnectionRecord> connections = base.Connections;
            for (int j = 0; j < connections.Count; j++)
            {
                this.m_tmpConnIdArray.Add(connections[j].ConnId);
            }
            this.m_awardInfoMgr.Update(this.m_tmpConnIdArray);
            this.m_syncLeaderboardEx.Update();
            this.HandlePlayerQueue();
            this.UpdateNow(server);
        }

        /// <summary>
        /// Finds the first player whose connection is human, fully connected and flagged as
        /// developer, and returns whether that connection is visible; no later player is examined
        /// once one matches.
        /// </summary>
        protected bool IsDeveloperPlaying()
        {
            if ((base.Game == null) || (base.Game.PlayerArray == null))
            {
                return false;
            }
            IConstArray<IGenericPlayer> playerArray = base.Game.PlayerArray;
            for (int i = 0; i < playerArray.Count; i++)
            {
                IGenericPlayer player = playerArray[i];
                if (player != null)
                {
                    IConnectionRecord conn = player.Conn;
                    if (((conn != null) && !conn.IsAIControlled) && (conn.IsFullyConnected && conn.IsDeveloper))
                    {
                        return !conn.IsInvisible;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Tries, in order, the free record last used by a gamer of the same name, then a free
        /// record with no last name, then any free record; if all three fail, the gamer gets no
        /// record.
        /// </summary>
        private void AssignConnectionRecord(IVirtualGamer gamer)
        {
            if (!this.ReconnectToSameConnectionRecord(gamer) && !this.ConnectToNeverUsedConnectionRecord(gamer))
            {
                this.ConnectToFreeConnectionRecord(gamer);
            }
        }

        private void FreeConnectionRecord(IVirtualGamer gamer)
        {
            ConnectionRecordEx ex = this.LocateConnectionRecord(gamer);
            if (ex != null)
            {
                ex.SetGamer(null);
            }
        }

        private bool ReconnectToSameConnectionRecord(IVirtualGamer gamer)
        {
            ConnectionRecordEx ex = null;
            if (gamer != null)
            {
                ex = this.LocateConnectionRecord(gamer.GamerName);
                if (ex != null)
                {
                    ex.SetGamer(gamer);
                }
            }
            return (ex != null);
        }

        private bool ConnectToNeverUsedConnectionRecord(IVirtualGamer gamer)
        {
            ConnectionRecordEx ex = null;
            if (gamer != null)
            {
                ex = this.LocateConnectionRecord((string) null);
                if (ex != null)
                {
                    ex.SetGamer(gamer);
                }
            }
            return (ex != null);
        }

        private bool ConnectToFreeConnectionRecord(IVirtualGamer gamer)
        {
            ConnectionRecordEx ex = this.LocateConnectionRecord((IVirtualGamer) null);
            if (ex != null)
            {
                ex.SetGamer(gamer);
            }
            return (ex != null);
        }

        /// <summary>
        /// Only free records (no current gamer) match. Strings are compared by value, and a null
        /// name matches free records whose StrLastGamerName is null.
        /// </summary>
        private ConnectionRecordEx LocateConnectionRecord(string strGamerName)
        {
            IConstArray<ConnectionRecordEx> array = this.m_connectionsEx;
            for (int i = 0; i < array.Count; i++)
            {
                ConnectionRecordEx ex = array[i];
                if ((ex.Gamer == null) && (ex.StrLastGamerName == strGamerName))
                {
                    return ex;
                }
            }
            return null;
        }

        /// <summary>
        /// Matches by reference; passing null returns the first free record.
        /// </summary>
        private ConnectionRecordEx LocateConnectionRecord(IVirtualGamer gamer)
        {
            IConstArray<ConnectionRecordEx> array = this.m_connectionsEx;
            for (int i = 0; i < array.Count; i++)
            {
                ConnectionRecordEx ex = this.m_connectionsEx[i];
                if (ex.Gamer == gamer)
                {
                    return ex;
                }
            }
            return null;
        }

        private ConnectionRecordEx LocateConnectionRecord(byte connId)
        {
            IConstArray<ConnectionRecordEx> array = this.m_connectionsEx;
            for (int i = 0; i < array.Count; i++)
            {
                ConnectionRecordEx ex = array[i];
                if (ex.ConnId == connId)
                {
                    return ex;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the position in base.Connections, or -1; SelectSeat uses that position to index
        /// the pool directly.
        /// </summary>
        private int ConnectionIndexOfGamer(byte connId)
        {
            IConstArray<IConnectionRecord> connections = base.Connections;
            for (int i = 0; i < connections.Count; i++)
            {
                if (connections[i].ConnId == connId)
                {
                    return i;
                }
            }
            return -1;
        }

        private bool ConnectionIsValidConnId(byte connId)
        {
            return (this.ConnectionIndexOfGamer(connId) >= 0);
        }

        private void ScheduleForceAllNotReady()
        {
            this.m_bForceAllToNotReady = true;
        }

        protected abstract void UpdateNow(IVirtualConnection server);
        public abstract void EnableShadowEventSystem(IShadowEventSystem system);
        protected abstract void DoStartGame();
        protected abstract void DoContinueGame();
        protected abstract void DoContinueToLobby();
        /// <summary>
        /// Gives fake IDs to free records, counting down from 0xff and skipping any ID already
        /// present in base.Connections. For example, if 0xff is taken and 0xfe is not, the first
        /// free record gets 0xfe and the counter moves on to 0xfd. Records that have a gamer are
        /// not touched.
        /// </summary>
        private void UpdateConnectionIds()
        {
            IConstArray<ConnectionRecordEx> array = this.m_connectionsEx;
            byte connId = 0xff;
            for (int i = 0; i < array.Count; i++)
            {
                ConnectionRecordEx ex = array[i];
                if (ex.Gamer == null)
                {
                    while (this.IsConnIdUsed(connId))
                    {
                        connId = (byte) (connId - 1);
                    }
                    ex.SetFakeConnId(connId);
                    connId = (byte) (connId - 1);
                }
            }
        }

        private bool IsConnIdUsed(byte connId)
        {
            IConstArray<IConnectionRecord> connections = base.Connections;
            for (int i = 0; i < connections.Count; i++)
            {
                if (connections[i].ConnId == connId)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Seats humans who hold no player slot into AI-controlled slots. The loop runs at most
        /// once for each AI player counted at the start and stops early by setting num to -1 when
        /// no unseated human remains. For example, with 2 AI players and 1 waiting human, the first
        /// pass assigns the human and the second finds nobody and exits.
        /// </summary>
        private void HandlePlayerQueue()
        {
            if (base.Game != null)
            {
                IConstArray<IGenericPlayer> playerArray = base.Game.PlayerArray;
                if (playerArray != null)
                {
                    int num = this.CountAIPlayers(playerArray);
                    while (num > 0)
                    {
                        IConnectionRecord rec = this.LocateNotPlayingPlayer();
                        if (rec != null)
                        {
                            IGenericPlayer player = this.LocateAIPlayer(playerArray);
                            if (player != null)
                            {
                                ((GenericPlayer) player).SYS_SetConnectionRecord(rec);
                            }
                            num--;
                        }
                        else
                        {
                            num = -1;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first connection that is not AI-controlled and whose ConnId no player slot
        /// holds; null when there is none or no game exists.
        /// </summary>
        private IConnectionRecord LocateNotPlayingPlayer()
        {
            IConstArray<IConnectionRecord> connections = base.Connections;
            if ((base.Game != null) && (connections != null))
            {
                for (int i = 0; i < connections.Count; i++)
                {
                    IConnectionRecord connectionRecord = connections[i];
                    if (!connectionRecord.IsAIControlled && (base.Game.IndexOfPlayer(connectionRecord.ConnId) < 0))
                    {
                        return connectionRecord;
                    }
                }
            }
            return null;
        }

        private IGenericPlayer LocateAIPlayer(IConstArray<IGenericPlayer> players)
        {
            if (players != null)
            {
                for (int i = 0; i < players.Count; i++)
                {
                    if (players[i].IsAIControlled)
                    {
                        return players[i];
                    }
                }
            }
            return null;
        }

        private int CountAIPlayers(IConstArray<IGenericPlayer> players)
        {
            int num = 0;
            if (players != null)
            {
                for (int i = 0; i < players.Count; i++)
                {
                    num += players[i].IsAIControlled ? 1 : 0;
                }
            }
            return num;
        }

        /// <summary>
        /// The setter goes straight to SetState and skips the state guards and Do* hooks of
        /// StartGame, ContinueGame and ContinueToLobby.
        /// </summary>
        public GameState StateEx
        {
            get
            {
                return base.State;
            }
            set
            {
                base.SetState(value);
            }
        }

        /// <summary>
        /// Runs first in the constructor; the base's Serialize writes IsDevServer, so the flag
        /// travels with the lobby's state.
        /// </summary>
        private void DetectDevServer()
        {
            base.IsDevServer = Libs.Util.Dev.IsValidDeveloperMachine();
        }
    }

    /// <summary>
    /// Pairs the shadow model version with the class registry that GenericLobbyEx hands out as both
    /// registry interfaces.
    /// </summary>
    public struct GenericConfig
    {
        public int ModelVersion;
        public GenericServerShadowClassRegistry Registry;
        public GenericConfig(int modelVersion, GenericServerShadowClassRegistry registry)
        {
            this.ModelVersion = modelVersion;
            this.Registry = registry;
        }
    }
}
