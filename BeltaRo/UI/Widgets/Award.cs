using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace BeltaRo.UI.Widgets
{
    /// <summary>
    /// A purely presentational window widget that represents an award.
    /// </summary>
    public class Award : AWidget
    {
        /// <value>Background sprite.</value>
        private SimpleBackground m_simpleBackground;
        /// <value>Graphic that represents the currency icon.</value>
        private Texture2D m_texIcon;
        /// <value>Maximum width of icon, as percentage of total width.</value>
        private float m_iconMaxWidthPercentage;
        /// <value>Icon width.</value>
        private int m_iconWidth;
        /// <value>Icon height.</value>
        private int m_iconHeight;
        /// <value>Border, distance between background and inner dynamic content.</value>
        private int m_border;
        /// <value>Actual icon width, controlled by <c>m_iconWidth</c> and <c>m_iconMaxWidthPercentage</c>.<seealso cref="m_iconWidth"/>, <see cref="m_iconMaxWidthPercentage"/></value>
        private int m_actualIconWidth;
        /// <value>Actual icon height, controlled by <c>m_iconWidth</c>.</value>
        private int m_actualIconHeight;
        /// <value>String to display on top portion of this widget. Is empty string if no string is designated.</value>
        private string m_strTopText = String.Empty;
        /// <value>String to display on bottom portion of this widget. Is empty string if no string is designated.</value>
        private string m_strBottomText = String.Empty;

        /// <summary>
        /// Construct object.
        /// </summary>
        /// <param name="baseServices">Base window services.</param>
        public Award(WindowBaseServices baseServices) : base(baseServices)
        {
            m_simpleBackground = new SimpleBackground(baseServices);
                        
            Border = 4;
            // A sixth of the inner width. For example, with a width of 300 and a border of 4, the
            // inner width is 292 and the icon is capped at (int)(292 * 0.1667) = 48.
            IconMaxWidthPercentage = (50f / 300f);
            IconWidth = 64;
            IconHeight = 64;
        }

        public override int TransitionSteps
        {
            set
            {
                base.TransitionSteps = value;
                // The guard covers any call that reaches this override before the constructor body
                // has assigned the background.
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
            get
            {
                return m_simpleBackground.BackgroundTexture;
            }
            set
            {
                m_simpleBackground.BackgroundTexture = value;
            }            
        }

        /// <summary>
        /// Graphic that represents the currency icon.
        /// </summary>
        public Texture2D IconTexture
        {
            get
            {
                return m_texIcon;
            }
            set
            {
                m_texIcon = value;
            }
        }

        /// <summary>
        /// Icon width.
        /// </summary>
        public int IconWidth
        {
            get
            {
                return m_iconWidth;
            }
            set
            {
                m_iconWidth = Math.Max(value, 0);
            }
        }

        /// <summary>
        /// Icon height.
        /// </summary>
        public int IconHeight
        {
            get
            {
                return m_iconHeight;
            }
            set
            {
                m_iconHeight = Math.Max(value, 0);
            }
        }       

        /// <summary>
        /// String to display on top portion of this widget. Is empty string if no string is designated.
        /// </summary>
        public string TextTop
        {
            get
            {
                return m_strTopText;
            }
            set
            {
                m_strTopText = value;
            }
        }

        /// <summary>
        /// String to display on bottom portion of this widget. Is empty string if no string is designated.
        /// </summary>
        public string TextBottom
        {
            get
            {
                return m_strBottomText;
            }
            set
            {
                m_strBottomText = value;
            }
        }

        /// <summary>
        /// Maximum width of icon, as percentage of total width.
        /// </summary>
        public float IconMaxWidthPercentage
        {
            get
            {
                return m_iconMaxWidthPercentage;
            }
            set
            {
                // Clamped to the fraction range 0 to 1, not 0 to 100.
                m_iconMaxWidthPercentage = Math.Min(Math.Max(value, 0.0f), 1.0f);
            }
        }

        /// <summary>
        /// Update the award frame.
        /// </summary>
        public override void Update()
        {
            int drawSpaceWidth = Math.Max(Width - 2 * m_border, 0);
            int drawSpaceHeight = Math.Max(Height - 2 * m_border, 0);
            // Width and height are capped independently, so the icon's aspect ratio is not kept. A
            // 64x64 icon in the example above becomes 48x64 when the inner height is at least 64.
            int maxIconWidth = (int)(drawSpaceWidth * m_iconMaxWidthPercentage);

            int maxIconHeight = (drawSpaceHeight);

            // Calculate actual icon width
            m_actualIconWidth = Math.Min(m_iconWidth, maxIconWidth);
            m_actualIconHeight = Math.Min(m_iconHeight, maxIconHeight);

            // Update the graphical representation
            m_simpleBackground.LeftBorderWidth = (m_actualIconWidth / 2 + 4);
            m_simpleBackground.RightBorderWidth = (m_actualIconWidth / 2 + 4);

            m_simpleBackground.BaseAlpha = BaseAlpha;
            // The geometry and alpha are copied on every update, so the background follows this
            // widget's current rect.
            m_simpleBackground.Rect = Rect;
            m_simpleBackground.Update();

            base.Update();
        }

        /// <summary>
        /// Draw the Award frame.
        /// </summary>
        public override void Draw()
        {
            // The background is drawn before the alpha check, so it is drawn even when the widget
            // is fully faded.
            m_simpleBackground.Draw();

            SpriteFont defaultFont = BaseServices.DefaultFont;

            // When the widget is effectively invisible, the icon and both text rows are skipped.
            if (BaseAlpha < 0.0001f)
            {
                return;
            }

            Color color = new Color(1.0f, 1.0f, 1.0f, BaseAlpha);

            Point screenSpacePosition = ScreenSpacePosition;
            int left = screenSpacePosition.X + m_border;
            int top = screenSpacePosition.Y + m_border;
            int drawSpaceWidth = Math.Max(Width - 2 * m_border, 0);
            int drawSpaceHeight = Math.Max(Height - 2 * m_border, 0);
            // These use the actual icon size from the last Update, so Update must run first. The
            // text area is the inner width to the right of the icon, split into two rows of equal
            // height. For example, 292 - 48 = 244 wide, centred 48 + 122 px from the inner left
            // edge.
            int maxTxtWidth = drawSpaceWidth - m_actualIconWidth;
            int maxTxtHeight = drawSpaceHeight / 2;

            int textXCenter = left + m_actualIconWidth + (maxTxtWidth / 2);

            SpriteBatch spriteBatch = BaseServices.SpriteBatch;

            spriteBatch.Begin(SpriteBlendMode.AlphaBlend);            

            #region Draw icon
            {
                // Draw
                if (m_texIcon != null)
                {
                    // This fixed 6 px inset does not depend on Border.
                    int iconLeft = left + 6;
                    int iconTop = top + ((drawSpaceHeight - m_actualIconHeight) / 2);
                    Rectangle iconRect = new Rectangle(iconLeft,
                        iconTop,
                        m_actualIconWidth,
                        m_actualIconHeight);

                    spriteBatch.Draw(m_texIcon, iconRect, color);
                }
            }
            #endregion

            #region Draw top string
            // A null text skips this row. An empty string is still measured and drawn.
            if (m_strTopText != null)
            {
                Vector2 topTextSize = defaultFont.MeasureString(m_strTopText);

                Vector2 topTextStartPos = new Vector2(textXCenter,
                    top + Math.Max(0, ((maxTxtHeight - topTextSize.Y) / 2.0f)));
                // The origin is at the horizontal middle of the text, so the position is its
                // centre.
                Vector2 topTextOrigin = new Vector2(topTextSize.X / 2.0f, 0);
                // Text is only shrunk, never enlarged, and each axis is scaled separately, so
                // oversized text is squashed to fit its cell.
                float topTextScaleX = topTextSize.X <= maxTxtWidth ? 1.0f : (maxTxtWidth / topTextSize.X);
                float topTextScaleY = topTextSize.Y <= maxTxtHeight ? 1.0f : (maxTxtHeight / topTextSize.Y);
                Vector2 topTextScale = new Vector2(topTextScaleX, topTextScaleY);
                spriteBatch.DrawString(defaultFont, m_strTopText, topTextStartPos, color, 0.0f, topTextOrigin, topTextScale, 
                    SpriteEffects.None, 0.0f);
            }
            #endregion

            #region Draw bottom string
            if (m_strBottomText != null)
            {
                Vector2 bottomTextSize = defaultFont.MeasureString(m_strBottomText);

                Vector2 bottomTextStartPos = new Vector2(textXCenter,
                    top + maxTxtHeight + Math.Max(0, ((maxTxtHeight - bottomTextSize.Y) / 2.0f)));
                Vector2 bottomTextOrigin = new Vector2(bottomTextSize.X / 2.0f, 0);
                float bottomTextScaleX = bottomTextSize.X <= maxTxtWidth ? 1.0f : (maxTxtWidth / bottomTextSize.X);
                float bottomTextScaleY = bottomTextSize.Y <= maxTxtHeight ? 1.0f : (maxTxtHeight / bottomTextSize.Y);
                Vector2 bottomTextScale = new Vector2(bottomTextScaleX, bottomTextScaleY);
                spriteBatch.DrawString(defaultFont, m_strBottomText, bottomTextStartPos, color, 0.0f, bottomTextOrigin, bottomTextScale, 
                    SpriteEffects.None, 0.0f);
            }
            #endregion

            spriteBatch.End();
        }
    }
}
