/*
 * Lays out child widgets in fixed-size cells, filling rows left to right, and scrolls vertically
 * so the selected row stays inside the visible area. A Selector2D holds the selected index and the
 * row and column counts; the Move methods drive it and raise widget events. Update recomputes the
 * view area, which sets the column count, paddings, visible height and scroll target, then places
 * each item, applies the selection effect and advances the transitions. Draw relies on those
 * fields, so Update must run before it. Drawing is clipped to a viewport over the padded grid area
 * and adds an optional selection frame and up/down scroll arrows.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using BeltaRo.Transition;
using BeltaRo.Selector;


namespace BeltaRo.UI.Widgets
{
    public class Grid : AWidget
    {
        #region Members
        /// <summary>
        /// Size in pixels of each drawn scroll arrow; the same width is reserved on the right when
        /// counting columns.
        /// </summary>
        const int ARROW_WIDTH = 32;
        const int ARROW_HEIGHT = 32;
        /// <summary>
        /// Thickness in pixels of each strip of the selection frame.
        /// </summary>
        const int FRAME_WIDTH = 4;

        private int m_cellSpaceX;
        private int m_cellSpaceY;
        private int m_cellWidth;
        private int m_cellHeight;
        private int m_maxSteps;
        private int m_maxZoomSteps;
        private List<GridItem> m_items = new List<GridItem>();
        private Selector2D m_selector = new Selector2D();
        private int m_paddingLeft;
        private int m_paddingTop;
        /// <summary>
        /// Height in pixels of the whole rows that fit, capped by the total content height; Draw
        /// sizes the viewport from it.
        /// </summary>
        private int m_actualVisibleHeight;
        private int m_totalHeight;
        /// <summary>
        /// Scroll offset in pixels from the top of the content; Update uses its negated, rounded
        /// Value as the Y shift of every cell.
        /// </summary>
        private LinearTransitionValue m_virtualY;
        private TransitionValue m_arrowAlphaUp;
        private TransitionValue m_arrowAlphaDown;
        private Texture2D m_texArrow;
        private Texture2D m_texFrame;
        private float m_arrowUpAngle;
        private SelectionEffect m_selectionEffect;
        private Boolean m_bWrapAround;
        #endregion

        #region - /// Construction / Destruction ------------------------------------------------------------------------

        public Grid( WindowBaseServices baseServices, Boolean bWrapAround, int maxSteps )
            : base( baseServices )
        {
            m_bWrapAround = bWrapAround;

            m_maxSteps = maxSteps;
            // Scale transitions of the items use this step count rather than maxSteps.
            m_maxZoomSteps = 30;
            m_virtualY = new LinearTransitionValue( m_maxSteps );
            m_selector.Layout = Selector2D.ItemLayout.FixedX;
            m_arrowAlphaUp = new TransitionValue( maxSteps );
            m_arrowAlphaDown = new TransitionValue( maxSteps );
            CellSpaceX = 4;
            CellSpaceY = 4;
            CellWidth = 64;
            CellHeight = 64;
            m_selectionEffect = SelectionEffect.Zoom;
            // A 1 by 1 white pixel, stretched and tinted to draw the selection frame.
            m_texFrame = new Texture2D( baseServices.Device, 1, 1 );
            m_texFrame.SetData( new Color[] { Microsoft.Xna.Framework.Color.White } );
        }

        #endregion

        #region - /// Properties ---------------------------------------------------------------------------------------

        public SelectionEffect SelectionEffect
        {
            get{ return m_selectionEffect; }
            set { m_selectionEffect = value; }
        }

        public int Count
        {
            get { return m_items.Count; }
        }

        public int SelectedIdx
        {
            get { return m_selector.SelectedIdx; }
        }

        /// <summary>
        /// Returns null when the grid is empty instead of indexing the list.
        /// </summary>
        public IGridItem Selected
        {
            get 
            {
                if( m_items.Count > 0 )
                {
                    return m_items[ m_selector.SelectedIdx ];
                }

                return null;
            }
        }

        /// <summary>
        /// Spacing is clamped to 0 or more and cell size to 1 or more, so the row pitch
        /// m_cellHeight + m_cellSpaceY, used as a divisor in CalcViewArea, is never 0.
        /// </summary>
        public int CellSpaceX
        {
            get { return m_cellSpaceX; }
            set { m_cellSpaceX = Math.Max( 0, value ); }
        }

        public int CellSpaceY
        {
            get { return m_cellSpaceY; }
            set { m_cellSpaceY = Math.Max( 0, value ); }
        }

        public int CellWidth
        {
            get { return m_cellWidth; }
            set { m_cellWidth = Math.Max( 1, value ); }
        }

        public int CellHeight
        {
            get { return m_cellHeight; }
            set { m_cellHeight = Math.Max( 1, value ); }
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
        #endregion

        #region - /// Functions ----------------------------------------------------------------------------------------

        /// <summary>
        /// Also sets the selector length to 0 and resets the scroll offset to 0.
        /// </summary>
        public void Clear()
        {
            m_items.Clear();
            m_selector.Length = 0;
            m_virtualY.ActualValue = 0;
        }

        /// <summary>
        /// Each content widget is wrapped in a GridItem with its own offset and scale transitions.
        /// The selector's length is kept equal to the item count after every add and remove.
        /// </summary>
        public IGridItem Add( AWidget content )
        {
            GridItem gridItem = new GridItem( content, m_maxSteps, m_maxZoomSteps );
            m_items.Add( gridItem );
            m_selector.Length = m_items.Count;

            return gridItem;
        }

        public void Remove( IGridItem item )
        {
            // The cast requires an item returned by Add; casting any other IGridItem
            // implementation throws, and a null item gives index -1, so nothing is removed.
            int idx = m_items.IndexOf( ( GridItem )item );
            if( idx >= 0 )
            {
                m_items.RemoveAt( idx );
                m_selector.Length = m_items.Count;
            }
        }

        public int IndexOf( IGridItem item )
        {
            return m_items.IndexOf( ( GridItem )item );
        }

        public IGridItem At( int idx )
        {
            return m_items[ idx ];
        }

        /// <summary>
        /// Each Move method compares the index before and after the selector move and sends its
        /// event only when the index changed.
        /// </summary>
        public void MoveUp()
        {
            int idxFrom = m_selector.SelectedIdx;
            m_selector.MoveUp();

            if( idxFrom != m_selector.SelectedIdx )
            {
                SendEvent( WidgetEvent.Up );
            }
        }

        public void MoveDown()
        {
            int idxFrom = m_selector.SelectedIdx;
            m_selector.MoveDown();

            if( idxFrom != m_selector.SelectedIdx )
            {
                SendEvent( WidgetEvent.Down );
            }
        }

        public void MoveLeft()
        {
            int idxFrom = m_selector.SelectedIdx;
            m_selector.MoveLeft();

            if( idxFrom != m_selector.SelectedIdx )
            {
                SendEvent( WidgetEvent.Left );
            }
        }

        public void MoveRight()
        {
            int idxFrom = m_selector.SelectedIdx;
            m_selector.MoveRight();

            if( idxFrom != m_selector.SelectedIdx )
            {
                SendEvent( WidgetEvent.Right );
            }
        }

        public override void Update()
        {
            CalcViewArea();

            // A positive scroll offset shifts the cells up; for example, an offset of 68 puts the
            // first row at y = -68, above the viewport.
            int virtualY = ( int )Math.Round( -m_virtualY.Value );
            // update position 
            int idxItems = 0;
            int yPos = 0;
            // Cells are placed from 0,0 with a stride of cell size plus spacing, m_selector.Width
            // to a row. Both loops stop when the items run out, so the last row may be partial.
            // Draw moves the viewport origin to the padded area.
            for( int itemRow = 0; 
                 itemRow < m_selector.Height && idxItems < m_items.Count; 
                 itemRow++ )
            {
                int xPos = 0;
                for( int itemCol = 0; 
                     itemCol < m_selector.Width && idxItems < m_items.Count ; 
                     idxItems++, itemCol++  )
                {
                    m_items[ idxItems ].Content.ActualScreenSpaceRect = new Rectangle( xPos,
                                                                                       yPos + virtualY,
                                                                                       m_cellWidth,
                                                                                       m_cellHeight );
                    xPos += m_cellWidth + m_cellSpaceX;
                }

                yPos += m_cellHeight + m_cellSpaceY;
            }

            // calc scales
            int idxSelected = SelectedIdx;
            for( int i = 0; i < m_items.Count; i++ )
            {
                GridItem item = m_items[ i ];
                if( i == idxSelected )
                {
                    item.BaseAlpha = BaseAlpha;

                    switch( m_selectionEffect )
                    {
                        case SelectionEffect.Zoom:
                            // In Zoom mode, the selected item's target scale flips between 0.8 and
                            // 1.0 only after the current scale transition reports completion. It
                            // picks 1.0 when ScaleStruct.IsEqual(0.8f) holds.
                            if( item.ScaleStruct.IsCompleted )
                            {
                                item.Scale = item.ScaleStruct.IsEqual( 0.8f ) ? 1.0f : 0.8f;
                            }
                            break;

                        // Every effect other than Zoom shows the selected item at full size and
                        // white, at the widget's alpha.
                        default:
                            item.Scale = 1.0f;
                            item.BaseColor = new Vector4( 1.0f, 1.0f, 1.0f, BaseAlpha );
                            break;
                    }
                }
                else
                {
                    switch( m_selectionEffect )
                    {
                        // For these two effects, unselected items are greyed to half brightness.
                        case SelectionEffect.TextColor:
                        case SelectionEffect.ColoredBar:
                            item.BaseColor = new Vector4( 0.5f, 0.5f, 0.5f, BaseAlpha );
                            break;

                        // In Zoom mode, unselected items shrink to 0.8 and fade by 0.2, with alpha
                        // floored at 0.
                        case SelectionEffect.Zoom:
                            item.Scale = 0.8f;
                            item.BaseAlpha = Math.Max( 0.0f, BaseAlpha - 0.2f );
                            break;

                        default:
                            item.Scale = 1.0f;
                            item.BaseAlpha = BaseAlpha;
                            break;
                    }
                }

                // item.Update advances the scale and offset transitions and pushes the scale into
                // the content before updating it, so it must follow the assignments above.
                item.Update();
            }

            // The up arrow is hidden at offset 0. The down arrow is hidden once the offset plus
            // the visible height reaches the total height; for example, with total 408 and visible
            // 272 it is hidden from offset 136 on.
            m_arrowAlphaUp.Value = ( virtualY == 0 ) ? 0.0f : 0.6f;
            m_arrowAlphaDown.Value = ( ( -virtualY + m_actualVisibleHeight ) >= m_totalHeight ) ? 
                0.0f : 
                0.6f;

            m_arrowAlphaUp.Update();
            m_arrowAlphaDown.Update();

            // Advanced after this frame's cell positions were computed, so cells use the offset
            // from before this step.
            m_virtualY.Update();

            base.Update();
        }

        public override void Draw()
        {
            GraphicsDevice dev = BaseServices.Device;
            // The old viewport is saved and restored at the end, so the clipping set here does not
            // affect drawing outside the grid.
            Viewport oldVP = dev.Viewport;
            Rectangle screenRect = ScreenSpaceRect;
            Viewport vp = oldVP;

            vp.X = screenRect.X + m_paddingLeft;
            vp.Y = screenRect.Y + m_paddingTop;
            vp.Width = screenRect.Width - m_paddingLeft;
            // Taken from m_actualVisibleHeight, computed in Update, so the viewport covers only
            // the whole rows that fit, and cells outside it are clipped.
            vp.Height = m_actualVisibleHeight - 1;

            dev.Viewport = vp;

            // Every item is drawn, including rows scrolled out of view; the viewport clips them.
            for( int i = 0; i < m_items.Count; i++ )
            {
                m_items[ i ].Content.Draw();
            }

            if( m_selectionEffect == SelectionEffect.Frame && m_items.Count > 0 )
            {
                SpriteBatch sb = BaseServices.SpriteBatch;
                Rectangle rc = m_items[ SelectedIdx ].Content.ScreenSpaceRect;
                Color colFrame = new Color( 1.0f, 1.0f, 1.0f, BaseAlpha );

                sb.Begin( SpriteBlendMode.AlphaBlend );

                // Four strips FRAME_WIDTH pixels thick run along the top, bottom, left and right
                // edges, inside the selected cell's rectangle.
                sb.Draw( m_texFrame, new Rectangle( rc.X, rc.Y, rc.Width, FRAME_WIDTH ), colFrame );
                sb.Draw( m_texFrame, new Rectangle( rc.X, rc.Bottom - FRAME_WIDTH, rc.Width, FRAME_WIDTH ), colFrame );
                sb.Draw( m_texFrame, new Rectangle( rc.X, rc.Y, FRAME_WIDTH, rc.Height ), colFrame );
                sb.Draw( m_texFrame, new Rectangle( rc.Right - FRAME_WIDTH, rc.Y, FRAME_WIDTH, rc.Height ), colFrame );

                sb.End();
            }

            if( m_texArrow != null )
            {
                SpriteBatch sb = BaseServices.SpriteBatch;
                // The origin at the texture centre makes each arrow rotate about its middle. Each
                // rectangle's top-left point is where that centre lands, 16 pixels in from the
                // right edge and from the top or bottom of the viewport.
                Vector2 origin = new Vector2( m_texArrow.Width / 2, m_texArrow.Height / 2 );
                Color colUp = new Color( 1.0f, 1.0f, 1.0f, m_arrowAlphaUp.Value );
                Color colDown = new Color( 1.0f, 1.0f, 1.0f, m_arrowAlphaDown.Value );

                Rectangle rectUp = new Rectangle( vp.Width - 16, 16, ARROW_WIDTH, ARROW_HEIGHT );
                Rectangle rectDown = new Rectangle( vp.Width - 16, vp.Height - 16, ARROW_WIDTH, ARROW_HEIGHT );

                sb.Begin( SpriteBlendMode.AlphaBlend );

                sb.Draw( m_texArrow, rectUp, null, colUp, m_arrowUpAngle, origin, SpriteEffects.None, 0.0f );
                // The down arrow is the same texture turned a further half turn.
                sb.Draw( m_texArrow, rectDown, null, colDown, m_arrowUpAngle + MathHelper.Pi, origin, SpriteEffects.None, 0.0f );

                sb.End();
            }

            dev.Viewport = oldVP;
        }

        /// <summary>
        /// Must run before placement in Update, since it sets m_selector.Width, the paddings,
        /// m_actualVisibleHeight, m_totalHeight and possibly a new scroll target.
        /// </summary>
        private void CalcViewArea()
        {
            int areaWidth = Width;
            int areaHeight = Height;

            int cellHeight = m_cellHeight + m_cellSpaceY;

            // determine number of visible rows
            int numVisibleRows = areaHeight / cellHeight;
            // calc paddingTop
            int actualVisibleHeight = numVisibleRows * cellHeight;
            int areaWidthWithArrows = areaWidth - m_cellWidth - ARROW_WIDTH;

            int cellWidth = m_cellWidth + m_cellSpaceX;
            // One cell width plus one arrow width is reserved, and each further column costs one
            // pitch. Width 400 gives 1 + (400 - 64 - 32) / 68 = 1 + 4 = 5 columns.
            m_selector.Width = 1 + areaWidthWithArrows / cellWidth;
            int actualItemsPerRow = Math.Min( m_selector.Width, m_items.Count );
            // Centres the occupied columns horizontally. Five columns span 64 + 4 × 68 = 336
            // pixels, so with Width 400 the left padding is 32.
            m_paddingLeft = ( areaWidth - ( m_cellWidth + ( actualItemsPerRow - 1 ) * cellWidth ) ) / 2;
            m_totalHeight = cellHeight * m_selector.Height;
            // When the selector reports fewer rows than fit, for example 3 rows = 204 pixels, the
            // visible height shrinks to 204 and the top padding becomes (300 - 204) / 2 = 48.
            m_actualVisibleHeight = Math.Min( m_totalHeight, actualVisibleHeight );
            m_paddingTop = ( areaHeight - m_actualVisibleHeight ) / 2;

            // Update virtual Y position
            Point selPos = m_selector.Position;
            // virtula position on top
            int viewY = ( int )Math.Round( m_virtualY.ActualValue );
            // virtual position bottom
            int viewYMax = viewY + m_actualVisibleHeight;

            // calc pos we want to show after selection was moved
            int destPos = selPos.Y * ( m_cellHeight + m_cellSpaceY );
            // if we want to go below the top border of our view -> scroll
            if( destPos < viewY )
            {
                // The selected row is above the view, so scroll until it becomes the top row.
                m_virtualY.Value = destPos;
            }
                // if the last row block is under the cliping -> scroll
            else if( destPos >= viewYMax )
            {
                // The selected row is at or below the bottom edge, so scroll until it becomes the
                // last visible row. For example, with visible height 272 and the view at 0,
                // selecting row 4 gives destPos 272, so the new offset is 272 - (272 - 68) = 68.
                m_virtualY.Value = destPos - ( m_actualVisibleHeight - cellHeight );
            }
        }
        #endregion

        #region - /// GridItem ---------------------------------------------------------------------------------------

        /// <summary>
        /// Wraps one content widget with transitions for its X offset and scale; its Update
        /// advances both and applies the scale to the content.
        /// </summary>
        private class GridItem : IGridItem
        {
            #region Members
            private AWidget m_content;
            private Object m_tag;
            private TransitionValue m_xOffset;
            private TransitionValue m_scale;
            #endregion

            #region - /// IGridItem Interface Members --------------------------------------------------------------------

            public AWidget Content
            {
                get { return m_content; }
                set { m_content = value; }
            }

            /// <summary>
            /// Stored as a float transition and read back rounded to whole pixels.
            /// </summary>
            public int XOffset
            {
                get { return ( int )Math.Round( m_xOffset.Value ); }
                set { m_xOffset.Value = value; }
            }

            public float Scale
            {
                get { return m_scale.Value; }
                set{ m_scale.Value = value; }
            }

            /// <summary>
            /// Exposes the scale transition itself so Grid.Update can check whether it has
            /// finished.
            /// </summary>
            public TransitionValue ScaleStruct
            {
                get { return m_scale; }
            }
          
            public Vector4 BaseColor
            {
                get { return m_content.BaseColor; }
                set { m_content.BaseColor = value; }
            }

            public float BaseAlpha
            {
                get { return m_content.BaseAlpha; }
                set { m_content.BaseAlpha = value; }
            }

            public Object Tag
            {
                get { return m_tag; }
                set { m_tag = value; }
            }
            #endregion

            #region - /// Construction / Destruction ------------------------------------------------------------------
            public GridItem( AWidget content, int maxSteps, int maxZoomSteps )
            {
                m_content = content;
                m_xOffset = new TransitionValue( maxSteps );
                m_scale = new TransitionValue( maxZoomSteps );
                // Items start at full size.
                m_scale.ActualValue = 1.0f;
            }

            #endregion

            #region - /// Functions ----------------------------------------------------------------------------------

            public void Update()
            {
                m_xOffset.Update();
                m_scale.Update();

                m_content.Scale = new Vector2( m_scale.Value );

                m_content.Update();
            }
            #endregion
        }
        #endregion
    }

}
