namespace Libs.Services.Net.Concepts.Facade
{
	/// <summary>
	/// Extension with setters; each Ex flag pairs with the read-only flag of the same base name in
	/// IConnectionRecord.
	/// </summary>
	public interface IConnectionRecordEx : IConnectionRecord
	{
		// The dev has given this player an award for meeting the dev
		bool WasGivenEventMetTheDeveloperEx { get; set; }
		// The dev has given this player an award for being in the server as a player that played with the dev
		// Unlike Award_PlayerThatMetTheDevloper, this is an indirect award. I assume Code will award this, but
		// maybe the "static" events will need to be executed for achievement to appear as unlocked!
		bool WasGivenEventMetPlayerThatMetTheDeveloperEx { get; set; }
		// Player has played in the server as a developer:
		// Awards in this range could be BugFix / Release Versions numbers / Whatever...
		// When this is set to true, player will not be given developer awards again. IE: Debug events
		bool WasGivenEventedPlayedOnDevServerEx { get; set; }
	}
}
