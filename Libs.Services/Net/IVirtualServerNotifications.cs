/*
 * Notification raised with a gamer id when a version-one client disconnects.
 */
namespace Libs.Services.Net
{
	public interface IVirtualServerNotifications
	{
		void OnVersion1ClientDisconnect(string strGamerId);
	}
}
