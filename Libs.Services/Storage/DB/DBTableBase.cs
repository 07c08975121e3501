using System;
using Libs.Util.DebugEx;
using Libs.Services.Storage.DB;
using Libs.Util;

//
// PURPOSE:
// Base class for DB table class. Deals with saving / restoring to/from structures and defaults.
//
namespace Libs.Services.Storage.DB
{
	//
	//
	//
	// The actual structure that we use for a single data
	//
	//
	//
	public abstract class DBTableBase : IDBTable
	{
		/// <summary>
		/// While true, change notifications are suppressed; EndUpdate clears it and then sends one
		/// notification.
		/// </summary>
		private bool m_bInUpdate;
		private int m_id;
		private event DPersistentContentChanged OnChangedEvent;

		// Set to default
		protected abstract void OnSetToDefault();

		// Serialize
		protected abstract void OnSerialize(IWriter writer, out int rVersion);

		// Deserialize
		protected abstract void OnDeserialize(IReader reader, int version);

		//
		// Construct
		//
		public DBTableBase(int dataId)
		{
			m_id = dataId;
		}

		//
		// DataId
		//
		public int Id
		{
			get
			{
				return m_id;
			}
		}

		//
		// Content Changed
		//
		public event DPersistentContentChanged OnChanged
		{
			add
			{
				OnChangedEvent += value;
			}
			remove
			{
				OnChangedEvent -= value;
			}
		}

		/// <summary>
		/// -1 means no stated maximum; DBTableMgr then reserves a default size.
		/// </summary>
		public virtual int MaxCapacity { get { return -1; } }

		/// <summary>
		/// Default reports always dirty and ignores writes.
		/// </summary>
		public virtual bool IsDirty { get { return true; } set { } }

		//------------------------------------------------//
		//
		// Begin update
		//
		public void BeginUpdate()
		{
			m_bInUpdate = true;
		}

		//
		// End update
		//
		public void EndUpdate()
		{
			m_bInUpdate = false;
			SendOnChanged();
		}

		//
		// Default settings
		//
		public void SetToDefault()
		{
			// Notifies after resetting, unless inside BeginUpdate/EndUpdate.
			OnSetToDefault();
			SendOnChanged();
		}

		//
		// Serialize
		//
		public void Serialize(IWriter writer, out int rVersion)
		{
			OnSerialize(writer, out rVersion);
		}


		//
		// Deserialize
		//
		public void Deserialize(IReader reader, int version)
		{
			OnDeserialize(reader, version);
		}

		public virtual void Link(IDBTableMgr mgr)
		{
		}

		protected bool InUpdate
		{
			get { return m_bInUpdate; }
		}

		//-----------------------------------------//
		//
		// Notify Changed
		//
		protected void SendOnChanged()
		{
			// Handler exceptions are logged and swallowed so a failing listener cannot break a
			// reset or a load.
			if (!m_bInUpdate && OnChangedEvent != null)
			{
				try
				{
					OnChangedEvent();
				}
				catch (Exception e)
				{
					ExceptionLog.Add(LogEntryType.InterestingException, e);
				}
			}
		}

	}
}
