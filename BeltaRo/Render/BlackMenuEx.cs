/*
 * Draws a nine-slice panel: the texture is cut into four corners, four edges and a center, and
 * these are stretched so corners keep a fixed on-screen size while edges and center fill the rest
 * of ScreenSpaceRect. The source border is a fixed fraction of the texture's size, so textures of
 * any size can be used. Setting Width, Height or Position rebuilds ScreenSpaceRect from all three;
 * assigning ScreenSpaceRect directly bypasses them. Draw returns at once for near-zero Alpha and
 * otherwise batches all nine pieces in its own SpriteBatch.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace BeltaRo.Render
{
    public class BlackMenuEx
    {
        #region Const
        /// <summary>
        /// On-screen size in pixels of each corner and the thickness of each edge strip.
        /// </summary>
        private const int TEX_BORDER_SIZE = 16;
        /// <summary>
        /// Fraction of the texture treated as border; a 128-pixel-wide texture gives a 16-pixel
        /// source border.
        /// </summary>
        private const float TEX_BORDER_PERCENTAGE = 0.125f; // must match tex source 
        #endregion
        #region Fields
        private GraphicsDevice m_device;        
        private SpriteBatch m_spriteBatch;
        private Texture2D m_texMenu;        
        private float m_alpha;
        /// <summary>
        /// The rectangle Draw uses.
        /// </summary>
        private Rectangle m_screenSpaceRect;
        private Point m_position;
        private int m_width;
        private int m_height;
        private int m_screenWidth;
        private int m_screenHeight;
        #endregion

        #region Props
        /// <summary>
        /// Alpha value for transparency.
        /// Set to 0 to not draw the menu
        /// Set to 1 for solid display
        /// </summary>
        public float Alpha
        {
            get { return m_alpha; }
            set { m_alpha = value; }
        }

        /// <summary>
        /// Values below 32 become 32 so the two 16-pixel corners never overlap; for example 10
        /// becomes 32 and 100 stays 100.
        /// </summary>
        public int Width { get { return m_width; } set { m_width = value >= BlackMenuEx.TEX_BORDER_SIZE * 2 ? value : BlackMenuEx.TEX_BORDER_SIZE * 2; UpdateRect(); } }
        public int Height { get { return m_height; } set { m_height = value >= BlackMenuEx.TEX_BORDER_SIZE * 2 ? value : BlackMenuEx.TEX_BORDER_SIZE * 2; UpdateRect(); } }
        public Point Position { get { return m_position; } set { m_position = value; UpdateRect(); } }

        /// <summary>
        /// A direct assignment does not change Width, Height or Position, so a later set of any of
        /// them overwrites it.
        /// </summary>
        public Rectangle ScreenSpaceRect
        {
            get { return m_screenSpaceRect; }
            set { m_screenSpaceRect = value; }
        }
        #endregion

        #region Methods
        public BlackMenuEx(GraphicsDevice device, Texture2D texMenu)
        {
            m_device = device;
            m_texMenu = texMenu;
            m_spriteBatch = new SpriteBatch(device);

            // Screen size is read once here; later viewport changes are not picked up.
            Viewport viewport = m_device.Viewport;
            m_screenWidth = viewport.Width;
            m_screenHeight = viewport.Height;
        }
        
        public void Draw()
        {
            // Anything below 0.0001 counts as invisible and skips all drawing.
            if (Alpha < 0.0001f) return;

            // White tint leaves the texture colors as they are and only scales opacity.
            Color color = new Color(1.0f, 1.0f, 1.0f, Alpha);

            Rectangle r = ScreenSpaceRect;
            // Top-left points of the four corner tiles; a rect (100, 50, 200, 80) gives (100,50),
            // (284,50), (100,114) and (284,114).
            Point[] destPoints = new Point[] {
                new Point(r.X, r.Y),
                new Point(r.X + r.Width - TEX_BORDER_SIZE, r.Y),
                new Point(r.X, r.Y + r.Height - TEX_BORDER_SIZE),
                new Point(r.X + r.Width - TEX_BORDER_SIZE, r.Y + r.Height - TEX_BORDER_SIZE)
            };

            m_spriteBatch.Begin(SpriteBlendMode.AlphaBlend);

            Rectangle sourceRect, destRect;
            
            int tw = m_texMenu.Width;
            int th = m_texMenu.Height;
            // Source border in texture pixels, truncated; a 100x60 texture gives 12 and 7.
            int borderW = (int)(tw * TEX_BORDER_PERCENTAGE);
            int borderH = (int)(th * TEX_BORDER_PERCENTAGE);

            // top left
            sourceRect = new Rectangle(0, 0, borderW, borderH);
            // Corners are drawn at 16x16 whatever the source border size, so the source corner is
            // scaled to fit.
            destRect = new Rectangle(destPoints[0].X, destPoints[0].Y, TEX_BORDER_SIZE, TEX_BORDER_SIZE);
            m_spriteBatch.Draw(m_texMenu, destRect, sourceRect, color);

            // top right
            sourceRect = new Rectangle(tw - borderW, 0, borderW, borderH);
            destRect = new Rectangle(destPoints[1].X, destPoints[1].Y, TEX_BORDER_SIZE, TEX_BORDER_SIZE);
            m_spriteBatch.Draw(m_texMenu, destRect, sourceRect, color);

            // bottom left
            sourceRect = new Rectangle(0, th - borderH, borderW, borderH);
            destRect = new Rectangle(destPoints[2].X, destPoints[2].Y, TEX_BORDER_SIZE, TEX_BORDER_SIZE);
            m_spriteBatch.Draw(m_texMenu, destRect, sourceRect, color);

            // bottom right
            sourceRect = new Rectangle(tw - borderW, th - borderH, borderW, borderH);
            destRect = new Rectangle(destPoints[3].X, destPoints[3].Y, TEX_BORDER_SIZE, TEX_BORDER_SIZE);
            m_spriteBatch.Draw(m_texMenu, destRect, sourceRect, color);

            // left
            int tmpY = destPoints[2].Y - (destPoints[0].Y + TEX_BORDER_SIZE);
            // Left strip height is the gap between the two left corners, Height minus 32; with the
            // example above 114 - 66 = 48.
            sourceRect = new Rectangle(0, borderH, borderW, th - borderH * 2);
            destRect = new Rectangle(destPoints[0].X, destPoints[0].Y + TEX_BORDER_SIZE, TEX_BORDER_SIZE, tmpY);
            m_spriteBatch.Draw(m_texMenu, destRect, sourceRect, color);
            
            // right
            tmpY = destPoints[3].Y - (destPoints[1].Y + TEX_BORDER_SIZE);
            sourceRect = new Rectangle(tw - borderW, borderH, borderW, th - borderH * 2);
            destRect = new Rectangle(destPoints[1].X, destPoints[1].Y + TEX_BORDER_SIZE, TEX_BORDER_SIZE, tmpY);
            m_spriteBatch.Draw(m_texMenu, destRect, sourceRect, color);

            // top
            int tmpX = destPoints[1].X - (destPoints[0].X + TEX_BORDER_SIZE);
            // Top strip width is Width minus 32; with the example above 284 - 116 = 168.
            sourceRect = new Rectangle(borderW, 0, tw - borderW * 2, borderH);
            destRect = new Rectangle(destPoints[0].X + TEX_BORDER_SIZE, destPoints[0].Y, tmpX, TEX_BORDER_SIZE);
            m_spriteBatch.Draw(m_texMenu, destRect, sourceRect, color);
            
            // bottom
            tmpX = destPoints[3].X - (destPoints[2].X + TEX_BORDER_SIZE);
            sourceRect = new Rectangle(borderW, th - borderH, tw - borderW * 2, borderH);
            destRect = new Rectangle(destPoints[2].X + TEX_BORDER_SIZE, destPoints[2].Y, tmpX, TEX_BORDER_SIZE);
            m_spriteBatch.Draw(m_texMenu, destRect, sourceRect, color);

            // middle
            tmpX = destPoints[3].X - (destPoints[2].X + TEX_BORDER_SIZE);
            tmpY = destPoints[3].Y - (destPoints[1].Y + TEX_BORDER_SIZE);
            // Center uses the same width as the bottom strip and height as the right strip, so it
            // fills exactly the area inside the border.
            sourceRect = new Rectangle(borderW, borderH, tw - borderW * 2, th - borderH * 2);
            destRect = new Rectangle(destPoints[0].X + TEX_BORDER_SIZE, destPoints[0].Y + TEX_BORDER_SIZE, tmpX, tmpY);
            m_spriteBatch.Draw(m_texMenu, destRect, sourceRect, color);

            // End submits the batched pieces.
            m_spriteBatch.End();
        }

        private void UpdateRect()
        {
            m_screenSpaceRect = new Rectangle(m_position.X, m_position.Y, m_width, m_height);
        }
        #endregion

        
    }
}
