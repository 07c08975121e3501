using System;

using BeltaRo.Container;
using Libs.Util.Container;
using Libs.Services.Net.Shadow.Server;


namespace Libs.Services.Net.Shadow.Shared
{
	class ShadowProxy : IShadowProxy, IShadowEventSystem
	{
		//
		// If you are wondering why we do not construct packets directly on the Channel[ToWrite].Data ...
		//
		// Truth is, we did once but found that it is unsafe if a packet depends on data from other packets.
		// Crossing the network, one packet may successfully arrive at the other end, but a dependency packet is lost.
		// This eventually led to deserialization failure.
		// Solution is to (a) buffer-up packets and transmit using reliable channels, or (b) implement backup & recovery scheme.
		// Since the size of our shadow state data is fairly small, we chose the first solution.
		//

		private NetCommandTarget m_cmdTarget;
		private FixedSerializedArray m_array = new FixedSerializedArray(ShadowSystemConfig.PACKET_BUFFER_SIZE);
		private IShadowObjectMgr m_objectMgr;


		/// <summary>
		/// The buffer always starts with the one-byte target header, so a length above 1 means at
		/// least one call is queued.
		/// </summary>
		public bool HasContent { get { return m_array.Length > SYS_HeaderSize; } }

		/*
		 * This allows stateful Server to do cool stuff like:
		 * foreach (var conn in ServerConns)
		 * {
		 *      shadowProxy.SYS_Content.SendTo(conn);
		 * }
		 */

		public FixedSerializedArray SYS_Content { get { return m_array; } }

		/// <summary>
		/// Must equal the bytes Clear writes, or HasContent misreports.
		/// </summary>
		public int SYS_HeaderSize { get { return 1; /* cmd[1] */ } }


		public ShadowProxy(NetCommandTarget cmdTarget, IShadowObjectMgr objectMgr)
		{
			m_cmdTarget = cmdTarget;
			m_objectMgr = objectMgr;
			Clear();
		}

		/// <summary>
		/// Calls queue up between updates and are flushed as a single reliable, in-order packet, so
		/// a packet cannot arrive without the data it depends on.
		/// </summary>
		public void Update(IVirtualConnection conn)
		{
			if (HasContent)
			{
				// Only a SERVER-target proxy transmits here. The buffer is cleared either way.
				if (m_cmdTarget == NetCommandTarget.SERVER)
				{
					conn.SendData(m_array, VirtualSendDataOptions.ReliableInOrder, conn.HostConnId);
				}
				Clear();
			}
		}
		
		/// <summary>
		/// Every buffer starts with the target byte, so Clear is also the header writer.
		/// </summary>
		public void Clear()
		{
			m_array.Clear();
			// The constructor calls Clear, so the header is present from the start.
			m_array.Write((Byte)m_cmdTarget);
		}


		
		/*---------------------------------------------------------------*/
		/* [Impl: IShadowProxy] */
		/*---------------------------------------------------------------*/

		public void Send(IShadowable obj, Int32 methodId)
		{
			DoSend(NetProxyCallType.Method, obj, methodId);
		}
		
		public void Send(IShadowable obj, Int32 methodId, Int32 param1)
		{
			DoSend(NetProxyCallType.Method, obj, methodId, param1);
		}

		public void Send(IShadowable obj, Int32 methodId, Int32 param1, Int32 param2)
		{
			DoSend(NetProxyCallType.Method, obj, methodId, param1, param2);
		}

		/// <summary>
		/// Only the first length elements of array are sent.
		/// </summary>
		public void Send(IShadowable obj, Int32 methodId, IConstArray<Int32> array, Int32 length)
		{
			DoSend(NetProxyCallType.Method, obj, methodId, array, length);
		}



		/*---------------------------------------------------------------*/
		/* [Impl: IShadowEventSystem] */
		/*---------------------------------------------------------------*/

		public void SendEvent(IShadowable obj, Int32 eventId)
		{
			DoSend(NetProxyCallType.Event, obj, eventId);
		}

		public void SendEvent(IShadowable obj, Int32 eventId, Int32 param1)
		{
			DoSend(NetProxyCallType.Event, obj, eventId, param1);
		}

		public void SendEvent(IShadowable obj, Int32 eventId, Int32 param1, Int32 param2)
		{
			DoSend(NetProxyCallType.Event, obj, eventId, param1, param2);
		}


		private void DoSend(NetProxyCallType callType, IShadowable obj, Int32 methodId)
		{
			ShadowTag tag = GetObjectTag(obj);
			// Each overload writes its own leading value, so the four argument layouts can be told
			// apart. Keep them distinct.
			m_array.Write(1610620736);
			m_array.Write((Byte)callType);
			m_array.Write(tag.ObjectId);
			m_array.Write(methodId);
		}

		private void DoSend(NetProxyCallType callType, IShadowable obj, Int32 methodId, Int32 param1)
		{
			ShadowTag tag = GetObjectTag(obj);
			m_array.Write(1610620737);
			m_array.Write((Byte)callType);
			m_array.Write(tag.ObjectId);
			m_array.Write(methodId);
			m_array.Write(param1);
		}

		private void DoSend(NetProxyCallType callType, IShadowable obj, Int32 methodId, IConstArray<Int32> array, Int32 length)
		{
			ShadowTag tag = GetObjectTag(obj);
			m_array.Write(1610620738);

			m_array.Write((Byte)callType);
			m_array.Write(tag.ObjectId);
			m_array.Write(methodId);

			// The count goes first so the reader knows how many Int32 values follow.
			m_array.Write(length); // Write the array length

			for (int i = 0; i < length; ++i)
			{
				m_array.Write(array[i]);
			}
		}

		private void DoSend(NetProxyCallType callType, IShadowable obj, Int32 methodId, Int32 param1, Int32 param2)
		{
			ShadowTag tag = GetObjectTag(obj);
			m_array.Write(1610620739);

			m_array.Write((Byte)callType);
			m_array.Write(tag.ObjectId);
			m_array.Write(methodId);
			m_array.Write(param1);
			m_array.Write(param2);
		}


		private ShadowTag GetObjectTag(IShadowable obj)
		{
			// Uses the tag cached on the object and asks the object manager only when none is set.
			ShadowTag tag = obj.SYS_Tag;
			if (tag == null)
			{
				tag = m_objectMgr.GetShadowTag(obj);
			}
			return tag;
		}


	} // class ShadowProxy
}
