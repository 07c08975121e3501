/*
 * Base for commands that report progress through IAsyncStatus. Status and tag are read and written
 * under one lock object. A subclass marks itself ready with CmdReady, and each ExecuteNow call
 * increments a run counter that callers read through ExecuteCount.
 */
namespace Libs.Services.Framework
{
	abstract class CmdBase : IAsyncStatus
	{
		protected object m_sharedTag;

		protected object m_lock = new object();
		AsyncStatus m_sharedStatus;

		bool m_bIsReady;
		int m_executeCount;

		public CmdBase(object tag)
		{
			m_sharedTag = tag;
		}


		public int ExecuteCount { get { return m_executeCount; } }

		protected void CmdReady()
		{
			m_bIsReady = true;
			// The barrier stops the ready flag write from being reordered with writes that follow
			// it on this thread.
			System.Threading.Thread.MemoryBarrier();
		}

		protected virtual void ExecuteNow()
		{
			// Overrides must call this base method, or ExecuteCount stays unchanged.
			m_executeCount++;
		}

		#region IAsyncStatus Members

		public bool IsCompleted
		{
			get
			{
				lock (m_lock)
				{
					// True for both Completed and Failed, so it means finished, not succeeded.
					return m_sharedStatus == AsyncStatus.Completed || m_sharedStatus == AsyncStatus.Failed;
				}
			}
		}

		public AsyncStatus Status
		{
			get
			{
				AsyncStatus t;
				lock (m_lock)
					t = m_sharedStatus;
				return t;
			}

			set
			{
				lock (m_lock)
				{
					m_sharedStatus = value;
					if (value == AsyncStatus.Completed || value == AsyncStatus.Failed)
						System.Threading.Thread.MemoryBarrier();
				}
			}
		}


		public object Tag
		{
			get
			{
				object t;
				lock (m_lock)
					t = m_sharedTag;
				return t;
			}
		}

        #endregion
    }
}
