/*
 * Default proxy dispatcher whose four CallMethod overloads, one per call shape in
 * ShadowProxyServer, all throw NotSupportedException; a proxy class overrides just the shapes its
 * target methods use.
 */
using Libs.Util.Container;

namespace Libs.Services.Net.Shadow
{
	public class ProxyBase : IShadowProxyServerObject
	{

		public virtual void CallMethod(byte connId, IShadowable targetObj, int methodId)
		{
			throw new System.NotSupportedException();
		}
		
		public virtual void CallMethod(byte connId, IShadowable targetObj, int methodId, int param1)
		{
			throw new System.NotSupportedException();
		}
		
		public virtual void CallMethod(byte connId, IShadowable targetObj, int methodId, int param1, int param2)
		{
			throw new System.NotSupportedException();
		}
		
		/// <summary>
		/// Receives the array call shape, where length is the count of valid entries in array.
		/// </summary>
		public virtual void CallMethod(byte connId, IShadowable targetObj, int methodId, IConstArray<int> array, int length)
		{
			throw new System.NotSupportedException();
		}
	}
}
