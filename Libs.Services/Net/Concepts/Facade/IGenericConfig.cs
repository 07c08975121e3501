using Libs.Util.Container;


namespace Libs.Services.Net.Concepts.Facade
{
	/// <summary>
	/// Only Tag is writable, and it is reserved for the app.
	/// </summary>
	public interface IGenericConfig
	{
		// Game creation time
		// Some games are single player at level, town, shop, etc. They should not support voting
		// or local battle, so no "Select Mode" will be presented on gui if they are server-only.
		// if a server has this configured to true, it wont be able to listen for connections
		// i mean, simpliy, you cant have "Create Server" options when this field is true
		bool IsSinglePlayer { get; }

		// Response Timelimit at the service side, commonly known as Babysitter
		int ResponseTimeLimit { get; }

		// For app use only. Heres where the app would announce the game info, etc
		object Tag { get; set;}
	}
}
