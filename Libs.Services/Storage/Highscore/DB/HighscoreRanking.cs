/*
 * Ranking table that keeps one entry per player name and replaces it only with data at least as
 * new.
 */
namespace Libs.Services.Storage.Highscore.DB
{
	public class HighscoreRanking : HighscoreTableBase
	{
		public HighscoreRanking(int dataId) : base(dataId) { }

		public HighscoreRanking(int dataId, int capacity) : base(dataId, capacity) { }

		/*------ Interface Impl [IHighscoreTable] ------*/

		public override void Add(string strPlayerName, int score, long timestamp)
		{
			base.Add(strPlayerName, score, timestamp);

			// A null name goes to the base Add only, skipping the lookup by player.
			if (strPlayerName == null)
				return;

			HighscoreDBEntry entry = Get(strPlayerName);

			if (entry != null)
			{
				// Player found
				if (timestamp >= entry.Timestamp)
				{
					// Example: with 500 stored at t=10, adding 500 at t=12 goes through
					// ListUpdate; adding 400 at t=5 changes nothing here.
					if (score != entry.Score ||
						(score == entry.Score && timestamp != entry.Timestamp))
					{
						ListUpdate(entry, timestamp, score);
					}
					else
					{
						entry.Timestamp = timestamp;
					}
				}
			}
			else
			{
				DoAdd(new HighscoreDBEntry(timestamp, strPlayerName, score), true);
			}
		}

	} // public class HighscoreRanking
}
