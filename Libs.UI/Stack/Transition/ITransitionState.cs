/*
 * Names the animatable transition fields and declares a state holding color, overlay color, angle,
 * position and scale, plus an owner id and value and an Update step.
 */
using Microsoft.Xna.Framework;
using BeltaRo.Transition;

namespace Libs.UI.Stack.Transition
{
    public enum TransitionField
    {
        Color,
        ColorOverlay,
        Angle,
        Position,
        Scale
    }

    public interface ITransitionState
    {
        int OwnerId { get; set; }
        int OwnerValue { get; set; }
        Vector4 Color { get; set; }
        Vector4 ColorOverlay { get; set; }
        Vector3 Angle { get; set; }
        Vector3 Position { get; set; }
        Vector3 Scale { get; set; }
        void Update();
    }
}
