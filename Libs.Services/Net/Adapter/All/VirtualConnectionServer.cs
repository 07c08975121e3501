/*
 * Keeps a local list of VirtualGamer connections and delivers packets by appending them to each
 * target's packet stream rather than sending them over a network. NewConnection assigns ids in
 * sequence and raises GamerJoined, and lookups by id scan the list.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;

using BeltaRo.Container;
using Libs.Util.DebugEx;
using Libs.Services.Net.Adapter.Xna;


namespace Libs.Services.Net.Adapter.All
{
	public class VirtualConnectionServer : IVirtualSessionNotificationMgr
	{
		/// <summary>
		/// Next id to hand out. It starts at 0 and is incremented after each connection, so ids run
		/// 0, 1, 2 in creation order.
		/// </summary>
		byte											m_connId;
		bool											m_bIsServer;

		List<VirtualGamer>								m_list = new List<VirtualGamer>();

		public VirtualConnectionServer(bool bIsServer)
		{
			m_bIsServer = bIsServer;
		}
	
		// Returns the new connection
		public VirtualGamer NewConnection()
		{
			// The last argument is true only for the first connection, whose id is 0.
			VirtualGamer con = new VirtualGamer(this, m_connId, 0, m_connId == 0);
			m_list.Add(con);
			m_connId++;

			if (GamerJoined != null)
			{
				GamerJoined(con);
			}

			return con;
		}

		// Send to all connections
		public void SYS_SendPacket(FixedSerializedArray packetContent, VirtualSendDataOptions options, IVirtualGamer sender)
		{
			// Broadcast: every listed connection, the sender included, gets the same bytes and
			// sender reference.
			for (int i = 0; i < m_list.Count; ++i)
			{
				m_list[i].m_packetStream.AddPacket(packetContent.AsBytes, packetContent.Length, sender);
			}
		}

		// Send to specific connection
		public void SYS_SendPacket(FixedSerializedArray packetContent, VirtualSendDataOptions options, byte targetConnId, IVirtualGamer sender)
		{
			VirtualGamer gamer = LocateConnId(targetConnId);

			gamer.m_packetStream.AddPacket(packetContent.AsBytes, packetContent.Length, sender);
		}

		/// <summary>
		/// Linear scan by ConnId; returns null when no connection carries that id.
		/// </summary>
		private VirtualGamer LocateConnId(byte connId)
		{
			for (int i = 0; i < m_list.Count; ++i)
			{
				if (m_list[i].ConnId == connId)
				{
					return m_list[i];
				}
			}

			return null;
		}

		#region IVirtualNotificationMgr Members

		public event DVirtualGamerJoined GamerJoined;
		public event DVirtualGamerLeft GamerLeft;
		public event DVirtualGamerOnSessionEnded SessionEnded;
		
		#endregion

		#region IVirtualSessionNotificationMgr Members

		public bool IsServer
		{
			get { return m_bIsServer; }
		}

		public int GamerCount
		{
			get { return m_list.Count; }
		}

		public IVirtualGamer GetGamer(int idx)
		{
			return m_list[idx];
		}

		public IVirtualGamer FindGamer(byte connId)
		{
			for (int i = 0; i < m_list.Count; ++i)
			{
				var gamer = m_list[i];
				if (gamer.ConnId == connId)
				{
					return gamer;
				}
			}

			return null;
		}

		#endregion
	}
}
