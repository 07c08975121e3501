/*
 * Widget that draws its texture stretched to fill its screen-space rectangle, tinted by the widget
 * colour. The widget's Scale then resizes the image about the rectangle's centre. Nothing is drawn
 * while no texture is set.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BeltaRo.UI.Widgets;
using BeltaRo.Math2;
using Microsoft.Xna.Framework.Input;
using BeltaRo.Transition;

namespace BeltaRo.UI.Widgets
{
    /// <summary>
    /// Widget displaying a texture.
    /// </summary>
    public class Image : AWidget
    {
        #region Members

        private Texture2D m_content;

        #endregion Members

        /// <summary>
        /// Constructor.
        /// </summary>
        public Image(WindowBaseServices baseServices, int maxSteps)
            : base(baseServices)
        {
        }

        #region Properties

        public Texture2D Content
        {
            get { return m_content; }
            set
            {
                m_content = value;
            }
        }
        #endregion Properties

        #region AWidget

        public override void Draw()
        {
            if (m_content != null)
            {
                SpriteBatch batch = BaseServices.SpriteBatch;

                Rectangle scaledRect = ScreenSpaceRect;

                float textureWidth = m_content.Width;
                float textureHeight = m_content.Height;
                // Set the origin
                Vector2 origin = new Vector2(textureWidth / 2.0f, textureHeight / 2.0f);
                // Calculate the actual position
                Vector2 position = new Vector2((float)(scaledRect.X + (scaledRect.Width / 2)), (float)(scaledRect.Y + (scaledRect.Height / 2)));

                // The texture's size is first mapped onto the rectangle, then multiplied by Scale.
                // A 100x50 texture in a 200x100 rectangle gives (2,2), and with Scale (0.5,0.5)
                // that becomes (1,1), drawing the image at half the rectangle's size. It stays
                // centred because the origin is the texture middle and the position is the
                // rectangle middle.
                Vector2 scale = Scale;
                float xScale = (float)scaledRect.Width / textureWidth;
                float yScale = (float)scaledRect.Height / textureHeight;
                scale.X = xScale * scale.X;
                scale.Y = yScale * scale.Y;

                Color colour = new Color(WidgetColor);

                // Each draw opens and closes its own alpha-blended sprite batch rather than
                // joining one begun by the caller.
                batch.Begin(SpriteBlendMode.AlphaBlend);
                batch.Draw(
                    m_content,
                    position,
                    null,
                    colour,
                    0.0f,
                    origin,
                    scale,
                    SpriteEffects.None,
                    0.0f);
                batch.End();
            }
        }

        #endregion AWidget
    }
}
