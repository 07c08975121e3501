using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Libs.Core.WindowManager
{
	/// <summary>
	/// The WindowMgr's root: an empty window covering the screen, parent of the top level windows.
	/// </summary>
	internal class WindowMgrRootWindow : IWindow
	{
		public WindowMgrRootWindow(ICoreServices coreServices)
		{
			Viewport vp = coreServices.Device.Viewport;
			m_rect = new Rectangle(0, 0, vp.Width, vp.Height);
		}

		public bool IsDisposed {
			get
			{
				return m_bIsDisposed;
			}
		}

		public int Caps {
			get
			{
				return 0;
			}
		}

		public Rectangle Rect {
			get
			{
				return m_rect;
			}
			set
			{
				m_rect = value;
			}
		}

		public void ForceInstantChange(WindowProperty property)
		{
		}

		public void SYS_Update(IWindowMgr winMgr)
		{
		}

		public void SYS_Draw(ref Point winOffset)
		{
		}

		public void Dispose()
		{
			m_bIsDisposed = true;
		}

		private Rectangle m_rect;
		private bool m_bIsDisposed;
	}
}
