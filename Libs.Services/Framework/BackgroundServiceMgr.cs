/*
 * Owns one record per registered background service, looked up by ServiceId through an index into
 * a list. Update lets every record run, then reports how many milliseconds the caller may wait
 * before the next Update: -1 when some service is running, otherwise the time until the earliest
 * sleeping service wakes, capped at TIMEOUT. Wake resumes a single service by id. After Dispose,
 * Wake does nothing and Update just returns TIMEOUT.
 */
namespace Libs.Services.Framework
{
    using System;
    using System.Collections.Generic;

    public class BackgroundServiceMgr : IDisposable
    {
        /// <summary>
        /// Upper bound in milliseconds on the wait returned by Update and FindTimeout.
        /// </summary>
        private const int TIMEOUT = 1000;

        private bool m_bIsDisposed = false;
        private List<BackgroundServiceRec> m_serviceList = new List<BackgroundServiceRec>();
        /// <summary>
        /// Maps a service id to its position in m_serviceList.
        /// </summary>
        private Dictionary<ServiceId, int> m_services = new Dictionary<ServiceId, int>();

        public BackgroundServiceMgr(IBackgroundServiceRegistry registry)
        {
            for (int i = 0; i < registry.Count; i++)
            {
                ServiceId serviceId = registry[i].ServiceId;
                BackgroundServiceRec service = new BackgroundServiceRec(registry[i]);
                // With a duplicate ServiceId the later entry takes over the dictionary slot, but
                // both records stay in the list and both are still updated.
                m_services[serviceId] = m_serviceList.Count;
                m_serviceList.Add(service);
            }
        }

        public void Dispose()
        {
            if (!m_bIsDisposed)
            {
                m_bIsDisposed = true;
                for (int i = 0; i < m_serviceList.Count; i++)
                {
                    m_serviceList[i].Dispose();
                    m_serviceList[i] = null;
                }
                m_services.Clear();
                m_serviceList.Clear();
                m_services = null;
                m_serviceList = null;
            }
        }

        public void Wake(ServiceId serviceId)
        {
            if (!m_bIsDisposed)
            {
                if (m_services.ContainsKey(serviceId))
                {
                    int index = m_services[serviceId];
                    m_serviceList[index].Resume();
                }
            }
        }

        public int Update()
        {
            if (!m_bIsDisposed)
            {
                for (int i = 0; i < m_serviceList.Count; i++)
                {
                    m_serviceList[i].Update();
                }

                return FindTimeout();
            }
            return TIMEOUT;
        }

        public int FindTimeout()
        {
            var now = System.DateTime.UtcNow;
            int timeout = TIMEOUT;

            for (int i = 0; i < m_serviceList.Count; i++)
            {
                // Example: with TIMEOUT 1000 and two sleeping services waking in 250 ms and 700
                // ms, the result is 250; with nothing sleeping or running it stays 1000. Other
                // states leave the timeout unchanged.
                switch (m_serviceList[i].State)
                {
                    case BackgroundServiceState.Sleeping:
                        {
                            var sleepTime = m_serviceList[i].WakeTime - now;
                            if (sleepTime.TotalMilliseconds < timeout)
                            {
                                timeout = (int)sleepTime.TotalMilliseconds;
                            }
                        }
                        break;
                    case BackgroundServiceState.Running:
                        // A running service needs to be updated again at once, so the scan stops
                        // and -1 is returned whatever the later entries hold.
                        return -1;
                }
            }

            return timeout;
        }
    }
}
