namespace Libs.Services.Net.Concepts.Server.ASync
{
	// Manager of dependences for async resolution
	public interface IAyncManager
	{
		// Enqueue command and sender
		void Execute(IAsyncCommand cmd, IAsyncCommandSender sender);

		// Marks a command as completed
		void Completed(IAsyncCommand cmd);
	}
}
