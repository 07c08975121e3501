/*
 * Declares a host engine's timing, activity, mouse-visibility and service-container members, using
 * the same names and types as XNA's Game class, including calls to reset elapsed time and to skip
 * a draw.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using Microsoft.Xna.Framework.Input;

namespace Libs.Core
{
    public interface IExternalEngine
    {
        TimeSpan InactiveSleepTime { get; set; }
        bool IsActive { get; }
        bool IsFixedTimeStep { get; set; }
        bool IsMouseVisible { get; set; }
        GameServiceContainer Services { get; }
        TimeSpan TargetElapsedTime { get; set; }
        void ResetElapsedTime();
        void SuppressDraw();
    }
}
