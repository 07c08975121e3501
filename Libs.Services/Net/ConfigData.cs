/*
 * Holds a networking switch and debug options for simulated latency and packet loss. The debug
 * getters report what was set only while Libs.Util.Config.DebugEnabled is true; otherwise they
 * read as off and the latency reads as zero.
 */
namespace Libs.Services.Net
{
    using Libs.Util;
    using System;

    public class ConfigData
    {
        /// <summary>
        /// Defaults to on and, unlike the debug options, is not gated by DebugEnabled.
        /// </summary>
        private bool m_bUseXNANetworking = true;
        private bool m_debugSimulateLatency;
        /// <summary>
        /// 200 ms by default; reported only while latency simulation is on.
        /// </summary>
        private TimeSpan m_debugTheSimulatedLatency = new TimeSpan(0, 0, 0, 0, 200);
        private bool m_debugSimulatePacketLoss;

        public bool DebugSimulateLatency
        {
            get
            {
                return (Libs.Util.Config.DebugEnabled && this.m_debugSimulateLatency);
            }
            set
            {
                this.m_debugSimulateLatency = value;
            }
        }

        public TimeSpan DebugTheSimulatedLatency
        {
            get
            {
                // Reads as zero whenever DebugSimulateLatency is false, including when debugging
                // is disabled.
                return (this.DebugSimulateLatency ? this.m_debugTheSimulatedLatency : new TimeSpan(0L));
            }
            set
            {
                this.m_debugTheSimulatedLatency = value;
            }
        }

        public bool DebugSimulatePacketLoss
        {
            get
            {
                return (Libs.Util.Config.DebugEnabled && this.m_debugSimulatePacketLoss);
            }
            set
            {
                this.m_debugSimulatePacketLoss = value;
            }
        }

        public bool UseXNANetworking
        {
            get
            {
                return this.m_bUseXNANetworking;
            }
            set
            {
                this.m_bUseXNANetworking = value;
            }
        }
    }
}
