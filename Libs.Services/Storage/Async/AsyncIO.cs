/*
 * Static entry point for queued file I/O. Load and Save wrap their arguments in commands, push
 * them on AsyncIOQueue and return the command as a status handle to poll. Device, container and
 * pending checks forward to the same queue.
 */
namespace Libs.Services.Storage.Async
{
	public class AsyncIO
	{
		public static IAsyncStatusLoad Load(string strFileName)
		{
			return Load(strFileName, null);
		}

		public static IAsyncStatusLoad Load(string strFileName, object tag)
		{
			CmdLoad cmd = new CmdLoad(strFileName, tag);
			AsyncIOQueue.Push(cmd);
			return cmd;
		}

		public static IAsyncStatusSave Save(string strFileName, byte[] content, int cbContent, bool bSecure)
		{
			return Save(strFileName, content, cbContent, bSecure, null);
		}

		public static IAsyncStatusSave Save(string strFileName, byte[] content, int cbContent, bool bSecure, object tag)
		{
			CmdSave cmd = new CmdSave(strFileName, content, cbContent, bSecure, tag);
			AsyncIOQueue.Push(cmd);
			return cmd;
		}

		public static void Cancel(IAsyncStatusIO cmd)
		{
			// The as cast turns the status handle back into the queued Cmd.
			AsyncIOQueue.Remove(cmd as Cmd);
		}

		public static Microsoft.Xna.Framework.Storage.StorageDevice StorageDevice
		{
			get { return AsyncIOQueue.StorageDevice; }
			set { AsyncIOQueue.StorageDevice = value; }
		}

		public static string StorageContainer
		{
			get { return AsyncIOQueue.StorageContainer; }
			set { AsyncIOQueue.StorageContainer = value; }
		}

		/// <summary>
		/// Reflects only the queue head: Loading for a CmdLoad, Saving for a CmdSave, and Idle when
		/// the queue is empty or holds another command type.
		/// </summary>
		public static StorageState GetStorageState()
		{
			StorageState currentState = StorageState.Idle;
			var nextCmd = AsyncIOQueue.Peek();
			if (nextCmd != null)
			{
				if (nextCmd is CmdLoad)
				{
					currentState = StorageState.Loading;
				}
				else if (nextCmd is CmdSave)
				{
					currentState = StorageState.Saving;
				}
			}

			return currentState;
		}

		public static bool IsPending(StorageState state)
		{
			return AsyncIOQueue.IsPending(state);
		}
	}
}
