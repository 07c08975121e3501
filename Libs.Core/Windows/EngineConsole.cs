using Microsoft.Xna.Framework.Graphics;

namespace Libs.Core.Windows
{
    /// <summary>
    /// The engine's on-screen debug console, updated and drawn by the EngineLoader after the windows.
    /// Nothing in this version writes to it, so it has nothing to show.
    /// </summary>
    internal class EngineConsole
    {
        /// <summary>
        /// Keeps none of its arguments, so Update and Draw have nothing to render.
        /// </summary>
        public void Setup(GraphicsDevice device, SpriteBatch spriteBatch, SpriteFont font)
        {
        }

        public void Update()
        {
        }

        public void Draw()
        {
        }
    }
}
