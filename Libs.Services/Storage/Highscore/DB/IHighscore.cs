/*
 * Highscore table keyed by player name, for presence, entry and position, and for adding a score
 * with an optional timestamp.
 */
namespace Libs.Services.Storage.Highscore.DB
{
    public interface IHighscore
    {
        bool IsPresent(string strPlayerName);
        HighscoreDBEntry Get(string strPlayerName);

		// -1 when not existant
        int Position(string strPlayerName);

        void    Add(string strPlayerName, int score);
        void    Add(string strPlayerName, int score, long timestamp);
    }
}
