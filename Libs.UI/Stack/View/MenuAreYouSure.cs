/*
 * A modal Yes/No confirmation menu under a headline. Construction adds Yes and No to the list box
 * and sets up the frame, whose width, height and text alpha are TransitionValues that start at 0.
 * Their targets are the headline width plus 30, a height of 290, and 1. Each Update advances these
 * values, resizes the frame and places the list box below the headline. Draw dims the screen,
 * draws the frame and the centered headline, then calls base.Draw. Yes calls the receiver with
 * null and then closes; No only closes.
 */
using Libs.UI.Stack.OldWidgets;
using Libs.UI.Stack.Render;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Libs.Render;
using BeltaRo.Render;
using BeltaRo.Transition;
using BeltaRo.UI.Widgets;
using Libs.UI.Stack.Dialogs;

namespace Libs.UI.Stack.View
{
    public class MenuAreYouSure : ViewMenu2
    {
        /// <summary>
        /// Update moves from FrameFadein to TextFadein once the frame is at least 250 wide.
        /// </summary>
        enum menuState
        {
            FrameFadein,
            TextFadein,
            TextFadeout,
            FrameFadeOut
        }

        /// <summary>
        /// Kept so OnWidgetEvent can tell the selection apart by reference comparison.
        /// </summary>
        IListBoxItem m_menuItemYes;
        IListBoxItem m_menuItemNo;

        /// <summary>
        /// May be null; it is called, with null, only when Yes is chosen.
        /// </summary>
        DOnDialogResultReceiver m_DOnDialogResultReceiver;
        StringRenderer m_stringRenderer;
        TransitionValue m_menuWidth = new TransitionValue(20);
        TransitionValue m_menuHeight = new TransitionValue(20);
        TransitionValue m_textAlpha = new TransitionValue(20);

        private BlackMenu m_blackMenu;
        private menuState m_state;

        private DrawQuad m_drawQuad;
        private BasicEffect m_effect;

        string m_headline = Libs.UI.Properties.Strings.TEXT_EXITGAME;

        public MenuAreYouSure(ViewBaseServices baseServices, DOnDialogResultReceiver OnDialogResultReceiver)
            : base(baseServices, false)
        {
            m_DOnDialogResultReceiver = OnDialogResultReceiver;

            Init(baseServices);
        }

        /// <summary>
        /// Sets the headline before Init runs, which matters because Init measures the headline to
        /// size the frame.
        /// </summary>
        public MenuAreYouSure(ViewBaseServices baseServices, DOnDialogResultReceiver OnDialogResultReceiver, string headline)
            : base(baseServices, false)
        {
            m_DOnDialogResultReceiver = OnDialogResultReceiver;
            m_headline = headline;

            Init(baseServices);
        }

        public void Init(ViewBaseServices baseServices)
        {
            m_menuItemYes = ListBox.Add(Libs.UI.Properties.Strings.TEXT_YES);
            m_menuItemNo = ListBox.Add(Libs.UI.Properties.Strings.TEXT_NO);

            m_stringRenderer = new StringRenderer(baseServices);
            m_effect = new BasicEffect(baseServices.Device);
            m_drawQuad = new DrawQuad(baseServices.Device);

            AutoCenterX = true;
            AutoCenterY = true;

            m_blackMenu = new BlackMenu(baseServices.Device, baseServices.UITexMgr.MenuBackground);

            // A headline 200 pixels wide gives a frame width of 230.
            Vector2 size = m_stringRenderer.Font.MeasureString(m_headline);
            
            // All three transitions start at 0 before their values are assigned below.
            m_menuWidth.ActualValue = 0;
            m_menuHeight.ActualValue = 0;
            m_textAlpha.ActualValue = 0;
            m_menuWidth.Value = (int)size.X + 30;
            m_menuHeight.Value = 290;

            m_blackMenu.Position = new Vector3(0f, 20f, 1f);

            m_textAlpha.Value = 1.0f;
        }

        /// <summary>
        /// Only Select events act, and any other selected item leaves the dialog open. The method
        /// always returns false.
        /// </summary>
        protected override bool OnWidgetEvent(IViewMgr viewMgr, object sender, WidgetEvent widgetEvent)
        {
            if (widgetEvent == WidgetEvent.Select)
            {
                IListBoxItem selected = ListBox.Selected;

                if (selected == m_menuItemYes)
                {
                    // The receiver runs before Close.
                    if (m_DOnDialogResultReceiver != null)
                        m_DOnDialogResultReceiver(null);

                    viewMgr.Close(this);
                }
                else if (selected == m_menuItemNo)
                {
                    viewMgr.Close(this);
                }
            }

            return false;
        }

        public override void Update(IViewMgr viewMgr)
        {
            base.Update(viewMgr);

            m_menuWidth.Update();
            m_menuHeight.Update();
            m_textAlpha.Update();

            m_blackMenu.Width = (int)m_menuWidth.Value;
            m_blackMenu.Height = (int)m_menuHeight.Value;

            // The list box fills the frame below the headline band. For example, a frame at Y 100
            // with height 290 and a headline 30 tall gives the list Y 130 and height 260. The
            // height is clamped to 0 while the frame is shorter than the headline.
            Vector2 size = m_stringRenderer.Font.MeasureString(m_headline);
            Rectangle rect = m_blackMenu.ScreenSpaceRect;
            rect.Y = rect.Y + (int)size.Y;
            rect.Height -= (int)size.Y;
            if (rect.Height < 0)
                rect.Height = 0;

            ((AWidget)ListBox).ActualScreenSpaceRect = rect;
            ((AWidget)ListBox).BaseAlpha = m_textAlpha.Value * ViewAlpha;

            // Only FrameFadein acts here: at a width of 250 or more it sets the text alpha value
            // to 1 again. The other states do nothing.
            switch (m_state)
            {
                case menuState.FrameFadein:
                    if (m_blackMenu.Width >= 250)
                    {
                        m_state = menuState.TextFadein;
                        m_textAlpha.Value = 1.0f;
                    }
                    break;

                case menuState.TextFadein:
                    break;
            }
        }

        /// <summary>
        /// Draws in layers: first the dimming quad, then the frame and headline, with base.Draw
        /// last.
        /// </summary>
        public override void Draw()
        {
            GraphicsDevice device = m_baseServices.Device;
            // alpha blending
            device.RenderState.AlphaBlendEnable = true;
            // The full-screen quad is drawn black at 60% of the view alpha, and blending is
            // switched off again before the frame is drawn.
            device.RenderState.AlphaDestinationBlend = Blend.One;
            device.RenderState.AlphaSourceBlend = Blend.One;

            m_effect.DiffuseColor = Vector3.Zero;
            m_effect.Alpha = ViewAlpha * 0.6f;
            m_drawQuad.Draw(m_effect);

            device.RenderState.AlphaBlendEnable = false;

            Rectangle rect = m_blackMenu.ScreenSpaceRect;
            m_stringRenderer.Alpha = m_textAlpha.Value * ViewAlpha;

            m_blackMenu.Alpha = ViewAlpha * 0.9f;
            m_blackMenu.Draw();

            // The color's W is the text alpha alone, not multiplied by ViewAlpha as the renderer's
            // Alpha is.
            Vector4 textColor = MenuColor;
            textColor.W = m_textAlpha.Value;

            Microsoft.Xna.Framework.Color finalColor = new Microsoft.Xna.Framework.Color(textColor);
            
            Vector2 size = m_stringRenderer.Font.MeasureString(m_headline);

            // Centers the headline horizontally, 20 pixels below the frame top. For example, a
            // frame at X 100 that is 250 wide and a headline 200 wide give x = 125.
            int x = rect.X + (rect.Width - (int)size.X) / 2;
            int y = rect.Y + 20;

            m_stringRenderer.RenderString(m_headline, x, y, finalColor);

            base.Draw();
        }
    }
}
