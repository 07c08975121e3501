/*
 * Wraps one window for the window manager, tracking its lifecycle status, children and effect and
 * forwarding calls to it. Forwarded calls run only in a valid state. With the integrity guard
 * enabled, an exception from a forwarded call is logged, the record is marked CrashClosed and a
 * neutral value is returned, so that window is not called again through this record. Dispose
 * always ends in Disposed.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Libs.Util.DebugEx;

namespace Libs.Core.WindowManager
{
    internal class WindowRecord : IWindowRecord
    {
        private IWindow m_window;
        private WindowStatus m_status;
        private bool m_bIntegrityGuardEnabled;
        private Point m_hookPoint;
        /// <summary>
        /// AddChild ignores null, and Children hands out this live list rather than a copy.
        /// </summary>
        private List<IWindowRecord> m_children = new List<IWindowRecord>();
        private bool m_bPVSFlagged;
        private WindowEffectRecord m_effect;
        private bool m_bIsFirewall;
        /// <summary>
        /// Keeps its default until a crash is recorded: Crashed when the status becomes
        /// CrashClosed, or CrashedDuringDispose when the window's Dispose throws.
        /// </summary>
        private WindowCompletionStatus m_completionStatus;

        public WindowRecord(bool bIntegrityGuardEnabled, IWindow window, bool bIsFirewall)
        {
            m_bIntegrityGuardEnabled = bIntegrityGuardEnabled;
            m_bIsFirewall = bIsFirewall;

            m_window = window;
            // Records start Running, a state from which the status setter accepts any value.
            m_status = WindowStatus.Running;
        }

        public bool IsPVSFlagged
        {
            get { return m_bPVSFlagged; }
            set { m_bPVSFlagged = value; }
        }

        public bool IsFirewall
        {
            get { return m_bIsFirewall; }
        }

        public WindowCompletionStatus CompletionStatus
        {
            get { return m_completionStatus; }
        }

        public Point HookPoint
        {
            get { return m_hookPoint; }
            set { m_hookPoint = value; }
        }

        public bool HasChildren
        {
            get { return m_children.Count > 0; }
        }

        public IWindow Handle
        {
            get { return m_window; }
        }

        public WindowStatus Status
        {
            get { return m_status; }
            set
            {
                // Applies a one-way lifecycle. Running and Suspended accept any value; Closing
                // moves only to Closed, Disposed or CrashClosed; Closed only to Disposed or
                // CrashClosed; CrashClosed only to Disposed; Disposed accepts nothing. Any other
                // request is ignored without error, so setting Running on a Closed record leaves
                // it Closed.
                switch(m_status)
                {
                    case WindowStatus.Running:
                    case WindowStatus.Suspended:
                        m_status = value;
                        break;

                    case WindowStatus.Closing:
                        switch (value)
                        {
                            case WindowStatus.Closed:
                            case WindowStatus.Disposed:
                            case WindowStatus.CrashClosed:
                                m_status = value;
                                break;
                        }
                        break;

                    case WindowStatus.Closed:
                        switch (value)
                        {
                            case WindowStatus.Disposed:
                            case WindowStatus.CrashClosed:
                                m_status = value;
                                break;
                        }
                        break;

                    case WindowStatus.CrashClosed:
                        switch (value)
                        {
                            case WindowStatus.Disposed:
                                m_status = value;
                                break;
                        }
                        break;

                    case WindowStatus.Disposed:
                        break;
                }

                // Checked after the switch, so completion is marked Crashed whenever the record is
                // CrashClosed after a set, even when the requested value was ignored.
                if (m_status == WindowStatus.CrashClosed)
                {
                    m_completionStatus = WindowCompletionStatus.Crashed;
                }
            }
        }

        public bool IsValidState
        {
            // Closing is excluded, so a closing window receives no forwarded update, draw, rect or
            // caps calls, while IsRunning still counts it as running.
            get { return m_status == WindowStatus.Running || m_status == WindowStatus.Suspended || m_status == WindowStatus.Closed; }
        }

        public bool IsRunning
        {
            get { return m_status == WindowStatus.Running || m_status == WindowStatus.Closing; }
        }

        public WindowEffectRecord Effect
        {
            get { return m_effect; }
            set { m_effect = value; }
        }

        public void AddChild(IWindowRecord win)
        {
            if (win != null)
            {
                m_children.Add(win);
            }
        }

        public List<IWindowRecord> Children
        {
            get { return m_children; }
        }

        public bool IsDisposed
        {
            get { return m_status == WindowStatus.Disposed; }
        }

        public int Caps
        {
            get
            {
                if (IsValidState == false)
                {
                    return 0;
                }

                // Without the guard, an exception from the window reaches the caller. With it, the
                // record turns CrashClosed, logs the crash and answers 0, and from then on
                // IsValidState is false, so the window is not called again.
                if (m_bIntegrityGuardEnabled == true)
                {
                    try
                    {
                        return m_window.Caps;
                    }
                    catch (Exception e)
                    {
                        this.Status = WindowStatus.CrashClosed;
                        ExceptionLog.Add(LogEntryType.Crash, e);
                        return 0;
                    }
                }

                return m_window.Caps;
            }
        }

        public Rectangle Rect
        {
            get
            {
                if (IsValidState == false)
                {
                    return Rectangle.Empty;
                }

                // Same guard pattern as Caps, returning Rectangle.Empty for invalid states and for
                // crashes.
                if (m_bIntegrityGuardEnabled == true)
                {
                    try
                    {
                        return m_window.Rect;
                    }
                    catch (Exception e)
                    {
                        this.Status = WindowStatus.CrashClosed;
                        ExceptionLog.Add(LogEntryType.Crash, e);
                        return Rectangle.Empty;
                    }
                }

                return m_window.Rect;
            }
            set
            {
                // Unless the state is valid, the setter drops the value without error.
                if (IsValidState == true)
                {
                    if (m_bIntegrityGuardEnabled == true)
                    {
                        try
                        {
                            m_window.Rect = value;
                            return;
                        }
                        catch (Exception e)
                        {
                            this.Status = WindowStatus.CrashClosed;
                            ExceptionLog.Add(LogEntryType.Crash, e);
                            return;
                        }
                    }

                    m_window.Rect = value;
                }
            }
        }

        public void ForceInstantChange(WindowProperty property)
        {
            if (IsValidState == true)
            {
                if (m_bIntegrityGuardEnabled == true)
                {
                    try
                    {
                        m_window.ForceInstantChange(property);
                        return;
                    }
                    catch (Exception e)
                    {
                        this.Status = WindowStatus.CrashClosed;
                        ExceptionLog.Add(LogEntryType.Crash, e);
                        return;
                    }
                }

                m_window.ForceInstantChange(property);
            }
        }

        public void SYS_Update(IWindowMgr winMgr)
        {
            // Update, draw and ForceInstantChange follow the same rule: they are skipped unless
            // the state is valid, and with the guard a throwing window is closed as crashed and
            // logged instead of propagating.
            if (IsValidState == true)
            {
                if (m_bIntegrityGuardEnabled == true)
                {
                    try
                    {
                        m_window.SYS_Update(winMgr);
                        return;
                    }
                    catch (Exception e)
                    {
                        this.Status = WindowStatus.CrashClosed;
                        ExceptionLog.Add(LogEntryType.Crash, e);
                        return;
                    }
                }

                m_window.SYS_Update(winMgr);
            }
        }

        public void SYS_Draw(ref Point winOffset)
        {
            if (IsValidState == true)
            {
                if (m_bIntegrityGuardEnabled == true)
                {
                    try
                    {
                        m_window.SYS_Draw(ref winOffset);
                        return;
                    }
                    catch (Exception e)
                    {
                        this.Status = WindowStatus.CrashClosed;
                        ExceptionLog.Add(LogEntryType.Crash, e);
                        return;
                    }
                }

                m_window.SYS_Draw(ref winOffset);
            }
        }

        public void Dispose()
        {
            // The status becomes Disposed before the window's own Dispose runs. Because the setter
            // accepts Disposed from every other state, a second call does nothing and forwarded
            // calls stop even if Dispose throws.
            if (this.Status != WindowStatus.Disposed)
            {
                this.Status = WindowStatus.Disposed;
                
                if (m_bIntegrityGuardEnabled == true)
                {
                    try
                    {
                        m_window.Dispose();
                    }
                    catch (Exception e)
                    {
                        // Replaces any earlier Crashed value; the status stays Disposed.
                        m_completionStatus = WindowCompletionStatus.CrashedDuringDispose;
                        ExceptionLog.Add(LogEntryType.Crash, e);
                    }
                }
                else
                {
                    m_window.Dispose();
                }
            }
        }
    }
}
