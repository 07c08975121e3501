using System;
using System.Collections.Generic;
using Libs.Services.Framework;

namespace Libs.Services.Highscore
{
    /// <summary>
    /// Static queue shared by every caller and the background thread. g_lock guards both the list
    /// and the dirty flag.
    /// </summary>
    internal class HighscoreQueue
    {
        #region Variables
        private static object g_lock = new object();
        private static List<HighscoreCmd> g_cmdQueue = new List<HighscoreCmd>();
        private static bool g_bIsDirty;
        #endregion

        #region Properties
        /// <summary>
        /// Gets the number of items in the queue - thread safe
        /// </summary>
        public static int Count
        {
            get
            {
                int rCount;
                lock (g_lock)
                {
                    rCount = g_cmdQueue.Count;
                }
                return rCount;
            }
        }

        /// <summary>
        /// Gets/sets a value indicating if anything in the tables are dirty - thread safe
        /// </summary>
        public static bool IsDirty
        {
            get
            {
                bool bIsDirty;
                lock (g_lock)
                {
                    // Pending commands count as dirty. Setting IsDirty to false does not clear it
                    // while commands remain queued.
                    bIsDirty = g_cmdQueue.Count > 0 || g_bIsDirty;
                }
                return bIsDirty;
            }
            set
            {
                lock (g_lock)
                {
                    g_bIsDirty = value;
                }
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Pushes a new command onto the end of the queue - thread safe
        /// </summary>
        public static void Push(HighscoreCmd cmd)
        {
            lock (g_lock)
            {
                // The thread is woken while the lock is still held, so the command is already
                // visible when the thread wakes.
                g_cmdQueue.Add(cmd);

                // Wake the background save thread
                BackgroundServiceThread.ThreadWake(ServiceId.Highscore);
            }
        }

        /// <summary>
        /// Pushes a new command onto the beginning of the queue - thread safe
        /// </summary>
        public static void Insert(HighscoreCmd cmd)
        {
            lock (g_lock)
            {
                // Insert puts a command ahead of everything else. The service uses it to run the
                // load first.
                g_cmdQueue.Insert(0, cmd);

                // Wake the background save thread
                BackgroundServiceThread.ThreadWake(ServiceId.Highscore);
            }
        }

        /// <summary>
        /// Pops the next command from the beginning of the queue - thread safe
        /// </summary>
        public static HighscoreCmd Pop()
        {
            HighscoreCmd rCmd;
            lock (g_lock)
            {
                rCmd = null;
                // An empty queue returns null rather than throwing.
                if (g_cmdQueue.Count > 0)
                {
                    rCmd = g_cmdQueue[0];
                    g_cmdQueue.RemoveAt(0);
                }
            }
            return rCmd;
        }

        /// <summary>
        /// Peeks at the next command from the beginning of the queue - thread safe
        /// </summary>
        public static HighscoreCmd Peek()
        {
            HighscoreCmd rCmd;
            lock (g_lock)
            {
                rCmd = null;
                // The command stays in the queue. Callers remove it later with Remove.
                if (g_cmdQueue.Count > 0)
                {
                    rCmd = g_cmdQueue[0];
                }
            }
            return rCmd;
        }
        
        public static void Remove(HighscoreCmd cmd)
        {
            lock (g_lock)
            {
                // The search uses IndexOf rather than index 0 because an Insert between Peek and
                // Remove can change the head. Removing a command that is not present does nothing.
                int nIndex = g_cmdQueue.IndexOf(cmd);
                if (nIndex >= 0)
                {
                    g_cmdQueue.RemoveAt(nIndex);
                }
            }
        }

        /// <summary>
        /// Calls to this method are compiled away unless __DEBUG_HIGHSCORE is defined.
        /// </summary>
        [System.Diagnostics.Conditional("__DEBUG_HIGHSCORE")]
        public static void DEBUG_DumpQueue()
        {
            lock (g_lock)
            {
                for (int i = 0; i < g_cmdQueue.Count; i++)
                {
                    HighscoreCmd cmd = g_cmdQueue[i];
                    if (cmd is HighscoreCmdGet || cmd is HighscoreCmdAdd)
                    {
                    }
                }
            }
        }
        #endregion
    }
}
