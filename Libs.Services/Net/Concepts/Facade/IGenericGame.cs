using Libs.Util.Container;


namespace Libs.Services.Net.Concepts.Facade
{
	public interface IGenericGame : IGenericGameState
	{
		// SelectSeat & KickPlayer: they are still decided by lobby whilst this object remains in existance.
		// Though they are delayed by 1 frame.
		// tells whether the scores can be displayed
		IConstArray<IGenericPlayer> PlayerArray { get; }

		// Constant time operation
		int IndexOfPlayer(byte connId);
		/// <summary>
		/// Same lookup as the byte overload, keyed by the connection record instead.
		/// </summary>
		int IndexOfPlayer(IConnectionRecord rec);
	}
}
