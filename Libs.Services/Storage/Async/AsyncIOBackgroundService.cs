using System;
using Microsoft.Xna.Framework.Storage;

using Libs.Services.Storage.Async;
using Libs.Services.Framework;
using Libs.Util.DebugEx;

namespace Libs.Services.Storage.Async
{
	/// <summary>
	/// Runs the head of the storage queue on each Update. A command stays queued until it finishes,
	/// fails or runs out of retries.
	/// </summary>
	public class AsyncIOBackgroundService : IBackgroundService, IDisposable
	{
		private const int RETRY_COUNT = 3;
		
		// Delay between retries (in ms)
		private const int RETRY_DELAY = 200;

		public AsyncIOBackgroundService()
		{
		}

		#region IDisposable Members

		public void Dispose()
		{
		}

		#endregion

		#region IBackgroundService Members

		public void Init(object config)
		{
			// nothing needs to be done here
		}

		private bool m_bIsSleeping;

		public void Update(IBackgroundServiceControl control)
		{
			// Peek leaves the command in the queue, so a retry picks up the same one.
			Cmd cmd = AsyncIOQueue.Peek();
			if (cmd == null)
				return;

			// Get storage object
			StorageDevice storageDevice = AsyncIOQueue.StorageDevice;
			if (storageDevice != null && storageDevice.IsConnected)
			{
				m_bIsSleeping = false;
				try
				{
					// modify storage
					cmd.Execute(storageDevice);

					AsyncStatus cmdStatus = cmd.Status;
					if (cmdStatus == AsyncStatus.Failing)
					{
						// A failing command is final only while the device is still connected. If
						// the device is gone, the failure becomes a retry.
						if (storageDevice.IsConnected)
						{
							cmd.Status = AsyncStatus.Failed;
						}
						else
						{
							cmd.Status = AsyncStatus.Retrying;
						}

						// reread status
						cmdStatus = cmd.Status;
					}

					if (cmdStatus == AsyncStatus.Retrying)
					{
						// The command stays queued and runs again after RETRY_DELAY until
						// ExecuteCount reaches RETRY_COUNT.
						if (cmd.ExecuteCount < RETRY_COUNT)
						{
							control.Wait(RETRY_DELAY);
						}
						else
						{
							cmd.Status = AsyncStatus.Failed;
							AsyncIOQueue.Remove(cmd);
						}
					}
					else
					{
						AsyncIOQueue.Remove(cmd);
					}
				}
				catch (Exception ex)
				{
					// bail out in case of an exception
					ExceptionLog.Add(
						LogEntryType.Error, ex,
						string.Format(
							"ASyncIO> ERROR: A exception was thrown inside the cmd: {0}.",
							DEBUG_GetCmdString(cmd)
						)
					);

					// An exception fails the command and removes it, so one command cannot block
					// the queue.
					cmd.Status = AsyncStatus.Failed;
					AsyncIOQueue.Remove(cmd);
				}

				// Service new incoming requests (if any)
				cmd = AsyncIOQueue.Peek();
			}
			else
			{
				AsyncIOQueue.DEBUG_DumpQueue();

				// device is not connected, check back later
				m_bIsSleeping = true;
				{
					cmd = null;
				}
				// With no connected device nothing is removed. The service waits RETRY_DELAY and
				// checks again.
				control.Wait(RETRY_DELAY);
			}
			// resume operation in case of a delayed stop (happens on exit)
			if (control.State == BackgroundServiceState.Suspended && AsyncIOQueue.Peek() != null)
			{
				control.ContinueRunning();
			}

		}

		private string DEBUG_GetCmdString(Cmd cmd)
		{
			if (cmd is CmdLoad)
				return string.Format("CMD \"{1}. load: {0}\"", cmd.FileName, cmd.Tag);
			else
				return string.Format("CMD \"{1}. save: {0}\"", cmd.FileName, cmd.Tag);
		}
		
		#endregion
	}
}
