/*
 * Callbacks from the virtual net: connection ready, or forced disconnect with a reason.
 */
using Libs.Services.Net.Shadow;


namespace Libs.Services.Net
{
	public interface IVirtualNetClientCallback
	{
		void OnConnectionReady(byte connId, object obj);
		void OnForceDisconnect(NetDisconnectReason reason);
	}
}
