using Microsoft.Xna.Framework;

namespace BeltaRo.Input
{
    /// <summary>
    /// Simple data structure for dpad, can be discarded without causing resource deletion.
    /// </summary>
    public class VirtualGamepadDPad
    {
        #region Private members
        /// <value>State object.</value>
        private VirtualGamepadState m_state;
        #endregion

        #region Public members
        /// <value>True if dpad for direction has been pressed, false otherwise.</value>
        public bool Up
        {
            // Each direction reads m_state on every access, so the result follows the state's
            // current pressed buttons. Nothing is cached in this object.
            get { return m_state.IsPressed(VirtualButtons.DPadUp); }
        }
        /// <value>True if dpad for direction has been pressed, false otherwise.</value>
        public bool Down
        {
            get { return m_state.IsPressed(VirtualButtons.DPadDown); }
        }
        /// <value>True if dpad for direction has been pressed, false otherwise.</value>
        public bool Left
        {
            get { return m_state.IsPressed(VirtualButtons.DPadLeft); }
        }
        /// <value>True if dpad for direction has been pressed, false otherwise.</value>
        public bool Right
        {
            get { return m_state.IsPressed(VirtualButtons.DPadRight); }
        }
        #endregion


        /// <summary>
        /// Only stores the given state object. No resources are created here, which is why
        /// instances can be discarded freely.
        /// </summary>
        internal VirtualGamepadDPad(VirtualGamepadState state)
        {
            m_state = state;
        }
    }
}
