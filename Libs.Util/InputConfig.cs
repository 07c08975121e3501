/*
 * Keeps process-wide state for which controller currently drives input, and notifies OnChanged
 * subscribers synchronously after each set or clear. Clearing resets ControllingPlayer to
 * PlayerIndex.One and drops HasControllingPlayer, while LastControllingPlayer keeps the most
 * recent player that was set.
 */
using Microsoft.Xna.Framework;

namespace Libs.Util
{
    public delegate void DOnInputConfigChanged();

    public class InputConfig
    {
        /// <summary>
        /// Reads PlayerIndex.One both when player one controls and when no player is set; check
        /// HasControllingPlayer to tell these apart.
        /// </summary>
        public static PlayerIndex ControllingPlayer
        {
            get
            {
                return m_controlingPlayer;
            }
        }

        public static PlayerIndex LastControllingPlayer
        {
            get
            {
                return m_lastControlingPlayer;
            }
        }

        public static bool HasControllingPlayer
        {
            get
            {
                return m_bControllingPlayerSet;
            }
        }

        
        public static void SYS_SetControllingPlayer(PlayerIndex playerIdx)
        {
            m_controlingPlayer = playerIdx;
            m_lastControlingPlayer = playerIdx;
            m_bControllingPlayerSet = true;

            // Copying nothing, this invokes the handlers in place, so they run before the setter
            // returns and see the new values.
            if (OnChanged != null)
            {
                OnChanged();
            }
        }

        public static void SYS_ClearControllingPlayer()
        {
            m_controlingPlayer = PlayerIndex.One;
            m_bControllingPlayerSet = false;

            if (OnChanged != null)
            {
                OnChanged();
            }
        }

        public static event DOnInputConfigChanged OnChanged;
        private static bool m_bControllingPlayerSet = false;
        private static PlayerIndex m_controlingPlayer = PlayerIndex.One;
        private static PlayerIndex m_lastControlingPlayer = PlayerIndex.One;
    }
}
