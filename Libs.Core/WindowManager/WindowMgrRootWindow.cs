using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Libs.Core.WindowManager
{
	/// <summary>
	/// The WindowMgr's root: an empty window covering the screen, parent of the top level windows.
	/// </summary>
	internal class WindowMgrRootWindow : WindowBase
	{
		public WindowMgrRootWindow(ICoreServices coreServices)
			: base(coreServices as IBaseServices)
		{
			Viewport vp = coreServices.Device.Viewport;
			// The root is sized once from the viewport here; later viewport changes do not resize
			// it.
			Rect = new Rectangle(0, 0, vp.Width, vp.Height);
		}
	}
}
