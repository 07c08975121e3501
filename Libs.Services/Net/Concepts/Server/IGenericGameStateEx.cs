/*
 * Server-side game state whose phase can be written through StateEx.
 */
using Libs.Services.Net.Concepts.Facade;


namespace Libs.Services.Net.Concepts.Server
{
	public interface IGenericGameStateEx : IGenericGameState
	{
		GameState StateEx { get; set; }
	}
}
