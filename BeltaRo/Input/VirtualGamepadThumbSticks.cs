/*
 * Exposes the left and right stick vectors of the VirtualGamepadState passed to the constructor.
 */
using Microsoft.Xna.Framework;

namespace BeltaRo.Input
{
    public class VirtualGamepadThumbSticks
    {
        private VirtualGamepadState m_state;

        public Vector2 Left { get { return m_state.ThumbStickLeft; } }
        public Vector2 Right { get { return m_state.ThumbStickRight; } }

        internal VirtualGamepadThumbSticks(VirtualGamepadState state) { m_state = state; }
    }
}
