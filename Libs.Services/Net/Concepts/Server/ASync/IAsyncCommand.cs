namespace Libs.Services.Net.Concepts.Server.ASync
{
	/// <summary>
	/// Settable version; compare ICommand, whose CommandVersion is read-only.
	/// </summary>
	public interface IAsyncCommand
	{
		// Based on P2P/Sliding Window
		int CommandVersion { get; set; }
	}
}
