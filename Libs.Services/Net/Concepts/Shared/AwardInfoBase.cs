/*
 * Holds one connection's award ids in two forms: an ordered array, which is the only award data
 * serialized, and a dictionary for fast membership tests. Serialize writes connection id, award
 * array and status in that order, and Deserialize reads them back in the same order. The
 * dictionary is not transmitted, so DeserializationComplete must run after Deserialize to rebuild
 * it before HasUnlockedAward reflects the received awards.
 */
using System.Collections.Generic;
using Libs.Services.Net.Concepts.Facade;
using Libs.Services.Net.Shadow;
using Libs.Services.Net.Util;
using Libs.Util.Container;

namespace Libs.Services.Net.Concepts.Shared
{
	public abstract class AwardInfoBase : IAwardInfo, IShadowable, IGameState
	{
		// Member variables
		protected Dictionary<int, bool> m_awardDict = new Dictionary<int, bool>();
		protected DynamicIntArrayEx2 m_awards = new DynamicIntArrayEx2();

		private byte m_connId;
		/// <summary>
		/// New records start Waiting; the server subclass moves them to Ready in UploadCompleted.
		/// </summary>
		private AwardStatus m_status = AwardStatus.Waiting;
		private object m_tag;
		private ShadowTag m_shadowTag;

		//
		// Construct with no values, for de-serialization
		//
		public AwardInfoBase(ShadowConstructorOnly v)
		{
		}

		//
		// Construct with id
		//
		public AwardInfoBase(byte connId)
		{
			m_connId = connId;

			SetToDefaults();
		}

		//
		// Defaults
		//
		public virtual void SetToDefaults()
		{
		}

		//
		// Id
		//
		public byte ConnId { get { return m_connId; } set { m_connId = value; } }

		//
		// Award level
		//
		public bool HasUnlockedAward(int awardId)
		{
			return m_awardDict.ContainsKey(awardId);
		}

		//
		// Getter
		//
		public IConstArray<int> Awards
		{
			get
			{
				return m_awards;
			}
		}

		//
		// Status
		//
		public AwardStatus Status
		{
			get { return m_status; }
			set { m_status = value; }
		}

		//
		// Tag
		//
		public object Tag
		{
			get { return m_tag; }
			set { m_tag = value; }
		}

		public ShadowTag SYS_Tag
		{
			get { return m_shadowTag; }
			set { m_shadowTag = value; }
		}

		//
		// State
		//
		public void Serialize(IShadowWriter writer, bool bIsClassFieldScan)
		{
			writer.Write(m_connId);
			writer.Write((IShadowable)m_awards);
			writer.Write((int)m_status);
		}

		public void Deserialize(IShadowReader reader)
		{
			reader.Read(out m_connId);
			// This replaces the array object, leaving the dictionary stale until
			// DeserializationComplete runs.
			reader.Read(out m_awards);

			int i;
			reader.Read(out i);
			m_status = (AwardStatus)i;
		}


		//
		// Award is complete. Cache data.
		//
		public void DeserializationComplete()
		{
			// Clearing first drops ids that came from the previous array, and duplicate ids in the
			// array collapse to one key.
			m_awardDict.Clear();

			for (int i = 0; i < m_awards.Count; i++)
			{
				m_awardDict[m_awards[i]] = true;
			}
		}
	}

}
