using Libs.Services.Net.Concepts.Client;
using Libs.Services.Net.Concepts.Shared;
using Libs.Services.Net.Shadow;
using Libs.Services.Net.Util.Commands;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;

namespace Libs.Services.Net.Util.P2P
{
    /// <summary>
    /// Contains the network configuration for a host (=server).
    /// </summary>
    public class HostNetConfig
    {
        private NetworkSessionProperties m_netProperties;
        private GenericClientShadowClassRegistry m_clientRegistry;
        private IServerFactory m_serverFactory;

        /// <param name="serverFactory">Each console specific, as all platforms are different.</param>
        /// <param name="clientRegistry">This knows the application class hierarchy</param>
        /// <param name="netProperties">The clients gametype config, used by matchmaking as get_properties()</param>
        public HostNetConfig(NetworkSessionProperties netProperties, GenericClientShadowClassRegistry clientRegistry, IServerFactory serverFactory)
        {
            m_netProperties = netProperties;
            m_clientRegistry = clientRegistry;
            m_serverFactory = serverFactory;
        }

        public NetworkSessionProperties SessionProperties
        {
            get { return m_netProperties; }
        }

        /// <summary>
        /// ShadowRegistry, Factory and ProxyRegistry all return the same client registry through
        /// different interfaces, so that one object must serve all three roles.
        /// </summary>
        public IShadowRegistry ShadowRegistry
        {
            get { return m_clientRegistry; }
        }

        public IShadowClassFactory Factory
        {
            get { return m_clientRegistry; }
        }

        public IShadowProxyRegistry ProxyRegistry
        {
            get { return m_clientRegistry; }
        }

        /// <summary>
        /// Asks the server factory for a server on every call; a null factory passed to the
        /// constructor throws here.
        /// </summary>
        public IServer AllocServer()
        {
            return m_serverFactory.Alloc();
        }
    }
}
