using Microsoft.Xna.Framework;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PictureCollection.Tests
{
    /// <summary>
    /// A small Game whose first RunOneFrame gives the test fixtures a real GraphicsDevice (under Xvfb).
    /// </summary>
    internal sealed class TestDeviceGame : Game
    {
        public TestDeviceGame()
        {
            // The manager has to exist before the first RunOneFrame, which is what creates the
            // device.
            GraphicsDeviceManager graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferWidth = 320;
            graphics.PreferredBackBufferHeight = 240;
        }
    }
}
