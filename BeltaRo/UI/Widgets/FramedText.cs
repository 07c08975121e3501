using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace BeltaRo.UI.Widgets
{
    /// <summary>
    /// A text frame; framing a centered text on a background which is widened horizontally
    /// to fit the text.
    /// </summary>
    public class FramedText : AWidget
    {
        /// <value>Background sprite.</value>
        private SimpleBackground
            m_simpleBackground;
        /// <value>Border, distance between background and inner dynamic content.</value>
        private int m_border;
        /// <value>Maximum width of border, as percentage of total width.</value>
        private float m_borderMaxWidthPercentage;
        /// <value>Border width.</value>
        private int m_borderWidth;
        /// <value>Actual border width, controlled by <c>m_borderWidth</c> and <c>m_borderMaxWidthPercentage</c>.<seealso cref="m_borderWidth"/>, <see cref="m_borderMaxWidthPercentage"/></value>
        private int m_actualBorderWidth;     
        /// <value>Text, footer, to display. Is empty string if no string is designated.</value>
        private string m_strText = String.Empty;
        /// <value>True if component automatically calculates its width based on designated text.</value>
        private bool m_bAutoWidth = true;

        /// <summary>
        /// Construct object.
        /// </summary>
        /// <param name="baseServices">Base window services.</param>
        public FramedText(
            WindowBaseServices baseServices)
            : base(baseServices)
        {
            m_simpleBackground = new SimpleBackground(baseServices);
            
            Border = 4;
            // (50 / 300) / 2 = 0.0833, so the border may take at most about 8% of the text-based
            // width.
            BorderMaxWidthPercentage = (((1f * 50f) / 300f) / 2f);
            BorderWidth = 32;
        }

        public override int TransitionSteps
        {
            set
            {
                base.TransitionSteps = value;
                // m_simpleBackground is assigned in the constructor body, after the base
                // constructor has run, so this setter can be reached while it is still null.
                if (m_simpleBackground != null)
                {
                    m_simpleBackground.TransitionSteps = value;
                }
            }
        }


        /// <summary>
        /// Border, distance between background and inner dynamic content.
        /// </summary>
        public int Border
        {
            get
            {
                return m_border;
            }
            set
            {
                m_border = Math.Max(value, 0);
            }
        }

        /// <summary>
        /// Background texture.
        /// </summary>
        public Texture2D BackgroundTexture
        {
            get { return m_simpleBackground.BackgroundTexture; }
            set { m_simpleBackground.BackgroundTexture = value; }
        }


        /// <summary>
        /// Border width.
        /// </summary>
        public int BorderWidth
        {
            get
            {
                return m_borderWidth;
            }
            set
            {
                m_borderWidth = Math.Max(value, 0);
            }
        }    

        /// <summary>
        /// Text, footer, to display. Is empty string if no string is designated.
        /// </summary>
        public string Text
        {
            get
            {
                return m_strText;
            }
            set
            {
                m_strText = value != null ? value : String.Empty;
            }
        }

        /// <summary>
        /// True if component automatically calculates its width based on designated text.
        /// </summary>
        public bool AutoWidth
        {
            get
            {
                return m_bAutoWidth;
            }
            set
            {
                m_bAutoWidth = value;
            }
        }

        /// <summary>
        /// Maximum width of border, as percentage of total width.
        /// </summary>
        public float BorderMaxWidthPercentage
        {
            get
            {
                return m_borderMaxWidthPercentage;
            }
            set
            {
                m_borderMaxWidthPercentage = Math.Min(Math.Max(value, 0.0f), 1.0f);
            }
        }

        /// <summary>
        /// Updates the text frame.
        /// </summary>
        public override void Update()
        {
            int drawSpaceWidth = Width - 2 * m_border;

            SpriteFont sourceFont = this.BaseServices.DefaultFont;

            Vector2 textSize = sourceFont.MeasureString(m_strText);

            int actualWidth = ((int)(textSize.X) + (3 * 2 * m_border));
            // Example: Width 200, border 4 and text 100 wide give drawSpaceWidth 192, actualWidth
            // 124 and entendSides -34, so the background shrinks to 132 px centred on the widget.
            // In general it becomes the text width plus 8 borders. A negative value narrows the
            // background and a positive one widens it past Rect. Integer division leaves it 1 px
            // off when the difference is odd.
            int entendSides = (actualWidth - drawSpaceWidth) / 2;

            int actualWidthNoSidesEx = Math.Max(actualWidth, 0);
            int maxBorderWidth = Math.Max((int)Height - 2 * m_border, 0);
            int maxBorderWidthX = (int)(actualWidthNoSidesEx * m_borderMaxWidthPercentage);

            // Calculate actual border width
            m_actualBorderWidth = Math.Min(m_borderWidth, maxBorderWidthX);

            Rectangle backgroundSize = Rect;
            backgroundSize.X -= entendSides;
            backgroundSize.Width += 2 * entendSides;

            // Update the graphical representation
            m_simpleBackground.LeftBorderWidth = (m_actualBorderWidth / 2 + 4);
            m_simpleBackground.RightBorderWidth = (m_actualBorderWidth / 2 + 4);

            // The background holds its own alpha, so it is refreshed here each update to fade
            // together with the frame.
            m_simpleBackground.BaseAlpha = BaseAlpha;
            m_simpleBackground.Rect = backgroundSize;
            m_simpleBackground.Update();

            base.Update();
        }

        /// <summary>
        /// Draw the framed text.
        /// </summary>
        public override void Draw()
        {
            // The background is drawn first, even at zero alpha, so the text lands on top of it.
            m_simpleBackground.Draw();

            if (BaseAlpha < 0.0001f)
            {
                return;
            }

            SpriteFont sourceFont = this.BaseServices.DefaultFont;

            Color color = new Color(1.0f, 1.0f, 1.0f, BaseAlpha);

            Point screenSpacePosition = ScreenSpacePosition;
            int left = screenSpacePosition.X + m_border;
            int top = screenSpacePosition.Y + m_border;
            int drawSpaceWidth = Math.Max(Width - 2 * m_border, 0);
            int drawSpaceHeight = Math.Max(Height - 2 * m_border, 0);

            // The text may use the wider of the widget's inner area and the background's inner
            // area, so text the background was widened for is not squeezed.
            int textSpaceWidth = Math.Max(drawSpaceWidth, m_simpleBackground.Rect.Width - 2 * m_border);
            int textSpaceHeight = drawSpaceHeight;

            // This is the centre of the widget's own inner area. DrawString's origin at half the
            // text width centres the text on it.
            int textXCenter = left + (drawSpaceWidth / 2);

            SpriteBatch spriteBatch = BaseServices.SpriteBatch;

            spriteBatch.Begin(SpriteBlendMode.AlphaBlend);

            if (m_strText != null)
            {
                Vector2 textSize = sourceFont.MeasureString(m_strText);

                // Math.Max anchors text taller than the space at the top instead of starting it
                // above.
                Vector2 textStartPos = new Vector2(textXCenter,
                    top + Math.Max(0, ((textSpaceHeight - textSize.Y) / 2.0f)));
                Vector2 textOrigin = new Vector2(textSize.X / 2.0f, 0);
                // Scale only ever shrinks: text 300 wide in a 150-wide space draws at 0.5, while
                // narrower text stays at 1.0. X and Y scale independently, so the aspect ratio can
                // change.
                float textScaleX = textSize.X <= textSpaceWidth ? 1.0f : (textSpaceWidth / textSize.X);
                float textScaleY = textSize.Y <= textSpaceHeight ? 1.0f : (textSpaceHeight / textSize.Y);
                
                Vector2 textScale = new Vector2(textScaleX, textScaleY);
                spriteBatch.DrawString(sourceFont, m_strText, textStartPos, color, 0, textOrigin, textScale, 
                    SpriteEffects.None, 0.0f);
            }

            spriteBatch.End();
        }
    }
}
