namespace Libs.Services.Net.Concepts.Facade
{
	public enum LeaderboardType
	{
		Highscore,
		Ranking,
	}

	/// <summary>
	/// Versions start at 1, so 0 is not a valid version.
	/// </summary>
	public enum LeaderboardVersion
	{
		V1 = 1,
	}

	public interface ISyncLeaderboard
	{
		// Used by facade
		LeaderboardVersion VersionId { get; }

		// For app use only. Heres where the app would announce the scores, ranking, etc
		object Tag { get; set;}
	}
}
