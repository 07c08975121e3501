/*
 * Hands out the entries of every manager in a P2P data registry one at a time, each as a started
 * asynchronous get. A manager index and an entry index persist across calls, so successive calls
 * continue where the last one stopped.
 */
using System;

namespace Libs.Services.Net.Util.P2P
{
    internal class DataMgr
    {
        private IP2PDataRegistry m_p2pDataRegistry;
        private bool m_bIsDevServer;
        private int m_dataMgrIdx;
        private int m_dataMgrSubIdx;


        public DataMgr(IP2PDataRegistry p2pDataRegistry, bool bIsDevServer)
        {
            m_p2pDataRegistry = p2pDataRegistry;
            m_bIsDevServer = bIsDevServer;
        }

        /// <summary>
        /// Skips null managers, exhausted managers and entries whose BeginGet returns null. It
        /// returns null once the manager index passes the registry's end. Example: with managers
        /// holding 2 and 0 entries, the calls yield entry (0,0), then entry (0,1), then null.
        /// </summary>
        public IAsyncStatusDataGet BeginGetNext()
        {
            IAsyncStatusDataGet dataGetter;
            bool bAgain;

            dataGetter = null;
            bAgain = false;

            do
            {
                bAgain = false;

                if (m_dataMgrIdx < m_p2pDataRegistry.Count)
                {
                    IP2PDataMgr dataMgr = m_p2pDataRegistry[m_dataMgrIdx];

                    if (dataMgr != null && m_dataMgrSubIdx < dataMgr.Count)
                    {
                        dataGetter = dataMgr.BeginGet(m_dataMgrSubIdx);

                        m_dataMgrSubIdx++;

                        bAgain = (dataGetter == null);
                    }
                    else
                    {
                        m_dataMgrIdx++;
                        m_dataMgrSubIdx = 0;

                        bAgain = true;
                    }
                }

            } while (bAgain);

            return dataGetter;
        }
    }
}
