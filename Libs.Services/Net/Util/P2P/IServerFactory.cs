/*
 * Factory that allocates a new IServer instance.
 */
namespace Libs.Services.Net.Util.P2P
{
    public interface IServerFactory
    {
        IServer Alloc();
    }
}
