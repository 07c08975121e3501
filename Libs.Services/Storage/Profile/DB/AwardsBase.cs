/*
 * Award table built on the simple int dictionary: an award is unlocked when its id is present, and
 * OnAwardObtained listeners are told once, at first unlock.
 */
using System;
using Libs.Services.Storage.DB.Util;
using Libs.Util.DebugEx;

namespace Libs.Services.Storage.Profile.DB
{
	public abstract class AwardsBase : ASimpleDBBase, IAwards, IAwardsInfo
	{
		private event DOnAwardObtained m_OnAwardUnlockedEvent;


		//-----------------------------------------------//
		//
		//
		public event DOnAwardObtained OnAwardObtained
		{
			add
			{
				m_OnAwardUnlockedEvent += value;
			}

			remove
			{
				m_OnAwardUnlockedEvent -= value;
			}
		}

		public AwardsBase(int dataId)
			: base(dataId)
		{
		}

		public void Add(int awardId)
		{
			// Add award if it does not exist yet
			if (!DBContainsEntry(awardId))
			{
				// The value 1 is only a marker; IsUnlocked checks key presence, and a repeat Add
				// neither changes the entry nor raises the event.
				DBAddEntry(awardId, 1);

				// Notify that an award was obtained
				if (m_OnAwardUnlockedEvent != null)
				{
					// A handler that throws is logged and swallowed, so the award stays recorded.
					try { m_OnAwardUnlockedEvent(awardId); }
					catch (Exception e) { ExceptionLog.Add(LogEntryType.InterestingException, e); }
				}
			}
		}

		public abstract string GetStatusDesc(int awardId);

		public bool IsUnlocked(int awardId)
		{
			return DBContainsEntry(awardId);
		}

	}
}
