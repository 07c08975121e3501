/*
 * Disposable profile command that is started for a controller, can be retried, and has a done
 * flag.
 */
using System;

using Microsoft.Xna.Framework;

namespace Libs.Services.Storage.Profile
{
    public interface ICmd : IDisposable
    {
        void Start(PlayerIndex controllerId);
        void Retry();

        bool IsDone { get; }
    }
}
