/*
 * Highscore table that keeps one entry per player name, holding that player's best score. Add
 * marks the table dirty through the base class. It then either improves the existing entry in
 * place or inserts a new one, and on a full table the new entry must beat the last entry.
 */
using Libs.Services.Storage.DB;

namespace Libs.Services.Storage.Highscore.DB
{
	public class HighscoreList : HighscoreTableBase
	{
		public HighscoreList(int dataId)
			: base(dataId)
		{
		}

		public HighscoreList(int dataId, int capacity)
			: base(dataId, capacity)
		{
		}

		public HighscoreList(HighscoreMode mode, int dataId)
			: base(mode, dataId)
		{
		}

		public HighscoreList(HighscoreMode mode, int dataId, int capacity)
			: base(mode, dataId, capacity)
		{
		}

		public override void Add(string strPlayerName, int score, long timestamp)
		{
			base.Add(strPlayerName, score, timestamp);
			// A null name is skipped, so only the dirty flag changes.
			if (strPlayerName != null)
			{
				HighscoreDBEntry rec = this.Get(strPlayerName);

				if (rec != null)
				{
					// An existing entry changes only for a strictly better score, or an equal
					// score with a smaller timestamp. For example, in Highest mode 500 replaces
					// 400, while a repeat 500 replaces 500 only if it has an earlier timestamp.
					if (this.IsBetter(score, rec.Score) || ((score == rec.Score) && (timestamp < rec.Timestamp)))
					{
						this.ListUpdate(rec, timestamp, score);
					}
				}
				else
				{
					// bPreferNew is false, so on a full table a tie with the last entry is won
					// only by an older timestamp.
					this.DoAdd(new HighscoreDBEntry(timestamp, strPlayerName, score), false);
				}
			}
		}
	}
}
