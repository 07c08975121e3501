using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Libs.Util.Xna
{
    /// <summary>
    /// A SpriteBatch drawing in the virtual screen (1920x1080, or 1440x1080 on a normal screen): everything drawn
    /// through it is placed and scaled onto the part of the back buffer the virtual screen covers.
    /// </summary>
    public class SpriteBatchEx
    {
        private SpriteBatch m_spriteBatch;
        private Vector2 m_resScale;
        private Point m_virtualDim;
        private Matrix m_transform;

        /// <param name="resScale">Back buffer pixels per virtual pixel.</param>
        /// <param name="screen">Where the virtual screen lies on the back buffer.</param>
        /// <param name="virtualDim">Size of the virtual screen.</param>
        public SpriteBatchEx(SpriteBatch spriteBatch, Vector2 resScale, Rectangle screen, Point virtualDim)
        {
            m_spriteBatch = spriteBatch;
            m_resScale = resScale;
            m_virtualDim = virtualDim;
            // Scale is applied first, then translation. For example, with resScale (0.5, 0.5) and
            // the screen at (240, 0), virtual point (100, 50) lands at back buffer (290, 25).
            m_transform = Matrix.CreateScale(resScale.X, resScale.Y, 1.0f) * Matrix.CreateTranslation(screen.X, screen.Y, 0.0f);
        }

        /// <summary>
        /// This is the virtual width, not the back buffer width.
        /// </summary>
        public int ScreenWidth
        {
            get { return m_virtualDim.X; }
        }

        public int ScreenHeight
        {
            get { return m_virtualDim.Y; }
        }

        /// <summary>
        /// A size or distance in the virtual screen, in back buffer pixels.
        /// </summary>
        public Point ToActualScreenspaceEx(Point virtualSize)
        {
            // Each component is truncated toward zero, so 3 virtual pixels at scale 0.5 become 1,
            // not 2.
            return new Point((int)(virtualSize.X * m_resScale.X), (int)(virtualSize.Y * m_resScale.Y));
        }

        /// <summary>
        /// A size or distance in back buffer pixels, in the virtual screen.
        /// </summary>
        public Vector2 FromActualScreenspace(Vector2 actualSize)
        {
            // No translation is applied, because this converts sizes, not positions. Unlike
            // ToActualScreenspaceEx, nothing is rounded.
            return new Vector2(actualSize.X / m_resScale.X, actualSize.Y / m_resScale.Y);
        }

        public void Begin()
        {
            Begin(SpriteBlendMode.AlphaBlend);
        }

        public void Begin(SpriteBlendMode blendMode)
        {
            // Every batch uses m_transform, so all Draw calls below take virtual coordinates.
            // SaveStateMode.None means device states changed by the batch are not restored at End.
            m_spriteBatch.Begin(blendMode, SpriteSortMode.Deferred, SaveStateMode.None, m_transform);
        }

        public void End()
        {
            m_spriteBatch.End();
        }

        public void Draw(Texture2D texture, Rectangle destinationRectangle, Color color)
        {
            m_spriteBatch.Draw(texture, destinationRectangle, color);
        }

        public void Draw(Texture2D texture, Rectangle destinationRectangle, Rectangle? sourceRectangle, Color color,
                         float rotation, Vector2 origin, SpriteEffects effects, float layerDepth)
        {
            m_spriteBatch.Draw(texture, destinationRectangle, sourceRectangle, color, rotation, origin, effects, layerDepth);
        }

        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color,
                         float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth)
        {
            m_spriteBatch.Draw(texture, position, sourceRectangle, color, rotation, origin, scale, effects, layerDepth);
        }

        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color)
        {
            m_spriteBatch.DrawString(spriteFont, text, position, color);
        }
    }
}
