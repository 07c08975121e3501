using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Libs.Core.WindowManager;

namespace Libs.UI.Stack.View
{
    ///<summary>
    ///A class that provides methods for rendering strings
    /// </summary>
    public class StringRenderer
    {
        private ViewBaseServices m_baseServices;
        private GraphicsDevice m_device;
        private SpriteFont m_font;
        private float m_alpha;
        // color used to render the text shadow
        private Color m_colorBlack;

        /// <summary>
        /// Constructor of the StringRenderer class
        /// </summary>
        /// <param name="baseServices">The base services</param>
        public StringRenderer(ViewBaseServices baseServices)
        {
            m_baseServices = baseServices;
            m_device = baseServices.Device;
            // Only the RGB part matters; the alpha is overwritten on every render.
            m_colorBlack = new Color((byte)0, (byte)0, (byte)0, (byte)0);

            m_font = baseServices.UITexMgr.Font;
        }

        ///<summary>
        ///Gets/Sets Alpha value of the rendered string
        /// </summary>
        public float Alpha
        {
            get { return m_alpha; }
            set { m_alpha = value; }
        }

        /// <summary>
        /// Gets the font used for rendering string
        /// </summary>
        public SpriteFont Font
        {
            get { return m_font; }
        }

        ///<summary>
        ///Renders string at given position
        /// </summary>
        /// <param name="inputString">string to render</param>
        /// <param name="xOffset">x offset of string position</param>
        /// <param name="yOffset">y offset of string position</param>
        /// <param name="color">color of text</param>
        public void RenderString(string inputString, int xOffset, int yOffset, Color color)
        {
            SpriteBatch spriteBatch = m_baseServices.SpriteBatch;

            // Each call opens and closes its own batch, so the shared SpriteBatch must not already
            // be begun when this runs.
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None);

            string str = inputString;
            // Alpha is expected in 0 to 1; 0.5 gives 127. It starts at 0, so text is invisible
            // until Alpha is set.
            color.A = (byte)(255 * Alpha);
            // The shadow uses the text alpha so both fade together.
            m_colorBlack.A = color.A;
            if (str != null)
            {
                // The shadow is drawn first, one pixel down and right; Deferred order then draws
                // the text over it.
                spriteBatch.DrawString(m_font, str, new Vector2(xOffset + 1, yOffset + 1),
                                       m_colorBlack);
                spriteBatch.DrawString(m_font, str, new Vector2(xOffset, yOffset),
                                       color);
            }
            spriteBatch.End();
        }
    }
}
