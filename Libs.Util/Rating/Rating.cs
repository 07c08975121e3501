using System;

// ============================================================================
// Elo rating system for win/loss/draw games
//
// Description of Elo ratings:
// http://en.wikipedia.org/wiki/Elo_rating_system
// old link: http://chess.about.com/od/chessratings/
namespace Libs.Util.Rating {
    /// <summary>
    /// Integer Elo rating. K depends on the games played and on the run of games at 2400 or above.
    /// </summary>
    public class Rating {
        private int m_rating;
        private int m_gamesPlayed; // used to determine K according to Arpad Elo
        private int m_gamesPlayedAbove2400; // used to determine K according to Arpad Elo

        //-----------------------------------------------------------------------------
        // The Elo Rating system assumes a strictly win/loss game, in Arpade's
        // rule book he describes that games with a win probability of 0.50 have a
        // Rating difference of 0. The table is therefore to be read that the first
        // value (for RatingDifference = 0) is to be assigned with prob = 0.50.
        readonly int[] m_expectedScoreTable = new int[]
        { 677, 589, 538, 501, 470, 444, 422, 401, 383, 366, 351, 336, 322, 309, 296, 284, 273,
          262, 251, 240, 230, 220, 211, 202, 193, 184, 175, 166, 158, 149, 141, 133, 125, 117,
          110, 102, 95, 87, 80, 72, 65, 57, 50, 43, 36, 29, 21, 14, 7, 0, -7, -14, -21, -29, -36,
          -43, -50, -57, -65, -72, -80, -87, -95, -102, -110, -117, -125, -133, -141, -149, -158,
          -166, -175, -184, -193, -202, -211, -220, -230, -240, -251, -262, -273, -284, -296, -309,
          -322, -336, -351, -366, -383, -401, -422, -444, -470, -501, -538, -589, -677, int.MinValue };

        //-----------------------------------------------------------------------------
        // (constructors)
        public Rating() {
            m_gamesPlayed = 0;
            m_gamesPlayedAbove2400 = 0;
            // New players start at 1500.
            m_rating = 1500;  // all players start at a fixed rating as suggested by Arpad in his rule book!
        }

        //-----------------------------------------------------------------------------
        // (constructors)
        public Rating( int gamesPlayed, int gamedPlayedAbove2400, int rating ) {
            m_gamesPlayed = gamesPlayed;
            m_gamesPlayedAbove2400 = gamedPlayedAbove2400;
            m_rating = rating;
        }

        //-----------------------------------------------------------------------------
        // (get-accessor)
        public int Value {
            get { return m_rating; }
        }

        //-----------------------------------------------------------------------------
        // (get-accessor)
        public int GamesPlayed {
            get { return m_gamesPlayed; }
        }

        //-----------------------------------------------------------------------------
        // (get-accessor)
        public int GamesPlayedAbove2400 {
            get { return m_gamesPlayedAbove2400; }
        }

        //-----------------------------------------------------------------------------
        // (function)
        public void Update( int OpponentRating, bool bWon ) {
            // A win counts as 1, a loss as 0. Use the float overload for a draw (0.5).
            float score = bWon ? 1f : 0f;
            Update( OpponentRating, score );
        }

        //-----------------------------------------------------------------------------
        // (function)
        public void Update( int OpponentRating, float score ) {
            // updates the rating value according to the result of a game competition
            int k = ( m_gamesPlayed <= 30 ) ? 25 : 15; // according to Arpad Elo game K is 25 for newbies
            // K is 25 for the first 31 games (0..30 played), then 15. It is 10 once 30 games in a
            // row have ended at 2400 or more.
            k = ( m_gamesPlayedAbove2400 >= 30 ) ? 10 : k; // according to Arpad Elo it's reduced to 10 for players who reached at least 2400

            // Example: 1500 vs 1500 with K 25. Expected score is 0.51, so a win gives 1500 + 25 *
            // 0.49 = 1512.25, rounded to 1512.
            float expectedScore = ExpectedScore( m_rating - OpponentRating );
            float newRating = (float)m_rating + (float)k * ( score - expectedScore );
            m_rating = (int)Math.Round( newRating ); // assign updated rating, parent object must check if rating has updated!

            // adjust stats
            m_gamesPlayed += 1;
            // Dropping below 2400 resets the run, so K 10 needs 30 games in a row at 2400 or more.
            m_gamesPlayedAbove2400 = ( m_rating < 2400 ) ? 0 : m_gamesPlayedAbove2400 + 1;
        }

        //-----------------------------------------------------------------------------
        float ExpectedScore( int ratingDifference ) { // score is 1.0 for certain win to 0.01 for certain loss
            // Walks the table from the top. The first entry not above the difference gives 100 - j
            // percent. 677 or more gives 1.0. The int.MinValue end entry stops the loop at 0.01,
            // so 0 is never returned.
            int i = 100;
            int j = 0;
            bool flag = false;
            while ( i > 0 && !flag ) {
                if ( ratingDifference >= m_expectedScoreTable[j] ) {
                    flag = true;
                    continue;
                }
                i--;
                j++;
            }
            return (float)i / 100f;
        }
    }
}
