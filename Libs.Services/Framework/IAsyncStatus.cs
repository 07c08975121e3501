namespace Libs.Services.Framework
{
	/// <summary>
	/// Implemented by queued commands; HighscoreCmdGet and HighscoreCmdGetTable expose it through
	/// derived interfaces.
	/// </summary>
	public interface IAsyncStatus
	{
		// Poll the status
		bool IsCompleted { get; }
		// Poll the status
		AsyncStatus Status { get; }
		// User tag storage
		object Tag { get; }
	}
}
