using System.Collections.Generic;
using System.Threading;

using Xna = Microsoft.Xna.Framework;

namespace Libs.Services.Framework
{
    //! This class represent the service manager layer which runs on a thread.
    public class BackgroundServiceThread
    {
        static BackgroundServiceThread g_workerThread;
        static object           g_staticLock = new object();   

        AutoResetEvent          m_eventWaitForWork = new AutoResetEvent(false);
        object                  m_lock = new object();
        int                     m_threadAffinity;
        bool                    m_bStateCloseNow;
        BackgroundServiceMgr    m_backgroundServiceMgr;

        object                  m_wakeListLock = new object();
        List<ServiceId>         m_wakeList = new List<ServiceId>();

        BackgroundServiceThread(IBackgroundServiceRegistry backgroundServiceRegistry, int threadAffinity)
        {
            m_threadAffinity = threadAffinity;
            m_backgroundServiceMgr = new BackgroundServiceMgr(backgroundServiceRegistry);
        }

        bool StateCloseScheduled
        {
            get
            {
                lock (m_lock) return m_bStateCloseNow;
            }
            set
            {
                lock (m_lock) m_bStateCloseNow = value;
            }
        }

        void Wake()
        {
            m_eventWaitForWork.Set();
        }

        void Wake(ServiceId serviceId)
        {
            lock (m_wakeListLock) m_wakeList.Add(serviceId);
            m_eventWaitForWork.Set();
        }

        public void Main()
        {
#if XBOX
            Thread currentThread = Thread.CurrentThread;
            currentThread.SetProcessorAffinity(new int[] { m_threadAffinity });
#endif
            while (true)
            {
                if (StateCloseScheduled)
                {
                    m_backgroundServiceMgr.Dispose();
                    break;
                }

                WakeServices();

                int ms = m_backgroundServiceMgr.Update();
                if (ms > 0)
                {
                    m_eventWaitForWork.WaitOne(ms);
                }
            }
        }

        public void WakeServices()
        {
            lock (m_wakeListLock)
            {
                for (int i = 0; i < m_wakeList.Count; ++i)
                {
                    m_backgroundServiceMgr.Wake(m_wakeList[i]);
                }
                m_wakeList.Clear();
            }
        }

        //! static methods
        static public void ThreadInit(IBackgroundServiceRegistry backgroundServiceRegistry, int threadAffinity)
        {
            lock (g_staticLock)
            {
                if (g_workerThread == null)
                {
                    var workerThread = new BackgroundServiceThread(backgroundServiceRegistry, threadAffinity);
                    var thread = new Thread(workerThread.Main);
                    thread.Start();
                    g_workerThread = workerThread;
                }
            }
        }

        static public void ThreadWake(ServiceId serviceId)
        {
            lock (g_staticLock)
            {
                if (g_workerThread != null)
                {
                    g_workerThread.Wake(serviceId);
                }
            }
        }

        static public void ThreadShutdown()
        {
            lock (g_staticLock)
            {
                if (g_workerThread != null)
                {
                    g_workerThread.StateCloseScheduled = true;
                    g_workerThread.Wake();
                    g_workerThread = null;
                }
            }
        }
    }
}
