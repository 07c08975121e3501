using System;
using Microsoft.Xna.Framework;

namespace Libs.UI.Stack.Render.Tile
{
    /// <summary>
    /// A tile map draw a perticular type of tiles in certaint area based on a pair of two variables:
    /// Position: Which tile is at the edge of draw area
    /// Srouce Rect: What is the source rect for tile drawing
    /// </summary>
    public class TileMap
    {
        private Grid m_grid;

        public TileMap(Grid grid)
        {
            m_grid = grid;
        }

        public void DrawMap(Point Position, Rectangle srcRect, int outputSize)
        {
            // y counts columns from Position.X. Example: Position.X 70, outputSize 32, width 320
            // gives columns 2 to 13; the extra 2 cover partly visible tiles at both edges.
            int yLeft = Position.X / outputSize;
            int yRight = yLeft + (srcRect.Width / outputSize) + 2;
            yRight = Math.Min(yRight, m_grid.GridSize.Y);

            int count = 0;

            // Every row is drawn; only columns are culled.
            for (int x = 0; x < m_grid.GridSize.X; x++)
            {
                for (int y = yLeft; y < yRight; y++)
                {
                    int xOutput = outputSize * y - Position.X;
                    int yOutput = outputSize * x - Position.Y;
                    m_grid.DrawTile(new Point(y, x),
                                  new Rectangle(xOutput, yOutput, outputSize, outputSize));
                    count++;
                }
            }
        }
    }
}
