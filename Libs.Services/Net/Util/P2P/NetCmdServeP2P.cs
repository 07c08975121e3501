/*
 * Hosts a peer-to-peer session as an active object driven by Update ticks. It pushes a
 * session-creation command and takes the resulting NetworkSession in OnCreateSession. It then
 * allocates the IServer, hands the session to VirtualNetClient and joins the local player as a
 * connection. While serving, it updates the net each tick until ServerTTL seconds have passed and
 * then closes itself as successful; any failure closes it as unsuccessful.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;

using Libs.Util.DebugEx;
using Libs.Util.Threading.ActiveObjects;
using Libs.Services.Framework;
using Libs.Services.Net.Shadow;
using Libs.Services.Net.Util.Commands;


namespace Libs.Services.Net.Util.P2P
{
	internal class NetCmdServeP2P : ActiveStackObject, IVirtualNetClientCallback
	{
		/// <summary>
		/// CreateServerWait, Closed and Disposed have no case in Update, so ticks in those states
		/// do nothing.
		/// </summary>
		private enum State
		{
			CreateServerInit,
			CreateServerWait,
			LaunchServer,
			Server,
			ShutdownServer,

			Fail,
			Closed,
			Disposed,
		}

		IServiceConfigP2P								m_config;

		HostNetConfig									m_hostNetConfig;
		State											m_state;

		// By Create Session
		NetworkSession									m_session;
		PlayerIndex										m_playerIndex;

		// by Server
		VirtualNetClient								m_net = new VirtualNetClient();
		DateTime										m_serverTimestamp;

		public NetCmdServeP2P(IServiceConfigP2P config, HostNetConfig hostNetConfig, PlayerIndex playerIndex)
		{
			m_net.Configure(hostNetConfig.ShadowRegistry, hostNetConfig.Factory, hostNetConfig.ProxyRegistry);

			m_config = config;
			m_hostNetConfig = hostNetConfig;
			m_playerIndex = playerIndex;
			m_state = State.CreateServerInit;
		}

		#region Active Object Implementation

		protected override void Update(IActiveObjectStack stack)
		{
			switch (m_state)
			{
				case State.CreateServerInit:
					DoCreateServerInit(stack);
					break;
				case State.LaunchServer:
					DoLaunchServer();
					break;
				case State.Server:
					DoServer();
					break;
				case State.ShutdownServer:
					stack.Close(this, true);
					m_state = State.Closed;
					break;

				case State.Fail:
					stack.Close(this, false);
					m_state = State.Closed;
					break;
			}
		}

		/// <summary>
		/// State is set to Disposed first, so a late OnCreateSession or OnForceDisconnect finds a
		/// non-matching state and changes nothing.
		/// </summary>
		public override void Dispose()
		{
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

		#endregion

		private void DoCreateServerInit(IActiveObjectStack stack)
		{
			// Leaving CreateServerInit before pushing keeps later ticks from pushing a second
			// create command.
			m_state = State.CreateServerWait;

			NetSessionConfig netConfig = new NetSessionConfig(m_config.MaxPlayers, m_playerIndex, NetworkSessionType.PlayerMatch, true);
			NetCmdCreateSession cmd = new NetCmdCreateSession(netConfig, m_hostNetConfig.SessionProperties, null);
			stack.Push(cmd, OnCreateSession);
		}

		private void OnCreateSession(AOResult result)
		{
			if (m_state == State.CreateServerWait)
			{
				if (result.Status == AOCompletionStatus.OK && result.Result != null)
				{
					m_state = State.LaunchServer;
					m_session = result.Result as NetworkSession;
				}
				else
				{
					m_state = State.Fail;
					m_session = null;
				}
			}
		}

		// using incomingData, setup the server class and attach the session to it
		private void DoLaunchServer()
		{
			IServer server = m_hostNetConfig.AllocServer();
			if (server != null)
			{
				m_state = State.Server;
				// The session now belongs to m_net. Clearing the field keeps Dispose here from
				// disposing it as well.
				m_net.SetSession(m_session);
				m_session = null;

				m_net.StartServer(null, server);

				// Add self as controller (almost as a bot client)
				m_net.NewConnection(m_playerIndex, this);

				m_serverTimestamp = DateTime.UtcNow;
			}
			else
			{
				m_state = State.Fail;
			}
		}

		// Update the server to send it's updates to the clients
		private void DoServer()
		{
			m_net.Update();

			// The TTL runs from launch. With ServerTTL 600, the first tick 600 or more seconds
			// after launch moves to ShutdownServer.
			if ((DateTime.UtcNow - m_serverTimestamp).TotalSeconds >= m_config.ServerTTL)
			{
				m_state = State.ShutdownServer;
			}
		}

		#region IVirtualNetClientCallback Members

		public void OnConnectionReady(byte connId, object obj)
		{
		}

		public void OnForceDisconnect(NetDisconnectReason reason)
		{
			// Only a running server turns a forced disconnect into Fail, which the next tick
			// closes as unsuccessful.
			if (m_state == State.Server)
			{
				m_state = State.Fail;
			}
		}

		#endregion
	}
}
