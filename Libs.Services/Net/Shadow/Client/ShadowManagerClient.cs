/*
 * Client end of object shadowing: it decodes commands from the server, mirrors the server's
 * classes and objects locally and queues replies to send back. Callers run BeginProcessCommands,
 * then ProcessCommand for each received command, then EndProcessCommands, which flushes queued
 * replies to the host and raises the connection-ready callback when the connection object exists.
 * A valid welcome moves the client from WaitingForWelcome to WaitingForUpdates. Disconnect
 * commands set Disconnecting, and the next Update turns that into Disconnected and notifies the
 * callback.
 */
namespace Libs.Services.Net.Shadow.Client
{
    using Shared;

    internal class ShadowManagerClient : IShadowManager
    {
        private enum State
        {
            Disconnected,
            WaitingForWelcome,
            WaitingForUpdates,
            Disconnecting,
        }
        /// <summary>
        /// Starts as WaitingForWelcome; IsConnected is true in every state except Disconnected,
        /// Disconnecting included.
        /// </summary>
        private State m_state;
        private IVirtualConnection m_conn;
        private IVirtualNetClientCallback m_onConnectionReady;
        /// <summary>
        /// Class id of the per-connection object whose arrival triggers OnConnectionReady; set to 0
        /// after the callback runs.
        /// </summary>
        private int m_connClassId;

        private ShadowProxy m_proxy;
        private ShadowClientClassManager m_classMgr;
        private ShadowClientObjectManager m_objectMgr;
        private ClientCmdWriter m_cmdWriter;
        private bool m_bIsProcessingCmds = false;
        /// <summary>
        /// Bytes consumed by commands since the last BeginProcessCommands.
        /// </summary>
        private int m_statPacketSize = 0;
        private ShadowProxyServer m_proxyServer;

        private int m_modelVersion;
        /// <summary>
        /// Passed to OnForceDisconnect; a disconnect command that does not set it leaves the
        /// previous value in place.
        /// </summary>
        private NetDisconnectReason m_disconnectReason;

        public bool IsConnected
        {
            get { return m_state != State.Disconnected; }
        }

        public ShadowManagerClient(IShadowRegistry registry, IShadowClassFactory factory, IShadowProxyRegistry proxyRegistry,
            IVirtualConnection conn, IVirtualNetClientCallback onConnectionReady)
        {
            m_state = State.WaitingForWelcome;
            m_cmdWriter = new ClientCmdWriter();
            m_classMgr = new ShadowClientClassManager(registry);
            m_proxy = new ShadowProxy(NetCommandTarget.SERVER, null);
            m_objectMgr = new ShadowClientObjectManager(m_classMgr, factory, m_proxy);
            m_modelVersion = registry.ModelVersion;
            m_conn = conn;
            m_onConnectionReady = onConnectionReady;
            m_connClassId = factory.ConnClassId;
            m_proxyServer = new ShadowProxyServer(proxyRegistry, m_objectMgr);
        }

        public int ObjectCount
        {
            get { return m_objectMgr.Count; }
        }

        public int ObjectMemUsed
        {
            get { return m_objectMgr.MemUsed; }
        }

        public int ObjectsCreated
        {
            get { return m_objectMgr.ObjectCreated; }
        }

        public int ObjectsUpdated
        {
            get { return m_objectMgr.ObjectUpdated; }
        }

        public int ObjectsDeleted
        {
            get { return m_objectMgr.ObjectsDeleted; }
        }

        public int PacketNumber
        {
            get { return m_objectMgr.PacketNumber; }
        }

        public int ClassCount
        {
            get { return m_classMgr.Count; }
        }

        public int ClassMemUsed
        {
            get { return m_classMgr.MemUsed; }
        }

        public int PacketSize
        {
            get { return m_statPacketSize; }
        }

        public void Update()
        {
            // The proxy is updated with the connection on every call, whatever the state.
            m_proxy.Update(m_conn);

            // Disconnecting lasts until the next Update, so the callback runs outside command
            // processing and only on this transition.
            if (m_state == State.Disconnecting)
            {
                m_state = State.Disconnected;
                if (m_onConnectionReady != null)
                {
                    m_onConnectionReady.OnForceDisconnect(m_disconnectReason);
                }
            }
        }

        public void Sync()
        {
        }

        public object Get(int classId)
        {
            return m_objectMgr.GetFirstObjectOfClass(classId);
        }

        public void BeginProcessCommands()
        {
            m_cmdWriter.Begin(NetCommandTarget.SERVER);
            m_objectMgr.BeginUpdate();
            m_bIsProcessingCmds = true;
            m_statPacketSize = 0;
        }

        public void ProcessCommand(NetCommand cmd, BeltaRo.Container.FixedSerializedArray packetContent)
        {
            // The change in read position across one command is added to the packet size
            // statistic; for example, a welcome whose version is read adds 4.
            int startPosition = packetContent.Position;
            switch (m_state)
            {
                case State.WaitingForWelcome: DecodeWaitForWelcomeNetCommand(cmd, packetContent); break;
                case State.WaitingForUpdates: DecodeNetCommand(cmd, packetContent); break;
                case State.Disconnected: break;
                case State.Disconnecting: break;
                // Any unlisted state is treated as a request to disconnect.
                default: m_state = State.Disconnecting; break;
            }
            m_statPacketSize += (packetContent.Position - startPosition);
        }

        public void EndProcessCommands()
        {
            m_objectMgr.EndUpdate();
            m_cmdWriter.End();
            m_bIsProcessingCmds = false;

            if (m_cmdWriter.ContainsMessage)
            {
                // Replies queued during processing, such as the hello and static class
                // definitions, go to the host reliably and in order, and only when something was
                // written.
                m_conn.SendData(m_cmdWriter.Content, VirtualSendDataOptions.ReliableInOrder, m_conn.HostConnId);
            }

            if (m_onConnectionReady != null)
            {
                // Checked after each batch until an object of the connection class exists.
                object conn = Get(m_connClassId);
                if (conn != null)
                {
                    m_onConnectionReady.OnConnectionReady(m_conn.ConnId, conn);
                    m_connClassId = 0;
                }
            }
        }

        private void DecodeWaitForWelcomeNetCommand(NetCommand cmd, BeltaRo.Container.FixedSerializedArray packetContent)
        {
            switch (cmd)
            {
                // When the server asks for static class definitions, the client answers with its
                // model version followed by those definitions; both are sent at
                // EndProcessCommands.
                case NetCommand.FROMSERVER_RequestStaticClassDef:
                    m_cmdWriter.SendHello(m_modelVersion);
                    m_classMgr.GetStaticDefs(m_cmdWriter);
                    break;

                case NetCommand.FROMSERVER_Welcome:
                    // Disconnecting is the default outcome; only a readable, non-negative server
                    // model version moves on to WaitingForUpdates. The version is not compared
                    // with m_modelVersion here.
                    m_state = State.Disconnecting;
                    if (packetContent.CanRead(4))
                    {
                        int serverModelVersion = packetContent.ReadInt32();
                        if (serverModelVersion >= 0)
                        {
                            m_state = State.WaitingForUpdates;
                        }
                    }
                    break;

                case NetCommand.FROMSERVER:
                    m_state = State.Disconnecting;
                    // A bare FROMSERVER command during the handshake is treated as coming from an
                    // older server.
                    m_disconnectReason = NetDisconnectReason.OldServerVersion;
                    break;

                case NetCommand.FROMSERVER_DisconnectEx:
                    m_state = State.Disconnecting;
                    // The reason is read from the packet as a 32-bit integer and cast to
                    // NetDisconnectReason.
                    m_disconnectReason = (NetDisconnectReason)packetContent.ReadInt32();
                    break;
            }
        }

        private void DecodeNetCommand(NetCommand cmd, BeltaRo.Container.FixedSerializedArray packetContent)
        {
            switch (cmd)
            {
                // Once connected, a command either changes the mirrored model, ends the
                // connection, or is dispatched as a proxy method call.
                case NetCommand.FROMSERVER_ClassDefUpdate:
                    DoClassDefUpdate(packetContent);
                    break;

                case NetCommand.FROMSERVER_ObjectNew:
                    DoObjectNew(packetContent);
                    break;

                case NetCommand.FROMSERVER_ObjectUpdate:
                    DoObjectUpdate(packetContent);
                    break;

                case NetCommand.FROMSERVER_ObjectRemove:
                    DoObjectRemove(packetContent);
                    break;

                case NetCommand.FROMSERVER:
                    m_state = State.Disconnecting;
                    break;

                case NetCommand.FROMSERVER_DisconnectEx:
                    m_state = State.Disconnecting;
                    m_disconnectReason = (NetDisconnectReason)packetContent.ReadInt32();
                    break;

                // All four proxy call types are attributed to the host connection id.
                case NetCommand.GENERIC_SendProxyCallType1:
                    m_proxyServer.ProxyMethodCallType1(m_conn.HostConnId, packetContent);
                    break;

                case NetCommand.GENERIC_SendProxyCallType2:
                    m_proxyServer.ProxyMethodCallType2(m_conn.HostConnId, packetContent);
                    break;

                case NetCommand.GENERIC_SendProxyCallType3:
                    m_proxyServer.ProxyMethodCallType3(m_conn.HostConnId, packetContent);
                    break;

                case NetCommand.GENERIC_SendProxyCallType4:
                    m_proxyServer.ProxyMethodCallType4(m_conn.HostConnId, packetContent);
                    break;
            }
        }

        private void DoClassDefUpdate(BeltaRo.Container.FixedSerializedArray packetContent)
        {
            // A class definition update carries a priority and then a class id ahead of the state
            // data, read in that order.
            int priority = packetContent.ReadInt32();
            int classId = packetContent.ReadInt32();
            m_classMgr.UpdateState(priority, packetContent, classId);
        }

        private void DoObjectNew(BeltaRo.Container.FixedSerializedArray packetContent)
        {
            // New objects and updates carry the object id first; the object manager reads the rest
            // of the packet.
            int objectId = packetContent.ReadInt32();
            m_objectMgr.NewObject(packetContent, objectId);
        }
        
        private void DoObjectUpdate(BeltaRo.Container.FixedSerializedArray packetContent)
        {
            int objectId = packetContent.ReadInt32();
            m_objectMgr.UpdateObject(packetContent, objectId);
        }

        private void DoObjectRemove(BeltaRo.Container.FixedSerializedArray packetContent)
        {
            int objectId = packetContent.ReadInt32();
            m_objectMgr.RemoveObject(objectId);
        }
    }
}
