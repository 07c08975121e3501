/*
 * Widget that draws a list of positioned strings, each with a drop shadow offset two pixels right
 * and down, in its own Begin/End pass on the services' sprite batch. The list is held by
 * reference, so changes the caller makes to it appear on the next Draw.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BeltaRo.UI;
using BeltaRo.UI.Widgets;

namespace Libs.UI.Stack.Render
{
    public class TextRectList : AWidget
    {
        public struct stringPos
        {
            public Vector2 stringPosition;
            public string text;
            public bool bBigText;
        }

        private Vector2 m_shadowPos;
        private SpriteFont m_font;
        private GraphicsDevice m_device;
        private SpriteBatch m_spriteBatch;
        private List<stringPos> m_stringList;
        private Color m_color;
        private Color m_sColor;

        public TextRectList(WindowBaseServices baseServices, SpriteFont font, int transitionSteps,
            List<stringPos> stringList)
            : base(baseServices)
        {
            m_device = baseServices.Device;
            m_spriteBatch = (SpriteBatch)baseServices.SpriteBatch;
            m_font = font;
            m_stringList = stringList;
            m_stringList.TrimExcess();
            m_shadowPos = new Vector2(2, 2);

            m_color = new Color((byte)255, (byte)255, (byte)255, (byte)255);
            // Default text is opaque white, while the default shadow has zero alpha, so with alpha
            // blending the shadow is invisible until ShadowColor is given a nonzero alpha.
            m_sColor = new Color((byte)0, (byte)0, (byte)0, (byte)0);
        }

        public Color TextColor
        {
            get { return m_color; }
            set { m_color = value; }
        }

        public Color ShadowColor
        {
            get { return m_sColor; }
            set { m_sColor = value; }
        }

        public override void Update()
        {
            base.Update();
        }

        public override void Draw()
        {
            m_spriteBatch.Begin(SpriteBlendMode.AlphaBlend);

            for (int i = 0; i < m_stringList.Count; i++)
            {
                // The shadow is drawn first so the text drawn after it covers it; for a string at
                // (10, 20) the shadow lands at (12, 22).
                m_spriteBatch.DrawString(m_font, m_stringList[i].text,
                                        m_stringList[i].stringPosition + m_shadowPos, m_sColor);
                m_spriteBatch.DrawString(m_font, m_stringList[i].text,
                                        m_stringList[i].stringPosition, m_color);
            }

            m_spriteBatch.End();
        }
    }
}
