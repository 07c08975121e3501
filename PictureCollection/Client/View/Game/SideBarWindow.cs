/*
 * Draws two side bars that slide in from the left and right screen edges. One transition drives
 * both, from 0 (fully hidden) to 1 (fully shown). The write-only Active property sets the target,
 * Update advances the transition, and Draw skips all drawing while the value is 0.
 */
using Libs.Core.WindowManager;
using Libs.Render;
using Libs.Core;

using BeltaRo.Transition;

using Libs.Util.Xna;

using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using PictureCollection.EngineBridge;
using BeltaRo.Input;

namespace PictureCollection.Client.View.Game
{
    // ----------------------------------------------------------------------------------------------------------------
    // Window showing the sliding side bars
    public class SideBarWindow : WindowBase
    {
        private TransitionValue m_slider = new TransitionValue(30, TransitionType.easeIn);
        private Texture2D m_textureLeft;
        private Texture2D m_textureRight;
        private bool m_bDoClose;

        public SideBarWindow(GameBaseServices baseServices)
            : base(baseServices)
        {
            m_textureLeft = baseServices.TexMgr.BarLeft;
            m_textureRight = baseServices.TexMgr.BarRight;
            // Starts hidden, so the bars slide in after the first Active = true.
            m_slider.ActualValue = 0;
            IsTransparent = true;
        }

        public bool Active
        {
            set
            {
                m_slider.Value = value ? 1 : 0;
            }
        }

        public Texture2D Texture
        {
            set
            {
               m_textureLeft = value;
            }
        }

        public void CloseRequest()
        {
            m_bDoClose = true;
        }

        public override void Update(IWindowMgr winMgr)
        {
            base.Update(winMgr);
            if (m_bDoClose)
            {
                winMgr.Close(this);
                m_bDoClose = false;
            }
            m_slider.Update();
        }

        public override void Draw(Point winOffset)
        {
            base.Draw(winOffset);
            if (m_slider.Value > 0)
            {
                // Both offsets use the right texture's width. With width 200 and value 0.5, the
                // left bar starts 100 pixels left of the offset and the right bar at offset +
                // 1820; value 1 gives the offset and offset + 1720.
                var xLeft = winOffset.X + (int)(m_textureRight.Width * (m_slider.Value - 1));
                var xRight = winOffset.X + 1920 - (int)(m_textureRight.Width * m_slider.Value);
                var spriteBatch = ((ICoreServices)BaseServices).SpriteBatchEx;
                spriteBatch.Begin(SpriteBlendMode.AlphaBlend);
                // White tint with 0.8 alpha, so under AlphaBlend both bars are drawn partly
                // transparent.
                spriteBatch.Draw(m_textureLeft, new Rectangle(xLeft, winOffset.Y, m_textureLeft.Width, m_textureLeft.Height), new Color(1, 1, 1, 0.8f));
                spriteBatch.Draw(m_textureRight, new Rectangle(xRight, winOffset.Y, m_textureRight.Width, m_textureRight.Height), new Color(1, 1, 1, 0.8f));
                spriteBatch.End();
            }
        }
    }
}
