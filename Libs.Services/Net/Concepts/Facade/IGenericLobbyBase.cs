using Libs.Util.Container;


namespace Libs.Services.Net.Concepts.Facade
{
	/// <summary>
	/// Also exposes game state and connections through its base interfaces.
	/// </summary>
	public interface IGenericLobbyBase : IGenericGameState, IGenericConnectionMgr
	{
		// Reward system
		IAwardInfoMgr AwardInfoMgr { get; }

		// Lobby Operations ====================
		// Used by server, ignored on client
		// Changes a player beloging to a connection
		void SelectSeat(byte fromConnId, int toPlayerIdx);

		// Magically closes connection. The owner's notified of the remaining players
		void KickPlayer(byte kickPlayerConnId);

		// Leaderboards
		ISyncLeaderboard SyncLeaderboard { get; }

		// Devserver
		bool IsDevServer { get; }
		
		// For app use only. Heres where the app would announce the game info, etc
		object Tag { get; set;}
	}
}
