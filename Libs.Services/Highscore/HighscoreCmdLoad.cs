/*
 * Loads every highscore table from storage as a polled state machine: each Execute call advances
 * at most one step and reports progress through Status. It first waits until AsyncIO has a
 * connected storage device. Then, for each table index, it starts an asynchronous load, polls it
 * on later calls, and deserializes the bytes into the table manager before moving to the next
 * index. Status becomes Completed after the last table and Failed when a load does not finish
 * successfully.
 */
namespace Libs.Services.Highscore
{
    using System;
    using Framework;
    using Storage.Async;
    using Storage.DB;
    using Util.DebugEx;

    internal class HighscoreCmdLoad : HighscoreCmd
    {
        private const String DB_NAME = "Highscores";

        private enum State
        {
            WaitForIOReady,
            BeginLoad,
            Loading,
        }

        private State m_state;
        /// <summary>
        /// Pending load for the table in m_tableId; read only in the Loading state.
        /// </summary>
        private IAsyncStatusLoad m_load;
        /// <summary>
        /// Next table index to load; advanced as soon as its load is started.
        /// </summary>
        private int m_tableIdx;
        private int m_tableId;

        public HighscoreCmdLoad()
            : base(null)
        {
            CmdReady();
        }

        public override void Execute(LargeDBTableMgr tableMgr)
        {
            base.ExecuteNow();

            switch (m_state)
            {
                case State.WaitForIOReady:
                    Status = AsyncStatus.Working;
                    if (AsyncIO.StorageDevice != null)
                    {
                        if (AsyncIO.StorageDevice.IsConnected)
                        {
                            m_state = State.BeginLoad;
                        }
                    }
                    break;

                case State.BeginLoad:
                    if (m_tableIdx < tableMgr.GetTableCount())
                    {
                        Status = AsyncStatus.Working;
                        m_tableId = tableMgr.IndexToId(m_tableIdx);
                        // The file name is DB_NAME followed by the table id, so table id 3 is read
                        // from Highscores3.
                        m_load = AsyncIO.Load(String.Format("{0}{1}", DB_NAME, m_tableId));
                        m_state = State.Loading;
                        ++m_tableIdx;
                    }
                    else
                    {
                        Status = AsyncStatus.Completed;
                    }
                    break;

                case State.Loading:
                    Status = AsyncStatus.Working;
                    if (m_load.IsCompleted)
                    {
                        if (m_load.Status == AsyncStatus.Completed)
                        {
                            try
                            {
                                byte[] content = m_load.Content;
                                tableMgr.Deserialize(m_tableId, content, content.Length);
                            }
                            catch (Exception e)
                            {
                                ExceptionLog.Add(LogEntryType.STORAGE_ERROR, e, "Failed to fill highscore table");
                                // A table that fails to deserialize is logged and the manager is
                                // reset to defaults, but loading still goes on with the next
                                // table.
                                tableMgr.SetToDefault();
                            }
                            m_state = State.BeginLoad;
                            Status = AsyncStatus.Working;
                        }
                        else
                        {
                            // The state stays Loading, so each later Execute call reports Failed
                            // again.
                            Status = AsyncStatus.Failed;
                        }
                    }
                    break;

                default:
                    Status = AsyncStatus.Failed;
                    break;
            }
        }
    }
}
