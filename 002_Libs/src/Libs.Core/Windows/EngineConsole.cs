using Microsoft.Xna.Framework.Graphics;

namespace Libs.Core.Windows
{
    /// <summary>
    /// The engine's on-screen debug console, updated and drawn by the EngineLoader after the windows.
    /// Nothing in this version writes to it, so it has nothing to show.
    /// </summary>
    internal class EngineConsole
    {
        private GraphicsDevice m_device;
        private SpriteBatch m_spriteBatch;
        private SpriteFont m_font;

        public void Setup(GraphicsDevice device, SpriteBatch spriteBatch, SpriteFont font)
        {
            m_device = device;
            m_spriteBatch = spriteBatch;
            m_font = font;
        }

        public void Update()
        {
        }

        public void Draw()
        {
        }
    }
}
