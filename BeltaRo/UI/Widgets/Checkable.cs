/*
 * Draws a wrapped child widget and overlays one of two textures, chosen by the checked flag and
 * stretched over the same screen rectangle. Update copies this widget's rectangle, colour and
 * scale into the child before updating it, so the child follows this widget's layout. Draw renders
 * the child first, so the texture lands on top.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BeltaRo.UI.Widgets
{
    public class Checkable : AWidget
    {
        private AWidget m_widget;
        /// <summary>
        /// Starts checked, so TextureChecked is drawn until Checked is set to false.
        /// </summary>
        private bool m_bChecked = true;

        Texture2D m_texChecked;
        Texture2D m_texNotChecked;

        public Checkable(WindowBaseServices baseServices, int maxSteps)
            : base(baseServices)
        {
        }

        #region accessors
        
        public bool Checked
        {
            get { return m_bChecked; }
            set { m_bChecked = value; }
        }

        public AWidget Widget
        {
            get { return m_widget; }
            set { m_widget = value; }
        }

        public Texture2D TextureChecked
        {
            get { return m_texChecked; }
            set { m_texChecked = value; }
        }

        public Texture2D TextureNotChecked
        {
            get { return m_texNotChecked; }
            set { m_texNotChecked = value; }
        }

        #endregion

        #region methods

        public override void Update()
        {
            base.Update();
            if (m_widget != null)
            {
                m_widget.ActualScreenSpaceRect = ScreenSpaceRect;
                m_widget.BaseColor = BaseColor;
                m_widget.Scale = Scale;
                m_widget.Update();
            }
        }

        public override void Draw()
        {
            if (m_widget != null)
                m_widget.Draw();

            Texture2D texDraw = m_bChecked ? m_texChecked : m_texNotChecked;
            if (texDraw != null)
            {
                SpriteBatch batch = BaseServices.SpriteBatch;
                Rectangle rect = ScreenSpaceRect;
                float origWidth = (float)texDraw.Width;
                float origHeight = (float)texDraw.Height;

                // Origin and position are both centres, so scaling happens about the middle of the
                // rectangle; integer division drops half a pixel for odd rectangle sizes.
                var origin = new Vector2(origWidth / 2, origHeight / 2);
                var position = new Vector2(rect.X + rect.Width / 2, rect.Y + rect.Height / 2);
                var scale = Scale;
                // Stretches the texture to fill the rectangle on top of the widget's own Scale: a
                // 32x32 texture in a 64x48 rectangle at Scale (1,1) draws at (2,1.5).
                float fXScale = rect.Width / origWidth;
                float fYScale = rect.Height / origHeight;
                scale.X *= fXScale;
                scale.Y *= fYScale;
                Color wc = new Color(WidgetColor);

                batch.Begin(SpriteBlendMode.AlphaBlend);
                batch.Draw(texDraw, position, null, wc, 0.0f, origin, scale, SpriteEffects.None, 0.0f);
                batch.End();
            }
        }

        #endregion
    }
}
