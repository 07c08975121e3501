namespace Libs.Services.Net.Concepts.Facade
{
	/// <summary>
	/// IsConnId lets callers match a player to a connection without going through Conn.
	/// </summary>
	public interface IGenericPlayer
	{
		// Player identifier
		int Id { get; }

		// Constant time operation
		bool IsConnId(byte connId);

		// Connection;
		IConnectionRecord Conn { get; }

		// AI?
		// May be == IsAFK
		bool IsAIControlled { get; }
		// It was active...
		bool IsAFK { get; }

		// Is admin
		bool IsDeveloper { get; }

		// Admins can hide from the list
		bool IsInvisible { get; }

		// Person is or isnt playing
		PlayerState PlayerState { get; }

		// For app use only. Heres where the app would announce the player info, etc
		object Tag { get; set;}
	}
}
