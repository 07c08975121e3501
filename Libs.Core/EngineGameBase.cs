using Microsoft.Xna.Framework;
using Libs.Core.WindowManager;

namespace Libs.Core
{
    /// <summary>
    /// Base of the game's root window: the window the EngineLoader adds to its WindowMgr, hands the
    /// frame's GameTime to, and asks whether the elapsed time must be reset.
    /// </summary>
    public abstract class EngineGameBase : WindowBase, IEngineGame
    {
        private GameTime m_gameTime;
        private bool m_bResetElapsedTime;

        public EngineGameBase(IBaseServices baseServices)
            : base(baseServices)
        {
        }

        /// <summary>
        /// Set by EngineLoader before each update and each draw.
        /// </summary>
        public GameTime GameTime
        {
            get { return m_gameTime; }
            set { m_gameTime = value; }
        }

        /// <summary>
        /// Cleared before each window update. Set it during the update to have the loader reset the
        /// engine's elapsed time.
        /// </summary>
        public bool ResetElapsedTime
        {
            get { return m_bResetElapsedTime; }
            set { m_bResetElapsedTime = value; }
        }
    }
}
