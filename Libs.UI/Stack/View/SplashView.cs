/*
 * A full-screen splash that stretches one background image over the viewport. It closes itself
 * when an internal position counter passes twice the screen width, or when A, B or Start is
 * pressed.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using BeltaRo.Input;
using Microsoft.Xna.Framework.Content;
using Libs.Render;

namespace Libs.UI.Stack.View
{
    /// <summary>
    /// とりあえず表示するべきビュー
    /// </summary>
    public class SplashView : ViewBase
    {
        /// <summary>
        /// Source rectangles on a sheet, each 431 by 246 pixels, four to a row, fifteen in all.
        /// </summary>
        private static readonly Rectangle[] m_HorseRectArray = new Rectangle[]{
        new Rectangle(0+431*0, 0, 431, 246),
        new Rectangle(0+431*1, 0, 431, 246),
        new Rectangle(0+431*2, 0, 431, 246),
        new Rectangle(0+431*3, 0, 431, 246),
        new Rectangle(0+431*0, 246*1, 431, 246),
        new Rectangle(0+431*1, 246*1, 431, 246),
        new Rectangle(0+431*2, 246*1, 431, 246),
        new Rectangle(0+431*3, 246*1, 431, 246),
        new Rectangle(0+431*0, 246*2, 431, 246),
        new Rectangle(0+431*1, 246*2, 431, 246),
        new Rectangle(0+431*2, 246*2, 431, 246),
        new Rectangle(0+431*3, 246*2, 431, 246),
        new Rectangle(0+431*0, 246*3, 431, 246),
        new Rectangle(0+431*1, 246*3, 431, 246),
        new Rectangle(0+431*2, 246*3, 431, 246),
     };

        ViewBaseServices m_baseServices;
        private GraphicsDevice m_device;
        private SpriteBatch m_spriteBatch;
        private Texture2D m_bgImage;
        private Rectangle m_bgImageRect;
        private Point m_position = new Point();

        // 画面サイズ
        int m_scrWidth;
        int m_scrHeight;
        int m_speed;

        public SplashView(ViewBaseServices baseServices, ContentManager content, string bgImage)
        {
            m_baseServices = baseServices;
            m_device = m_baseServices.Device;
            m_spriteBatch = m_baseServices.SpriteBatch;
            m_scrWidth = m_device.Viewport.Width;
            m_scrHeight = m_device.Viewport.Height;

            m_bgImage = content.Load<Texture2D>(bgImage);
            m_bgImageRect = new Rectangle(0, 0, m_scrWidth, m_scrHeight);

            m_position.X = 0;
            // The start height is 80% of the screen, for example 576 on a viewport 720 high.
            m_position.Y = (int)((float)m_scrHeight * 0.8f);

            // The counter advances by one hundredth of the viewport width per update. On a width
            // of 1280 that is 12 per update, and X passes 2560 after 214 updates.
            m_speed = m_device.Viewport.Width / 100;
        }


        /// <summary>
        /// Update
        /// </summary>
        public override void Update(IViewMgr viewMgr)
        {
            m_position.X = m_position.X + m_speed;
            if (m_position.X > m_scrWidth * 2)
            {
                // The base Update still runs in the frame in which the close is requested.
                viewMgr.Close(this);
            }
            base.Update(viewMgr);
        }

        public override void Draw()
        {
            m_spriteBatch.Begin(SpriteBlendMode.AlphaBlend);
            m_spriteBatch.Draw(m_bgImage, m_bgImageRect, Color.White);
            m_spriteBatch.End();
            base.Draw();
        }

        public override void OnButtonStatusChanged(IViewMgr viewMgr, VirtualButtons btn, bool bPressed)
        {
            // Only presses close the splash; releases are ignored, and the base handler is never
            // called from here.
            if (bPressed)
            {
                bool bExit =
                    btn == VirtualButtons.A ||
                    btn == VirtualButtons.B ||
                    btn == VirtualButtons.Start;

                if (bExit)
                {
                    viewMgr.Close(this);
                }
            }
        }

    }
}
