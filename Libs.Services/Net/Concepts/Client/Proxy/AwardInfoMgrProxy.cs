/*
 * Dispatches a two-argument proxied call onto an award-manager shadow object; ShadowProxyServer
 * reaches this override through ProxyMethodCallType4, and only the award-unlocked method is
 * recognised.
 */
using System;
using Libs.Services.Net.Concepts.Facade;
using Libs.Services.Net.Concepts.Shared;
using Libs.Services.Net.Shadow;
using Libs.Util.Container;

namespace Libs.Services.Net.Concepts.Client.Proxy
{
	public class AwardInfoMgrProxy : ProxyBase
	{
		public override void CallMethod(byte connId, IShadowable targetObj, int methodId, int param1, int param2)
		{
			AwardInfoMgrShadow pTargetObj = (AwardInfoMgrShadow)targetObj;

			switch ((AwardInfoMgrProxyMethodId)methodId)
			{
			case AwardInfoMgrProxyMethodId.SendOnAwardUnlocked:
				// param2 is narrowed to a byte in the default unchecked context, so only its low
				// eight bits reach the target; for example 300 arrives as 44.
				pTargetObj.ProxiedOnAwardUnlocked(param1, (byte)param2);
				break;
			default:
				throw new NotSupportedException();
			}
		}
	}

}
