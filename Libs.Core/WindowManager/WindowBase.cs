using System;
using Microsoft.Xna.Framework;

namespace Libs.Core.WindowManager
{
    /// <summary>
    /// Base of the windows the WindowMgr drives: keeps the window's rect, colour, scale and transparency,
    /// calls Init once before the first Update, and hands SYS_Update/SYS_Draw on to Update/Draw.
    /// </summary>
    public class WindowBase : IWindow, IDisposable
    {
        private IBaseServices m_baseServices;
        private bool m_bIsDisposed;
        private bool m_bIsInitialized;
        private bool m_bIsTransparent;
        private Point m_position;
        private Point m_dimensions;
        /// <summary>
        /// Defaults to all four components 1.
        /// </summary>
        private Vector4 m_windowColor = Vector4.One;

        /// <summary>
        /// CTOR
        /// </summary>
        public WindowBase(IBaseServices baseServices)
        {
            m_baseServices = baseServices;
        }

        public IBaseServices BaseServices
        {
            get { return m_baseServices; }
        }

        /// <summary>
        /// A transparent window lets the windows below it show through (they are drawn under it).
        /// </summary>
        public bool IsTransparent
        {
            get { return m_bIsTransparent; }
            set { m_bIsTransparent = value; }
        }

        public Vector4 WindowColor
        {
            get { return m_windowColor; }
            set { m_windowColor = value; }
        }

        public Vector2 WindowScale
        {
            // Always one; this base class does not scale.
            get { return Vector2.One; }
        }

        /// <summary>
        /// Position relative to the parent window
        /// </summary>
        public Point Position
        {
            get { return m_position; }
            set { m_position = value; }
        }

        /// <summary>
        /// Set only through Rect.
        /// </summary>
        public Point Dimensions
        {
            get { return m_dimensions; }
        }

        #region IWindow

        public bool IsDisposed
        {
            get { return m_bIsDisposed; }
        }

        public int Caps
        {
            // Transparency is the only capability this base class reports.
            get { return (m_bIsTransparent ? WindowCaps.IS_TRANSPARENT : 0); }
        }

        /// <summary>
        /// Combines Position (relative to the parent) and Dimensions. Setting it replaces both.
        /// </summary>
        public Rectangle Rect
        {
            get { return new Rectangle(m_position.X, m_position.Y, m_dimensions.X, m_dimensions.Y); }
            set
            {
                m_position = new Point(value.X, value.Y);
                m_dimensions = new Point(value.Width, value.Height);
            }
        }

        /// <summary>
        /// Properties take their new values at once: there is no change in progress to complete.
        /// </summary>
        public void ForceInstantChange(WindowProperty property)
        {
        }

        public void SYS_Update(IWindowMgr winMgr)
        {
            // The flag is set before Init runs, so Init is never called twice, even if it throws.
            if (m_bIsInitialized == false)
            {
                m_bIsInitialized = true;
                Init(winMgr);
            }

            Update(winMgr);
        }

        /// <summary>
        /// Draw takes the offset by value, so overrides cannot change the caller's offset.
        /// </summary>
        public void SYS_Draw(ref Point winOffset)
        {
            Draw(winOffset);
        }

        #endregion

        /// <summary>
        /// Called once, on the window's first update (children may be added here)
        /// </summary>
        public virtual void Init(IWindowMgr winMgr)
        {
        }

        public virtual void Update(IWindowMgr winMgr)
        {
        }

        /// <summary>
        /// Draws the window; winOffset is the window's top left corner in screen space
        /// </summary>
        public virtual void Draw(Point winOffset)
        {
        }

        /// <summary>
        /// The screen space rectangle the window covers when drawn at winOffset
        /// </summary>
        protected void FillScreenRect(ref Point winOffset, out Rectangle rect)
        {
            rect = new Rectangle(winOffset.X, winOffset.Y, m_dimensions.X, m_dimensions.Y);
        }

        /// <summary>
        /// Only marks the window disposed; nothing is released here.
        /// </summary>
        public void Dispose()
        {
            m_bIsDisposed = true;
        }
    }
}
