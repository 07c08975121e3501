using System.Collections.Generic;
using Microsoft.Xna.Framework.Storage; // AsyncIOQueue.StorageDevice
using Libs.Services.Framework;

namespace Libs.Services.Storage.Async
{
	/// <summary>
	/// Process-wide FIFO of storage commands shared with the background AsyncIO service thread;
	/// every access takes g_lock.
	/// </summary>
	internal class AsyncIOQueue
	{
		//
		// Yeah I know, I know... this is ugly!
		// But who would have thought there will be threading and performance issues?
		//

		private static object g_lock = new object();
		private static StorageDevice g_device;
		private static string m_strStorageContainer;
		private static List<Cmd> g_cmdQueue = new List<Cmd>();



		public static StorageDevice StorageDevice
		{
			get { lock (g_lock) return g_device; }
			set
			{
				lock (g_lock)
				{
					g_device = value;
					// Wakes the worker so queued commands can run once a device is set.
					BackgroundServiceThread.ThreadWake(ServiceId.AsyncIO);
				}
			}

		}

		public static string StorageContainer 
		{
			get { lock (g_lock) return m_strStorageContainer; }
			set { lock (g_lock) m_strStorageContainer = value; }
		}

		public static int Count { get { lock (g_lock) return g_cmdQueue.Count; } }



		public static void Push(Cmd cmd)
		{
			lock (g_lock)
			{
				g_cmdQueue.Add(cmd);
				// Waking after adding ensures the worker sees the new command.
				BackgroundServiceThread.ThreadWake(ServiceId.AsyncIO);
			}
		}


		/// <summary>
		/// Returns null when the queue is empty.
		/// </summary>
		public static Cmd Pop()
		{
			lock (g_lock)
			{
				Cmd cmd = null;
				if (g_cmdQueue.Count > 0)
				{
					cmd = g_cmdQueue[0];
					g_cmdQueue.RemoveAt(0);
				}
				return cmd;
			}
		}


		/// <summary>
		/// Same as Pop but leaves the command queued.
		/// </summary>
		public static Cmd Peek()
		{
			lock (g_lock)
			{
				Cmd cmd = null;
				if (g_cmdQueue.Count > 0)
				{
					cmd = g_cmdQueue[0];
				}
				return cmd;
			}
		}

		/// <summary>
		/// Search for a command related to the IOMgr of the state provided
		/// </summary>
		/// <param name="state">The type of command stack to search for Load or Save</param>
		/// <returns>true if a matching command is queued</returns>
		public static bool IsPending(StorageState state)
		{
			lock (g_lock)
			{
				// None matches any queued command.
				if (StorageState.None == state)
				{
					return (g_cmdQueue.Count > 0);
				}

				for (int i = 0; i < g_cmdQueue.Count; i++)
				{
					Cmd cmd = g_cmdQueue[i];

					if (StorageState.Loading == state && cmd is CmdLoad)
					{
						return true;
					}

					if (StorageState.Saving == state && cmd is CmdSave)
					{
						return true;
					}
				}

				return false;
			}
		}

		/// <summary>
		/// Removes only the first occurrence; a command that is not queued is ignored.
		/// </summary>
		public static void Remove(Cmd cmd)
		{
			lock (g_lock)
			{
				int i = g_cmdQueue.IndexOf(cmd);
				if (i >= 0)
				{
					g_cmdQueue.RemoveAt(i);
				}
			}
		}


		public static void DEBUG_DumpQueue()
		{
			lock (g_lock)
			{
			} // lock (g_lock)

		} // DEBUG_DumpQueue()

	}
}
