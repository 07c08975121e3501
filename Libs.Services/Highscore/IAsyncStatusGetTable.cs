/*
 * Status handle for a whole-table fetch, returning serialized bytes and length.
 */
using Libs.Services.Framework;


namespace Libs.Services.Highscore
{
	public interface IAsyncStatusGetTable : IAsyncStatus
	{
		byte[] GetContent(out int cbContent);
	}
}
