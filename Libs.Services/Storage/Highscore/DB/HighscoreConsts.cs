/*
 * Holds MAX_ENTRIES, the highscore database limit of 100000 entries.
 */
namespace Libs.Services.Storage.Highscore.DB
{
    internal class HighscoreConsts
    {
        public const int MAX_ENTRIES = 100000;
    }
}
