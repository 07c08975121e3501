/*
 * Lists the named kinds of transition curve a caller can pick.
 */
using BeltaRo.Transition;

namespace BeltaRo.Transition
{
    public enum TransitionType
    {
        Linear,
        Smooth,
        Square,
        easeIn,
        easeOut,
    }
}
