/*
 * Indexed collection of P2P data managers, with a count.
 */
namespace Libs.Services.Net.Util.P2P
{
    public interface IP2PDataRegistry
    {
        int Count { get; }

        IP2PDataMgr this[int index] { get; }
    }
}
