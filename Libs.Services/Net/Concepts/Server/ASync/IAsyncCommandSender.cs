/*
 * Callback notified with a command once it has been completed.
 */
namespace Libs.Services.Net.Concepts.Server.ASync
{
	public interface IAsyncCommandSender
	{
		void OnCommandCompleted(IAsyncCommand cmd);
	}
}
