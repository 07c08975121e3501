/*
 * Animates a window's texture in one of two modes chosen at construction: pulsing its size between
 * 50% and 100%, or turning it through part of a rotation. Each Update advances one counter, and
 * Draw maps that counter to a scale or an angle. Drawing goes through a SpriteBatch the effect
 * creates for itself.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Libs.Core.WindowManager.Effects
{
    public class WindowEffectScale : IWindowEffect
    {
        private SpriteBatch m_spriteBatch;
        private Rectangle m_rect;
        private Rectangle m_rectWin;
        private Point m_offset;
        private int m_scaleCurrent;
        private int m_scaleAdd = 1;
        private bool m_bRotate;

        public WindowEffectScale(GraphicsDevice device, bool bRotate)
        {
            m_spriteBatch = new SpriteBatch(device);
            m_bRotate = bRotate;
        }

        public Rectangle Rect
        {
            get { return m_rect; }
        }

        public void Update(Rectangle winRect)
        {
            m_rectWin = winRect;
            m_rect = winRect;

            // Rotation mode widens Rect by 80 pixels on every side to leave room for the turning
            // texture, and Draw shifts its position by the same offset. In scale mode the offset
            // stays (0, 0).
            if (m_bRotate == true)
            {
                m_offset = new Point(80, 80);
                m_rect.X -= m_offset.X;
                m_rect.Y -= m_offset.Y;
                m_rect.Width += (m_offset.X * 2);
                m_rect.Height += (m_offset.Y * 2);
            }

            // The counter moves one step per Update and bounces between 50 and 100. From its
            // initial 0, the first call clamps it to 50; it then rises to 100, where the step
            // flips to -1 until it falls back to 50.
            m_scaleCurrent += m_scaleAdd;

            if (m_scaleCurrent < 50)
            {
                m_scaleCurrent = 50;
                m_scaleAdd = 1;
            }
            else if (m_scaleCurrent > 100)
            {
                m_scaleCurrent = 100;
                m_scaleAdd = -1;
            }
        }

        public void Draw(ref Point winOffset, Texture2D texWin)
        {
            Vector2 vPos = new Vector2(winOffset.X + (texWin.Width / 2) + m_offset.X, winOffset.Y + (texWin.Height / 2) + m_offset.Y);
            Vector2 vOrigin = new Vector2(m_rectWin.Width / 2, m_rectWin.Height / 2);

            m_spriteBatch.Begin(SpriteBlendMode.AlphaBlend);

            if (m_bRotate == false)
            {
                m_spriteBatch.Draw(
                    texWin,
                    vPos,
                    null,
                    Color.White,
                    0.0f,
                    vOrigin,
                    m_scaleCurrent / 100.0f,
                    SpriteEffects.None,
                    0.0f);
            }
            else
            {
                // Maps the counter to 180 through 360 degrees, converted to radians; for example,
                // 75 gives 270 degrees.
                float fRot = MathHelper.ToRadians(360 * m_scaleCurrent / 100.0f);

                m_spriteBatch.Draw(
                    texWin,
                    vPos,
                    null,
                    Color.White,
                    fRot,
                    vOrigin,
                    1.0f,
                    SpriteEffects.None,
                    0.0f);
            }

            m_spriteBatch.End();
        }

        public void Dispose()
        {
        }
    }
}
