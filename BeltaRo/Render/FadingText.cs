/*
 * Draws a string inside a constraint rectangle. The string is shrunk per axis to fit, aligned
 * horizontally and optionally centred vertically, and cross-fades to a new string whenever Text
 * changes. The Text setter copies the outgoing string's position, scale and colour into the m_old*
 * transitions and sets m_bFadeInWait. Update lays out the current string each frame and always
 * steps the outgoing transitions and the used-area rectangle. It steps the incoming colour,
 * position and scale only after m_bFadeInWait clears. Draw renders both strings with a drop
 * shadow, so Update should run before Draw, with Rect and Font set first.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BeltaRo.Transition;

namespace BeltaRo.Render
{
    public class TextRect
    {
        /// <summary>
        /// the text alignment selector.
        /// </summary>
        public enum TextAlignment
        {
            /// <summary>
            /// left alignment.
            /// </summary>
            Left = 0,
            /// <summary>
            /// center alignment.
            /// </summary>
            Center = 1,
            /// <summary>
            /// right alignment.
            /// </summary>
            Right = 2
        }

        /// <summary>
        /// Every DoDraw call runs its own Begin/End on this batch, so Draw must not be called while
        /// the same batch is already between Begin and End.
        /// </summary>
        private SpriteBatch m_spriteBatch;
        private SpriteFont m_font;
        private string m_str = string.Empty;
        /// <summary>
        /// The outgoing string during a cross-fade. When null, Update leaves it out of the used
        /// area and Draw skips it; Draw sets it to null once its alpha drops below 0.0001.
        /// </summary>
        private string m_strOld = string.Empty;
        private Rectangle m_constraintsRect;
        /// <summary>
        /// Packs X, Y, width and height of the area covered by the new and old text into one
        /// Vector4, so the whole rectangle is stepped as one transition.
        /// </summary>
        private TransitionVector4 m_usedRect;
        private bool m_bCenterY = true;
        private TextAlignment m_alignment;
        private TransitionVector2 m_positionMod;
        private TransitionVector2 m_scale;
        private TransitionVector4 m_color;
        /// <summary>
        /// Set by the Text setter and cleared in Update once m_usedRect reports completion. While
        /// set, the incoming text's colour, position and scale transitions are not stepped.
        /// </summary>
        private bool m_bFadeInWait;
        private TransitionVector2 m_oldPositionMod;
        private TransitionVector2 m_oldScale;
        private TransitionVector4 m_oldColor;
        /// <summary>
        /// Makes the next Update assign the freshly computed layout offset straight to
        /// m_positionMod.ActualValue instead of leaving it to the transition.
        /// </summary>
        private bool m_bForcePositionUpdate;

        /// <summary>
        /// the source text.
        /// </summary>
        public string Text
        {
            get { return m_str; }
            set
            {
                // String equality, so assigning the same text again does nothing and no fade
                // restarts.
                if (m_str != value)
                {
                    m_bFadeInWait = true; //wait for fade out, then fade in
                    m_strOld = m_str;

                    // Both colour readings are taken before any transition is touched, because the
                    // lines below overwrite m_color.
                    Vector4 lastColor = m_color.ActualValue;
                    Vector4 actualOldColor = m_color.Value;
                    m_oldPositionMod.ActualValue = m_positionMod.Value;
                    m_oldColor.ActualValue = actualOldColor;
                    m_oldScale.ActualValue = m_scale.Value;

                    // The outgoing colour keeps its RGB but gets alpha 0 as its Value.
                    m_oldColor.Value = new Vector4(actualOldColor.X, actualOldColor.Y, actualOldColor.Z, 0);
                    // The incoming colour is set to alpha 0 through ActualValue and then gets the
                    // previous full colour back as its Value.
                    m_color.ActualValue = new Vector4(lastColor.X, lastColor.Y, lastColor.Z, 0);
                    m_color.Value = lastColor;

                    m_str = value;
                    m_bForcePositionUpdate = true;
                }
            }
        }
        /// <summary>
        /// Set Transition steps.
        /// </summary>
        /// <param name="steps">steps</param>
        public void SetTransitionSteps(int steps)
        {
            // m_usedRect is not included, so it keeps the step count given to the constructor.
            m_positionMod.SetTransitionSteps(steps);
            m_scale.SetTransitionSteps(steps);
            m_color.SetTransitionSteps(steps);
            m_oldPositionMod.SetTransitionSteps(steps);
            m_oldScale.SetTransitionSteps(steps);
            m_oldColor.SetTransitionSteps(steps);
        }

        /// <summary>
        /// flag indicating that vertical axis has to be centered.
        /// </summary>
        public bool CenterY
        {
            get { return m_bCenterY; }
            set
            {
                m_bCenterY = value;
            }
        }

        /// <summary>
        /// the constraints (client) rectangle.
        /// </summary>
        public Rectangle Rect 
        {
            get { return m_constraintsRect; }
            set
            {
                m_constraintsRect = value;
            }
        }
        /// <summary>
        /// the text occupied area.
        /// </summary>
        public Rectangle UsedRect
        {
            get
            {
                Vector4 vec = m_usedRect.Value;
                return new Rectangle((int)vec.X, (int)vec.Y, (int)vec.Z, (int)vec.W);
            }
        }
     
        /// <summary>
        /// the text color.
        /// </summary>
        public Vector4 Color
        {
            get { return m_color.Value; }
            set
            {
                m_color.Value = value;
            }
        }
        /// <summary>
        /// the actual text color
        /// </summary>
        public Vector4 ActualColor
        {
            get { return m_color.ActualValue; }
            set 
            {
                m_color.ActualValue = value;
            }
        }

        /// <summary>
        /// the text wanted alignment.
        /// </summary>
        public TextAlignment Alignment
        {
            get { return m_alignment; }
            set { m_alignment = value; }
        }

        /// <summary>
        /// creates a fading text.
        /// </summary>
        public TextRect(SpriteBatch spriteBatch, SpriteFont font, int transitionSteps)
        {
            m_spriteBatch = spriteBatch;
            m_font = font;
            m_positionMod = new TransitionVector2(transitionSteps);
            m_scale = new TransitionVector2(transitionSteps);
            m_color = new TransitionVector4(transitionSteps);
            m_oldColor = new TransitionVector4(transitionSteps);
            m_oldPositionMod = new TransitionVector2(transitionSteps);
            m_oldScale = new TransitionVector2(transitionSteps);
            m_usedRect = new TransitionVector4(transitionSteps);
        }

        /// <summary>
        /// the font.
        /// </summary>
        public SpriteFont Font
        {
            get { return m_font; }
            set
            {
                m_font = value;
            }
        }
        public void Update()
        {
            Rectangle rect = m_constraintsRect;
            float maxWidth = (float)rect.Width;
            float maxHeight = (float)rect.Height;

            Vector2 sizeText = m_font.MeasureString(m_str);
            Vector2 scale = Vector2.One;
            Vector2 modifier = Vector2.Zero;

            // Scale only shrinks, and each axis is scaled independently. Example: text measuring
            // 200x30 in a 100x60 rect gives scale (0.5, 1), so scaledWidth is 100.
            if (sizeText.X > maxWidth) scale.X = maxWidth / sizeText.X;
            if (sizeText.Y > maxHeight) scale.Y = maxHeight / sizeText.Y;

            float scaledWidth = scale.X * sizeText.X;
            float scaledHeight = scale.Y * sizeText.Y;

            float extraHeight = 0;
            // Example: rect height 50 and scaled text height 20 give extraHeight 15. Text taller
            // than the rect is scaled to exactly the rect height, so the value is 0.
            if (m_bCenterY) extraHeight = (rect.Height - scaledHeight) / 2;

            // Example for Center: rect width 300 and scaledWidth 100 give an x offset of 100;
            // Right would give 200.
            switch (m_alignment)
            {
                case TextAlignment.Left:
                    modifier = new Vector2(0, extraHeight);
                    break;
                case TextAlignment.Right:
                    modifier = new Vector2(rect.Width - scaledWidth, extraHeight);
                    break;
                case TextAlignment.Center:
                    modifier = new Vector2((rect.Width - scaledWidth) / 2, extraHeight);
                    break;
            }

            if (m_bForcePositionUpdate == true)
            {
                m_positionMod.ActualValue = modifier;
                m_bForcePositionUpdate = false;
            }

            // The targets are assigned every frame, even while m_bFadeInWait holds the incoming
            // transitions still.
            m_positionMod.Value = modifier;
            m_scale.Value = scale;

            if (m_bFadeInWait == false)
            {
                m_color.Update();
                m_positionMod.Update();
                m_scale.Update();
            }

            // The outgoing transitions are stepped regardless of m_bFadeInWait, so the old text
            // keeps fading while the new one waits.
            m_oldPositionMod.Update();
            m_oldScale.Update();
            m_oldColor.Update();

            Vector2 pos = m_positionMod.Value;
            float xStart = m_constraintsRect.X + pos.X;
            float yStart = m_constraintsRect.Y + pos.Y;
            float xEnd = xStart + scaledWidth;
            float yEnd = yStart + scaledHeight;

            // The used area becomes the union of both strings' bounds. Example: new text spanning
            // x 10..110 and old text spanning 0..80 give x 0..110, width 110.
            if (m_strOld != null)
            {
                //old one
                Vector2 posOld = m_oldPositionMod.Value;
                Vector2 sizeOld = m_font.MeasureString(m_strOld);
                Vector2 scaleOld = m_oldScale.Value;

                float xStartOld = m_constraintsRect.X + posOld.X;
                float yStartOld = m_constraintsRect.Y + posOld.Y;
                float xEndOld = xStartOld + scaleOld.X * sizeOld.X;
                float yEndOld = yStartOld + scaleOld.Y * sizeOld.Y;

                xStart = Math.Min(xStart, xStartOld);
                yStart = Math.Min(yStart, yStartOld);
                xEnd = Math.Max(xEnd, xEndOld);
                yEnd = Math.Max(yEnd, yEndOld);
            }

            m_usedRect.Value = new Vector4(xStart, yStart, xEnd - xStart, yEnd - yStart);
            m_usedRect.Update();

            // The incoming text starts its transitions only after the used-area rectangle has
            // finished its transition.
            if (m_bFadeInWait == true && m_usedRect.IsCompleted)
            {
                m_bFadeInWait = false;
            }
        }
        /// <summary>
        /// Draws the new string first and the old one over it. Each string is skipped while its
        /// alpha is below 0.0001.
        /// </summary>
        public void Draw()
        {
            Vector4 color = m_color.Value;
            Vector4 oldColor = m_oldColor.Value;

            if (m_str != null && color.W >= 0.0001f)
            {
                DoDraw(m_str, color, m_positionMod.Value, m_scale.Value);
            }
            if (m_strOld != null && oldColor.W >= 0.0001f)
            {
                DoDraw(m_strOld, oldColor, m_oldPositionMod.Value, m_oldScale.Value);
            }
            else
            {
                // Reached whenever the old string is not drawn, so a fully faded old string is
                // dropped and later Updates stop including it in the used area.
                m_strOld = null;
            }
        }

        /// <summary>
        /// Draws the string twice: first in black, 2 pixels right and down with the same alpha as
        /// the shadow, then in the given colour. Both are offset by the constraint rectangle's
        /// origin and scaled by scale.
        /// </summary>
        private void DoDraw(string str, Vector4 col, Vector2 mod, Vector2 scale)
        {
            if (str != null && col.W >= 0.0001f)
            {
                Color clCol = new Color(col);
                Color clBlack = new Color((byte)0, (byte)0, (byte)0, clCol.A);
                Vector2 mod2 = new Vector2(m_constraintsRect.X + mod.X, m_constraintsRect.Y + mod.Y);
                Vector2 mod3 = new Vector2(mod2.X + 2, mod2.Y + 2);

                m_spriteBatch.Begin(SpriteBlendMode.AlphaBlend);
                m_spriteBatch.DrawString(m_font, str, mod3, clBlack, 0, Vector2.Zero, scale, SpriteEffects.None, 0);
                m_spriteBatch.DrawString(m_font, str, mod2, clCol, 0, Vector2.Zero, scale, SpriteEffects.None, 0);
                m_spriteBatch.End();
            }

        }
    }
}
