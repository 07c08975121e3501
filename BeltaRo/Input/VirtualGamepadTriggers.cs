/*
 * Exposes read-only left and right trigger values, each read on access from the
 * VirtualGamepadState given at construction.
 */
namespace BeltaRo.Input
{
    public class VirtualGamepadTriggers
    {
        private VirtualGamepadState m_state;

        public float Left { get { return m_state.TriggerLeft; } }
        public float Right { get { return m_state.TriggerRight; } }

        internal VirtualGamepadTriggers( VirtualGamepadState state )
        {
            m_state = state;
        }
    }
}
