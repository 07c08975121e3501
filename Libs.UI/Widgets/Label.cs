/*
 * Widget with no drawing or update logic of its own. Update and Draw only forward to the base
 * widget.
 */
using Libs.Core;
using Libs.Core.WindowManager;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Libs.UI.Widgets
{
	public class Label : Widget
	{
		public Label(IBaseServices baseServices) : base(baseServices)
		{
		}

		public override void Update(IWindowMgr winMgr)
		{
			base.Update(winMgr);
		}

		public override void Draw(Point winOffset)
		{
			base.Draw(winOffset);
		}
	}
}
