/*
 * Joins a given available network session, connects to its server through a VirtualNetClient, then
 * runs a P2P data sync with that server, each step advanced by Update or by callbacks. Join and
 * sync are child commands pushed on the stack with result callbacks, while connection readiness
 * and forced disconnects arrive through IVirtualNetClientCallback. The command stays resident, so
 * ResidentUpdate keeps pumping the net client and watching the connection in any state. Fail and
 * CompletedBegin close the command with false or true respectively.
 */
using Libs.Util.Threading.ActiveObjects;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using Libs.Services.Net.Concepts.Facade;
using Libs.Services.Net.Util.Commands;
using Libs.Services.Net.Shadow;
using Libs.Services.Net.Shadow.Client;

namespace Libs.Services.Net.Util.P2P
{
	/// <summary>
	/// Command for joining a network session, connecting to its server and synchronizing P2P data with it
	/// </summary>
	class NetCmdSyncP2P : ActiveStackObject, IVirtualNetClientCallback
	{
		/// <summary>
		/// State
		/// </summary>
		enum State
		{
			JoinServerInit,
			JoinServerWait,
			ConnectServerInit,
			ConnectServerWait,
			SyncWithServerInit,
			SyncWithServer,
			SyncWithServerWait,

			Fail,
			CompletedBegin,
			Closed,
			Disposed
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public NetCmdSyncP2P(IP2PDataRegistry p2pDataRegistry, HostNetConfig hostNetConfig, PlayerIndex playerIndex, AvailableNetworkSession sessionToSyncWith)
		{
			m_p2pDataRegistry = p2pDataRegistry;
			m_hostNetConfig = hostNetConfig;
			m_playerIndex = playerIndex;
			m_sessionToSyncWith = sessionToSyncWith;
			m_state = State.JoinServerInit;

			// Setup
			m_net.Configure(hostNetConfig.ShadowRegistry, hostNetConfig.Factory, hostNetConfig.ProxyRegistry);

			// Keep alive
			IsResident = true;
		}

		protected override void Update(IActiveObjectStack stack)
		{
			switch (m_state)
			{
				case State.JoinServerInit:
					DoJoinServerInit(stack);
					break;
				case State.JoinServerWait:
					// Waiting for join command to complete.. Asynchronous
					break;

				case State.ConnectServerInit:
					DoConnectServerInit();
					break;
				case State.ConnectServerWait:
					// Waiting for connection to server complete.. Asynchronous
					break;

				case State.SyncWithServerInit:
					break;
				case State.SyncWithServer:
					DoSyncWithServer(stack);
					break;
				case State.SyncWithServerWait:
					// Waiting for P2P sync complete.. Asynchronous
					break;

				case State.Fail:
					// State moves to Closed before closing, so later updates match no active case
					// and do nothing.
					m_state = State.Closed;
					stack.Close(this, false);
					break;
				case State.CompletedBegin:
					m_state = State.Closed;
					stack.Close(this, true);
					break;
			}
		}

		protected override void ResidentUpdate(IActiveObjectStack stack)
		{
			// Keep updating network as well
			if (m_net != null)
			{
				// The connection is watched only after OnConnectionReady reported a lobby. If it
				// drops, CloseAll is called for this command with a false result and the state
				// machine is stopped.
				if (m_bIsConnected)
				{
					if (!m_net.IsConnected(m_connId))
					{
						stack.CloseAll((IActiveObject)this, false);
						m_bIsConnected = false;

						m_state = State.Closed;
					}
				}

				// The net client is updated on every resident tick, regardless of m_state.
				m_net.Update();
			}

			base.ResidentUpdate(stack);
		}
		
		public override void Dispose()
		{
			// Marked Disposed first so callbacks arriving afterwards match none of the states they
			// check and are ignored.
			m_state = State.Disposed;
			if (m_net != null)
			{
				m_net.Dispose();
				m_net = null;
			}

			if (m_session != null)
			{
				m_session.Dispose();
				m_session = null;
			}
			
			base.Dispose();
		}

		private void DoJoinServerInit(IActiveObjectStack stack)
		{
			// Set before pushing, because OnJoinResult only acts while in JoinServerWait.
			m_state = State.JoinServerWait;

			// Join session in the queue
			NetCmdJoinSession cmd = new NetCmdJoinSession(m_sessionToSyncWith);
			stack.Push(cmd, OnJoinResult);
		}

		private void OnJoinResult(AOResult result)
		{
			if (m_state == State.JoinServerWait)
			{
				// A successful status that carries no result object still counts as a failure.
				if (result.Status == AOCompletionStatus.OK && result.Result != null)
				{
					m_state = State.ConnectServerInit;

					// Keep session
					m_session = result.Result as NetworkSession;
				}
				else
				{
					// Go to end state
					m_state = State.Fail;

					// Lose session
					m_session = null;
				}
			}
		}

		private void OnSyncP2PDataResult(AOResult result)
		{
			if (m_state == State.SyncWithServerWait)
			{
				if (result.Status == AOCompletionStatus.OK)
				{
					m_state = State.CompletedBegin;
				}
				else
				{
					m_state = State.Fail;
				}
			}
		}

		private void DoConnectServerInit()
		{
			// Ownership of the joined session moves to the net client; clearing m_session keeps
			// Dispose from disposing it twice.
			m_net.SetSession(m_session);
			m_session = null;

			// This object is the callback target, so OnConnectionReady or OnForceDisconnect moves
			// the state on from ConnectServerWait.
			m_net.NewConnection(m_playerIndex, this);

			// Wait for connection to complete
			m_state = State.ConnectServerWait;
		}

		private void DoSyncWithServer(IActiveObjectStack stack)
		{
			m_state = State.SyncWithServerWait;
			// m_lobby is non-null here, since OnConnectionReady only reaches SyncWithServer when a
			// lobby object was supplied.
			stack.Push(new NetCmdSyncP2PData(m_p2pDataRegistry, m_net, m_connId, m_lobby.IsDevServer), OnSyncP2PDataResult);
		}

		public void OnConnectionReady(byte connId, object obj)
		{
			if (m_state == State.ConnectServerWait)
			{
				m_lobby = obj as IGenericLobbyBase;
				m_connId = connId;

				// A connection whose object is not an IGenericLobbyBase is treated as failed.
				m_bIsConnected = (m_lobby != null);
				m_state = m_bIsConnected ? State.SyncWithServer : State.Fail;
			}
		}

		public void OnForceDisconnect(NetDisconnectReason reason)
		{
			// Disconnects are only acted on from connecting onwards; earlier and terminal states
			// ignore them.
			if (m_state == State.ConnectServerWait || m_state == State.SyncWithServer || m_state == State.SyncWithServerWait)
			{
				m_state = State.Fail;
			}
		}

		IP2PDataRegistry m_p2pDataRegistry;
		VirtualNetClient m_net = new VirtualNetClient();
		HostNetConfig m_hostNetConfig;
		AvailableNetworkSession m_sessionToSyncWith;
		State m_state;
		NetworkSession m_session;
		PlayerIndex m_playerIndex;
		bool m_bIsConnected;
		byte m_connId;
		IGenericLobbyBase m_lobby;
	}
}
