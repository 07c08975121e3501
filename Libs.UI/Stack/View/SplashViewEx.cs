/*
 * Shows a full-screen background with a repeating sprite animation moving left to right across the
 * lower part of the screen. It closes itself when the animation's Update returns true, when the
 * sprite passes twice the screen width, or when Start, A or B is pressed. Screen size is read once
 * in the constructor, so the background rectangle, cell size and speed follow the viewport as it
 * was at creation.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Libs.UI.Stack.Render;
using BeltaRo.Input;
using Microsoft.Xna.Framework.Audio;

namespace Libs.UI.Stack.View
{
    /// <summary>
    /// This class displays a scene at the start of the game, if it is not skipped.
    /// </summary>
    public class SplashViewEx : ViewBase
    {
        private ViewBaseServices m_baseServices;

        private GraphicsDevice m_device;
        private SpriteBatch m_spriteBatch;

        private Animation m_animation;
        private Texture2D m_bgImage;
        private Rectangle m_bgImageRect;
        
        private int m_scrWidth;
        private int m_scrHeight;

        private Point m_position = new Point();
        private int m_speed;

        #region Property List

        #endregion

        public SplashViewEx(ViewBaseServices baseServices, ContentManager content, Texture2D texBG, Texture2D texAnim, Rectangle[] rectsAnim)
        {
            m_baseServices = baseServices;

            m_device = m_baseServices.Device;
            m_spriteBatch = m_baseServices.SpriteBatch;

            m_scrWidth = m_device.Viewport.Width;
            m_scrHeight = m_device.Viewport.Height;

            m_bgImage = texBG;
            m_bgImageRect = new Rectangle(0, 0, m_scrWidth, m_scrHeight);
            // Each animation cell is a quarter of the screen in each dimension, e.g. 320x180 on a
            // 1280x720 viewport.
            Rectangle rectCell = new Rectangle(0, 0, m_scrWidth / 4, m_scrHeight / 4);
            m_animation = new Animation(m_device, m_spriteBatch, texAnim, rectCell, rectsAnim, Animation.Origin.Centered, 15, Animation.PlayType.RepeatForever);

            m_position.X = 0;
            m_position.Y = (int)(m_scrHeight * .8f);
            // Speed is a hundredth of the screen width per Update, so passing the 2x width limit
            // takes about 200 updates.
            m_speed = m_device.Viewport.Width / 100;
        }

        #region //Update Methods
        /// <summary>
        /// Update Method
        /// </summary>
        /// <param name="viewMgr"></param>
        public override void Update(IViewMgr viewMgr)
        {
            m_position.X += m_speed;
            if (m_position.X > m_scrWidth * 2)
            {
                // Close does not return early; the animation and base update still run this frame.
                viewMgr.Close(this);
            }

            // A true result from the animation's Update also closes the splash.
            bool bLoop = m_animation.Update();
            if (bLoop)
            {
                viewMgr.Close(this);
            }
            base.Update(viewMgr);
        }

        #endregion

        #region //Draw methods
        /// <summary>
        /// Draw method
        /// </summary>
        public override void Draw()
        {
            // The background is drawn in its own batch first, so the animation draws over it.
            m_spriteBatch.Begin(SpriteBlendMode.AlphaBlend);
            m_spriteBatch.Draw(m_bgImage, m_bgImageRect, Color.White);
            m_spriteBatch.End();

            m_animation.Position = m_position;
            m_animation.Draw();

            base.Draw();
        }
        #endregion

        #region // Input handling
        public override void OnButtonStatusChanged(IViewMgr viewMgr, VirtualButtons btn, bool bPressed)
        {
            if (bPressed)
            {
                // Only presses count; Start, A and B close the view and other buttons are ignored.
                bool bIsStart = btn == VirtualButtons.Start || btn == VirtualButtons.A || btn == VirtualButtons.B;
                if (bIsStart)
                {
                    viewMgr.Close(this);
                }
            }
        }
        #endregion
    }
}
