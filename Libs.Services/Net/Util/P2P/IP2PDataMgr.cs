/*
 * Indexed P2P data items; BeginGet starts an asynchronous fetch of one item by index.
 */
namespace Libs.Services.Net.Util.P2P
{
	public interface IP2PDataMgr
	{
		int Count { get; }
		IAsyncStatusDataGet BeginGet(int idx);
	}
}
