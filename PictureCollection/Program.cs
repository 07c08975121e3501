using System;

using Libs.Core;
using BeltaRo;

using Microsoft.Xna.Framework;

using PictureCollection.Client.Core;

namespace PictureCollection
{
    /// <summary>
    /// The main class.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            bool useCrashCatcher = false;
#if !DEBUG
            useCrashCatcher = true;
#endif
            if (useCrashCatcher)
            {
                try
                {
                    using (Game1 game = new Game1())
                    {
                        game.Run();
                    }
                }
                catch (Exception inner)
                {
                    using (EngineCrashCatcher catcher = new EngineCrashCatcher(inner))
                    {
                        catcher.Run();
                    }
                }
            }
            else
            {
                using (Game1 game = new Game1())
                {
                    game.Run();
                }
            }
        }
    }
}
