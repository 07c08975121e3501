namespace Libs.Services.Net.Shadow.Server
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using BeltaRo.Container;
    using Libs.Services.Net.Exception;
    using Libs.Services.Net.Shadow.Shared;
    using Libs.Util.DebugEx;

    #endregion

    /// <summary>
    /// Object yg menangani pengelolaan shadow.
    /// </summary>
    class ShadowManagerServer : IShadowObjectMgr
	{
        #region Nested Types

        /// <summary>
        /// Shadow manager state.
        /// </summary>
    public enum State {
      /// <summary>
      /// Client has not connected.
      /// </summary>
     Disconnected,

      /// <summary>
      /// Client has connected.
      /// </summary>
     Connected,

      /// <summary>
      /// Send a hash class identifying request to the client.
      /// </summary>
     RequestClassList,

      /// <summary>
      /// Validate the client request.
      /// </summary>
     ValidateClassList,

      /// <summary>
      /// Send a hash class identifying response to the client.
      /// </summary>
     Sync,

      /// <summary>
      /// Everything has been completed. The client is asking for data to be pushed.
      /// </summary>
     AwaitingCommands,

      /// <summary>
      /// Client has disconnected, create a timeout delay.
      /// </summary>
     DisconnectedTimeoutDelay,

      /// <summary>
      /// Force disconnect now.
      /// </summary>
     ForceDisconnectNow,

      /// <summary>
      /// Force disconnect has completed.
      /// </summary>
     ForceDisconnectCompleted
    };

        #endregion

        #region Static Attributes

        /// <summary>
        /// Ticks to wait before forcing a disconnect.
        /// </summary>
		const int DISCONNECT_TIMEOUT_TICKS = 120;

        #endregion

        #region Private Attributes

		
		/// <summary>
		/// Temporary storage for network packet data to be sent.
		/// </summary>
		FixedSerializedArray m_outgoingPacketArray = new FixedSerializedArray(1024 * 40);

        /// <summary>
        /// Encoder for network command data.
        /// </summary>
        ServerCmdWriter m_cmdWriter;

		/// <summary>
		/// Shadow data for the previous state.
		/// </summary>
		ShadowState m_previousShadowState = new ShadowState();

		/// <summary>
		/// Shadow data for a clean state.
		/// </summary>
		ShadowState m_cleanShadowState = new ShadowState();

        /// <summary>
        /// Pengelola objek shadow.
        /// </summary>
		ShadowObjectManager m_objectMgr;

        /// <summary>
        /// Handler for the shadow proxy.
        /// </summary>
		ShadowProxyServer m_proxyServer;

        /// <summary>
        /// Objek pengirim pesan pada network assembly.
        /// </summary>
        IVirtualServerNotifications m_serverNotifications;

        /// <summary>
        /// Daftar client connection yg aktif.
        /// Kunci adalah connection Id.
        /// </summary>
		Dictionary<byte, ShadowManagerServerRecord> m_connections = new Dictionary<byte,ShadowManagerServerRecord>();

        /// <summary>
        /// Model Version to be used when creating a new connection entry.
        /// </summary>
        int m_modelVersion;

        #endregion

        #region Properties

        /// <summary>
        /// Jumlah client yg sudah lengkap konneksinya.
        /// </summary>
        public int FullyConnectedPlayerCount
        {
            get { return CountFullyConnectedClients(); }
        }

        #endregion
        
        #region Constructor

        /// <summary>
        /// Constructor objek.
        /// </summary>
        public ShadowManagerServer(IShadowRegistry registry, IShadowProxyRegistry proxyRegistry, 
            IVirtualServerNotifications serverNotifications,
            IShadowable rootObject, int modelVersion)
		{
            m_serverNotifications = serverNotifications;
			m_objectMgr = new ShadowObjectManager(registry, rootObject);
            m_previousShadowState.ClassState = new ShadowClassManagerState(registry);
            m_previousShadowState.ObjectState = new ShadowObjectManagerState();
			m_cleanShadowState.ClassState = new ShadowClassManagerState(registry);
			m_cleanShadowState.ObjectState = new ShadowObjectManagerState();
			m_proxyServer = new ShadowProxyServer(proxyRegistry, m_objectMgr);
			m_cmdWriter = new ServerCmdWriter();
            m_modelVersion = modelVersion;
		}

        #endregion

        #region Public Methods

        /// <summary>
        /// Client has connected.
        /// </summary>
        /// <param name="gamer">Player yg sedang melakukan koneksi.</param>
        public void OnConnect(IVirtualGamer gamer)
        {
            // A reconnecting gamer with the same id replaces the old record and starts the
            // handshake again.
            m_connections[gamer.ConnId] = new ShadowManagerServerRecord(gamer);
        }

        /// <summary>
        /// Client has disconnected.
        /// </summary>
        /// <param name="gamer">Player yg sedang melakukan koneksi.</param>
        public void OnDisconnect(IVirtualGamer gamer)
        {
            m_connections.Remove(gamer.ConnId);
        }

        /// <summary>
        /// Retrieve the shadow object from a given object.
        /// </summary>
		/// <param name="obj">Object to get its tag.</param>
        /// <returns>The shadow object.</returns>
        public ShadowTag GetShadowTag(IShadowable obj)
        {
			return m_objectMgr.GetShadowTag(obj);
		}

        /// <summary>
        /// Update all connections.
        /// </summary>
        /// <param name="server">Object to interact with network assembly</param>
        /// <param name="shadowProxy">Object to send method call to shadow target object.</param>
        /// <remarks>
        /// Prekondisi : connection sudah ditambahkan dengan method ini sebanyak total jumlah pemain.
        /// 
        /// Method ini melakukan job sebagai berikut :
        /// - Pengecekan terjadinya error timeout koneksi.
        /// - Update shadow object.
        /// - Update state.
        /// - Proses pendaftaran client baru.
        /// - Proses sinkronisasi data shadow class.
        /// - Proses pendaftaran client keluar.
        /// </remarks>
        public void Update(
            IVirtualConnection server,
            ShadowProxy shadowProxy)
        {
            // Order matters. Handshake states advance first, then the object state is refreshed,
            // then diffs are sent against it.
            foreach (ShadowManagerServerRecord conn in m_connections.Values)
            {
                ServeConnection(server, conn);
            }
            UpdateShadows();
            UpdateClients(server, shadowProxy);
        }

        /// <summary>
        /// Handle a command from a client.  Must be connected already.
        /// </summary>
        /// <param name="server">Object to interact with network assembly</param>
        /// <param name="senderConnId">Sender yg terhubung dengan koneksi tersebut.</param>
        /// <param name="cmd">Command from sender.</param>
        /// <param name="packetContent">Data yg akan dibaca.</param>
        public void ProcessCommand(IVirtualConnection server, byte senderConnId,
            NetCommand cmd, FixedSerializedArray packetContent)
        {
            // Commands from unknown connections are dropped silently.
            if ( !m_connections.ContainsKey(senderConnId) )
                return;

            ShadowManagerServerRecord conn = m_connections[senderConnId];
            // One writer is shared by every send path, so each path brackets its own message with
            // Begin and End.
            m_cmdWriter.Begin(NetCommandTarget.CLIENT);

            switch (conn.State)
            {
                case State.ValidateClassList:
                    DoValidateClassList(conn, cmd, packetContent);
                    break;

                case State.AwaitingCommands:
                    DecodeNetCommand(server, conn, cmd, packetContent);
                    break;

                default:
                    // Outside validation and normal operation, the rest of the packet is discarded
                    // unread.
                    packetContent.Clear();
                    break;
            }

            m_cmdWriter.End();
            if (m_cmdWriter.ContainsMessage)
                server.SendData(m_cmdWriter.Content, VirtualSendDataOptions.ReliableInOrder, conn.Gamer.ConnId);
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// Update the shadow manager.
        /// </summary>
        /// <remarks>
        /// - Note that when its asking the client for commands that require an updated shadow
        ///   model then those commands will be targeted at the clients but they will likely not
        ///   contain the required model changes.  So it might be best to stop here if there are
        ///   any connections with pending sync requests.
        /// </remarks>
        private void UpdateShadows()
        {
            m_objectMgr.Update();
        }

        /// <summary>
        /// Update all clients connected to the shadow manager.
        /// </summary>
        /// <param name="server">Object to interact with network assembly</param>
        /// <param name="shadowProxy">Object to send method call to shadow target object.</param>
        private void UpdateClients(IVirtualConnection server,
            ShadowProxy shadowProxy)
        {
            ShadowState curShadowState = m_objectMgr.State;

            // Send diffs to all current clients
            m_cmdWriter.Begin(NetCommandTarget.CLIENT);
            m_previousShadowState.StateDiff(curShadowState, m_cmdWriter);
            m_cmdWriter.SendSpecial(shadowProxy);
            m_cmdWriter.End();

            if (m_cmdWriter.ContainsMessage)
            {
                int totalConnected = CountFullyConnectedClients();
                // If every connection is fully synced, one broadcast is sent. Otherwise only
                // synced connections get the diff, because clients still in the handshake do not
                // hold the previous state it applies to.
                if (totalConnected > 0 && totalConnected == m_connections.Count)
                {
                    server.SendData(m_cmdWriter.Content, VirtualSendDataOptions.ReliableInOrder);
                }
                else if (totalConnected > 0)
                {
                    foreach (ShadowManagerServerRecord conn in m_connections.Values)
                    {
                        if (conn.State == State.AwaitingCommands)
                        {
                            server.SendDataEx(m_cmdWriter.Content, VirtualSendDataOptions.ReliableInOrder, conn.Gamer.ConnId);
                        }
                    }
                }
            }

            // Send clean states to anyone who requested a sync
            if (HasPendingSyncRequests())
            {
                // Send diffs to all current clients
                m_cmdWriter.Begin(NetCommandTarget.CLIENT);
                // Clients in Sync get a diff from the empty clean state, which amounts to the full
                // current state. This comes after the regular diff, so they never get both in one
                // frame.
                m_cleanShadowState.StateDiff(curShadowState, m_cmdWriter);
                m_cmdWriter.SendSpecial(shadowProxy);
                m_cmdWriter.End();

                if (m_cmdWriter.ContainsMessage)
                {
                    foreach (ShadowManagerServerRecord conn in m_connections.Values)
                    {
                        if (conn.State == State.Sync)
                        {
                            server.SendDataEx(m_cmdWriter.Content, VirtualSendDataOptions.ReliableInOrder, conn.Gamer.ConnId);
                            // From now on this client receives the regular diffs.
                            conn.State = State.AwaitingCommands;
                        }
                    }
                }
            }

            // Update the previous state
            m_previousShadowState.StateCopy(curShadowState);

            // Clear the waiting list of method calls
            shadowProxy.Clear();
        }

        /// <summary>
        /// Count all fully connected clients.
        /// </summary>
        /// <returns>Total number of clients that have completed the connection.</returns>
        private int CountFullyConnectedClients()
        {
            int total = 0;
            foreach (ShadowManagerServerRecord conn in m_connections.Values)
            {
                // Only connections in AwaitingCommands count as fully connected; every handshake
                // and disconnect state is excluded.
                total += (conn.State == State.AwaitingCommands) ? 1 : 0;
            }
            return total;
        }

        /// <summary>
        /// Are there any clients that are pending connection.
        /// </summary>
        /// <returns></returns>
        private bool HasPendingSyncRequests()
        {
            foreach (ShadowManagerServerRecord conn in m_connections.Values)
            {
                if (conn.State == State.Sync)
                    return true;
            }
            return false;
        }

        #endregion

        #region Connection to Client

        /// <summary>
        /// Serve while the client isnt fully connected.
        /// </summary>
        /// <param name="conn">Client to serve.</param>
        private void ServeConnection(IVirtualConnection server, ShadowManagerServerRecord conn)
        {
            m_cmdWriter.Begin(NetCommandTarget.CLIENT);
            switch (conn.State)
            {
                case State.Connected:
                    DoConnected(conn);
                    break;
                                        
                case State.RequestClassList:
                    DoRequestClassList(conn);
                    break;

                case State.Disconnected:
                    // Disconnect is delayed so the disconnect message just queued can reach the
                    // client. The timer resets on entering the delay.
                    conn.TimeoutTicks = 0;
                    conn.State = State.DisconnectedTimeoutDelay;
                    break;

                case State.DisconnectedTimeoutDelay:
                    conn.TimeoutTicks++;
                    // With the limit at 120, the state changes on the 120th Update after entering
                    // the delay, and the socket closes on the Update after that.
                    if (conn.TimeoutTicks >= DISCONNECT_TIMEOUT_TICKS)
                    {
                        conn.State = State.ForceDisconnectNow;
                    }
                    break;

                case State.ForceDisconnectNow:
                    // The state advances before Disconnect so this connection is not disconnected
                    // again on later ticks.
                    conn.State = State.ForceDisconnectCompleted;
                    server.Disconnect(conn.Gamer.ConnId);
                    break;

                default:
                    break;
            }

            m_cmdWriter.End();
            if (m_cmdWriter.ContainsMessage)
                server.SendData(m_cmdWriter.Content, VirtualSendDataOptions.ReliableInOrder, conn.Gamer.ConnId);
        }

        /// <summary>
        /// Client connection was established.
        /// </summary>
        private void DoConnected(ShadowManagerServerRecord conn)
        {
            conn.State = State.RequestClassList;
        }
                
        /// <summary>
        /// Send a request to receive a hash of the class list model.
        /// </summary>
        private void DoRequestClassList(ShadowManagerServerRecord conn)
        {
            // The request goes out at the End of ServeConnection; the client's answer is handled
            // in DoValidateClassList.
            m_cmdWriter.RequestStaticClassDef();
            conn.State = State.ValidateClassList;
        }

        /// <summary>
        /// Validate the module version to confirm that its what we expect it to be.
        /// </summary>
		/// <param name="conn">Connection target yg sedang diproses.</param>
        /// <param name="cmd">Perintah yg akan dieksekusi.</param>
        /// <param name="packetContent">Data murni yg akan diproses.</param>
        private void DoValidateClassList(ShadowManagerServerRecord conn, NetCommand cmd, 
            FixedSerializedArray packetContent)
        {
            if (cmd == NetCommand.FROMCLIENT_SendHello)
            {
                // The hello carries the program version, then the model version. Program version 2
                // with a matching model is required.
                int clientProgramVersion = packetContent.ReadInt32();
                int clientModelVersion = packetContent.ReadInt32();

                if (clientProgramVersion != 2 ||
                    clientModelVersion != m_modelVersion)
                {
                    // Client doesnt support hello, therefore its version1.
                    if (clientProgramVersion == 1)
                    {
                        m_cmdWriter.SendDisconnect();
                        // Notify servers
                        try
                        {
                        // A failing notification is logged so the disconnect still goes ahead.
                        if (m_serverNotifications != null)
                            m_serverNotifications.OnVersion1ClientDisconnect(conn.Gamer.GamerName);
                        }
                        catch (Exception e)
                        {
                            ExceptionLog.Add(LogEntryType.ErrRecover, e, "Disconnect error");
                        }
                    }
                    else
                    {
                        // Client is old version.  Let the user know suitable reason for disconnect.
                        NetDisconnectReason reason = (clientModelVersion < m_modelVersion) ? 
                            NetDisconnectReason.OldClientVersion : NetDisconnectReason.OldServerVersion;
                        m_cmdWriter.SendDisconnectEx(reason);
                    }

                    // The timeout path in ServeConnection then closes the socket.
                    conn.State = State.Disconnected;
                }
            }

            if (cmd == NetCommand.FROMCLIENT_SendStaticClassDefs)
                CmdFROMCLIENT_SendStaticClassDefs(conn, packetContent);
        }
        
        /// <summary>
        /// Decode a command coming in.
        /// </summary>
		/// <param name="conn">Client yg mengirimkan pesan.</param>
        /// <param name="cmd">Perintah yg akan dieksekusi.</param>
        /// <param name="packetContent">Data murni yg akan diproses.</param>
        private void DecodeNetCommand(IVirtualConnection server, ShadowManagerServerRecord conn, 
            NetCommand cmd, FixedSerializedArray packetContent)
        {
            switch (cmd)
            {
                case NetCommand.NOP:
                    break;

				case NetCommand.FROMCLIENT_Sync:
					CmdSync(conn);
					break;

				case NetCommand.GENERIC_SendProxyCallType1:
					m_proxyServer.ProxyMethodCallType1(conn.Gamer.ConnId, packetContent);
					break;

				case NetCommand.GENERIC_SendProxyCallType2:
					m_proxyServer.ProxyMethodCallType2(conn.Gamer.ConnId, packetContent);
					break;

				case NetCommand.GENERIC_SendProxyCallType3:
					m_proxyServer.ProxyMethodCallType3(conn.Gamer.ConnId, packetContent);
					break;

				case NetCommand.GENERIC_SendProxyCallType4:
					m_proxyServer.ProxyMethodCallType4(conn.Gamer.ConnId, packetContent);
					break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Handle the processing client request data.
        /// </summary>
		/// <param name="conn">Client yg sedang dilayani.</param>
        /// <param name="packetContent">Data murni yg akan diproses.</param>
        private void CmdFROMCLIENT_SendStaticClassDefs(ShadowManagerServerRecord conn, FixedSerializedArray packetContent)
        {
            int incomingTotalData = packetContent.ReadInt32();

            // The declared length must be between zero and the packet length; anything else is
            // treated as corruption.
            if (incomingTotalData >= 0 && incomingTotalData <= packetContent.Length)
            {
                int expectedPos = packetContent.Position + incomingTotalData;
                
                // Check is hash are the same
				if ( m_cleanShadowState.ClassState.IsEqualStaticDefs(packetContent, incomingTotalData) )
                {
                    // Welcome carries model version 0, which passes the client's "not negative"
                    // check.
                    m_cmdWriter.SendWelcome(0);
                    // Sync makes the next UpdateClients send this client the full clean state.
                    conn.State = State.Sync;
                }
                else
                {
                    m_cmdWriter.SendDisconnect();
                    conn.State = State.Disconnected;
                }

                // The read position is set to the end of the definitions block however much the
                // comparison consumed. For example, position 8 with length 100 gives 108, capped
                // at the packet length.
                packetContent.Position = (expectedPos <= packetContent.Length ? expectedPos : packetContent.Length);
            }
            else
            {
                // Corruption! - cant recover
                throw new ShadowNetException();
            }
        }


		/// <summary>
		/// Handle a sync request from the client.
		/// </summary>
		/// <param name="conn">Client yg sedang dilayani.</param>
		private void CmdSync(ShadowManagerServerRecord conn)
		{
		}

        #endregion
    }
}
