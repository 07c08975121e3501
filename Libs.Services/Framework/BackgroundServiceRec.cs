namespace Libs.Services.Framework
{
    using System;
    using Libs.Util.DebugEx;
   
    /// <summary>
    /// Background service record.
    /// </summary>
    class BackgroundServiceRec : IBackgroundService, IBackgroundServiceControl
    {
        #region Private Attributes

        /// <summary>
        /// Service factory where this service is created from.
        /// </summary>
        IBackgroundServiceFactory m_factory;

        /// <summary>
        /// The background service.
        /// </summary>
        IBackgroundService m_service;

        /// <summary>
        /// State of the background service.
        /// </summary>
        BackgroundServiceState m_state;

        /// <summary>
        /// Time to wake up.
        /// </summary>
        DateTime m_wakeTime;

        /// <summary>
        /// Wake up now.
        /// </summary>
        bool m_bWakeNow;

        #endregion

        #region Constructor

        /// <summary>
        /// Object constructor.
        /// </summary>
        /// <param name="factory">Service factory where the service is created from.</param>
        public BackgroundServiceRec(IBackgroundServiceFactory factory)
        {
            m_factory = factory;
            // Failures from Alloc or Init here are not caught and propagate to the caller.
            m_service = factory.Alloc();
            m_service.Init(m_factory.Config);
        }

        #endregion
        
        #region Properties

        /// <summary>
        /// Time to wake up.
        /// </summary>
        public DateTime WakeTime { get { return m_wakeTime; } }

        /// <summary>
        /// Resume service background execution now.
        /// </summary>
        public void Resume()
        {
            // The flag stays set until it is consumed in the Suspended state, so a Resume made
            // while Running or Sleeping wakes the service the next time it suspends.
            WakeNow = true;
        }
        
        /// <summary>
        /// Wake now wake up now.
        /// </summary>
        bool WakeNow { get { return m_bWakeNow; } set { m_bWakeNow = value; } }

        #endregion

        #region IBackgroundService Members

        /// <summary>
        /// Operation to perform the background service operation.
        /// </summary>
        public void Update()
        {
            // Crashed, Disposed and any other state fall to default and are never left from here.
            switch (m_state)
            {
                case BackgroundServiceState.Running:
                    // Suspended is set before the call so the service picks its next state during
                    // it. ContinueRunning keeps it Running, Wait puts it Sleeping, and doing
                    // neither leaves it Suspended until Resume.
                    m_state = BackgroundServiceState.Suspended;
                    Update(this);
                    break;

                case BackgroundServiceState.Suspended:
                    if (WakeNow)
                    {
                        WakeNow = false;
                        // This only rearms the service; its work runs on the following Update, not
                        // this one.
                        m_state = BackgroundServiceState.Running;
                    }
                    break;

                case BackgroundServiceState.Sleeping:
                    // A wake time already past, e.g. from Wait(0) or a negative value, wakes on
                    // the first check. As with Suspended, the service runs on the next Update.
                    if (DateTime.UtcNow >= m_wakeTime)
                        m_state = BackgroundServiceState.Running;
                    break;

                default:    // do nothing
                    break;
            }
        }

        /// <summary>
        /// Check if the service is valid, it means its in the state where valid services are permitted.
        /// </summary>
        public bool IsValidState
        {
            get { return m_state == BackgroundServiceState.Running || 
                m_state == BackgroundServiceState.Suspended || m_state == BackgroundServiceState.Sleeping; }
        }

        /// <summary>
        /// Current background service state.
        /// </summary>
        public BackgroundServiceState State { get { return m_state; } }

        /// <summary>
        /// Execution of the background service temporarily.
        /// </summary>
        /// <param name="miliseconds">Number of miliseconds to sleep before resuming again.</param>
        public void Wait(int miliseconds)
        {
            // For example, Wait(500) at time t makes the first Update at or after t + 500 ms
            // switch to Running. UtcNow keeps the comparison free of local clock shifts.
            m_wakeTime = DateTime.UtcNow.AddMilliseconds(miliseconds);
            m_state = BackgroundServiceState.Sleeping;
        }

        /// <summary>
        /// Keep the service running on the next update.
        /// 
        /// Note that this method is only available to background service.  When the background service
        /// calls this method , the Update() method is about to terminate.  However the outer client
        /// of background feature is still running.  When that client calls update again, that client
        /// will be updated.
        /// </summary>
        public void ContinueRunning()
        {
            m_state = BackgroundServiceState.Running;
        }

        /// <summary>
        /// Operation to initialize the background service.
        /// </summary>
        /// <param name="config">Service configuration.  Note that this configuration must also available
        /// in the service factory.</param>
        public void Init(object config)
        {
            if (IsValidState)
            {
                try
                {
                    m_service.Init(config);
                }
                catch (Exception e)
                {
                    // Crashed is outside IsValidState, so later Init and Update calls are skipped.
                    // Unlike Update, a failed Init gets no restart.
                    m_state = BackgroundServiceState.Crashed;
                    ExceptionLog.Add(LogEntryType.ErrRecover, e);
                }
            }
        }

        /// <summary>
        /// Operation to get the background service to perform the work now.
        /// </summary>
        /// <param name="control">Control object so that the service can go to suspend, sleeping or crashed.</param>
        public void Update(IBackgroundServiceControl control)
        {
            if (IsValidState)
            {
                try
                {
                    m_service.Update(control);
                }
                catch (Exception e)
                {
                    // RestartService leaves the state Running, so the fresh instance is updated on
                    // the next tick.
                    RestartService();
                    ExceptionLog.Add(LogEntryType.ErrRecover, e);
                }
            }
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Release resource allocated by this instance.  Once disposed, the service goes to
        /// Disposed state.
        /// </summary>
        public void Dispose()
        {
            if (State != BackgroundServiceState.Disposed)
            {
                // State is set first, so a repeat call does nothing even when the inner Dispose
                // throws.
                m_state = BackgroundServiceState.Disposed;
                try
                {
                    m_service.Dispose();
                }
                catch (Exception e)
                {
                    ExceptionLog.Add(LogEntryType.ErrRecover, e);
                }
            }
        }
        #endregion

        #region Crash Handler

        /// <summary>
        /// Recover the background service when its crashed.
        /// </summary>
        private void RestartService()
        {
            m_state = BackgroundServiceState.Running;

            // Dispose the crashed service without ceremony
            if (m_service != null)
            {
                try
                {
                    m_service.Dispose();
                }
                catch (Exception e)
                {
                    ExceptionLog.Add(LogEntryType.ErrRecover, e);
                }
                m_service = null; // kill it!
            }

            // Shake the dust off - this will cause garbage collection
            System.GC.Collect();
            // Blocks until queued finalizers have run, so anything the discarded instance releases
            // in its finalizer is freed before the replacement is allocated.
            System.GC.WaitForPendingFinalizers();

            // Allocate new service.  
            m_service = m_factory.Alloc();
            m_service.Init(m_factory.Config);
        }
        #endregion
    }
}
