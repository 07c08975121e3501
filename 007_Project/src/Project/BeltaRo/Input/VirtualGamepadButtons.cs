using Microsoft.Xna.Framework.Input;

namespace BeltaRo.Input
{
    public enum VirtualButtons
    {
        A,
        B,
        Back,
        DPadDown,
        DPadLeft,
        DPadRight,
        DPadUp,
        LeftShoulder,
        LeftStick,
        LeftThumbstickDown,
        LeftThumbstickLeft,
        LeftThumbstickRight,
        LeftThumbstickUp,
        LeftTrigger,
        RightShoulder,
        RightStick,
        RightThumbstickDown,
        RightThumbstickLeft,
        RightThumbstickRight,
        RightThumbstickUp,
        RightTrigger,
        Start,
        X,
        Y,
        COUNT       // not a valid identifier
    };
}
