/*
 * Bridges an XNA NetworkSession to IVirtualSessionNotificationMgr. The constructor subscribes to
 * the session's join, leave and end events. Each NetworkGamer is wrapped once in an
 * XNAGamerWrapper, cached in a dictionary for lookup and in a list for index order, and the
 * matching virtual event is raised with that wrapper.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework.Net;


namespace Libs.Services.Net.Adapter.Xna
{
	public class XNANotificationMgr : IVirtualSessionNotificationMgr
	{
		NetworkSession									m_networkSession;

		Dictionary<NetworkGamer, IVirtualGamer>			m_dict = new Dictionary<NetworkGamer, IVirtualGamer>();
		List<IVirtualGamer>								m_gamers = new List<IVirtualGamer>();

		public XNANotificationMgr(NetworkSession networkSession)
		{
			m_networkSession = networkSession;

			// register notifications
			m_networkSession.GamerJoined +=
				new EventHandler<GamerJoinedEventArgs>(this.OnGamerJoined);
			m_networkSession.GamerLeft +=
				new EventHandler<GamerLeftEventArgs>(this.OnGamerLeft);
			m_networkSession.SessionEnded +=
				new EventHandler<NetworkSessionEndedEventArgs>(this.OnSessionEnded);
		}

		/// <summary>
		/// Returns the cached wrapper or creates and records one, so repeated events for the same
		/// gamer share one IVirtualGamer.
		/// </summary>
		private IVirtualGamer GetGamer(NetworkGamer gamer)
		{
			if (m_dict.ContainsKey(gamer))
			{
				return m_dict[gamer];
			}
			else
			{
				IVirtualGamer wrapper = new XNAGamerWrapper(gamer);
				m_dict[gamer] = wrapper;
				m_gamers.Add(wrapper);
				return wrapper;
			}
		}

		public event DVirtualGamerJoined GamerJoined;
		public event DVirtualGamerLeft GamerLeft;
		public event DVirtualGamerOnSessionEnded SessionEnded;

		#region IVirtualSessionNotificationMgr Members

		public bool IsServer
		{
			get { return m_networkSession.IsHost; }
		}

		public int GamerCount
		{
			get { return m_gamers.Count; }
		}

		public IVirtualGamer GetGamer(int idx)
		{
			return m_gamers[idx];
		}

		/// <summary>
		/// Linear scan in first-seen order; returns the first wrapper with that id, or null.
		/// </summary>
		public IVirtualGamer FindGamer(byte connId)
		{
			for (int i = 0; i < m_gamers.Count; ++i)
			{
				var gamer = m_gamers[i];
				if (gamer.ConnId == connId)
				{
					return gamer;
				}
			}

			return null;
		}

		#endregion

		void OnGamerJoined(object sender, GamerJoinedEventArgs e)
		{
			IVirtualGamer gamer = GetGamer(e.Gamer);
			if (GamerJoined != null)
			{
				GamerJoined(gamer);
			}
		}

		void OnGamerLeft(object sender, GamerLeftEventArgs e)
		{
			// Handlers run before the wrapper is dropped, so they can still find it. A leave for a
			// gamer not seen before creates a wrapper only to remove it.
			IVirtualGamer gamer = GetGamer(e.Gamer);
			if (GamerLeft != null)
			{
				GamerLeft(gamer);
			}

			m_dict.Remove(e.Gamer);
			m_gamers.Remove(gamer);
		}

		void OnSessionEnded(object sender, NetworkSessionEndedEventArgs e)
		{
			if (SessionEnded != null)
			{
				SessionEnded();
			}
		}
	}
}
