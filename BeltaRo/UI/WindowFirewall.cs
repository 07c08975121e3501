/*
 * Wraps another window so that, while WindowMgr.FirewallEnabled is set, an exception from any
 * forwarded member is caught and recorded in a crash flag. A fallback value is returned instead of
 * the exception reaching the window manager. When the setting is off, every call goes straight
 * through and exceptions propagate. The setting is read on every call, so it can be switched at
 * runtime. Only FatalErrorOccured uses the crash flag to stop forwarding; all other members keep
 * calling the wrapped window after a crash.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace BeltaRo.UI
{
    public class WindowFirewall : IWindow
    {
        /// <summary>
        /// Set by any caught exception and never cleared. Once it is true, FatalErrorOccured
        /// reports true without asking the wrapped window.
        /// </summary>
        private bool m_bCrashed;
        /// <summary>
        /// Set by Dispose on the wrapper itself, independently of what the wrapped window reports.
        /// </summary>
        private bool m_bIsDisposed;
        private IWindow m_window;

        public WindowFirewall(IWindow window)
        {
            m_window = window;
            m_bCrashed = false;
        }

        #region IWindow
        #region Properties

        public bool FatalErrorOccured
        {
            get
            {
                // After a crash the wrapped window is not queried again, even if the firewall has
                // since been disabled.
                if (!m_bCrashed)
                {
                    if (WindowMgr.FirewallEnabled)
                    {
                        try
                        {
                            return m_window.FatalErrorOccured;
                        }
                        catch (Exception)
                        {
                            // Falls through to return the freshly set flag, which is now true.
                            m_bCrashed = true;
                        }
                    }
                    else
                    {
                        return m_window.FatalErrorOccured;
                    }
                }
                return m_bCrashed;
            }
        }

        public bool IsDisposed
        {
            get
            {
                // Once the wrapper has been disposed, this returns true without touching the
                // wrapped window.
                if (!m_bIsDisposed)
                {
                    if (WindowMgr.FirewallEnabled)
                    {
                        try
                        {
                            return m_window.IsDisposed;
                        }
                        catch (Exception)
                        {
                            m_bCrashed = true;
                            // A window that failed while answering is reported as not disposed,
                            // and its crash shows through FatalErrorOccured instead.
                            return false;
                        }
                    }
                    else
                    {
                        return m_window.IsDisposed;
                    }
                }
                return m_bIsDisposed;
            }
        }

        public bool IsResident
        {
            get
            {
                if (WindowMgr.FirewallEnabled)
                {
                    try
                    {
                        return m_window.IsResident;
                    }
                    catch (Exception)
                    {
                        // The fallbacks after a caught exception are false here, Solid for
                        // RenderMode and Rectangle.Empty for both rectangles, so callers still get
                        // a usable value.
                        m_bCrashed = true;
                        return false;
                    }
                }
                return m_window.IsResident;
            }
        }

        public WindowRenderMode RenderMode
        {
            get
            {
                if (WindowMgr.FirewallEnabled)
                {
                    try
                    {
                        return m_window.RenderMode;
                    }
                    catch (Exception)
                    {
                        m_bCrashed = true;
                        return WindowRenderMode.Solid;
                    }
                }
                return m_window.RenderMode;
            }
        }
        #endregion Properties
        #region Methods

        /// <summary>
        /// Methods and setters return nothing, so a caught exception is only recorded and the call
        /// returns normally.
        /// </summary>
        public void EventReceiver(WindowEvent winEvent, bool param)
        {
            if (WindowMgr.FirewallEnabled)
            {
                try
                {
                    m_window.EventReceiver(winEvent, param);
                }
                catch (Exception)
                {
                    m_bCrashed = true;
                }
            }
            else
            {
                m_window.EventReceiver(winEvent, param);
            }
        }

        public void Update(IWindowMgr winMgr)
        {
            if (WindowMgr.FirewallEnabled)
            {
                try
                {
                    m_window.Update(winMgr);
                }
                catch (Exception)
                {
                    m_bCrashed = true;
                }
            }
            else
            {
                m_window.Update(winMgr);
            }
        }

        public void Draw()
        {
            if (WindowMgr.FirewallEnabled)
            {
                try
                {
                    m_window.Draw();
                }
                catch (Exception)
                {
                    m_bCrashed = true;
                }
            }
            else
            {
                m_window.Draw();
            }
        }

        public void ResidentUpdate(IWindowMgr winMgr)
        {
            if (WindowMgr.FirewallEnabled)
            {
                try
                {
                    m_window.ResidentUpdate(winMgr);
                }
                catch (Exception)
                {
                    m_bCrashed = true;
                }
            }
            else
            {
                m_window.ResidentUpdate(winMgr);
            }
        }
        #endregion Methods
        #endregion IWindow

        #region IAnimatable/IRect
        #region Properties

        public Rectangle Rect
        {
            get
            {
                if (WindowMgr.FirewallEnabled)
                {
                    try
                    {
                        return m_window.Rect;
                    }
                    catch (Exception)
                    {
                        m_bCrashed = true;
                        return Rectangle.Empty;
                    }
                }
                else
                {
                    return m_window.Rect;
                }
            }
            set
            {
                if (WindowMgr.FirewallEnabled)
                {
                    try
                    {
                        m_window.Rect = value;
                    }
                    catch (Exception)
                    {
                        m_bCrashed = true;
                    }
                }
                else
                {
                    m_window.Rect = value;
                }
            }
        }

        public Rectangle RectActual
        {
            get
            {
                if (WindowMgr.FirewallEnabled)
                {
                    try
                    {
                        return m_window.RectActual;
                    }
                    catch (Exception)
                    {
                        m_bCrashed = true;
                        return Rectangle.Empty;
                    }
                }
                else
                {
                    return m_window.RectActual;
                }
            }
            set
            {
                if (WindowMgr.FirewallEnabled)
                {
                    try
                    {
                        m_window.RectActual = value;
                    }
                    catch (Exception)
                    {
                        m_bCrashed = true;
                    }
                }
                else
                {
                    m_window.RectActual = value;
                }
            }
        }
        #endregion Properties
        #endregion IAnimatable/IRect

        #region IDisposable Members

        public void Dispose()
        {
            // The flag is set before forwarding, so IsDisposed reports true even if the wrapped
            // Dispose throws.
            m_bIsDisposed = true;
            if (WindowMgr.FirewallEnabled)
            {
                try
                {
                    m_window.Dispose();
                }
                catch (Exception)
                {
                    m_bCrashed = true;
                }
            }
            else
            {
                m_window.Dispose();
            }
        }

        #endregion
    }
}
