using Libs.Core.WindowManager;

using PictureCollection.EngineBridge;

namespace PictureCollection
{
    /// <summary>
    /// Typecasting convenience window base class to reduc ecasting everywhere
    /// </summary>
    public abstract class EngineWindow : WindowBase 
    {
        public EngineWindow(GameBaseServices baseServices) : base(baseServices) { }

        /// <summary>
        /// Null if BaseServices is not a GameBaseServices, because "as" does not throw.
        /// </summary>
        public GameBaseServices GameServices { get { return BaseServices as GameBaseServices; } }
    }
}
