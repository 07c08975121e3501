/*
 * Read-only game phase (Lobby, Playing, EndOfMatch) plus a state-change id.
 */
namespace Libs.Services.Net.Concepts.Facade
{
	public enum GameState
	{
		Lobby,
		Playing,
		EndOfMatch,
	}

	public interface IGenericGameState
	{
		int StateChangeId { get; }

		GameState State { get; }
	}
}
