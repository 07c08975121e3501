/*
 * Draws single cells of a tile map from a tile-sheet texture. Each grid value is a tile number
 * counted row by row across the sheet, and a negative value leaves the cell empty.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Libs.UI.Stack.Render.Tile
{
    /// <summary>
    /// 2Dゲームのためのタイルの格子
    /// </summary>
    public class Grid
    {
        /// <summary>
        /// 四角のサイズ。画素。
        /// </summary>
        private int m_tileSize;

        private SpriteBatch m_spriteBatch;
        private Texture2D m_texture;

        /// <summary> 何も入っていないときは -1。 </summary>
        private int[,] m_gridArray;
        /// <summary> グリッドの大きさ。 </summary>
        private Point m_gridSize;
        private Point m_textureGridSize;

        public Grid(SpriteBatch spriteBatch, Texture2D texture, int tileSize, int[,] gridArray, Point gridSize)
        {
            m_spriteBatch = spriteBatch;
            m_texture = texture;
            m_tileSize = tileSize;
            m_gridArray = gridArray;
            m_gridSize = gridSize;

            // These are the tiles per row and per column of the sheet, and integer division drops
            // partial tiles. A 256 by 128 texture with 32-pixel tiles gives 8 by 4.
            m_textureGridSize = new Point(m_texture.Width / m_tileSize, m_texture.Height / m_tileSize);
        }

        public int TileSize { get { return m_tileSize; } }
        public Point GridSize { get { return m_gridSize; } }

        public void DrawTile(Point gridIndex, Rectangle dstRect)
        {
            // The grid array is indexed row first, as [y, x].
            int texIndex = m_gridArray[gridIndex.Y, gridIndex.X];
            if (texIndex >= 0 && m_texture != null)
            {
                Rectangle srcRect = GetSrcRect(texIndex);

                // Each tile opens and closes its own sprite batch.
                m_spriteBatch.Begin(SpriteBlendMode.AlphaBlend);
                m_spriteBatch.Draw(m_texture, dstRect, srcRect, Color.White);
                m_spriteBatch.End();
            }
        }

        private Rectangle GetSrcRect(Point index)
        {
            return new Rectangle(
                m_tileSize * index.X,
                m_tileSize * index.Y,
                m_tileSize, m_tileSize);
        }

        private Rectangle GetSrcRect(int index)
        {
            // Tile 10 on a sheet 8 tiles wide is column 2, row 1, which gives a source rectangle
            // of (64, 32, 32, 32) for 32-pixel tiles.
            int idxX = index % m_textureGridSize.X;
            int idxY = index / m_textureGridSize.X;

            return new Rectangle(
                m_tileSize * idxX,
                m_tileSize * idxY,
                m_tileSize, m_tileSize);
        }
    }
}
