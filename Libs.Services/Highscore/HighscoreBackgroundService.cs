using System;
using Libs.Services.Framework;
using Libs.Services.Storage.DB;
using Libs.Util.DebugEx;

namespace Libs.Services.Highscore
{
    /// <summary>
    /// Runs one queued highscore command per Update call. It also makes sure the tables are loaded
    /// before any other command executes.
    /// </summary>
    public class HighscoreBackgroundService : IBackgroundService, IDisposable
    {
        #region Constants
        /// <summary>
        /// Compared against the command's ExecuteCount. Once a retrying command reaches 3, it is
        /// marked Failed and dropped.
        /// </summary>
        private const int RETRY_COUNT = 3;
        /// <summary>
        /// Passed to control.Wait before a Retrying command runs again.
        /// </summary>
        private const int RETRY_DELAY = 250;
        #endregion

        #region Variables
        private LargeDBTableMgr m_dbTableMgr;
        private bool m_bHasLoaded;
        #endregion

        #region Constructors
        public HighscoreBackgroundService()
        {
        }
        #endregion

        #region Public functions
        /// <summary>
        /// Cleanup function is called when all threads have been told to shutdown, before
        /// the threads are actually stopped for good
        /// </summary>
        public void Dispose()
        {
            if (m_dbTableMgr != null)
            {
                // This only drops the reference. The next Update would reach m_dbTableMgr as null.
                m_dbTableMgr = null;
            }
        }

        /// <summary>
        /// Initializes the highscore background service
        /// </summary>
        /// <param name="config">
        /// Highscore config, expected format: IDBTableRegistry
        /// </param>
        public void Init(object config)
        {
            // Create the database mgr
            m_dbTableMgr = new LargeDBTableMgr((IDBTableRegistry)config);
        }

        /// <summary>
        /// Process background job update
        /// </summary>
        /// <param name="control">Interface to BackgroundThreadService</param>
        public void Update(IBackgroundServiceControl control)
        {
            // Check if we've loaded it already
            if (!m_bHasLoaded)
            {
                // When the queue is empty, nothing is inserted. The load is deferred until the
                // first command arrives.
                HighscoreCmd cmd = HighscoreQueue.Peek();
                // A load already at the head is not duplicated. Any other command at the head gets
                // a load inserted in front of it.
                if (cmd != null && !(cmd is HighscoreCmdLoad))
                {
                    // Load the tables first
                    HighscoreQueue.Insert(new HighscoreCmdLoad());
                }
            }

            // Go over all the commands
            HighscoreCmd runningCmd = HighscoreQueue.Peek();
            // A command that stays Working or Retrying is kept at the head, and the next Update
            // executes it again.
            if (runningCmd != null)
            {
                try
                {
                    // Execute command
                    runningCmd.Execute(m_dbTableMgr);

                    // Done processing, should we remove it?
                    AsyncStatus st = runningCmd.Status;
                    if (st != AsyncStatus.Working)
                    {
                        // Failing is turned into Failed so that the removal branch below handles
                        // it.
                        if (st == AsyncStatus.Failing)
                        {
                            runningCmd.Status = AsyncStatus.Failed;
                            st = runningCmd.Status;
                        }

                        // Only Retrying keeps the command queued. Every other finished status
                        // removes it.
                        if (st == AsyncStatus.Retrying)
                        {
                            // Should we retry execution?
                            if (runningCmd.ExecuteCount < RETRY_COUNT)
                            {
                                // Retry command in a little bit
                                control.Wait(RETRY_DELAY);
                            }
                            else
                            {
                                // Took too long, give up
                                runningCmd.Status = AsyncStatus.Failed;

                                // Remove command in it's failed state
                                HighscoreQueue.Remove(runningCmd);
                            }
                        }
                        else
                        {
                            // If we are loading, then we are now done loading
                            if (!m_bHasLoaded && (runningCmd is HighscoreCmdLoad))
                            {
                                // Every finished status other than Retrying reaches here, so the
                                // flag is set when a load leaves the queue through this branch.
                                m_bHasLoaded = true;
                            }

                            // Remove the command once it's done
                            HighscoreQueue.Remove(runningCmd);
                        }
                    }
                }
                catch (Exception e)
                {
                    // Logging the command text shows which table, name or score was involved.
                    ExceptionLog.Add(LogEntryType.Error, e, "Highscore> ERROR: A exception was thrown inside the cmd: " + DEBUG_GetCmdString(runningCmd) + ".");

                    // Indicate an error so UI can pop up and we can remove it in this case
                    runningCmd.Status = AsyncStatus.Failed;
                    // Removing the command keeps one throwing command from blocking the queue. A
                    // load removed here leaves m_bHasLoaded false, so the next Update inserts a
                    // fresh load.
                    HighscoreQueue.Remove(runningCmd);
                }

                // Do we have a follow up command?
                runningCmd = HighscoreQueue.Peek();

                // Is this background thread suspended and we have a new command that came in?
                if (control.State == BackgroundServiceState.Suspended && HighscoreQueue.Peek() != null)
                {
                    // Commands may have been pushed while this one executed, so a suspended thread
                    // is resumed.
                    control.ContinueRunning();
                }
            }

            // Update the dirty flag if we have tables to check
            try
            {
                // This throws if m_dbTableMgr is null, for example after Dispose.
                HighscoreQueue.IsDirty = m_dbTableMgr.IsDirty();
            }
            catch (Exception e)
            {
                ExceptionLog.Add(LogEntryType.Error, e);
                // When the dirty state cannot be read, it is reported as dirty.
                HighscoreQueue.IsDirty = true;
            }
        }
        #endregion

        #region Private functions
        /// <summary>
        /// Any command that is not Get, Add or Load is labelled Save.
        /// </summary>
        private string DEBUG_GetCmdString(CmdBase cmd)
        {
            if (cmd is HighscoreCmdGet)
            {
                return String.Format("CMD \"Get: {0}:'{1}'\"", ((HighscoreCmdGet)cmd).TableId, ((HighscoreCmdGet)cmd).Name);
            }
            else if (cmd is HighscoreCmdAdd)
            {
                return String.Format("CMD \"Add: {0}:'{1}':{2}\"", ((HighscoreCmdAdd)cmd).TableId, ((HighscoreCmdAdd)cmd).Name, ((HighscoreCmdAdd)cmd).Score);
            }
            else if (cmd is HighscoreCmdLoad)
            {
                return String.Format("CMD \"Load: {0}\"", cmd.Tag);
            }
            else
            {
                return String.Format("CMD \"Save: {0}\"", cmd.Tag);
            }
        }
        #endregion
    }
}
