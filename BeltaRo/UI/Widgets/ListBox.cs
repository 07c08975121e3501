/*
 * Scrolling, selectable list of text captions drawn inside a widget rectangle. Items live in
 * m_items. MoveUp, MoveDown and SelectedIdx change the selection, with events sent only by the
 * move methods. Each Update derives how many rows fit from Height and the font height, moves
 * m_virtualY so the selected row stays in view, sets every item's scale, colour and bar colour for
 * the current SelectionEffect, and steps all transitions. Draw clips to the list area by swapping
 * the device viewport, then draws the optional bar, the visible captions with shadows, and up/down
 * arrows, and finally restores the viewport. Draw relies on values computed in Update.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using BeltaRo.Transition;

namespace BeltaRo.UI.Widgets
{
    public class ListBox : AWidget
    {
        /// <summary>
        /// Arrow sprites are drawn at this size, centred half their size in from the viewport's
        /// right edge.
        /// </summary>
        private const int ARROW_WIDTH = 32;
        private const int ARROW_HEIGHT = 32;

        private class ListBoxItem : IListBoxItem
        {
            private string m_strCaption;
            object m_tag;
            private Vector4 m_color;
            private Vector4 m_barColor;
            private int m_xOffset;
            /// <summary>
            /// Starts at 0.8 through ActualValue; Update then sets its target every frame.
            /// </summary>
            private TransitionValue m_scale;

            public string Caption
            {
                get { return m_strCaption; }
                set { m_strCaption = value; }
            }

            public int XOffset
            {
                get { return m_xOffset; }
                set { m_xOffset = value; }
            }

            public float Scale
            {
                get { return m_scale.Value; }
                set { m_scale.Value = value; }
            }


            public TransitionValue ScaleStruct
            {
                get { return m_scale; }
            }

            public Vector4 Color
            {
                get { return m_color; }
                set { m_color = value; }
            }

   
            public Vector4 BarColor
            {
                get { return m_barColor; }
                set { m_barColor = value; }
            }

            public object Tag
            {
                get { return m_tag; }
                set { m_tag = value; }
            }

            public ListBoxItem(string strCaption, int maxSteps, int maxZoomSteps, TransitionType transitionType)
            {
                Init(strCaption, maxSteps, maxZoomSteps, transitionType);
            }

            /// <summary>
            /// Items created without a transition type use TransitionType.Smooth for their scale.
            /// </summary>
            public ListBoxItem(string strCaption, int maxSteps, int maxZoomSteps)
            {
                Init(strCaption, maxSteps, maxZoomSteps, TransitionType.Smooth);
            }

            public void Update()
            {
                m_scale.Update();
            }


            private void Init(string strCaption, int maxSteps, int maxZoomSteps, TransitionType transitionType)
            {
                m_strCaption = strCaption;
                m_xOffset = 0;
                m_scale = new TransitionValue(maxZoomSteps, transitionType);
                m_scale.ActualValue = 0.8f;
                // This colour is overwritten by ListBox.Update on the first frame, with either the
                // normal or the selected colour.
                m_color = new Vector4(0, 0, 0, 1);
            }
        }

        private List<ListBoxItem> m_items = new List<ListBoxItem>();
        /// <summary>
        /// Set to 0.6 when rows are hidden above or below, and to 0 when there are none.
        /// </summary>
        private TransitionValue m_arrowAlphaUp;
        private TransitionValue m_arrowAlphaDown;
        /// <summary>
        /// the field alignment selector.
        /// </summary>
        public enum FieldAlignment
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
        private FieldAlignment m_fieldAlignment;
        public bool AutoCenterX
        {
            get { return m_bAutoCenterX; }
            set { m_bAutoCenterX = value; }
        }
        public bool AutoCenterY
        {
            get { return m_bAutoCenterY; }
            set { m_bAutoCenterY = value; }
        }
        public FieldAlignment Alignment
        {
            get { return m_fieldAlignment; }
            set { m_fieldAlignment = value; }
        }

        /// <summary>
        /// Stays 0 on an empty list, where Selected returns null rather than indexing.
        /// </summary>
        private int m_selectedIdx = 0;
        /// <summary>
        /// Row height in pixels, used for both layout and scrolling.
        /// </summary>
        private int m_fontHeight;
        /// <summary>
        /// Number of whole rows that fit in Height. m_itemHeight is that count times the row
        /// height, i.e. the pixel height of the scrolling area.
        /// </summary>
        private int m_numItems;
        private int m_itemHeight;
        /// <summary>
        /// Half of the unused vertical space, added to the Draw viewport so short lists sit
        /// centred.
        /// </summary>
        private int m_offsetY;

        private int m_maxSteps;
        private int m_maxZoomSteps;

        /// <summary>
        /// Scroll position in pixels of the top of the view within the full list.
        /// </summary>
        private LinearTransitionValue m_virtualY;

        private SpriteFont m_font;
        private Vector4 m_color;
        private Vector4 m_colorSelected;
        private Vector4 m_colorBar;
        /// <summary>
        /// Visible rows run from m_beginItemIdx inclusive to m_endItemIdx exclusive.
        /// </summary>
        private int m_beginItemIdx;
        private int m_endItemIdx;


        private Texture2D m_texBar;
        private Texture2D m_texArrow;
        private float m_arrowUpAngle;
        private bool m_bAutoCenterX;
        private bool m_bAutoCenterY;
        private TransitionRect m_barRect;

        private bool m_bWrapAround;
        private SelectionEffect m_selectionEffect;

        public SelectionEffect SelectionEffect
        {
            get { return m_selectionEffect; }
            set { m_selectionEffect = value; }
        }

        public SpriteFont Font
        {
            get { return m_font; }
            set
            {
                m_font = value;
                // Measuring every letter makes the row height cover ascenders and descenders
                // whatever the captions hold. Assigning a new font recomputes it, and the value
                // must not be null because it is measured right away.
                Vector2 sz = m_font.MeasureString("ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz");
                m_fontHeight = (int)Math.Round(sz.Y);
            }
        }
   
        public Vector4 ColorEx
        {
            get { return m_color; }
            set { m_color = value; }
        }
    
        public Vector4 ColorSelected
        {
            get { return m_colorSelected; }
            set { m_colorSelected = value; }
        }
        public int Count
        {
            get { return m_items.Count; }
        }
        public int SelectedIdx
        {
            get { return m_selectedIdx; }
            set
            {
                // Out-of-range values reset to 0 rather than clamping. Example: with 5 items,
                // assigning 7 selects item 0. Unlike MoveUp and MoveDown, no event is sent.
                m_selectedIdx = (value >= 0 && value < m_items.Count) ? value : 0;
            }
        }
        public IListBoxItem Selected
        {
            get
            {
                IListBoxItem item = null;
                if (m_items.Count > 0)
                {
                    item = (IListBoxItem)m_items[m_selectedIdx];
                }
                return item;
            }
        }
    
        public Vector4 ColorBar
        {
            get { return m_colorBar; }
            set { m_colorBar = value; }
        }
        public Texture2D BarTexture
        {
            get { return m_texBar; }
            set { m_texBar = value; }
        }
        public Texture2D ArrowTexture
        {
            get { return m_texArrow; }
            set { m_texArrow = value; }
        }
        public float ArrowUpAngle
        {
            get { return m_arrowUpAngle; }
            set { m_arrowUpAngle = value; }
        }
        /// <summary>
        /// Goes through the Font setter so m_fontHeight is valid from the start. Zoom steps are
        /// fixed at 60, and the bar uses half of maxSteps.
        /// </summary>
        public ListBox(WindowBaseServices baseServices, bool bWrapAround, int maxSteps)
            : base(baseServices)
        {
            m_arrowAlphaUp = new TransitionValue(maxSteps);
            m_arrowAlphaDown = new TransitionValue(maxSteps);

            m_bWrapAround = bWrapAround;
            m_maxSteps = maxSteps;
            m_maxZoomSteps = 60;
            Font = baseServices.DefaultFont;
            m_virtualY = new LinearTransitionValue(m_maxSteps);
            m_barRect = new TransitionRect(m_maxSteps / 2);
            m_selectionEffect = SelectionEffect.Zoom;
        }
        public void Clear()
        {
            // Assigning ActualValue puts the scroll offset back at 0 along with the selection.
            m_items.Clear();
            m_selectedIdx = 0;
            m_virtualY.ActualValue = 0;
        }
        public IListBoxItem Add(string strItem)
        {
            ListBoxItem item = new ListBoxItem(strItem, m_maxSteps, m_maxZoomSteps);
            m_items.Add(item);
            return item;
        }
        public IListBoxItem Add(string strItem, TransitionType transitionType)
        {
            ListBoxItem item = new ListBoxItem(strItem, m_maxSteps, m_maxZoomSteps, transitionType);
            m_items.Add(item);
            return item;
        }

        public void Remove(IListBoxItem item)
        {
            // The cast means only items created by this list's Add methods can be passed; any
            // other IListBoxItem throws InvalidCastException.
            int idx = m_items.IndexOf((ListBoxItem)item);
            if (idx >= 0)
            {
                m_items.RemoveAt(idx);

                // Example: 3 items with index 2 selected; removing one leaves Count 2, so the
                // selection becomes 1. Removing the last item gives -1, which the next line lifts
                // to 0.
                if (m_selectedIdx >= Count) m_selectedIdx = Count - 1;
                if (m_selectedIdx < 0) m_selectedIdx = 0;
            }
        }

        public int IndexOf(IListBoxItem item)
        {
            return m_items.IndexOf((ListBoxItem)item);
        }

        public IListBoxItem At(int idx)
        {
            return m_items[idx];
        }

        public void MoveUp()
        {
            int oldSelectedIdx = m_selectedIdx;
            m_selectedIdx--;

            // With wrap-around, 3 items and index 0 selected, the index goes -1 then 2. Without
            // wrap-around it stays 0. An empty list lands on -1 and is lifted to 0.
            if (m_selectedIdx < 0)
            {
                m_selectedIdx = (m_bWrapAround == true) ? m_items.Count - 1 : 0;
                if (m_selectedIdx < 0) m_selectedIdx = 0;
            }

            // Up is sent only when the index actually changed, so pressing up at the top of a
            // non-wrapping list is silent.
            if (oldSelectedIdx != m_selectedIdx)
            {
                SendEvent(WidgetEvent.Up);
            }
        }

        public void MoveDown()
        {
            int oldSelectedIdx = m_selectedIdx;
            m_selectedIdx++;

            // Example without wrap-around: 3 items at index 2 step to 3, fall back to 2, and send
            // no event. With wrap-around they go to 0 and send Down.
            if (m_selectedIdx >= m_items.Count)
            {
                m_selectedIdx = (m_bWrapAround == true) ? 0 : m_items.Count - 1;
                if (m_selectedIdx < 0) m_selectedIdx = 0;
            }

            if (oldSelectedIdx != m_selectedIdx)
            {
                SendEvent(WidgetEvent.Down);
            }
        }

        public override void Update()
        {
            int height = Height;
            // Example: Height 100 and font height 24 give 4 rows and m_itemHeight 96.
            m_numItems = height / m_fontHeight;
            m_itemHeight = m_numItems * m_fontHeight;

            // Runs before the item loop because the bar position below uses the fresh
            // m_beginItemIdx.
            CalcViewArea();

            int selectedIdx = SelectedIdx;
            ListBoxItem lbi;
            int boxWidth = Width;
            Vector4 noColor = new Vector4(0, 0, 0, 0);

            for (int i = 0; i < m_items.Count; i++)
            {
                lbi = (ListBoxItem)m_items[i];

                //not selected?
                if (i != selectedIdx)
                {
                    // Unselected items rest at 0.8 under Popup and at 1 under every other effect.
                    lbi.Scale = (m_selectionEffect == SelectionEffect.Popup) ? 0.8f : 1;
                    lbi.Color = m_color;
                    lbi.BarColor = noColor;
                }
                else //selected
                {
                    //colored bar
                    switch (m_selectionEffect)
                    {
                        case SelectionEffect.ColoredBar:
                            lbi.BarColor = m_colorBar;
                            break;
                        case SelectionEffect.TextColor:
                            lbi.BarColor = noColor;
                            break;
                        case SelectionEffect.Popup:
                            lbi.BarColor = noColor;
                            lbi.Scale = 1f;
                            break;
                        // Each time the scale transition completes, its target flips between 0.9
                        // and 1, so a zoomed selection keeps pulsing.
                        case SelectionEffect.Zoom:
                        default:
                            {
                                lbi.BarColor = noColor;
                                TransitionValue trans = lbi.ScaleStruct;
                                if (trans.IsCompleted)
                                {
                                    lbi.Scale = (trans.IsEqual(0.9f)) ? 1f : 0.9f;
                                }
                            }
                            break;
                    }

                    // The selected colour applies under every effect, including ColoredBar and
                    // Popup.
                    lbi.Color = m_colorSelected;
                   
                }

                //horizontal centering
                if (m_bAutoCenterX)
                {
                    // XOffset changes only while AutoCenterX is on; otherwise each item keeps its
                    // last offset.
                    Vector2 sizeText = Font.MeasureString(lbi.Caption);
                    lbi.XOffset = (int)((boxWidth - sizeText.X) / 2f);
                }
               
                lbi.Update();
            }

            //color bar height
            if (m_selectionEffect == SelectionEffect.ColoredBar && m_texBar != null && m_items.Count > 0)
            {
                // Repeats Draw's row layout, which reduces to selectedIdx * fontHeight - virtualY.
                // Example: index 5, font height 24 and scroll 48 put the bar at y 72, in viewport
                // coordinates.
                Vector2 pos = new Vector2(0, -m_virtualY.Value);
                pos.Y += m_fontHeight * m_beginItemIdx;
                int posY = (int)(pos.Y + (m_selectedIdx - m_beginItemIdx) * m_fontHeight);

                Vector2 sizeText = Font.MeasureString(m_items[m_selectedIdx].Caption);

                int xStartPos = (!m_bAutoCenterX) ? 0 : (int)(Width - sizeText.X) / 2;
                // Bar width is the caption width plus 6 pixels, and its height is the caption
                // height.
                m_barRect.Value = new Rectangle(xStartPos, posY, (int)sizeText.X + 6, (int)sizeText.Y);
                m_barRect.Update();
            }

            //arrow alpha
            m_arrowAlphaUp.Value = (m_beginItemIdx == 0) ? 0 : 0.6f;
            m_arrowAlphaDown.Value = (m_endItemIdx >= m_items.Count) ? 0 : 0.6f;

            m_arrowAlphaUp.Update();
            m_arrowAlphaDown.Update();

            //scrolling
            m_virtualY.Update();

            // The base update runs after this widget's own state is refreshed.
            base.Update();
        }

        /// <summary>
        /// The viewport is moved to the widget's screen rectangle plus m_offsetY, with height
        /// m_itemHeight - m_offsetY. All drawing below uses coordinates relative to that viewport
        /// and is clipped by it.
        /// </summary>
        public override void Draw()
        {
            GraphicsDevice device = BaseServices.Device;
            Viewport originalViewport = device.Viewport;
            SpriteBatch spriteBatch = BaseServices.SpriteBatch;

            Rectangle rect = ScreenSpaceRect;
            Viewport newViewport = originalViewport;
            newViewport.X += rect.X;
            newViewport.Y += rect.Y + m_offsetY;
            newViewport.Width = rect.Width;
            newViewport.Height = m_itemHeight - m_offsetY;

            device.Viewport = newViewport;

            Vector2 pos = new Vector2(0, -m_virtualY.Value);

            spriteBatch.Begin(SpriteBlendMode.AlphaBlend);

            // Y of the first visible row, in the same formula Update uses for the bar.
            pos.Y += m_fontHeight * m_beginItemIdx;

            //color bar
            if (m_selectionEffect == SelectionEffect.ColoredBar && m_texBar != null && m_items.Count > 0)
            {
                Rectangle barRect = m_barRect.Value;
                spriteBatch.Draw(m_texBar, barRect,
                    new Color(m_colorBar.X, m_colorBar.Y, m_colorBar.Z, m_colorBar.W * BaseAlpha));
            }

            ListBoxItem lbi;
            Color color;
            Vector4 widgetColor;
            float baseAlpha = BaseAlpha;
            float scale;
            Vector2 pos2;
            Color colorBlack = new Color(0, 0, 0, baseAlpha);

            for (int i = m_beginItemIdx; i < m_endItemIdx; i++)
            {
                lbi = (ListBoxItem)m_items[i];

                //color
                widgetColor = lbi.Color;
                scale = lbi.Scale;
                // Item alpha is multiplied by the widget's BaseAlpha, so fading the widget fades
                // its captions.
                color = new Color(widgetColor.X, widgetColor.Y, widgetColor.Z, baseAlpha * widgetColor.W);
                pos2 = pos;
                pos2.X += lbi.XOffset + 2;
                // Centres shrunken text within its row and adds the 2-pixel shadow offset.
                // Example: font height 24 and scale 0.8 give (24 - 19.2) / 2 + 2 = 4.4.
                pos2.Y += ((m_fontHeight - m_fontHeight * scale) / 2f) + 2f;

                // Shifts shrunken captions to offset the width lost to scaling. Example: a
                // 100-pixel caption at scale 0.8 loses 20, so Center adds 10 and Right adds 20.
                if (m_fieldAlignment != FieldAlignment.Left)
                {
                    Vector2 sz = m_font.MeasureString(lbi.Caption);
                    sz.X *= 1f - scale;

                    if (m_fieldAlignment == FieldAlignment.Center) pos2.X += sz.X / 2;
                    if (m_fieldAlignment == FieldAlignment.Right) pos2.X += sz.X;
                }
                spriteBatch.DrawString(m_font, lbi.Caption, pos2, colorBlack, 0, Vector2.Zero, scale, SpriteEffects.None, 0);
                // The shadow is drawn at +2 first, then the coloured caption at the unshifted spot
                // on top of it.
                pos2.X -= 2; pos2.Y -= 2;
                spriteBatch.DrawString(m_font, lbi.Caption, pos2, color, 0, Vector2.Zero, scale, SpriteEffects.None, 0);
                pos.Y += m_fontHeight;
            }

            if (m_texArrow != null)
            {
                Vector2 center = new Vector2(m_texArrow.Width / 2, m_texArrow.Height / 2);
                Color arrowColorUp = new Color(1.0f, 1.0f, 1.0f, m_arrowAlphaUp.Value);
                Color arrowColorDown = new Color(1.0f, 1.0f, 1.0f, m_arrowAlphaDown.Value);
                // Both arrows sit at the viewport's right edge, one near the top and one near the
                // bottom. They rotate about the texture centre, so the rectangle origin marks
                // where the centre lands.
                Rectangle arrowRectUp = new Rectangle(newViewport.Width - ARROW_WIDTH / 2, ARROW_HEIGHT / 2, ARROW_WIDTH, ARROW_HEIGHT);
                Rectangle arrowRectDown = new Rectangle(newViewport.Width - ARROW_WIDTH / 2, newViewport.Height - ARROW_HEIGHT / 2, ARROW_WIDTH, ARROW_HEIGHT);
                spriteBatch.Draw(m_texArrow, arrowRectUp, null, arrowColorUp, m_arrowUpAngle, center, SpriteEffects.None, 0);
                // The down arrow is the up arrow rotated by a further half turn.
                spriteBatch.Draw(m_texArrow, arrowRectDown, null, arrowColorDown, m_arrowUpAngle + (float)Math.PI, center, SpriteEffects.None, 0);
            }

            spriteBatch.End();

            // The viewport is restored so later drawing by other code is not clipped to this list.
            device.Viewport = originalViewport;
        }

        private void CalcViewArea()
        {
            int paintHeight;
            // A list with at least as many items as rows fills the whole scrolling area; a shorter
            // list only takes its own rows.
            if (m_numItems <= m_items.Count)
            {
                paintHeight = m_itemHeight;
            }
            else
            {
                paintHeight = m_items.Count * m_fontHeight;
            }

            int boxHeight = Height;
            int freeSpace = boxHeight - paintHeight;
            m_offsetY = freeSpace / 2;

            // Scrolls only when the selected row falls outside the view. Example: m_itemHeight 96,
            // font height 24, top at 0 and index 4 selected give newY 96, at or past the bottom,
            // so the target becomes 96 - 72 = 24 and row 4 ends up as the last visible row.
            int curMaxY = (int)Math.Round(m_virtualY.ActualValue);
            int wantMaxY = curMaxY + m_itemHeight;
            int newY = m_selectedIdx * m_fontHeight;

            // Selecting above the view scrolls so that the row becomes the top row.
            if (newY < curMaxY)
            {
                m_virtualY.Value = newY;
            }
            else if (newY >= wantMaxY && curMaxY != wantMaxY)
            {
                m_virtualY.Value = newY - (m_itemHeight - m_fontHeight);
            }

            int viewStartY = (int)Math.Round(m_virtualY.Value);
            int viewEndY = viewStartY + m_itemHeight;

            //calculate visible area
            m_beginItemIdx = viewStartY / m_fontHeight;
            m_endItemIdx = viewEndY / m_fontHeight + 1;
            m_endItemIdx = Math.Min(m_items.Count, m_endItemIdx);
        }
    }
}
