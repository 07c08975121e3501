/*
 * An internal record wraps a window handle in a tree of child records and tracks its WindowStatus,
 * an optional effect record, a hook point and how it finished.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;

namespace Libs.Core.WindowManager
{
    /// <summary>
    /// WindowEffectRecord sets Crashed when its status reaches CrashClosed, and
    /// CrashedDuringDispose when the effect throws inside Dispose.
    /// </summary>
    public enum WindowCompletionStatus
    {
        OK,
        Crashed,
        CrashedDuringDispose
    }

    internal interface IWindowRecord : IWindow, IDisposable
    {
        bool IsPVSFlagged { get; set; }

        bool IsFirewall { get; }

        WindowCompletionStatus CompletionStatus { get; }

        Point HookPoint { get; set; }
        void AddChild(IWindowRecord win);
        bool HasChildren { get; }

        WindowStatus Status { get; set; }
        bool IsValidState { get; }
        bool IsRunning { get; }
        WindowEffectRecord Effect { get; set; }

        IWindow Handle { get; }
        List<IWindowRecord> Children { get; }
    }
}
