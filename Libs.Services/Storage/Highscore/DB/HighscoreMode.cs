/*
 * Highscore ordering choice: Highest is 0, Lowest is 1.
 */
namespace Libs.Services.Storage.Highscore.DB
{
    public enum HighscoreMode
    {
        Highest,
        Lowest
    }
}
