/*
 * Placeholder window that satisfies the window interface while doing nothing. It never reports an
 * error, disposal or residency, and it ignores events, updates and rectangle assignments. It draws
 * nothing and has nothing to release. The shared services are kept only to report the current
 * viewport size.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using BeltaRo.Transition;

namespace BeltaRo.UI
{
    /// <summary>
    /// Default windows that does nothing.
    /// </summary>
    public class WindowNULL : IWindow
    {
        WindowBaseServices m_baseServices;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="baseServices">Shared window services.</param>
        public WindowNULL(WindowBaseServices baseServices)
        {
            m_baseServices = baseServices;
        }

        #region IWindow

        #region Properties

        public bool FatalErrorOccured
        {
            get
            {
                return false;
            }
        }

        public bool IsDisposed
        {
            get
            {
                return false;
            }
        }

        public bool IsResident
        {
            get
            {
                return false;
            }
        }

        public WindowRenderMode RenderMode
        {
            get
            {
                // Reports Solid, the same value WindowFirewall falls back to after a crash.
                return WindowRenderMode.Solid;
            }
        }
        #endregion Properties
        #region Methods

        public void EventReceiver(WindowEvent winEvent, bool param)
        {
        }

        public void Update(IWindowMgr winMgr)
        {
        }

        public void ResidentUpdate(IWindowMgr winMgr)
        {
        }
        #endregion Methods
        #endregion IWindow

        #region IAnimatable/IRect

        #region Properties
        public Rectangle Rect
        {
            get
            {
                // The rectangle is rebuilt from the device viewport on each read, so it follows
                // viewport changes. Rect and RectActual always agree, since setting either is
                // ignored.
                Viewport screen = m_baseServices.Device.Viewport;
                return new Rectangle(0, 0, screen.Width, screen.Height);
            }
            set { }
        }

        public Rectangle RectActual
        {
            get
            {
                Viewport screen = m_baseServices.Device.Viewport;
                return new Rectangle(0, 0, screen.Width, screen.Height);
            }
            set { }
        }
        #endregion Properties
        #endregion IAnimatable/IRect

		#region Methods

		public void Draw()
		{ 
		
		}
		#endregion Methods 

		#region IDisposable Members

		public void Dispose()
        {
        }

        #endregion
    }
}
