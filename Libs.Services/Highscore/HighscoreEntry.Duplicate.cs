/*
 * Immutable score record holding timestamp, player name, score and table position, as built by
 * HighscoreCmdGet.
 */
using Libs.Services.Framework;


namespace Libs.Services.Highscore
{
	public struct HighscoreEntry
	{
		public readonly long	time;
		public readonly string	name;
		public readonly int		score;
		public readonly int		pos;

		public HighscoreEntry(long time, string name, int score, int pos)
		{
			this.time = time;
			this.name = name;
			this.score = score;
			this.pos = pos;
		}
	}
}
