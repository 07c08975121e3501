/*
 * A mutable highscore record of a timestamp, a player name and a score, each set in the
 * constructor and replaceable through its property. No validation is applied, so a null name or a
 * negative score is stored as given, and HighscoreEntry extends it with a list position.
 */
namespace Libs.Services.Storage.Highscore.DB
{
    public class HighscoreDBEntry
    {
        private long m_timestamp;
        private int m_score;
        private string m_strName;

        /// <param name="timestamp">The game's timer.</param>
        /// <param name="strName">Player name</param>
        /// <param name="score">Player's score</param>
        public HighscoreDBEntry(long timestamp, string strName, int score)
        {
            m_timestamp = timestamp;
            m_strName = strName;
            m_score = score;
        }

        public long Timestamp
        {
            get { return m_timestamp; }
            set { m_timestamp = value; }
        }

        public string Name
        {
            get { return m_strName; }
            set { m_strName = value; }
        }

        public int Score
        {
            get { return m_score; }
            set { m_score = value; }
        }
    }
}
