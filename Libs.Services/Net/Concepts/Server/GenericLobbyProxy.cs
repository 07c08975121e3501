/*
 * Dispatches remote calls to a GenericLobbyEx<T> by method id and argument count. The one-argument
 * overload handles KickPlayer and the two-argument overload handles SelectSeat. Any other id
 * reaching either overload throws ShadowException.
 */
#pragma warning disable 1573

using Libs.Util;
using Libs.Util.DebugEx;
using Libs.Services.Net.Util.Commands;

using Libs.Services.Net.Exception;
using Libs.Services.Net.Shadow;
using Libs.Services.Net.Concepts.Shared;
using Libs.Services.Net.Concepts.Facade;

namespace Libs.Services.Net.Concepts.Server
{	
	public class GenericLobbyExProxy<T> : ProxyBase
		where T : class, IGenericGame
	{
		public override void CallMethod(byte connId, IShadowable targetObj, int methodId, int param1)
		{
			GenericLobbyEx<T> target = (GenericLobbyEx<T>)targetObj;
			GenericLobbyProxyMethodId mid = (GenericLobbyProxyMethodId)methodId;
			switch (mid)
			{
				case GenericLobbyProxyMethodId.KickPlayer:
					{
						// The int is narrowed to a byte; in an unchecked context only its low 8
						// bits remain, so 257 arrives as 1.
						target.KickPlayer(connId, (byte)param1);
						return;
					}
				default:
					{
						break;
					}
			}
			// Reached only from the default branch, so an id that is valid for the other overload
			// still throws here.
			throw new ShadowException();
		}

		public override void CallMethod(byte connId, IShadowable targetObj, int methodId, int param1, int param2)
		{
			GenericLobbyEx<T> target = (GenericLobbyEx<T>)targetObj;
			GenericLobbyProxyMethodId mid = (GenericLobbyProxyMethodId)methodId;
			switch (mid)
			{
				case GenericLobbyProxyMethodId.SelectSeat:
					{
						target.SelectSeat(connId, (byte)param1, param2);
						return;
					}
				default:
					{
						break;
					}
			}
			throw new ShadowException();
		}
	}
}
