/*
 * Word-wraps a string into at most 50 lines fitted to a rectangle's width and draws them clipped
 * to that rectangle, with an optional centered headline, drop shadow, vertical scrolling and
 * up/down arrows whose alpha comes from transitions. Setting Text copies the current wrapped lines
 * into a second buffer before rewrapping, and Draw renders both buffers, each with its own color,
 * alpha and offset. Setting Rect narrows an internal copy by half the arrow width, places the
 * arrows and rewraps. Update should run once per frame: it scrolls m_textPos, clamps it (outside
 * credits mode) against the text height measured in the previous Draw, and advances the
 * transitions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using BeltaRo.Transition;

namespace Libs.UI.Stack.Render
{
    // Text container
    //--------------------------------------------------------------------------------------------------------------------
    public class TextWrapRect
    {
        /// <summary>
        /// Per-line character cap; FillOutLine keeps lines to at most 199 characters, so the
        /// scratch array still has room for the terminator it writes.
        /// </summary>
        private const int MAX_OUTPUT_CHARS = 200;
        /// <summary>
        /// Maximum number of wrapped lines; text past the fiftieth line is never placed in a
        /// buffer.
        /// </summary>
        private const int MAX_OUTPUT_LINES = 50;

        private String m_str = String.Empty;
        /// <summary>
        /// Overall opacity multiplier, applied at draw time to the text, the headline and, through
        /// the scaled color, the arrows.
        /// </summary>
        private float m_alpha = 1.0f;

        private String m_strOld = String.Empty;

        private SpriteBatch m_spriteBatch;

        private SpriteFont m_font;
        private SpriteFont m_headlineFont;
        private String m_headlineString = String.Empty;

        private TransitionVector4 m_color;
        /// <summary>
        /// Captured from m_color.ActualValue when Text changes; its W is not scaled by m_alpha,
        /// though the old-text alpha drawn with it is. It starts at zero, so the old buffer is
        /// skipped until the first change.
        /// </summary>
        private Vector4 m_oldColor;

        /// <summary>
        /// Fades for the incoming and outgoing text; each gets half the constructor's transition
        /// steps.
        /// </summary>
        private TransitionValue m_newTextAlpha;
        private TransitionValue m_oldTextAlpha;

        /// <summary>
        /// Scratch color, overwritten before every DrawString and arrow draw.
        /// </summary>
        private Color m_actualColor;

        /// <summary>
        /// Measured headline size; 1.5 times its height is the space reserved above the body lines,
        /// both when drawing and when computing the scroll limit.
        /// </summary>
        private Vector2 m_headlineStringSize;

        /// <summary>
        /// Kept unnarrowed, so the Rect getter returns what the caller set.
        /// </summary>
        private Rectangle m_inputConstraintsRect; // Sidste indstillede definerede grænser
        /// <summary>
        /// Copy of the input rectangle whose width is reduced by half the arrow texture width; it
        /// serves as the viewport and as the wrap width.
        /// </summary>
        private Rectangle m_constraintsRect;      // Interne grænser

        private TextAlignment m_alignment;

        /// <summary>
        /// Offset applied to text positions; only its X is read by the drawing code.
        /// </summary>
        private TransitionVector2 m_positionMod;
        private TransitionValue m_arrowTopAlpha;
        private TransitionValue m_arrowBottomAlpha;
        private TransitionVector2 m_oldPositionMod;
        /// <summary>
        /// Track whether each arrow is currently shown, so its alpha Value is assigned only when
        /// visibility flips, not every frame.
        /// </summary>
        private bool m_bArrowTopAlpha;
        private bool m_bArrowBottomAlpha;

        /// <summary>
        /// Current wrapped lines, preallocated; empty builders mark unused line slots.
        /// </summary>
        private StringBuilder[] m_outputStrings;

        /// <summary>
        /// Lines of the previous text, drawn with the outgoing alpha.
        /// </summary>
        private StringBuilder[] m_oldOutputStrings;

        private char[] m_tempCharArray;

        private Vector2 m_sectionSize;

        /// <summary>
        /// Texture center, used as the rotation origin for both arrows.
        /// </summary>
        private Vector2 m_arrowCenter;
        /// <summary>
        /// Arrow positions in full-screen coordinates, because the arrows are drawn after the
        /// viewport is restored.
        /// </summary>
        private Vector2 m_topPos;
        private Vector2 m_bottomPos;
        private bool m_bShadow;
        private bool m_bCredits;
        /// <summary>
        /// Running pen position shared by AlignText, HeadlineDraw and DoDraw; each one sets it
        /// before use.
        /// </summary>
        private Vector2 m_actualPos;
        private Vector2 m_tempPos;

        private GraphicsDevice m_device;

        /// <summary>
        /// Added to m_textPos on every Update; positive values scroll the text upward.
        /// </summary>
        private float m_textSpeed = 0.0f;
        /// <summary>
        /// Scroll offset in pixels, subtracted from the Y of the headline and of every line.
        /// </summary>
        private float m_textPos = 0.0f;
        /// <summary>
        /// Sum of 0.9 times LineSpacing over the non-empty lines, rebuilt by each DoDraw pass;
        /// Update uses it to find the scroll limit.
        /// </summary>
        private float m_textHeight = 0.0f;

        private Texture2D m_arrowTexture;

        //--------------------------------------------------------------------------------------------------------------------
        public TextWrapRect(GraphicsDevice device, SpriteBatch spriteBatch, Texture2D arrowTexture, SpriteFont font, int transitionSteps)
        {
            m_device = device;
            m_font = font;
            m_spriteBatch = spriteBatch;
            m_arrowTexture = arrowTexture;

            Init(transitionSteps);
        }

        //--------------------------------------------------------------------------------------------------------------------
        public TextWrapRect(GraphicsDevice device, SpriteBatch spriteBatch, Texture2D arrowTexture, SpriteFont font, int transitionSteps, String text)
        {
            // Text is set after Init so the buffers exist. Rect is still empty at that point, so
            // each wrapped line holds a single character until a Rect is set and triggers a
            // rewrap.
            m_device = device;
            m_font = font;
            m_spriteBatch = spriteBatch;
            m_arrowTexture = arrowTexture;

            Init(transitionSteps);
            this.Text = text;
        }

        public float Alpha
        {
            get { return m_alpha; }
            set { m_alpha = value; }
        }

        //--------------------------------------------------------------------------------------------------------------------
        private void Init(int transitionSteps)
        {
            // Fade lengths are integer fractions of transitionSteps: 10 steps give the arrows 2
            // and the text fades 5. All 100 StringBuilders and the scratch array are created once
            // here and reused by every wrap.
            m_positionMod = new TransitionVector2(transitionSteps);
            m_color = new TransitionVector4(transitionSteps);
            m_oldColor = new Vector4();

            m_arrowTopAlpha = new TransitionValue(transitionSteps / 4);
            m_arrowBottomAlpha = new TransitionValue(transitionSteps / 4);

            m_newTextAlpha = new TransitionValue(transitionSteps / 2);
            m_oldTextAlpha = new TransitionValue(transitionSteps / 2);

            m_oldPositionMod = new TransitionVector2(transitionSteps);

            m_sectionSize = new Vector2();

            m_bShadow = false;
            m_bCredits = false;

            m_actualColor = new Color();
            m_arrowCenter = new Vector2();
            m_topPos = new Vector2();
            m_bottomPos = new Vector2();
            m_headlineStringSize = new Vector2();

            m_bArrowTopAlpha = false;
            m_bArrowBottomAlpha = false;

            m_textSpeed = 0.0f;
            m_textPos = 0.0f;

            m_arrowTopAlpha.ActualValue = 0.0f;
            m_arrowBottomAlpha.ActualValue = 0.0f;

            m_newTextAlpha.ActualValue = 0.0f;
            m_oldTextAlpha.ActualValue = 0.0f;

            m_actualPos = new Vector2();
            m_tempPos = new Vector2();

            // Create output string array
            m_outputStrings = new StringBuilder[MAX_OUTPUT_LINES];
            m_oldOutputStrings = new StringBuilder[MAX_OUTPUT_LINES];

            // Temp char array
            m_tempCharArray = new char[MAX_OUTPUT_CHARS];

            for (int i = 0; i < MAX_OUTPUT_LINES; i++)
            {
                m_outputStrings[i] = new StringBuilder(MAX_OUTPUT_CHARS);
                m_oldOutputStrings[i] = new StringBuilder(MAX_OUTPUT_CHARS);
            }
        }

        //--------------------------------------------------------------------------------------------------------------------
        public String Text
        {
            get { return m_str; }
            // value must not be null, because WordWrap reads its Length.
            set
            {
                // Runs only on a real change, so assigning the same string keeps the current fade.
                // Order matters: the outgoing lines are copied before WordWrap overwrites
                // m_outputStrings. The old alpha takes over the new alpha's ActualValue with Value
                // 0, while the new alpha restarts at ActualValue 0 with Value 1.
                if (m_str != value)
                {
                    // Copy old string to enable transition
                    m_strOld = m_str;

                    m_oldPositionMod.ActualValue = m_positionMod.Value;
                    m_oldColor = m_color.ActualValue;

                    // Set new string
                    m_str = value;

                    // Only copy strings
                    MoveStringToOldString();

                    // Word wrap
                    WordWrap();

                    // Set transition things
                    m_oldTextAlpha.ActualValue = m_newTextAlpha.ActualValue;
                    m_oldTextAlpha.Value = 0.0f;

                    m_newTextAlpha.ActualValue = 0.0f;
                    m_newTextAlpha.Value = 1.0f;
                }
            }
        }

        //--------------------------------------------------------------------------------------------------------------------
        public SpriteFont HeadlineFont
        {
            get { return m_headlineFont; }
            // Remeasures the current headline with the new font, or with the body font when set to
            // null, so the reserved headline height matches the font used to draw it.
            set
            {
                m_headlineFont = value;

                if (m_headlineFont == null)
                    m_headlineStringSize = m_font.MeasureString(m_headlineString);
                else
                    m_headlineStringSize = m_headlineFont.MeasureString(m_headlineString);
            }
        }

        //--------------------------------------------------------------------------------------------------------------------
        public String HeadlineString
        {
            get { return m_headlineString; }
            // Measured immediately with the headline font, or with the body font when none is set;
            // HeadlineDraw draws nothing while the string is empty.
            set
            {
                m_headlineString = value;

                if (m_headlineFont == null)
                    m_headlineStringSize = m_font.MeasureString(value);
                else
                    m_headlineStringSize = m_headlineFont.MeasureString(value);
            }
        }

        //--------------------------------------------------------------------------------------------------------------------
        public void SetTransitionSteps(int steps)
        {
            // Changes only the position and color transitions; the text and arrow fades keep the
            // step counts set in Init.
            m_positionMod.SetTransitionSteps(steps);
            m_oldPositionMod.SetTransitionSteps(steps);
            m_color.SetTransitionSteps(steps);
        }

        //--------------------------------------------------------------------------------------------------------------------
        public Rectangle Rect
        {
            get { return m_inputConstraintsRect; }
            set
            {
                // The comparison is against the caller's rectangle rather than the narrowed one,
                // so setting the same rectangle again causes no rewrap.
                if (value != m_inputConstraintsRect)
                {
                    m_inputConstraintsRect = value;
                    updateRect(value);
                }
            }
        }

        //--------------------------------------------------------------------------------------------------------------------
        public Vector4 Color
        {
            get { return m_color.Value; }
            // Components are expected in 0..1, since drawing multiplies them by 255 into bytes.
            set { m_color.Value = value; }
        }

        //--------------------------------------------------------------------------------------------------------------------
        public float textHeight
        {
            get { return m_textHeight; }
        }

        //--------------------------------------------------------------------------------------------------------------------
        public float textPos
        {
            get { return m_textPos; }
            set { m_textPos = value; }
        }

        //--------------------------------------------------------------------------------------------------------------------
        public float textSpeed
        {
            get { return m_textSpeed; }
            set { m_textSpeed = value; }
        }

        //--------------------------------------------------------------------------------------------------------------------
        public TextAlignment Alignment
        {
            set { m_alignment = value; }
            get { return m_alignment; }
        }

        //--------------------------------------------------------------------------------------------------------------------
        public bool ShadowEffect
        {
            set { m_bShadow = value; }
            get { return m_bShadow; }
        }

        //--------------------------------------------------------------------------------------------------------------------
        public bool CreditsEffect
        {
            set { m_bCredits = value; }
            get { return m_bCredits; }
        }

        //--------------------------------------------------------------------------------------------------------------------
        public void Update()
        {
            // maxTextPos is how far the content, headline included, extends past the view.
            // Example: 200 px of content in a 300 px view gives -100, which clamps to 0 and hides
            // both arrows. 500 px gives 200, so the top arrow shows once the text has scrolled and
            // the bottom arrow shows until the end is reached.
            Vector2 tempPositionMod = m_positionMod.Value;

            float textHeight = m_textHeight + m_headlineStringSize.Y * 1.5f;
            float viewSizeY = m_constraintsRect.Height;
            int maxTextPos = (int)(textHeight - viewSizeY);

            // Update text positions
            m_textPos += m_textSpeed;

            // Credits mode skips both clamping and the arrows, so the text can scroll without
            // limit and the arrow fades are not advanced.
            if (m_bCredits == false)
            {
                // Boundaries
                if (m_textPos > maxTextPos)
                    m_textPos = maxTextPos;
                // The lower bound is applied last, so when the content is shorter than the view,
                // the negative maximum still yields 0.
                if (m_textPos < 0)
                    m_textPos = 0;

                // Update arrow positions
                if (m_textPos > 0 && m_bArrowTopAlpha == false)
                {
                    m_arrowTopAlpha.Value = 0.8f;
                    m_bArrowTopAlpha = true;
                }
                if (m_textPos <= 0 && m_bArrowTopAlpha == true)
                {
                    m_arrowTopAlpha.Value = 0.0f;
                    m_bArrowTopAlpha = false;
                }

                if (m_textPos < maxTextPos && m_bArrowBottomAlpha == false)
                {
                    m_arrowBottomAlpha.Value = 0.8f;
                    m_bArrowBottomAlpha = true;
                }
                if (m_textPos >= maxTextPos && m_bArrowBottomAlpha == true)
                {
                    m_arrowBottomAlpha.Value = 0.0f;
                    m_bArrowBottomAlpha = false;
                }

                m_arrowBottomAlpha.Update();
                m_arrowTopAlpha.Update();
            }

            m_positionMod.Value = tempPositionMod;

            // The remaining transitions are stepped once per call in either mode.
            m_color.Update();

            m_positionMod.Update();
            m_oldPositionMod.Update();

            m_oldTextAlpha.Update();
            m_newTextAlpha.Update();
        }

        //--------------------------------------------------------------------------------------------------------------------
        public void Draw()
        {
            // Switching the device viewport to the internal rectangle makes text coordinates
            // relative to its top-left and clips anything outside it; the caller's viewport is
            // restored before the arrows are drawn.
            Viewport oldViewport = m_device.Viewport;
            Viewport newViewport = oldViewport;

            newViewport.X = m_constraintsRect.X;
            newViewport.Y = m_constraintsRect.Y;
            newViewport.Width = m_constraintsRect.Width;
            newViewport.Height = m_constraintsRect.Height;

            m_device.Viewport = newViewport;

            Vector4 color = m_color.Value;
            // Both text fades are scaled by the overall Alpha; the color's own W is scaled just
            // below.
            float  actualAlpha = m_newTextAlpha.Value * m_alpha;
            float actualOldAlpha = m_oldTextAlpha.Value * m_alpha;

            // The headline and the new text share this scaled color, while the old text uses
            // m_oldColor and is drawn last, on top.
            color.W = color.W * m_alpha;
            

            // Draw headline
            HeadlineDraw(color, actualAlpha, m_positionMod.Value);

            // Draw text
            DoDraw(m_outputStrings, color, actualAlpha, m_positionMod.Value);

            // Draw old text
            DoDraw(m_oldOutputStrings, m_oldColor, actualOldAlpha, m_oldPositionMod.Value);

            m_device.Viewport = oldViewport;

            if (m_arrowTexture != null)
            {
                // Draw arrows
                m_spriteBatch.Begin(SpriteBlendMode.AlphaBlend);

                // White
                m_actualColor.R = 255;
                m_actualColor.G = 255;
                m_actualColor.B = 255;

                // Arrow opacity combines its fade with the text color's W, which already includes
                // Alpha.
                m_actualColor.A = (byte)(m_arrowTopAlpha.Value * color.W * 255);

                // Each arrow is drawn at half scale about its texture center, rotated a quarter
                // turn one way for the top arrow and the other way for the bottom one.
                if (m_arrowTexture != null) m_spriteBatch.Draw(m_arrowTexture, m_topPos, null, m_actualColor, -MathHelper.PiOver2, m_arrowCenter, 0.5f, SpriteEffects.None, 0.0f);

                m_actualColor.A = (byte)(m_arrowBottomAlpha.Value * color.W * 255);
                if (m_arrowTexture != null) m_spriteBatch.Draw(m_arrowTexture, m_bottomPos, null, m_actualColor, MathHelper.PiOver2, m_arrowCenter, 0.5f, SpriteEffects.None, 0.0f);

                m_spriteBatch.End();
            }
        }

        //--------------------------------------------------------------------------------------------------------------------
        private void HeadlineDraw(Vector4 col, float alpha, Vector2 mod)
        {
            // The headline is centered on the internal rectangle whatever the body alignment,
            // shifted by the position modifier's X and scrolled with the text. Its shadow moves
            // only 2 px down, unlike the body text's shadow.
            if (m_headlineString.Length > 0)
            {
                SpriteFont headlineFont = (m_headlineFont == null) ? m_font : m_headlineFont;

                // Start spritebatch
                m_spriteBatch.Begin(SpriteBlendMode.AlphaBlend);

                // Actual position
                m_actualPos.X = mod.X + m_constraintsRect.Width / 2 - m_headlineStringSize.X / 2;

                if (m_bShadow == true)
                {
                    m_actualPos.Y = -m_textPos + 2;

                    // Shadow
                    m_actualColor.R = 0;
                    m_actualColor.G = 0;
                    m_actualColor.B = 0;

                    m_actualColor.A = (byte)(col.W * alpha * 255);

                    // Draw text
                    m_spriteBatch.DrawString(headlineFont, m_headlineString, m_actualPos, m_actualColor);
                }

                m_actualPos.Y = -m_textPos;

                m_actualColor.R = (byte)(col.X * 255);
                m_actualColor.G = (byte)(col.Y * 255);
                m_actualColor.B = (byte)(col.Z * 255);

                m_actualColor.A = (byte)(col.W * alpha * 255);

                // Draw text
                m_spriteBatch.DrawString(headlineFont, m_headlineString, m_actualPos, m_actualColor);

                m_spriteBatch.End();
            }
        }

        //--------------------------------------------------------------------------------------------------------------------
        private void DoDraw(StringBuilder[] str, Vector4 col, float alpha, Vector2 mod)
        {
            // Skips the whole buffer when the color's W is below 0.0001. Otherwise it lays lines
            // out from the anchor AlignText sets, moving down 0.9 times LineSpacing for every
            // slot, empty ones included.
            if (str != null)
            {
                if (col.W >= 0.0001f)
                {
                    // Start spritebatch
                    m_spriteBatch.Begin(SpriteBlendMode.AlphaBlend);

                    // This is reset on each pass, so after Draw it holds the height of the last
                    // buffer drawn: the old one once its color W passes the check, otherwise the
                    // new one.
                    m_textHeight = 0;

                    // Align
                    AlignText(mod);

                    for (int i = 0; i < MAX_OUTPUT_LINES; i++)
                    {
                        // Each line starts at the anchor, which left alignment uses as is.
                        m_tempPos.X = m_actualPos.X;
                        m_tempPos.Y = m_actualPos.Y;

                        if (str[i].Length > 0)
                        {
                            try
                            {
                                // Right alignment ends the line at the anchor, and Center puts the
                                // line's midpoint on it. Example: with an anchor at 150, a 100 px
                                // line starts at 50 or at 100.
                                if (m_alignment == TextAlignment.Right)
                                {
                                    // Get width
                                    m_tempPos = m_font.MeasureString(str[i]);
                                    m_tempPos.X = m_actualPos.X - m_tempPos.X;
                                    m_tempPos.Y = m_actualPos.Y;
                                }
                                else if (m_alignment == TextAlignment.Center)
                                {
                                    // Get width
                                    m_tempPos = m_font.MeasureString(str[i]);
                                    m_tempPos.X = m_actualPos.X - m_tempPos.X / 2;
                                    m_tempPos.Y = m_actualPos.Y;
                                }
                            }
                            catch (System.Exception err)
                            {
                                // If measuring throws, for example for a character the SpriteFont
                                // lacks, m_tempPos still holds the anchor and the line is drawn
                                // unshifted.
                                Libs.Util.DebugEx.ExceptionLog.Add(Libs.Util.DebugEx.LogEntryType.Error, err);
                            }

                            try
                            {
                                // The shadow is black at the same alpha, 2 px right and down, and
                                // is drawn first so the text covers it.
                                if (m_bShadow == true)
                                {
                                    // Shadow
                                    m_actualColor.R = 0;
                                    m_actualColor.G = 0;
                                    m_actualColor.B = 0;

                                    m_actualColor.A = (byte)(col.W * alpha * 255);

                                    m_tempPos.X += 2;
                                    m_tempPos.Y += 2;

                                    // Draw text
                                    m_spriteBatch.DrawString(m_font, str[i], m_tempPos, m_actualColor);

                                    m_tempPos.X -= 2;
                                    m_tempPos.Y -= 2;
                                }

                                m_actualColor.R = (byte)(col.X * 255);
                                m_actualColor.G = (byte)(col.Y * 255);
                                m_actualColor.B = (byte)(col.Z * 255);

                                m_actualColor.A = (byte)(col.W * alpha * 255);

                                // Draw text
                                m_spriteBatch.DrawString(m_font, str[i], m_tempPos, m_actualColor);
                            }
                            catch (System.Exception err)
                            {
                                Libs.Util.DebugEx.ExceptionLog.Add(Libs.Util.DebugEx.LogEntryType.Error, err);
                            }
                            // Only non-empty lines add to the height, so it measures the wrapped
                            // text alone.
                            m_textHeight += 0.9f * m_font.LineSpacing;
                        }
                        m_actualPos.Y += 0.9f * m_font.LineSpacing;
                    }

                    m_spriteBatch.End();
                }
            }
        }
        //--------------------------------------------------------------------------------------------------------------------
        private void AlignText(Vector2 mod)
        {
            // Left puts the anchor on the rectangle's left edge, Right on its right edge and
            // Center midway; all start 1.5 headline heights below the top, minus the scroll
            // offset.
            switch (m_alignment)
            {
                case TextAlignment.Left:
                    {
                        m_actualPos.X = mod.X;
                        m_actualPos.Y = -m_textPos + m_headlineStringSize.Y * 1.5f;
                        break;
                    }
                case TextAlignment.Right:
                    {
                        m_actualPos.X = mod.X + m_constraintsRect.Width;
                        m_actualPos.Y = -m_textPos + m_headlineStringSize.Y * 1.5f; ;
                        break;
                    }
                case TextAlignment.Center:
                    {
                        m_actualPos.X = mod.X + m_constraintsRect.Width / 2;
                        m_actualPos.Y = -m_textPos + m_headlineStringSize.Y * 1.5f; ;
                        break;
                    }
                default:
                    break;
            }
        }

        //--------------------------------------------------------------------------------------------------------------------
        private void updateRect(Rectangle rect)
        {
            // Arrow positions use the full width before it is narrowed, so they sit in the
            // right-hand strip the text no longer uses. Example: a 400 px rectangle and a 32x32
            // arrow place both arrows 8 px in from the right edge and leave 384 px for wrapping.
            m_constraintsRect = rect;

            if (m_arrowTexture != null)
            {
                m_arrowCenter.X = m_arrowTexture.Width / 2;
                m_arrowCenter.Y = m_arrowTexture.Height / 2;
                m_topPos.X = m_constraintsRect.X + m_constraintsRect.Width - m_arrowTexture.Width / 4;
                m_topPos.Y = m_constraintsRect.Y + m_arrowTexture.Height / 4;

                m_bottomPos.X = m_constraintsRect.X + m_constraintsRect.Width - m_arrowTexture.Width / 4;
                m_bottomPos.Y = m_constraintsRect.Y + m_constraintsRect.Height - m_arrowTexture.Height / 4;
                m_constraintsRect.Width -= m_arrowTexture.Width / 2;
            }

            WordWrap();
        }

        //--------------------------------------------------------------------------------------------------------------------
        private void MoveStringToOldString()
        {
            // Check lines
            for (int i = 0; i < MAX_OUTPUT_LINES; i++)
            {
                // Copies contents rather than swapping builders, so each buffer keeps its own
                // preallocated StringBuilders.
                m_oldOutputStrings[i].Remove(0, m_oldOutputStrings[i].Length);
                m_oldOutputStrings[i].Append(m_outputStrings[i]);
            }
        }

        //--------------------------------------------------------------------------------------------------------------------
        private void WordWrap()
        {
            // Delete strings
            for (int i = 0; i < MAX_OUTPUT_LINES; i++)
                m_outputStrings[i].Remove(0, m_outputStrings[i].Length);

            // Each FillOutLine call returns where the next line starts. The loop stops after 50
            // lines or at the end of the text, so an empty string leaves every line empty.
            int numLines = 0;
            int endPoint = 0;
            while ((numLines < MAX_OUTPUT_LINES) && (endPoint < m_str.Length))
            {
                // Fill out line
                endPoint = FillOutLine(m_outputStrings[numLines], endPoint);
                numLines++;
            }
        }

        //--------------------------------------------------------------------------------------------------------------------
        private int FillOutLine(StringBuilder outputString, int startPos)
        {
            // Grows the line one section at a time while three conditions hold: the measured width
            // stays below the internal width, text remains, and the last section did not end in
            // '\r'. Example with a 100 px width and "Hello, world": "Hello," measures 50 and
            // "Hello, " 55, both accepted; "Hello, world" measures 105, so the line is "Hello, "
            // and 7 is returned.
            bool complete = false;
            int base_EndPos = startPos;

            char[] tempChars = m_tempCharArray;
            while (!complete)
            {
                int nextSectionLength = FindSectionLength(base_EndPos);

                // Draw text
                m_sectionSize.X = 0.0f; // Do this, just in case MeasureString has an error...
                try
                {
                    // Measures from the line start, so the width covers every accepted section
                    // plus the candidate.
                    m_sectionSize = m_font.MeasureString(m_str.Substring(startPos, (base_EndPos - startPos) + nextSectionLength));
                }
                catch (System.Exception err)
                {
                    Libs.Util.DebugEx.ExceptionLog.Add(Libs.Util.DebugEx.LogEntryType.Error, err);
                }

                if (m_sectionSize.X < m_constraintsRect.Width && base_EndPos < m_str.Length && m_str[base_EndPos + nextSectionLength - 1] != '\r')
                {
                    base_EndPos += nextSectionLength;
                }
                else
                {
                    // End of section reached
                    if (m_sectionSize.X < m_constraintsRect.Width)
                    {
                        // A fitting section that ends in '\r' stays on the line, and a following
                        // '\n' is consumed as well, so "\r\n" forces a break.
                        if (m_str[base_EndPos + nextSectionLength - 1] == '\r')  // Newline
                        {
                            base_EndPos += nextSectionLength;
                            if (base_EndPos < m_str.Length)    // Fix - for every pass, the final \r will be removed if the text is not null terminated
                            {
                                if (m_str[base_EndPos] == '\n')  // Newline
                                    base_EndPos++;
                            }
                            
                        }
                    }

                    int numberOfCharacters = base_EndPos - startPos;

                    // If we did not fit anything in, then it means that the first word doesn't fit the line, so we break it
                    if (numberOfCharacters == 0)
                    {
                        // Nothing fit, so the first section alone reaches the width. Characters
                        // are added one at a time until the prefix reaches the width, and that
                        // last character is kept, so the split line can measure slightly past the
                        // limit.
                        int stringSize;
                        int charLength = 0;
                        do
                        {
                            charLength++;
                            stringSize = (int)m_font.MeasureString(m_str.Substring(startPos, charLength)).X;
                        } while (stringSize < m_constraintsRect.Width);

                        numberOfCharacters = charLength;

                        base_EndPos += numberOfCharacters;
                    }

                    // Lines are capped at 199 characters, and the rest starts the next line.
                    if (numberOfCharacters >= MAX_OUTPUT_CHARS)
                    {
                        numberOfCharacters = MAX_OUTPUT_CHARS - 1;
                        base_EndPos = startPos + numberOfCharacters;
                    }

                    char[] tempCharArray = tempChars;
                    char[] charArray = m_str.ToCharArray();

                    for (int i = 0; i < numberOfCharacters; i++)
                    {
                        tempCharArray[i] = charArray[startPos + i];
                    }

                    // The terminator is written to the scratch array, but Append copies only
                    // numberOfCharacters characters.
                    tempCharArray[numberOfCharacters] = '\0';

                    // Clear outputString
                    outputString.Remove(0, outputString.Length);
                    outputString.Append(tempCharArray, 0, numberOfCharacters);
                    complete = true;
                }
            }

            return base_EndPos;
        }

        //--------------------------------------------------------------------------------------------------------------------
        private int FindSectionLength(int startPoint)
        {
            // Calculate length
            int sectionLength = m_str.Length - startPoint;
            // Returns the length up to and including the first whitespace or punctuation at or
            // after startPoint, or the rest of the string if none is found; at the end of the
            // string it returns 0. Example: in "Hello, world" it gives 6 from index 0, 1 from
            // index 6 and 5 from index 7.
            bool end = false;
            for (int i = startPoint; i < m_str.Length && (end == false); i++)
            {
                // Space found
                if (Char.IsWhiteSpace(m_str, i) ||
                    Char.IsPunctuation(m_str, i) ||
                    (m_str[i] == '\r'))
                {
                    end = true;
                    sectionLength = i - startPoint + 1;
                }
            }
            return sectionLength;
        }

        /// <summary>
        /// Left is the enum's default value, so a new TextWrapRect is left-aligned until Alignment
        /// is set.
        /// </summary>
        public enum TextAlignment
        {
            Left,
            Center,
            Right
        }
    }
}
