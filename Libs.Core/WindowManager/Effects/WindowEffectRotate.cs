/*
 * Draws a window's texture rotated by Angle and scaled by Scale about the window's center, using
 * either the plain SpriteBatch or SpriteBatchEx depending on HackUseSpriteBatchEx. Update must run
 * before Draw, because it stores the window rectangle that Draw centers on. Update also computes
 * Rect, a square large enough to hold the window at any rotation.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Libs.Util.Xna;

namespace Libs.Core.WindowManager.Effects
{
    public class WindowEffectRotate : IWindowEffect
    {
        private IBaseServices m_baseServices;
        private float m_angle;
        private bool m_bHackUseSpriteBatchEx;
        private Rectangle m_rect;
        private Rectangle m_rectWin;
        private Vector2 m_scale = Vector2.One;

        public WindowEffectRotate(IBaseServices baseServices)
        {
            m_baseServices = baseServices;
        }

        public bool HackUseSpriteBatchEx
        {
            get { return m_bHackUseSpriteBatchEx; }
            set { m_bHackUseSpriteBatchEx = value; }
        }

        public float Angle
        {
            get { return m_angle; }
            set { m_angle = value; }
        }

        public Vector2 Scale
        {
            get { return m_scale; }
            set { m_scale = value; }
        }

        public Rectangle Rect
        {
            get { return m_rect; }
        }

        public void Update(Rectangle winRect)
        {
            // The square's side is the diagonal of the scaled window, so any rotation fits, and
            // the square stays centered on the window. A 100x50 window at scale 1 gives d = 111.8,
            // dx = 5 and dy = 30, so Rect = (X-5, Y-30, 111, 111).
            Vector2 scaleWin = new Vector2(winRect.Width * m_scale.X, winRect.Height * m_scale.Y);

            float d = scaleWin.Length();
            int dx = (int)((d - winRect.Width) / 2.0f);
            int dy = (int)((d - winRect.Height) / 2.0f);

            m_rect = new Rectangle(winRect.X - dx, winRect.Y - dy, (int)d, (int)d);

            if (m_bHackUseSpriteBatchEx == true)
            {
                // The SpriteBatchEx path gets a margin of 300 pixels on every side, making Rect
                // 600 pixels wider and taller.
                int spriteExShrink = 300;
                m_rect.X -= spriteExShrink;
                m_rect.Y -= spriteExShrink;
                m_rect.Width += (2 * spriteExShrink);
                m_rect.Height += (2 * spriteExShrink);
            }

            m_rectWin = winRect;
        }

        public void Draw(ref Point winOffset, Texture2D texWin)
        {
            // The position is the window's center in drawing space and the origin is the
            // texture-space center, so rotation and scale pivot about the middle of the window.
            Vector2 vPos = new Vector2(winOffset.X + m_rectWin.Width / 2, winOffset.Y + m_rectWin.Height / 2);
            Vector2 vOrigin = new Vector2(m_rectWin.Width / 2, m_rectWin.Height / 2);

            if (m_bHackUseSpriteBatchEx == false)
            {
                SpriteBatch spriteBatch = m_baseServices.SpriteBatch;

                spriteBatch.Begin(SpriteBlendMode.AlphaBlend);

                spriteBatch.Draw(
                    texWin,
                    vPos,
                    null,
                    Color.White,
                    m_angle,
                    vOrigin,
                    m_scale,
                    SpriteEffects.None,
                    0.0f);

                spriteBatch.End();
            }
            else
            {
                SpriteBatchEx spriteBatchEx = m_baseServices.SpriteBatchEx;

                spriteBatchEx.Begin();

                spriteBatchEx.Draw(
                    texWin,
                    vPos,
                    null,
                    Color.White,
                    m_angle,
                    vOrigin,
                    m_scale,
                    SpriteEffects.None,
                    0.0f);

                spriteBatchEx.End();
            }
        }

        public void Dispose()
        {
        }
    }
}
