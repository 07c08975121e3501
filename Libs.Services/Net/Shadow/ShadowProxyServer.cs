/*
 * Decodes incoming proxied method calls and forwards each to the proxy registered for its target's
 * class. Each of the four ProxyMethodCallType methods reads a leading byte, an object reference
 * and a method id, then no argument, one int, an int array, or two ints, and calls the matching
 * CallMethod overload. The object manager resolves the reference and also yields the class
 * reference that selects the proxy from the registry.
 */
using BeltaRo.Container;
using Libs.Util.Container;
using Libs.Services.Net.Exception;

namespace Libs.Services.Net.Shadow
{
	internal class ShadowProxyServer
	{
		//~~~~~~~~~~~~~~~~~~~~~~//
		//
		// VARIABLES
		//
		private IShadowProxyRegistry m_registry;

		private IShadowObjectManager m_objectMgr;

		/// <summary>
		/// Shared buffer for array arguments, created with 256; every array call clears and refills
		/// it, so a proxy should not keep a reference to it past CallMethod.
		/// </summary>
		private DynamicArray<int> m_array1 = new DynamicArray<int>(256);

		//~~~~~~~~~~~~~~~~~~~~~~//
		//
		// METHODS
		//
		public ShadowProxyServer(IShadowProxyRegistry registry,
			IShadowObjectManager objectMgr)
		{
			m_registry = registry;
			m_objectMgr = objectMgr;
		}

		//
		// Proxy method call
		//
		public void ProxyMethodCallType1(byte connId,
			FixedSerializedArray array)
		{
			// The leading byte is skipped, and the fields after it must be read in exactly this
			// order.
			array.ReadByte();
			int objRef = array.ReadInt32();
			int methodId = array.ReadInt32();

			int classRef;
			IShadowable obj = m_objectMgr.GetObject(objRef, out classRef);
			// A call aimed at an unknown object reference is dropped without error, whereas a
			// known object whose class has no proxy throws ShadowException.
			if (obj != null)
			{
				IShadowProxyServerObject proxy = m_registry.GetProxyClassObject(classRef);
				if (proxy != null)
				{
					proxy.CallMethod(connId, obj, methodId);
				}
				else
				{
					throw new ShadowException();
				}
			}
		}
		public void ProxyMethodCallType2(
			byte connId,
			FixedSerializedArray array)
		{
			array.ReadByte();
			int objRef = array.ReadInt32();
			int methodId = array.ReadInt32();
			int param1 = array.ReadInt32();

			int classRef;
			IShadowable obj = m_objectMgr.GetObject(objRef, out classRef);
			if (obj != null)
			{
				IShadowProxyServerObject proxy = m_registry.GetProxyClassObject(classRef);
				if (proxy != null)
				{
					proxy.CallMethod(connId, obj, methodId, param1);
				}
				else
				{
					throw new ShadowException();
				}
			}
		}
		public void ProxyMethodCallType3(
			byte connId,
			FixedSerializedArray array)
		{
			array.ReadByte();
			int objRef = array.ReadInt32();
			int methodId = array.ReadInt32();
			int arrayLength = array.ReadInt32();

			int classRef;
			IShadowable obj = m_objectMgr.GetObject(objRef, out classRef);
			// A length below zero or above the buffer's capacity rejects the call: the array
			// values are not read and nothing is invoked. A length of 3 reads three ints and
			// passes them with length 3.
			if (obj != null &&
				arrayLength >= 0 &&
				arrayLength <= m_array1.Capacity)
			{
				m_array1.Clear();
				for (int iter = 0; iter < arrayLength; iter++)
				{
					m_array1.Add(array.ReadInt32());
				}

				IShadowProxyServerObject proxy = m_registry.GetProxyClassObject(classRef);
				if (proxy != null)
				{
					proxy.CallMethod(connId, obj, methodId, m_array1, arrayLength);
				}
				else
				{
					throw new ShadowException();
				}
			}
		}
		public void ProxyMethodCallType4(
			byte connId,
			FixedSerializedArray array)
		{
			array.ReadByte();
			int objRef = array.ReadInt32();
			int methodId = array.ReadInt32();
			int param1 = array.ReadInt32();
			int param2 = array.ReadInt32();

			int classRef;
			IShadowable obj = m_objectMgr.GetObject(objRef, out classRef);
			if (obj != null)
			{
				IShadowProxyServerObject proxy = m_registry.GetProxyClassObject(classRef);
				if (proxy != null)
				{
					proxy.CallMethod(connId, obj, methodId, param1, param2);
				}
				else
				{
					throw new ShadowException();
				}
			}
		}
	}
}
