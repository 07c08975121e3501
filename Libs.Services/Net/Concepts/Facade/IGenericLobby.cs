namespace Libs.Services.Net.Concepts.Facade
{
	/// <summary>
	/// T is constrained to a class so Game can return null.
	/// </summary>
	public interface IGenericLobby<T> : IGenericLobbyBase, IGenericGameState, IGenericConnectionMgr where T : class, IGenericGame
	{
		// returns a null reference if no game is playing
		// lobby must not be a player
		T Game { get; }
	}
}
