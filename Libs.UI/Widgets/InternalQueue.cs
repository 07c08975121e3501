/*
 * Defers child-window adds and closes for one parent window. Add and Remove only record commands,
 * and Update replays them in queue order against the window manager. Each Add makes the window a
 * child of the parent, and each Remove closes the window. Commands for the same window are not
 * merged, so queuing both an add and a remove runs both.
 */
using System;
using System.Collections.Generic;
using Libs.Core.WindowManager;
namespace Libs.UI.Widgets
{
    internal class InternalQueue
    {
        private enum OperationType
        { 
            Add,
            Remove
        }
        private class Cmd
        {
            public OperationType Type;
            public IWindow Window; 
            public Cmd (OperationType type, IWindow window )
            {
                Type = type;
                Window = window;
            }
        }
        #region Field declarations
        private IWindow m_parent;
        private List<Cmd> m_list = new List<Cmd>();
        #endregion

        #region Properties
        public bool IsEmpty { get { return m_list.Count == 0; } }
        #endregion

        #region Member Methods
        public InternalQueue(IWindow parent)
        {
            m_parent = parent;
        }
        public void Add(IWindow window)
        {
            m_list.Add(new Cmd(OperationType.Add, window));
        }

        public void Remove(IWindow window)
        {
            m_list.Add(new Cmd(OperationType.Remove, window));
        }

        public void Update(IWindowMgr winMgr)
        {
            // A command is removed only after it runs; if AddChild or Close throws, it stays at
            // the head and runs again on the next Update.
            while (m_list.Count > 0)
            {
                Cmd cmd = m_list[0];
                switch (cmd.Type)
                {
                    case OperationType.Add:
                        winMgr.AddChild(m_parent, cmd.Window);
                        break;

                    case OperationType.Remove:
                        winMgr.Close(cmd.Window);
                        break;
                }
                m_list.RemoveAt(0);
            }
        }
                #endregion
                #region Utility Methods
        /// <summary>
        /// Linear search, by reference, for the first pending command on the window; -1 when there
        /// is none.
        /// </summary>
        private int IndexOf(IWindow window)
        {
            for (int i = 0; i < m_list.Count; i++)
            {
                if (m_list[i].Window == window)
                {
                    return i;
                }
            }
            return -1;
        }
        #endregion
    }
}
