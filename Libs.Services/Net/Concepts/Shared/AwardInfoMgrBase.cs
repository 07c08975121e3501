/*
 * Holds per-connection award records for shadow replication. Serialize writes the award array and
 * a version number, and Deserialize reads them back. DeserializationComplete then rebuilds the
 * connection-id lookup that every query method reads. Subclasses supply the unlock and upload
 * operations and can raise OnAwardUnlocked through SendOnAwardUnlocked.
 */
using System;
using System.Collections.Generic;
using BeltaRo.Container;

using Libs.Util.DebugEx;
using Libs.Services.Net.Exception;
using Libs.Services.Net.Shadow;

using Libs.Services.Net.Concepts.Facade;

namespace Libs.Services.Net.Concepts.Shared
{
	public abstract class AwardInfoMgrBase : IAwardInfoMgr, IGameState, IShadowable
	{
		protected DynamicArrayEx<IAwardInfo> m_awardInfo;
		private object m_tag;
		private DOnAwardUnlocked m_onAwardUnlocked;
		private ShadowTag m_shadowTag;

		public abstract void SYS_UnlockAward(int awardId);
		public abstract void SYS_UploadAward(int awardId);
		public abstract void SYS_UploadCompleted();
		/// <summary>
		/// This base class fills the lookup only in DeserializationComplete. Until that runs, or a
		/// subclass fills it, queries return null, Unknown or false.
		/// </summary>
		protected Dictionary<byte, IAwardInfo> m_dict = new Dictionary<byte, IAwardInfo>();

		/// <summary>
		/// Unlike the parameterless constructor, this one skips SetToDefaults.
		/// </summary>
		public AwardInfoMgrBase(ShadowConstructorOnly v)
		{
			// Capacity 16; the second argument is the content class id that the array reports for
			// its dynamic class definition.
			m_awardInfo = new DynamicArrayEx<IAwardInfo>(16, 4);
		}
		public AwardInfoMgrBase()
		{
			m_awardInfo = new DynamicArrayEx<IAwardInfo>(16, 4);
			SetToDefaults();
		}

		protected void SendOnAwardUnlocked(int awardId, byte connId)
		{
			try
			{
				if (m_onAwardUnlocked != null)
				{
					// Handler exceptions are logged and swallowed, so a failing subscriber does
					// not propagate into the caller.
					m_onAwardUnlocked(this, awardId, connId);
				}
			}
			catch (System.Exception e)
			{
				ExceptionLog.Add(LogEntryType.Error, e);
			}
		}

		#region Serialization
		#region Database
		private int m_awardVersion = 1;
		public virtual void SetToDefaults()
		{
		}
		#endregion

		#region Net
		public AwardVersion VersionId
		{
			get { return (AwardVersion)m_awardVersion; }
			set { m_awardVersion = (int)value; }
		}
		#endregion
		#endregion

		#region IAwardInfoMgr Members
		public event DOnAwardUnlocked OnAwardUnlocked
		{
			add
			{
				// Add and remove lock on this so concurrent subscriptions do not lose each other;
				// SendOnAwardUnlocked reads the field without that lock.
				lock (this) { this.m_onAwardUnlocked += value; }
			}
			remove
			{
				lock (this) { this.m_onAwardUnlocked -= value; }
			}
		}

		public IAwardInfo GetInfo(byte connId)
		{
			if (m_dict.ContainsKey(connId))
			{
				return m_dict[connId];
			}
			else
			{
				return null;
			}
		}

		public AwardStatus GetStatus(byte connId)
		{
			if (m_dict.ContainsKey(connId))
			{
				return m_dict[connId].Status;
			}
			else
			{
				return AwardStatus.Unknown;
			}
		}
		public bool HasUnlockedAward(byte connId, int awardId)
		{
			// The short-circuit keeps the indexer from throwing KeyNotFoundException for an
			// unknown connection.
			return m_dict.ContainsKey(connId) && m_dict[connId].HasUnlockedAward(awardId);
		}
		public IAwardInfo Awards(byte connId)
		{
			if (m_dict.ContainsKey(connId))
			{
				return m_dict[connId];
			}
			else
			{
				return null;
			}
		}
		#endregion

		#region IShadowable
		public object Tag
		{
			get { return m_tag; }
			set { m_tag = value; }
		}
		#endregion

		#region IGameState
		public ShadowTag SYS_Tag { get { return m_shadowTag; } set { m_shadowTag = value; } }

		public void Serialize(IShadowWriter writer, Boolean bIsClassFieldScan)
		{
			writer.Write(m_awardInfo);
			// The order must match Deserialize: array first, then version.
			writer.Write(m_awardVersion);
		}

		public void Deserialize(IShadowReader reader)
		{
			reader.Read(out m_awardInfo);
			reader.Read(out m_awardVersion);
		}

		public void DeserializationComplete()
		{
			m_dict.Clear();
			for (int i = 0; i < m_awardInfo.Count; ++i)
			{
				IAwardInfo info = m_awardInfo[i];
				// If two entries share a ConnId, the later one wins.
				m_dict[info.ConnId] = info;
			}
		}
		#endregion
	}
}
