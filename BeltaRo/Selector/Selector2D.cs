/*
 * Tracks a selected index within a grid of Length items laid out row by row, with Width columns
 * and Height rows. Setting Length, Width or Height resets the selection to 0 and lets the current
 * Layout recompute both Width and Height, so a value just set may be replaced. Changing Layout
 * alone recomputes nothing until one of those three is set again. The Move methods wrap around
 * rows or columns and pull any index that lands past the last item back into range. Position turns
 * the index into a column and a row.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;

namespace BeltaRo.Selector
{
    public class Selector2D
    {
        /// <summary>
        /// FixedX keeps the set Width and derives the rows, and FixedY keeps the set Height and
        /// derives the columns. AutoBalanced makes a square, and AutoPreferX makes a grid wider
        /// than it is tall.
        /// </summary>
        public enum ItemLayout
        {
            FixedX,
            FixedY,
            AutoBalanced,
            AutoPreferX,
        }

        private ItemLayout m_layout = ItemLayout.FixedX;

        private int m_oldLength;
        private int m_length = 0;
        private int m_width;
        private int m_height;

        private int m_selectedIdx = 0;

        public ItemLayout Layout
        {
            set
            {
                m_layout = value;
            }
            get
            {
                return m_layout;
            }
        }

        public int Length
        {
            set
            {
                if (value != m_length)
                {
                    m_length = value;
                    UpdateLayout(true);
                }
            }
            get
            {
                return m_length;
            }
        }

        public int Width
        {
            set
            {
                if (value != m_width)
                {
                    m_width = Math.Max(value, 1);
                    UpdateLayout(true);
                }
            }
            get
            {
                return m_width;
            }
        }

        public int Height
        {
            set
            {
                if (value != m_height)
                {
                    m_height = Math.Max(value, 1);
                    UpdateLayout(true);
                }
            }
            get
            {
                return m_height;
            }
        }

        public int SelectedIdx
        {
            get
            {
                return m_selectedIdx;
            }
        }

        public Point Position
        {
            get
            {
                return new Point(m_selectedIdx % m_width,
                                 m_selectedIdx / m_width);
            }
        }

        /// <summary>
        /// Length is still 0 and the layout is FixedX, so each setter here recomputes the rows as
        /// 0, and the grid ends up 1 wide and 0 high.
        /// </summary>
        public Selector2D()
        {
            Width = 1;
            Height = 1;
        }

        public void MoveLeft()
        {
            int iy = m_selectedIdx / m_width;
            int ix = m_selectedIdx % m_width;
        
            // Stepping left from column 0 wraps to the last column of the same row.
            ix--;
            if (ix < 0) ix = m_width - 1;
            
            m_selectedIdx = ix + iy * m_width;
            // Only the last row can be partly filled. With Width 3 and Length 7, index 6 moved
            // left lands on column 2, which is index 8, and is pulled back to 6. With Length 0 the
            // index stays 0.
            if (m_selectedIdx >= m_length)
            {
                m_selectedIdx = Math.Max(m_length - 1, 0);
            }
        }

        public void MoveRight()
        {
            int iy = m_selectedIdx / m_width;
            int ix = m_selectedIdx % m_width;

            ix++;
            if (ix >= m_width) ix = 0;

            // Stepping past the end of a partial row wraps to that row's first column: with Width
            // 3 and Length 7, index 6 goes to 7 and then back to 6.
            m_selectedIdx = ix + iy * m_width;
            if (m_selectedIdx >= m_length)
            {
                m_selectedIdx = iy * m_width;
            }

            // Covers a row start that is not an item either, as when Length is 0, and the result
            // is then 0.
            if (m_selectedIdx >= m_length)
            {
                m_selectedIdx = Math.Max(m_length - 1, 0);
            }
        }
        
        public void MoveUp()
        {
            int iy = m_selectedIdx / m_width;
            int ix = m_selectedIdx % m_width;

            iy--;
            // Rows wrap using the stored Height, so moving up from row 0 goes to the bottom row.
            if (iy < 0) iy = m_height - 1;

            m_selectedIdx = ix + (iy * m_width);
            // A column missing from a partial last row falls back to the last item. With Width 3,
            // Height 3 and Length 7, moving up from index 1 reaches row 2, index 7, which becomes
            // 6.
            if (m_selectedIdx >= m_length)
            {
                m_selectedIdx = Math.Max(m_length - 1, 0);
            }
        }

        public void MoveDown()
        {
            int iy = m_selectedIdx / m_width;
            int ix = m_selectedIdx % m_width;

            iy++;
            if (iy >= m_height) iy = 0;

            m_selectedIdx = ix + iy * m_width;
            // As in MoveUp, moving down from index 4 on that 3 by 3 grid of 7 items gives 7 and
            // ends on 6, and moving down from the bottom row wraps to row 0.
            if (m_selectedIdx >= m_length)
            {
                m_selectedIdx = Math.Max(m_length - 1, 0);
            }
        }

        /// <summary>
        /// Every caller passes true, so each call resets the selection to 0 and recomputes the
        /// grid. The out arguments write straight into m_width and m_height.
        /// </summary>
        private void UpdateLayout(bool bForce)
        {
           if (bForce == true ||
               m_length != m_oldLength)
            {
                m_selectedIdx = 0;

                m_oldLength = m_length;

                switch (Layout)
                {
                    case ItemLayout.FixedX:
                        // Keeps m_width as it is and recomputes m_height from the item count.
                        LayoutFixedX(m_length, out m_width, out m_height);
                        break;

                    case ItemLayout.FixedY:
                        LayoutFixedY(m_length, out m_width, out m_height);
                        break;

                    case ItemLayout.AutoPreferX:
                        LayoutXWeighted(1, m_length, out m_width, out m_height);
                        break;

                    case ItemLayout.AutoBalanced:
                    default:
                        LayoutBalanced(m_length, out m_width, out m_height);
                        break;
                }
            }
        }

        /// <summary>
        /// Starts at 1 + numMoreInX columns by 1 row. For more than 4 items it grows until width
        /// times height covers length: while width minus height is below 2 × numMoreInX it adds a
        /// column and restarts at 1 row, otherwise it adds a row. With numMoreInX 1, length 5 goes
        /// 2x1, 3x1, 3x2, and length 7 goes on to 4x1, 4x2. Up to 4 items form one row of length
        /// columns.
        /// </summary>
        private void LayoutXWeighted(int numMoreInX, int length, out int rWidth, out int rHeight)
        {
            int width = 1 + numMoreInX;
            int height = 1;

            if (length > 4)
            {
                while (width * height < length)
                {
                    if ((width - numMoreInX) - height < numMoreInX)
                    {
                        width++;
                        height = 1;
                    }
                    else
                    {
                        height++;
                    }
                }
            }
            else
            {
                width = length;
            }

            rWidth = width;
            rHeight = height;
        }

        /// <summary>
        /// Finds the smallest square that holds length: 5 gives 3 by 3, 4 gives 2 by 2, and 0 or 1
        /// give 1 by 1.
        /// </summary>
        private void LayoutBalanced(int length, out int rWidth, out int rHeight)
        {
            // 正方形 N^2 を作る
            int wh = 1;
            while (wh * wh < length)
            {
                wh += 1;
            }

            rWidth = wh;
            rHeight = wh;
        }

        private void LayoutFixedX(int length,  out int rWidth, out int rHeight)
        {
            rWidth = m_width;
            int h1 = length / m_width;
            // Rounds the row count up: length 7 with width 3 gives 2 full rows plus 1.
            int h2 = (length % m_width == 0) ? 0 : 1;
            rHeight = h1 + h2;
        }

        private void LayoutFixedY(int length, out int rWidth, out int rHeight)
        {
            // Height is floored at 1, so the division below is never by 0. Length 7 with height 2
            // gives 4 columns.
            int height = Math.Max(m_height, 1);
            int w1 = length / height;
            int w2 = (length % height == 0) ? 0 : 1;
            rWidth = w1 + w2;
            rHeight = height;
        }
    }
}
