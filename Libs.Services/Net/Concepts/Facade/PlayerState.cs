/*
 * Per-player phase: still playing, or out of the match with GameOver.
 */
namespace Libs.Services.Net.Concepts.Facade
{
	public enum PlayerState
	{
		Playing,
		GameOver,
	}
}
