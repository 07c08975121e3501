/*
 * A disposable window with a rectangle, an integer Caps value, and update and draw calls that
 * receive the window manager and a draw offset; WindowProperty selects what ForceInstantChange
 * acts on.
 */
using System;
using Microsoft.Xna.Framework;

namespace Libs.Core.WindowManager
{
    public enum WindowProperty
    {
        All,
        BaseColor,
        Position,
        Dimensions,
        Rect,
        Scale,
    }
    public interface IWindow : IDisposable
    {
        bool IsDisposed { get; }

        int Caps { get; }

        Rectangle Rect { get; set; }
        void ForceInstantChange(WindowProperty property);
        void SYS_Update(IWindowMgr winMgr);
        void SYS_Draw(ref Point winOffset);
    }
}
