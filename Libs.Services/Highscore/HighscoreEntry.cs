/*
 * Extends a stored highscore record with its position in a ranked list, which is fixed at
 * construction and read-only afterwards.
 */
using Libs.Services.Storage.DB;
using Libs.Services.Storage.Highscore.DB;

namespace Libs.Services.Highscore
{
    public class HighscoreEntry : HighscoreDBEntry
    {
        private int m_position;


        public HighscoreEntry(long timestamp, string strName, int score, int position)
            : base(timestamp, strName, score)
        {
            m_position = position;
        }

        public int Position
        {
            get { return m_position; }
        }

    }
}
