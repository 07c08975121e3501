/*
 * Shows a stack of up to 10 short text lines, each in its own FramedText. Each line fades in and
 * grows to full height, stays for 180 Update calls, then fades and shrinks out and is dropped. Add
 * appends the newest line at the end of a fixed array and evicts the oldest when the array is
 * full. Update positions every line, advances its Alpha and Height, moves it through the FadeUp,
 * FadeDisplay, FadeDown and FadeKilled states, and then compacts away killed lines. Lines are
 * stacked upward from the oldest, and Draw paints the newest first.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BeltaRo.Transition;

namespace BeltaRo.UI.Widgets
{
    public class FramedTextDisplayer : AWidget
    {
        private const int DEFAULT_FRAMEDTEXT_WIDTH = 400;
        private const int DEFAULT_FRAMED_HEIGHT = 38;
        /// <summary>
        /// Capacity of the line array; a further Add pushes out the oldest line.
        /// </summary>
        private const int MAX_LINES = 10;

        private int m_lineCount = 0;
        /// <summary>
        /// Slots 0 to m_lineCount - 1 hold live lines, oldest first. The FramedText objects in the
        /// slots are created once and reused.
        /// </summary>
        private LineRecord[] m_lines = new LineRecord[MAX_LINES];
        private enum LineState
        {
            FadeUp,
            FadeDisplay,
            FadeDown,
            FadeKilled,
        }

        /// <summary>
        /// This is a struct, so the code changes fields through the array element m_lines[i]
        /// directly rather than through a copy.
        /// </summary>
        private struct LineRecord
        {
            public FramedText FramedText;
            public TransitionValue Alpha;
            public TransitionValue Height;
            public LineState State;
            public int Counter;
        }

        private int m_framedTextWidth;
        private int m_framedTextHeight;
        private Texture2D m_texBackground = null;

        /// <summary>
        /// .ctor
        /// </summary>
        /// <param name="baseServices"></param>
        public FramedTextDisplayer(WindowBaseServices baseServices)
            : base(baseServices)
        {
            FramedTextWidth = DEFAULT_FRAMEDTEXT_WIDTH;
            FramedTextHeight = DEFAULT_FRAMED_HEIGHT;
            TransitionSteps = baseServices.DefaultTransitionSteps;

            // Each slot gets its own FramedText with 0 transition steps; fading and growing are
            // driven by the line's Alpha and Height instead.
            for (int i = 0; i < m_lines.Length; i++)
            {
                m_lines[i].FramedText = new FramedText(baseServices);
                m_lines[i].FramedText.TransitionSteps = 0;
            }
        }

        public override int TransitionSteps
        {
            set
            {
                base.TransitionSteps = value;
                for (int i = 0; i < m_lines.Length; i++)
                {
                    // Alpha always uses 120 steps, while Height follows the widget's
                    // TransitionSteps.
                    m_lines[i].Alpha.SetTransitionSteps(120);
                    m_lines[i].Height.SetTransitionSteps(TransitionSteps);
                }

            }
        }
        /// <summary>
        /// 背景テクスチャ
        /// </summary>
        public Texture2D BackgroundTexture
        {
            get
            {
                return m_texBackground;
            }
            set
            {
                m_texBackground = value;
            }
        }

        /// <summary>
        /// テキスト枠の幅
        /// </summary>
        public int FramedTextWidth
        {
            get
            {
                return m_framedTextWidth;
            }
            set
            {
                m_framedTextWidth = Math.Max(value, 0);
            }
        }

        /// <summary>
        /// テキスト枠の高さ
        /// </summary>
        public int FramedTextHeight
        {
            get
            {
                return m_framedTextHeight;
            }
            set
            {
                m_framedTextHeight = Math.Max(value, 0);
            }
        }

        /// <summary>
        /// 追加
        /// </summary>
        /// <param name="str"></param>
        public void Add(string str)
        {
            // Evicting the oldest line frees the last slot, so m_lineCount is below 10 when the
            // slot is written below.
            if (m_lineCount >= m_lines.Length)
            {
                RemoveLine(0);
            }

            m_lines[m_lineCount].FramedText.Text = str;
            m_lines[m_lineCount].FramedText.BackgroundTexture = m_texBackground;

            // Setting ActualValue to 0 before Value starts the line invisible and flat, heading
            // toward full opacity and the frame height.
            m_lines[m_lineCount].Alpha.ActualValue = 0.0f;
            m_lines[m_lineCount].Alpha.Value = 1.0f;
            m_lines[m_lineCount].Height.ActualValue = 0.0f;
            m_lines[m_lineCount].Height.Value = m_framedTextHeight;
            m_lines[m_lineCount].State = LineState.FadeUp;
            m_lineCount++;
        }

        /// <summary>
        /// 更新メソッド
        /// </summary>
        public override void Update()
        {
            if (m_lineCount > 0)
            {
                float alpha = BaseAlpha;
                float sum = 0.0f;

                int width = this.Width;
                int height = this.Height;
                // Centers the frame horizontally and places the oldest line two frame heights
                // above the widget's vertical middle.
                int posX = ScreenSpacePosition.X + (width - m_framedTextWidth) / 2;
                int posY = ScreenSpacePosition.Y + height / 2 - (m_framedTextHeight * 2);

                int thisFramedTextHeight;
                int i;
                for (i = 0; i < m_lineCount; i++)
                {
                    thisFramedTextHeight = (int)m_lines[i].Height.Value;
                    
                    m_lines[i].FramedText.BaseAlpha =
                        m_lines[i].Alpha.Value * alpha;

                    // A line that is still growing sits at the bottom of its slot. With a frame
                    // height of 38 and a current height of 10, it is drawn 28 pixels lower.
                    m_lines[i].FramedText.ScreenSpacePosition = new Point(posX, posY + (m_framedTextHeight - thisFramedTextHeight));
                    m_lines[i].FramedText.Width = Math.Min(Width, m_framedTextWidth);
                    m_lines[i].FramedText.Height = thisFramedTextHeight;

                    // The FramedText is updated with this frame's values before Alpha and Height
                    // advance, and the state checks below read the advanced values.
                    m_lines[i].FramedText.Update();
                    m_lines[i].Alpha.Update();
                    m_lines[i].Height.Update();

                    sum += m_lines[i].Height.Value;

                    // FadeUp ends once Alpha reaches 0.999. FadeDisplay then counts 180 Update
                    // calls before both targets drop to 0, and FadeDown ends once Alpha falls to
                    // 0.001.
                    if (m_lines[i].State == LineState.FadeUp &&
                        m_lines[i].Alpha.Value >= 0.999f)
                    {
                        m_lines[i].Counter = 0;
                        m_lines[i].State = LineState.FadeDisplay;
                    }
                    else if (m_lines[i].State == LineState.FadeDisplay)
                    {
                        m_lines[i].Counter++;
                        if (m_lines[i].Counter >= 180)
                        {
                            m_lines[i].State = LineState.FadeDown;
                            m_lines[i].Alpha.Value = 0.0f;
                            m_lines[i].Height.Value = 0.0f;
                        }
                    }
                    else if (m_lines[i].State == LineState.FadeDown &&
                             m_lines[i].Alpha.Value <= 0.001f)
                    {
                        m_lines[i].State = LineState.FadeKilled;
                    }

                    // The next line is placed above this one by this line's current height, so a
                    // shrinking line lets the lines above it slide down.
                    posY -= thisFramedTextHeight;
                }

                // 使われなくなった行を破棄
                i = 0;
                // The index advances only when nothing was removed, because RemoveLine shifts the
                // next record into slot i.
                while (i < m_lineCount)
                {
                    if (m_lines[i].State == LineState.FadeKilled)
                    {
                        RemoveLine(i);
                    }
                    else
                    {
                        i++;
                    }
                }
            }

            base.Update();
        }

        /// <summary>
        /// 描画メソッド
        /// </summary>
        public override void Draw()
        {
            float alpha = BaseAlpha;
            // Nothing is drawn while the widget itself is almost fully transparent.
            if (alpha > 0.0001f && m_lineCount > 0)
            {
                for (int i = m_lineCount - 1; i >= 0; --i)
                {
                    m_lines[i].FramedText.Draw();
                }
            }
        }

        /// <summary>
        /// 行を消す
        /// </summary>
        /// <param name="idx"></param>
        private void RemoveLine(int idx)
        {
            // Shifting copies records down, which leaves the old last slot sharing its FramedText
            // with the slot before it. Handing it the removed line's FramedText keeps one object
            // per slot. With lines A, B, C and index 0, the slots become B, C and a free slot
            // holding A's FramedText.
            FramedText tmp = m_lines[idx].FramedText;
            for (int i = idx; i < m_lineCount - 1; i++)
            {
                m_lines[i] = m_lines[i + 1];
            }
            m_lineCount--;
            m_lines[m_lineCount].FramedText = tmp;
        }
    }
}
