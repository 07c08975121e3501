/*
 * Holds the settings exposed through IServiceConfigP2P: a data registry fixed at construction,
 * plus a writable sleep time, ServerTTL and player limit.
 */
namespace Libs.Services.Net.Util.P2P
{
    using System.Runtime.CompilerServices;

    public class ServiceConfigP2P : IServiceConfigP2P
    {
        private IP2PDataRegistry m_dataRegistry;
        /// <summary>
        /// Defaults are SleepTime 5, ServerTTL 300000 and MaxPlayers 10; the setters store any int
        /// without checks.
        /// </summary>
        private int m_sleepTime = 5;
        private int m_serverTTL = 300000;
        private int m_maxPlayers = 10;

        /// <summary>
        /// The registry has no setter, so it stays the one passed here.
        /// </summary>
        public ServiceConfigP2P(IP2PDataRegistry dataRegistry)
        {
            this.m_dataRegistry = dataRegistry;
        }

        public int SleepTime
        {
            get
            {
                return this.m_sleepTime;
            }
            set
            {
                this.m_sleepTime = value;
            }
        }

        public int ServerTTL
        {
            get
            {
                return this.m_serverTTL;
            }
            set
            {
                this.m_serverTTL = value;
            }
        }

        public int MaxPlayers
        {
            get
            {
                return this.m_maxPlayers;
            }
            set
            {
                this.m_maxPlayers = value;
            }
        }

        public IP2PDataRegistry DataRegistry
        {
            get
            {
                return this.m_dataRegistry;
            }
        }
    }
}
