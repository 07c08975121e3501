/*
 * Status handle for a single-player highscore lookup, exposing its entry.
 */
using Libs.Services.Framework;


namespace Libs.Services.Highscore
{
	public interface IAsyncStatusGet : IAsyncStatus
	{
		HighscoreEntry Result { get; }
	}
}
