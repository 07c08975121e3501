namespace Libs.Services.Net.Concepts.Facade
{
	/// <summary>
	/// Flags here are read-only; IConnectionRecordEx adds writable versions of the three
	/// developer-event flags. AFK and invisibility change only through SYS_SetAFK and
	/// SYS_SetInvisible.
	/// </summary>
	public interface IConnectionRecord
	{
		// Connection Identifier
		byte ConnId { get; }

		// Connection has completed its first sync
		bool IsFullyConnected { get; }

		// Human controls or AI
		bool IsAIControlled { get; }

		// AIControlled == true?
		bool IsAFK { get; }

		// Hide the player from the lobby
		// Returns false if invisible
		// Ignored unless is dev-server
		bool IsInvisible { get; }

		// Returns true if devserver && connectondevserver
		bool IsDeveloper { get; }

		// do set AFK state
		void SYS_SetAFK(bool bAFK);

		// Hide the player from the lobby
		// Initial: false
		void SYS_SetInvisible(bool bInvisible);

		// Tag, User info, from app
		object Tag { get; set; }

		// The following fields are considered only on dev server

		// The dev has given this player an award for meeting the dev
		bool WasGivenEventMetTheDeveloper { get; }
		// The dev has given this player an award for being in the server as a player that played with the dev
		// Unlike Award_PlayerThatMetTheDevloper, this is an indirect award. I assume Code will award this, but
		// maybe the "static" events will need to be executed for achievement to appear as unlocked!
		bool WasGivenEventMetPlayerThatMetTheDeveloper { get; }
		// Player has played in the server as a developer:
		// Awards in this range could be BugFix / Release Versions numbers / Whatever...
		// When this is set to true, player will not be given developer awards again. IE: Debug events
		bool WasGivenEventedPlayedOnDevServer { get; }
	}
}
