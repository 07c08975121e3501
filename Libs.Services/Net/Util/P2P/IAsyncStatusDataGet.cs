/*
 * Async status of a P2P data fetch; GetContent returns a byte array and, through cbContent, a
 * length.
 */
using Libs.Services.Framework;

namespace Libs.Services.Net.Util.P2P
{
	public interface IAsyncStatusDataGet : IAsyncStatus
	{
	    byte[] GetContent(out int cbContent);
	}
}
