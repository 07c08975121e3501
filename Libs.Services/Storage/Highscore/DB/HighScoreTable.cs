/*
 * Base for highscore tables that keep entries in a list sorted best-first, plus a dictionary from
 * player name to the same entry objects for lookups. In Highest mode scores are sorted descending,
 * otherwise ascending, and equal scores are ordered oldest timestamp first. Inserts find their
 * place by a binary search on score followed by a scan over ties, and a full table drops its last
 * entry to admit a better one. Add here only sets the dirty flag, leaving the insert to derived
 * classes. Serialization writes the list in order, and deserialization validates, rebuilds and
 * re-sorts it.
 */
using System;
using System.Collections.Generic;
using Libs.Services.Storage.DB;

namespace Libs.Services.Storage.Highscore.DB
{
	public abstract class HighscoreTableBase : DBTableBase, IHighscore
	{
		/// <summary>
		/// Both collections hold the same entry objects; DoAdd and DoRemoveLast add to and remove
		/// from both together.
		/// </summary>
		Dictionary<string, HighscoreDBEntry> m_dict;
		List<HighscoreDBEntry> m_sortedList;

		int m_capacity;
		bool m_bIsDirty;

		const int VERSION = 1;
		const int MAX_CAPACITY = 9200000;
		
		HighscoreMode m_mode;

		public HighscoreTableBase(int dataId)
			: base(dataId)
		{
			// Constructors without a capacity use 100000, and constructors without a mode leave
			// m_mode at its default value.
			this.m_capacity = 100000;
			this.m_dict = new Dictionary<string, HighscoreDBEntry>(this.m_capacity);
			this.m_sortedList = new List<HighscoreDBEntry>(this.m_capacity);
		}

		public HighscoreTableBase(int dataId, int capacity)
			: base(dataId)
		{
			// Clamped to at least 1 so that, once full, DoAdd always has a last entry to compare
			// against.
			this.m_capacity = Math.Max(capacity, 1);
			this.m_dict = new Dictionary<string, HighscoreDBEntry>(this.m_capacity);
			this.m_sortedList = new List<HighscoreDBEntry>(this.m_capacity);
		}

		public HighscoreTableBase(HighscoreMode mode, int dataId)
			: base(dataId)
		{
			this.m_mode = mode;

			this.m_capacity = 100000;
			this.m_dict = new Dictionary<string, HighscoreDBEntry>(this.m_capacity);
			this.m_sortedList = new List<HighscoreDBEntry>(this.m_capacity);
		}

		public HighscoreTableBase(HighscoreMode mode, int dataId, int capacity)
			: base(dataId)
		{
			this.m_mode = mode;

			this.m_capacity = Math.Max(capacity, 1);
			this.m_dict = new Dictionary<string, HighscoreDBEntry>(this.m_capacity);
			this.m_sortedList = new List<HighscoreDBEntry>(this.m_capacity);
		}

		public HighscoreMode Mode
		{
			get { return this.m_mode; }
		}

		public int Capacity
		{
			get { return this.m_capacity; }
		}

		public int Count
		{
			get { return this.m_sortedList.Count; }
		}

		public override bool IsDirty
		{
			get { return this.m_bIsDirty; }
			set { this.m_bIsDirty = value; }
		}

		public override int MaxCapacity
		{
			get { return HighscoreTableBase.MAX_CAPACITY; }
		}
	
	
		protected override void OnSetToDefault()
		{
			this.Clear();
			// Clear sets the dirty flag, so it is reset afterwards and a table set to defaults
			// counts as unchanged.
			this.m_bIsDirty = false;
		}

		protected override void OnSerialize(IWriter writer, out int rVersion)
		{
			rVersion = HighscoreTableBase.VERSION;

			// Layout is the count, then timestamp, name and score for each entry in sorted order;
			// OnDeserialize reads fields in the same order for this VERSION.
			writer.Write(this.m_sortedList.Count);
			for (int i = 0; i < this.m_sortedList.Count; i++)
			{
				HighscoreDBEntry rec = this.m_sortedList[i];
				writer.Write(rec.Timestamp);
				writer.Write(rec.Name);
				writer.Write(rec.Score);
			}
		}

		protected override void OnDeserialize(IReader reader, int version)
		{
			// Any other version is ignored and the current contents are left untouched.
			if (version == HighscoreTableBase.VERSION)
			{
				this.Clear();

				int c;
				reader.Read(out c);

				// Negative counts become 0 and counts over capacity are cut. For example, 250
				// stored entries with capacity 100 reads only the first 100.
				c = Math.Min(Math.Max(c, 0), this.m_capacity);

				bool isValid = true;
				for (int idx = 0; isValid && idx < c; idx++)
				{
					long timestamp;
					reader.Read(out timestamp);

					string sName;
					reader.Read(out sName);

					int score;
					reader.Read(out score);

					// A non-positive timestamp, a null name or a repeated name makes the record
					// invalid, and the loop condition stops reading at the first one.
					isValid = (timestamp > 0) && (sName != null) && (!this.m_dict.ContainsKey(sName));
					if (isValid)
					{
						HighscoreDBEntry rec = new HighscoreDBEntry(timestamp, sName, score);
						this.m_sortedList.Add(rec);
						this.m_dict[rec.Name] = rec;
					}
				}

				// Stored order is not relied on; re-sorting with the mode's comparer restores the
				// order the binary searches need.
				if (this.m_mode == HighscoreMode.Highest)
				{
					this.m_sortedList.Sort(this.SortMethodHigh);
				}
				else
				{
					this.m_sortedList.Sort(this.SortMethodLow);
				}

				this.m_bIsDirty = false;

				// An invalid record leads to SetToDefault instead of keeping the partially loaded
				// list.
				if (!isValid)
				{
					this.SetToDefault();
				}
			}
		}

		public bool IsPresent(string strPlayerName)
		{
			return this.m_dict.ContainsKey(strPlayerName);
		}

		public HighscoreDBEntry Get(string strPlayerName)
		{
			// Dictionary lookups throw for a null key, so callers must pass a non-null name.
			if (!this.m_dict.ContainsKey(strPlayerName))
			{
				return null;
			}

			return this.m_dict[strPlayerName];
		}

		public int Position(string strPlayerName)
		{
			HighscoreDBEntry rec = this.Get(strPlayerName);
			if (rec != null)
			{
				// Converts the index to a 1-based rank, so index 0 is position 1; -1 means the
				// name is unknown or the entry was not found in the list.
				int idx = this.ListIndexOf(rec);
				if (idx < 0)
				{
					return -1;
				}

				return (idx + 1);
			}
			return -1;
		}

		public void Add(string strPlayerName, int score)
		{
			// Uses UTC ticks, so later adds normally carry larger timestamps, which the
			// tie-breaking by age depends on.
			this.Add(strPlayerName, score, GetTimeStamp());
		}

		public virtual void Add(string strPlayerName, int score, long timestamp)
		{
			// Only marks the table dirty; derived classes call this and then perform the actual
			// insert or update.
			this.m_bIsDirty = true;
		}

		protected bool Contains(string strName)
		{
			return this.m_dict.ContainsKey(strName);
		}

		private long GetTimeStamp()
		{
			return DateTime.UtcNow.Ticks;
		}
		
		void Clear()
		{
			this.m_sortedList.Clear();
			this.m_dict.Clear();

			this.m_bIsDirty = true;
		}

		/// <summary>
		/// Strict comparison in the table's mode: higher wins in Highest mode, lower wins
		/// otherwise.
		/// </summary>
		protected bool IsBetter(int x, int y)
		{
			if (this.m_mode == HighscoreMode.Highest)
			{
				return x > y;
			}
			else
			{
				return x < y;
			}
		}

		protected bool IsBetterOrEqual(int x, int y)
		{
			if (this.m_mode == HighscoreMode.Highest)
			{
				return x >= y;
			}
			else
			{
				return x <= y;
			}
		}


		/// <summary>
		/// Inserts into both collections. When the table is full, the entry must beat the last one:
		/// a strictly better score, or an equal score with a newer timestamp if bPreferNew is set,
		/// or an older one otherwise. For example, capacity 3 in Highest mode holding 90, 80, 70:
		/// adding 75 removes 70 and gives 90, 80, 75, while adding 60 is dropped without any
		/// change.
		/// </summary>
		protected void DoAdd(HighscoreDBEntry rec, bool bPreferNew)
		{
			bool bHasRoom = true;
			if (this.m_sortedList.Count >= this.m_capacity)
			{
				HighscoreDBEntry last = this.m_sortedList[this.m_sortedList.Count - 1];
				bool bAsGoodTime = bPreferNew ? (rec.Timestamp > last.Timestamp) : (rec.Timestamp < last.Timestamp);
				bHasRoom = this.IsBetter(rec.Score, last.Score) || ((rec.Score == last.Score) && bAsGoodTime);
				if (bHasRoom)
				{
					DoRemoveLast();
				}
			}

			if (bHasRoom)
			{
				// Assigning by name replaces any dictionary entry with that name but not its list
				// entry, so callers check the name first, as HighscoreList does.
				this.m_dict[rec.Name] = rec;
				this.ListInsert(rec);
			}
		}

		protected void DoRemoveLast()
		{
			int idx = this.m_sortedList.Count - 1;
			if (idx >= 0)
			{
				string name = this.m_sortedList[idx].Name;

				this.m_sortedList.RemoveAt(idx);
				this.m_dict.Remove(name);
			}
		}

		protected void ListRemoveAt(int idx)
		{
			this.m_sortedList.RemoveAt(idx);
		}

		void ListInsert(HighscoreDBEntry rec)
		{
			// First index whose score is not better than rec's. Equal scores with timestamps not
			// later than rec's are then skipped, so ties stay oldest first.
			int idx = this.FindSortedIndexForRec(rec.Score);

			if (idx >= 0 && idx < this.m_sortedList.Count)
			{
				idx = this.FindScoreIdxBasedOnScoreAndTime(idx, rec);
			}

			// An index equal to Count means the entry goes at the end.
			if (idx >= 0 && idx < this.m_sortedList.Count)
			{
				this.m_sortedList.Insert(idx, rec);
			}
			else
			{
				this.m_sortedList.Add(rec);
			}
		}

		protected void ListUpdate(HighscoreDBEntry rec, long newTimestamp, int newScore)
		{
			int idx = this.ListIndexOf(rec);
			if (idx >= 0)
			{
				// Removed before the score changes, because ListIndexOf finds an entry by its
				// current score; the dictionary keeps the same object under the same name.
				this.ListRemoveAt(idx);
				rec.Score = newScore;
				rec.Timestamp = newTimestamp;
				this.ListInsert(rec);
			}
		}

		protected int ListIndexOf(HighscoreDBEntry rec)
		{
			if (rec != null)
			{
				int score = rec.Score;
				// The binary search lands on the first entry with this score. The scan then
				// compares each equal-score entry by reference, because several players can share
				// a score.
				int idx = this.FindSortedIndexForRec(score);
				if (idx >= 0)
				{
					while (idx < this.m_sortedList.Count && this.m_sortedList[idx].Score == score)
					{
						if (ReferenceEquals(this.m_sortedList[idx], rec))
						{
							return idx;
						}
						idx++;
					}
				}
			}
			return -1;
		}

		int FindScoreIdxBasedOnScoreAndTime(int idx, HighscoreDBEntry rec)
		{
			// Example: entries 80 at t1 and 80 at t3 plus a new 80 at t2; idx starts at the first
			// 80, moves past t1 and stops at t3, so the new entry goes between them.
			while (idx < this.m_sortedList.Count && this.m_sortedList[idx].Score == rec.Score && (this.m_sortedList[idx].Timestamp <= rec.Timestamp))
			{
				idx++;
			}

			return idx;
		}

		protected int FindSortedIndexForRec(int score)
		{
			return this.FindSortedIndexForRecEx(0, this.m_sortedList.Count, score);
		}

		/// <summary>
		/// Recursive binary search over the range from startIdx up to but excluding endIdx, relying
		/// on the list being sorted by mode. It returns the first index whose score the given score
		/// is better than or equal to, or endIdx if there is none. Example for Highest list 90, 80,
		/// 80, 70 searching 85: the split at 2 (80) goes left, the split at 1 (80) goes left again,
		/// then 85 is not at least 90, so 1 is returned.
		/// </summary>
		int FindSortedIndexForRecEx(int startIdx, int endIdx, int score)
		{
			int range = endIdx - startIdx;
			if (range <= 1)
			{
				if (this.m_sortedList.Count > 0)
				{
					if (!this.IsBetterOrEqual(score, this.m_sortedList[startIdx].Score))
					{
						return endIdx;
					}

					return startIdx;
				}

				// An empty list gives insertion index 0.
				return 0;
			}

			int splitIdx = startIdx + (range / 2);
			int splitScore = this.m_sortedList[splitIdx].Score;

			if (this.IsBetterOrEqual(score, splitScore))
			{
				return this.FindSortedIndexForRecEx(startIdx, splitIdx, score);
			}

			return this.FindSortedIndexForRecEx(splitIdx, endIdx, score);
		}

		int SortMethodHigh(HighscoreDBEntry x, HighscoreDBEntry y)
		{
			// y minus x sorts scores descending; equal scores are ordered by timestamp ascending,
			// oldest first.
			int scoreDiff = y.Score - x.Score;
			long timestampDiff = x.Timestamp - y.Timestamp;
			if (scoreDiff == 0)
			{
				if (timestampDiff > 0)
				{
					return 1;
				}
				else if (timestampDiff == 0)
				{
					return 0;
				}
				else
				{
					return -1;
				}
			}
			return scoreDiff;
		}

		int SortMethodLow(HighscoreDBEntry x, HighscoreDBEntry y)
		{
			// x minus y sorts scores ascending, with the same oldest-first tie-break.
			int scoreDiff = x.Score - y.Score;
			long timestampDiff = x.Timestamp - y.Timestamp;
			if (scoreDiff == 0)
			{
				if (timestampDiff > 0)
				{
					return 1;
				}
				else if (timestampDiff == 0)
				{
					return 0;
				}
				else
				{
					return -1;
				}
			}
			return scoreDiff;
		}

		private HighscoreDBEntry DebugListAt(int idx)
		{
			return this.m_sortedList[idx];
		}
	}
}
