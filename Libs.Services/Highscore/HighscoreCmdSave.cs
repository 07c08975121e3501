/*
 * Saves each dirty highscore table to its own storage file, one step per Execute call. A state
 * machine first waits until the async storage device exists and is connected. It then walks the
 * table manager's tables by index. For a dirty table it serializes it, dispatches an async save
 * and waits in the Saving state until that save completes, then moves to the next index. Status
 * stays Working throughout and turns Completed once the index passes the table count.
 */
using System;

using Framework = Libs.Services.Framework;
using Storage = Libs.Services.Storage;
using Async = Libs.Services.Storage.Async;

namespace Libs.Services.Highscore
{   
    /// <summary>
    /// Class: HighscoreCmdSave
    /// Provides save method to the background thread mgr
    /// </summary>
    class HighscoreCmdSave : HighscoreCmd
    {
        /// <summary>
        /// The states run WaitForIOReady first, then BeginSave and Saving alternate once per dirty
        /// table, until BeginSave runs out of tables.
        /// </summary>
        enum State
        {
            WaitForIOReady,
            BeginSave,
            Saving,
        }      

        const String DB_NAME = "Highscores";
        State m_state = State.WaitForIOReady;
        Async.IAsyncStatusSave m_save;
        int m_tableIdx;
        int m_tableId;

        public HighscoreCmdSave()
            : base(null)
        {
            CmdReady();
        }

        public override void Execute(Libs.Services.Storage.DB.LargeDBTableMgr tableMgr)
        {
            base.Execute(tableMgr);

            switch (m_state)
            {
                case State.WaitForIOReady:
                    {
                        this.Status = Framework.AsyncStatus.Working;

                        if (Async.AsyncIO.StorageDevice != null && Async.AsyncIO.StorageDevice.IsConnected)
                        {
                            m_state = State.BeginSave;
                        }
                    }
                    break;

                case State.BeginSave:
                    {
                        if (m_tableIdx < tableMgr.GetTableCount())
                        {
                            try
                            {
                                // m_tableIdx is already advanced when Saving hands back to
                                // BeginSave, so each table is visited once, and a clean table
                                // costs one Execute call with no IO.
                                m_tableId = tableMgr.IndexToId(m_tableIdx);

                                // The file name is the database name followed by the id, so table
                                // id 3 goes to "Highscores3". A null result from Serialize
                                // surfaces as an exception on AsBytes and marks the command
                                // Failed.
                                if (tableMgr.IsDirty(m_tableId)) // Do save
                                {
                                    // Serialize
                                    var serializedArray = tableMgr.Serialize(m_tableId, true);

                                    // Dispatch an Async IO
                                    m_save = Async.AsyncIO.Save(String.Format("{0}{1}", DB_NAME, m_tableId), serializedArray.AsBytes, serializedArray.Length, true);

                                    // Change state and wait for save to finish
                                    m_state = State.Saving;
                                    this.Status = Framework.AsyncStatus.Working;
                                }

                                m_tableIdx++;
                            }
                            catch (Exception ex)
                            {
                                Util.DebugEx.ExceptionLog.Add(Util.DebugEx.LogEntryType.Error, ex, "Failed to get highscore table");
                                this.Status = Framework.AsyncStatus.Failed;
                            }
                        }
                        else
                        {
                            // Completed
                            this.Status = Framework.AsyncStatus.Completed;
                        }
                    }
                    break;

                case State.Saving:
                    {
                        this.Status = Framework.AsyncStatus.Working;

                        // The command only moves on after the async save reports completion, so at
                        // most one save from this command is in flight at a time.
                        if (m_save.IsCompleted)
                        {
                            m_state = State.BeginSave;
                        }
                    }
                    break;

                default:
                    this.Status = Framework.AsyncStatus.Failed;
                    break;
            }
            
        }
    }
}
