/*
 * Async status types for file I/O. Each carries a file name; loads add the loaded bytes, and saves
 * add nothing.
 */
using Libs.Services.Framework;

namespace Libs.Services.Storage.Async
{
	public interface IAsyncStatusIO : IAsyncStatus
	{
		string FileName { get; }
	}

	public interface IAsyncStatusLoad : IAsyncStatusIO
	{
		byte[] Content { get; }
	}

	public interface IAsyncStatusSave : IAsyncStatusIO
	{
	}
}
