using Microsoft.Xna.Framework;

namespace Libs.UI.Stack
{
    public interface IMenuConfig
    {
        bool DefaultForceCenterMenuX { get; }
        /// <summary>
        /// Read-only menu defaults: whether menus are centered on X and Y, a menu offset, how many
        /// steps a transition takes, and flags for controller monitoring and key repeat.
        /// </summary>
        bool DefaultForceCenterMenuY { get; }
        Point DefaultMenuOffset { get; }
        int MenuTransitionSteps { get; }

        bool MonitorControllers { get;}
        bool KeyRepeat { get; }
    }
}
