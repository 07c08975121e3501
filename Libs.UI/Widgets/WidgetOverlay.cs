/*
 * Abstract widget that wraps an optional inner widget. Update runs the base update first, then
 * gives the inner widget this widget's Rect and updates it. Draw paints the inner widget before
 * the base draw, so this widget's own content lands on top.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BeltaRo.Render;
using Libs.Core.WindowManager;

namespace Libs.UI.Widgets
{
    public abstract class WidgetOverlay : Widget
    {
        #region Field Declarations
        private Widget m_widget;
        #endregion

        #region Acessors
        public Widget Widget { get { return m_widget;} set {m_widget = value;} }
        #endregion
    
        #region Initialization Methods
        public WidgetOverlay(IBaseServices baseServices)
            : base(baseServices)
        {

        }
        #endregion

        #region Update and Draw
        public override void Update(IWindowMgr winMgr)
        {
            base.Update(winMgr);
            if (m_widget != null)
            {
                // Copied after base.Update so the inner widget follows any change the base made to
                // Rect this frame.
                m_widget.Rect = Rect;
                m_widget.Update(winMgr);
            }
        }

        public override void Draw(Point winOffset)
        {
            if (m_widget != null)
            {
                m_widget.Draw(winOffset);
            }
            base.Draw(winOffset);
        }
        #endregion
    }
}
