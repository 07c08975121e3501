/*
 * Presents an XNA NetworkGamer as an IVirtualGamer, and most members pass straight through to the
 * wrapped gamer. The connection id is fixed when the wrapper is built. It comes from a HostGamer
 * object held in the gamer's Tag when there is one, and otherwise from the gamer's own Id.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;

using BeltaRo.Container;
using Libs.Services.Net.Adapter.All;
using Libs.Util.DebugEx;


namespace Libs.Services.Net.Adapter.Xna
{
	public class XNAGamerWrapper : IVirtualGamer
	{
		NetworkGamer						m_net;
		byte								m_connId;

		/// <summary>
		/// When a gamer's Tag holds one of these, the id it carries is used in place of the gamer's
		/// Id.
		/// </summary>
		private class HostGamer
		{
			public readonly byte			m_connId;

			public HostGamer(byte connId)
			{
				m_connId = connId;
			}
		}

		public XNAGamerWrapper(NetworkGamer gamer)
		{
			m_net = gamer;
			// The "as" cast gives null both when Tag is empty and when it holds another type, and
			// either case falls back to m_net.Id.
			HostGamer hostGamer = gamer.Tag as HostGamer;

			if (hostGamer == null)
			{
				m_connId = m_net.Id;
			}
			else
			{
				m_connId = hostGamer.m_connId;
			}
		}

		#region IVirtualGamer Members

		public bool IsHost
		{
			get { return m_net.IsHost; }
		}

		public bool IsLocal
		{
			get { return m_net.IsLocal; }
		}

		public bool IsTalking
		{
			get { return m_net.IsTalking; }
		}

		public bool HasVoice
		{
			get { return m_net.HasVoice; }
		}

		public bool IsMutedByLocalUser
		{
			get { return m_net.IsMutedByLocalUser; }
		}

		public bool IsReady
		{
			get { return m_net.IsReady; }
			// for cross-language:
			set { m_net.IsReady = value; }
		}

		public string GamerName
		{
			get { return m_net.Gamertag; }
		}

		/// <summary>
		/// Always reports true for an XNA gamer.
		/// </summary>
		public bool IsDefinative()
		{
			return true;
		}

		public byte ConnId
		{
			get 
			{
				return m_connId;
			}
		}

		/// <summary>
		/// Always null; no profile is looked up for a wrapped gamer.
		/// </summary>
		public GamerProfile GamerProfile
		{
			get { return null; }
		}

		#endregion
	}
}
