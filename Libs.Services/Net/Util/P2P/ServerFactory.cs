/*
 * Creates a server of type T through its parameterless constructor, with a new instance on every
 * Alloc call.
 */
namespace Libs.Services.Net.Util.P2P
{
    public class ServerFactory<T> : IServerFactory where T: class,IServer,new()
    {
        public IServer Alloc()
        {
            return new T();
        }
    }
}
