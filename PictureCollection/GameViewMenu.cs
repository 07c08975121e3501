/*
 * Abstract base for the game's menus. It forwards three ViewMenu2 constructors and adds
 * GameServices, a typed view of BaseServices.
 */
using PictureCollection.EngineBridge;
using Libs.UI.Stack;

namespace PictureCollection
{
    /// <summary>
    /// Convenience class to save typecasting everywhere
    /// </summary>
    abstract class GameViewMenu : ViewMenu2
    {
        public GameViewMenu(ViewBaseServices baseServices, bool bSmallFont) : base(baseServices, bSmallFont) { }
        public GameViewMenu(ViewBaseServices baseServices) : base(baseServices) { }
        public GameViewMenu(ViewBaseServices baseServices, bool bSmallFont,bool bTmp) : base(baseServices, bSmallFont,bTmp) { }

        /// <summary>
        /// The as cast yields null if the menu was built with some other ViewBaseServices type.
        /// </summary>
        public GameBaseServices GameServices { get { return BaseServices as GameBaseServices; } }
    }
}
