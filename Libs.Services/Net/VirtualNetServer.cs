/*
 * Runs the server side of a session: an IServer is wrapped with a ShadowManagerServer and a
 * ShadowProxy aimed at clients, the gamer list follows join and leave notifications, and updates
 * and incoming commands pass through to the server and shadow manager.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Net;

using Libs.Services.Net.Shadow;
using Libs.Services.Net.Shadow.Server;
using Libs.Services.Net.Shadow.Shared;
using BeltaRo.Container;


namespace Libs.Services.Net
{
	class VirtualNetServer
	{
		private List<IVirtualGamer> m_connections = new List<IVirtualGamer>();
		private IServer m_server;
		private IVirtualSessionNotificationMgr m_notificationMgr;

		private ShadowManagerServer m_shadowMgr;
		private ShadowProxy m_shadowProxy;


		public VirtualNetServer(IVirtualServerNotifications serverNotifications, IVirtualSessionNotificationMgr notificationMgr, IServer server)
		{
			m_server = server;
			m_shadowMgr = new ShadowManagerServer(m_server.GetShadowRegistry(), m_server.GetShadowProxyRegistry(), serverNotifications, m_server.GetShadowRoot(), m_server.GetModelVersion());
			m_shadowProxy = new ShadowProxy(NetCommandTarget.CLIENT, m_shadowMgr);
			// The proxy also serves as the server's event system, so server events land in the
			// same buffer that Update hands to the shadow manager.
			m_server.EnableShadowEventSystem(m_shadowProxy);

			m_notificationMgr = notificationMgr;
			m_notificationMgr.GamerJoined += OnGamerJoined;
			m_notificationMgr.GamerLeft += OnGamerLeft;

			// Gamers present before the subscription above are replayed through OnGamerJoined, so
			// they get the same setup as later joiners.
			for (int i = 0; i < m_notificationMgr.GamerCount; ++i)
			{
				OnGamerJoined(m_notificationMgr.GetGamer(i));
			}
		}


		private void OnGamerJoined(IVirtualGamer gamer)
		{
			m_connections.Add(gamer);
			m_server.OnConnect(gamer);
			m_shadowMgr.OnConnect(gamer);
		}

		private void OnGamerLeft(IVirtualGamer gamer)
		{
			// Teardown runs in reverse order of OnGamerJoined: shadow manager, then server, then
			// the list.
			m_shadowMgr.OnDisconnect(gamer);
			m_server.OnDisconnect(gamer);
			m_connections.Remove(gamer);
		}


		public void StartGame()
		{
			m_server.StartGame();
		}

		public void ContinueGame()
		{
			m_server.ContinueGame();
		}

		public void ContinueToLobby()
		{
			m_server.ContinueToLobby();
		}



		public void Update(IVirtualConnection server)
		{
			m_server.Update(server);
			m_shadowMgr.Update(server, m_shadowProxy);
		}


		public void ProcessCommand(IVirtualConnection server, Byte senderConnId, NetCommand cmd, FixedSerializedArray packetContent)
		{
			m_shadowMgr.ProcessCommand(server, senderConnId, cmd, packetContent);
		}

	}
}
