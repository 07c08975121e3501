/*
 * A game is a disposable window that carries the current GameTime and a reset-elapsed-time flag.
 */
using System;
using Microsoft.Xna.Framework;

using Libs.Core.WindowManager;

namespace Libs.Core
{
    public interface IEngineGame :  IWindow,
                                    IDisposable
    {
        GameTime GameTime { get; set; }
        bool ResetElapsedTime { get; set; }
    }
}
