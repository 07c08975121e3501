/*
 * P2P service settings: sleep time, ServerTTL, player limit and data registry.
 */
namespace Libs.Services.Net.Util.P2P
{
    public interface IServiceConfigP2P
    {
		int SleepTime { get; }
        int ServerTTL { get; }
		int MaxPlayers { get; }

		IP2PDataRegistry DataRegistry { get; }
    }
}
