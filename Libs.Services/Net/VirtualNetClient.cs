/*
 * Runs the client side of the game's virtual network. It keeps one record per local player, each
 * pairing a connection with a client shadow manager. On every Update it turns pending joins into
 * live connections, drains incoming packets into those managers or into the server, steps the
 * server and pumps the XNA session. It works either over a real NetworkSession set through
 * SetSession or, when none is set, as a local simulation whose connections come from a
 * VirtualConnectionServer created by StartServer. Configure must run before NewConnection or
 * Update do anything.
 */
using System;
using System.Collections.Generic;
using Libs.Services.Net.Adapter.All;
using Libs.Services.Net.Adapter.Xna;
using Libs.Services.Net.Shadow;
using Libs.Services.Net.Shadow.Client;
using Libs.Util.DebugEx;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using BeltaRo.Container;

namespace Libs.Services.Net
{
    public class VirtualNetClient : IVirtualNet
    {
        /// <summary>
        /// Upper bound on packets read per connection in one Update; packets beyond 16 stay queued
        /// until the next call.
        /// </summary>
        private const int MAX_PACKETS = 16;

        /// <summary>
        /// Tracks one local player. A record is either live, with Conn and ShadowMgr set and
        /// Callback cleared, or a pending join that holds only the Callback until the gamer shows
        /// up in the session.
        /// </summary>
        private class ConnectionRecord
        {
            public PlayerIndex PlayerIndex;
            public IVirtualConnectionEx Conn;
            public ShadowManagerClient ShadowMgr;
            public IVirtualNetClientCallback Callback;

            public ConnectionRecord(PlayerIndex playerIndex, IVirtualConnectionEx conn, ShadowManagerClient shadowMgr)
            {
                PlayerIndex = playerIndex;
                Conn = conn;
                ShadowMgr = shadowMgr;
                Callback = null;
            }

            public ConnectionRecord(PlayerIndex playerIndex, IVirtualNetClientCallback callback)
            {
                PlayerIndex = playerIndex;
                Callback = callback;
                Conn = null;
                ShadowMgr = null;
            }
        }

        private IVirtualSessionNotificationMgr m_notificationMgr = null;
        /// <summary>
        /// Receive buffer of 40 * 1024 = 40960 bytes, shared by every connection; each packet is
        /// read into it and handled before the next one overwrites it.
        /// </summary>
        private FixedSerializedArray m_incomingPacketData = new FixedSerializedArray(40 * 1024);

        /// <summary>
        /// Holds both live and pending records; JoinConnection checks HasLocalConnection so it
        /// never adds a second record for the same PlayerIndex.
        /// </summary>
        private List<ConnectionRecord> m_localConn = new List<ConnectionRecord>();

        //
        // Server
        //
        private VirtualConnectionServer m_virtualConnServer = null;
        /// <summary>
        /// Shadow setup stored by Configure and handed to every ShadowManagerClient created later;
        /// Dispose clears it.
        /// </summary>
        private IShadowRegistry m_registry;
        private IShadowClassFactory m_factory;
        private IShadowProxyRegistry m_proxyRegistry;

        /// <summary>
        /// Gate for NewConnection and Update; set by Configure, cleared by Dispose.
        /// </summary>
        private bool m_bIsConfigured = false;
        private NetworkSession m_networkSession = null;

        // Network Session Stuff
        public NetworkSession Session
        {
            get { return m_networkSession; }
        }

        /// <summary>
        /// Connection of the local host gamer, passed to the server on each Update and with each
        /// command sent to the server. It stays null unless NewConnection ran for the host while a
        /// server existed.
        /// </summary>
        private IVirtualConnection m_serverPlayer = null;
        private VirtualNetServer m_server = null;

        /// <summary>
        /// Accepts a session only once, and only before any server or local connection exists, so
        /// simulation and real-session modes are never mixed; later calls are ignored.
        /// </summary>
        public void SetSession(NetworkSession session)
        {
            if ((session != null) && (m_server == null) 
                && (m_localConn.Count == 0) && (m_networkSession == null))
            {
                m_networkSession = session;

                // For live testing
                if (Config.DebugSimulateLatency)
                {
                    m_networkSession.SimulatedLatency = Config.DebugTheSimulatedLatency;
                }

                if (Config.DebugSimulatePacketLoss)
                {
                    // Drops about one packet in ten, since the property is a fraction from 0 to 1.
                    m_networkSession.SimulatedPacketLoss = .1f;
                }

                // Initialize Notifications
                m_notificationMgr = new XNANotificationMgr(session);
                InitNotificationHooks(m_notificationMgr);
            }
        }

        /// <summary>
        /// Creates the server once. Without a session, it first builds a VirtualConnectionServer
        /// that serves both as notification manager and as the source of simulated connections for
        /// CreateConnection, so in simulation mode StartServer must precede NewConnection.
        /// </summary>
        public void StartServer(IVirtualServerNotifications serverNotifications, IServer server)
        {
            if (m_server == null)
            {
                if (Session == null)
                {
                    m_virtualConnServer = new VirtualConnectionServer(true);
                    m_notificationMgr = m_virtualConnServer;
                    InitNotificationHooks(m_notificationMgr);
                }

                m_server = new VirtualNetServer(serverNotifications, m_notificationMgr, server);
            }
        }

        #region IVirtualNet Members

        public bool IsSimulation
        {
            // True whenever no XNA session is set, including after Dispose.
            get { return m_networkSession == null; }
        }

        public bool IsServer
        {
            get { return m_server != null; }
        }

        public NetworkSessionType SessionType
        {
            get
            {
                // Simulation mode reports itself as a local session.
                if (m_networkSession == null) return NetworkSessionType.Local;
                return m_networkSession.SessionType;
            }
        }

        /// <summary>
        /// Creates a live connection at once, without waiting for the gamer to appear in a session;
        /// ignored before Configure.
        /// </summary>
        public void NewConnection(PlayerIndex playerIdx, IVirtualNetClientCallback onConnectionReady)
        {
            if (!m_bIsConfigured)
            {
                // No shadow registries were setup, no net connection possible
                return;
            }

            IVirtualGamer g;
            IVirtualConnectionEx conn = AddLocalConnection(playerIdx, onConnectionReady, out g);

            // If we are the host, store the server connection
            if ((m_server != null) && g.IsHost)
            {
                m_serverPlayer = conn;
            }
        }

        /// <summary>
        /// Adds the signed-in gamer for playerIdx to the session and stores a pending record, which
        /// UpdateLocalLateJoins later completes. Returns false when that player already has a
        /// record, no gamer is signed in on that index, there is no session, or AddLocalGamer
        /// throws. The configuration check refuses only when the client is unconfigured and records
        /// already exist.
        /// </summary>
        public bool JoinConnection(PlayerIndex playerIdx, IVirtualNetClientCallback onConnectionReady)
        {
            if (!m_bIsConfigured && (m_localConn.Count > 0))
            {
                // No shadow registries were setup, no net connection possible
                return false;
            }
            if (HasLocalConnection(playerIdx))
            {
                return false;
            }

            bool bResult = false;

            try
            {
                SignedInGamer sigIn = SignedInGamer.SignedInGamers[playerIdx];
                if ((sigIn != null) && (m_networkSession != null))
                {
                    m_networkSession.AddLocalGamer(sigIn);
                    m_localConn.Add(new ConnectionRecord(playerIdx, onConnectionReady));
                    bResult = true;
                }
            }
            catch (System.Exception e)
            {
                ExceptionLog.Add(LogEntryType.Debug, e);
            }

            return bResult;
        }

        public bool HasLocalConnection(PlayerIndex playerIdx)
        {
            for (int i = 0; i < m_localConn.Count; i++)
            {
                if (m_localConn[i].PlayerIndex == playerIdx)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Pending joins become live first, so their managers read this frame's packets. Incoming
        /// packets are then processed before the server steps, and the XNA session is updated last.
        /// </summary>
        public void Update()
        {
            if (!m_bIsConfigured)
            {
                // No shadow registries were setup, no net connection possible
                return;
            }

            UpdateLocalLateJoins();
            ProcessPackages();

            if (m_server != null)
            {
                m_server.Update(m_serverPlayer);
            }

            // Update net packets
            if (m_networkSession != null)
            {
                m_networkSession.Update();
            }
        }

        public IVirtualSessionNotificationMgr NotificationMgr
        {
            get { return m_notificationMgr; }
        }

        public void ServerStartGame()
        {
            if (m_server != null)
            {
                m_server.StartGame();
            }
        }

        public void ServerContinueGame()
        {
            if (m_server != null)
            {
                m_server.ContinueGame();
            }
        }

        public void ServerContinueToLobby()
        {
            if (m_server != null)
            {
                m_server.ContinueToLobby();
            }
        }

        /// <summary>
        /// Only local connections are searched, so a remote connId reports false.
        /// </summary>
        public bool IsConnected(byte connId)
        {
            IVirtualConnection conn = FindConnection(connId);
            return ((conn != null) && conn.IsConnected);
        }

        public void BeginSendData(byte connId, byte[] content, int cbContent, TransferProfile profile)
        {
            IVirtualConnection conn = FindConnection(connId);
        }

        /// <summary>
        /// Object and class counts are summed over all live records, while packet number and size
        /// are overwritten, so those two reflect the last live record in the list.
        /// </summary>
        public VirtualNetStats Stats
        {
            get
            {
                VirtualNetStats stats;
                stats = new VirtualNetStats();

                for (int i = 0; i < m_localConn.Count; i++)
                {
                    ConnectionRecord conn = m_localConn[i];
                    ShadowManagerClient mgr = conn.ShadowMgr;
                    if (mgr != null)
                    {
                        stats.ShadowObjectCount += mgr.ObjectCount;
                        stats.ShadowObjectMemUsed += mgr.ObjectMemUsed;
                        stats.ShadowObjectLastPacketCreated += mgr.ObjectsCreated;
                        stats.ShadowObjectLastPacketUpdated += mgr.ObjectsUpdated;
                        stats.ShadowObjectLastPacketDeleted += mgr.ObjectsDeleted;
                        stats.ShadowClassCount += mgr.ClassCount;
                        stats.ShadowClassMemUsed += mgr.ClassMemUsed;
                        stats.ShadowPacketNumber = mgr.PacketNumber;
                        stats.PacketSize = mgr.PacketSize;
                    }
                }

                return stats;
            }
        }

        /// <summary>
        /// Unhooks and releases everything and clears the configured flag, so NewConnection and
        /// Update do nothing until Configure runs again.
        /// </summary>
        public void Dispose()
        {
            if (m_networkSession != null)
            {
                m_networkSession.Dispose();
                m_networkSession = null;
            }

            if (m_notificationMgr != null)
            {
                ShutdownNotificationHooks(m_notificationMgr);
                m_notificationMgr = null;
            }
            m_server = null;
            m_registry = null;
            m_factory = null;
            m_proxyRegistry = null;

            m_virtualConnServer = null;

            m_bIsConfigured = false;
        }

        /// <summary>
        /// Must be called before NewConnection or Update; the three objects are passed to every
        /// ShadowManagerClient created afterwards.
        /// </summary>
        public void Configure(IShadowRegistry registry, IShadowClassFactory factory, IShadowProxyRegistry proxyRegistry)
        {
            m_registry = registry;
            m_factory = factory;
            m_proxyRegistry = proxyRegistry;
            m_bIsConfigured = true;
        }

        #endregion

        /// <summary>
        /// For each live record, updates its shadow manager and then reads up to MAX_PACKETS
        /// packets. The first byte of a packet names its target, and packets for any other target
        /// are dropped. The rest is a run of commands, each starting with a 32-bit id. Client
        /// commands reach the manager only while it is connected and the sender is the host; server
        /// commands go to ProcessToServerCommands.
        /// </summary>
        private void ProcessPackages()
        {
            for (int i = 0; i < m_localConn.Count; i++)
            {
                ConnectionRecord conn = m_localConn[i];

                ShadowManagerClient mgr = conn.ShadowMgr;
                if (mgr != null)
                {
                    mgr.Update();
                    IVirtualConnectionEx vConn = conn.Conn;
                    
                    int iPackets = 0;
                    while (vConn.IsDataAvailable && (iPackets < MAX_PACKETS))
                    {
                        iPackets++;

                        byte id;
                        vConn.ReceiveData(m_incomingPacketData, out id);

                        NetCommandTarget target = (NetCommandTarget)m_incomingPacketData.ReadByte();
                        if ((target == NetCommandTarget.CLIENT) ||
                            (target == NetCommandTarget.SERVER))
                        {
                            // All client commands of one packet are bracketed by
                            // BeginProcessCommands and EndProcessCommands.
                            if (target == NetCommandTarget.CLIENT)
                            {
                                mgr.BeginProcessCommands();
                            }
                            // Loops while at least four bytes remain for another command id; with
                            // Length 10 and Position 7, the loop stops and leaves 3 bytes unread.
                            while (m_incomingPacketData.Position + 4 <= m_incomingPacketData.Length)
                            {
                                Int32 cmdValue = m_incomingPacketData.ReadInt32();
                                NetCommand cmd = (NetCommand)cmdValue;

                                if (target == NetCommandTarget.CLIENT)
                                {
                                    if (mgr.IsConnected)
                                    {
                                        if (id == vConn.HostConnId)
                                        {
                                            mgr.ProcessCommand(cmd, m_incomingPacketData);
                                        }
                                    }
                                }
                                else
                                {
                                    ProcessToServerCommands(id, cmd, m_incomingPacketData);
                                }
                            }
                            if (target == NetCommandTarget.CLIENT)
                            {
                                mgr.EndProcessCommands();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks only pending records. Once a pending gamer appears among the session's local
        /// gamers, a connection and shadow manager are created, and the join callback moves from
        /// the record to the manager.
        /// </summary>
        private void UpdateLocalLateJoins()
        {
            if (m_networkSession == null) return;
            // Check if we can turn a handler from deferred to active mode
            for (int i = 0; i < m_localConn.Count; i++)
            {
                ConnectionRecord conn = m_localConn[i];
                if (conn.ShadowMgr == null)
                {
                    NetworkGamer gamer = FindGamer(conn.PlayerIndex);
                    if (gamer != null)
                    {
                        // Gamer is present now
                        IVirtualGamer g;
                        IVirtualConnectionEx vConn = CreateConnection(conn.PlayerIndex, out g);
                        ShadowManagerClient mgr = new ShadowManagerClient(m_registry, m_factory, m_proxyRegistry, vConn, conn.Callback);

                        // Link up connection to its shadow manager
                        conn.ShadowMgr = mgr;
                        conn.Conn = vConn;
                        conn.Callback = null;
                    }
                }
            }
        }

        /// <summary>
        /// Forwards a command with the host's connection and the sender id; reached only for
        /// packets targeted at the server.
        /// </summary>
        private void ProcessToServerCommands(byte senderConnId, NetCommand cmd, FixedSerializedArray packetContent)
        {
            m_server.ProcessCommand(m_serverPlayer, senderConnId, cmd, packetContent);
        }

        private IVirtualConnectionEx AddLocalConnection(
            PlayerIndex playerIdx, IVirtualNetClientCallback onConnectionReady,
            out IVirtualGamer rGamer)
        {
            IVirtualConnectionEx vConn = CreateConnection(playerIdx, out rGamer);
            ShadowManagerClient mgr = new ShadowManagerClient(m_registry, m_factory, m_proxyRegistry, vConn, onConnectionReady);
            m_localConn.Add(new ConnectionRecord(playerIdx, vConn, mgr));
            return vConn;
        }

        /// <summary>
        /// In simulation mode, draws a VirtualGamer from the VirtualConnectionServer, so
        /// StartServer must have run. Otherwise, binds an XNAGamer to the session and player index.
        /// The same object is returned both as connection and as gamer.
        /// </summary>
        private IVirtualConnectionEx CreateConnection(
            PlayerIndex playerIdx, out IVirtualGamer rGamer)
        {
            IVirtualConnectionEx vConn;

            if (m_networkSession == null)
            {
                VirtualGamer gamer = m_virtualConnServer.NewConnection();
                vConn = gamer;
                rGamer = gamer;
            }
            else
            {
                XNAGamer gamer = new XNAGamer(m_networkSession, playerIdx);
                vConn = gamer;
                rGamer = gamer;
            }

            return vConn;
        }

        /// <summary>
        /// Matches a session local gamer by the PlayerIndex of its signed-in gamer and returns null
        /// until that gamer has joined; needs a session.
        /// </summary>
        private NetworkGamer FindGamer(PlayerIndex playerIdx)
        {
            for (int i = 0; i < m_networkSession.LocalGamers.Count; i++ )
            {
                SignedInGamer p = m_networkSession.LocalGamers[i].SignedInGamer; 
                if ((p != null) &&
                    (p.PlayerIndex == playerIdx))
                {
                    return m_networkSession.LocalGamers[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Drops the record of a local gamer that left and clears its links; remote gamers and
        /// pending records are not affected.
        /// </summary>
        private void OnVirtualGamerLeft(IVirtualGamer gamer)
        {
            int i = IndexOfConnRecord(gamer);
            if (i >= 0)
            {
                ConnectionRecord conn = m_localConn[i];
                m_localConn.RemoveAt(i);
                conn.ShadowMgr = null;
                conn.Conn = null;
            }
        }

        /// <summary>
        /// Matches by ConnId among live local records; returns -1 for remote gamers or when nothing
        /// matches.
        /// </summary>
        private int IndexOfConnRecord(IVirtualGamer gamer)
        {
            if (gamer.IsLocal)
            {
                for (int i = 0; i < m_localConn.Count; i++)
                {
                    ConnectionRecord conn = m_localConn[i];
                    if ((conn.Conn != null) && (conn.Conn.ConnId == gamer.ConnId))
                    {
                        return i;
                    }
                }
            }

            return -1;
        }

        private void InitNotificationHooks(IVirtualSessionNotificationMgr mgr)
        {
            mgr.GamerLeft += OnVirtualGamerLeft;
        }

        private void ShutdownNotificationHooks(IVirtualSessionNotificationMgr mgr)
        {
            mgr.GamerLeft -= OnVirtualGamerLeft;
        }

        /// <summary>
        /// Returns the first live local connection with this id, or null; pending records have no
        /// connection and are skipped.
        /// </summary>
        private IVirtualConnection FindConnection(byte connId)
        {
            for (int i = 0; i < m_localConn.Count; i++)
            {
                ConnectionRecord record = m_localConn[i];
                IVirtualConnection conn = record.Conn;
                if ((conn != null) && (conn.ConnId == connId))
                {
                    return conn;
                }
            }

            return null;
        }
    }
}
