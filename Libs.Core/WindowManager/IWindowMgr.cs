/*
 * Window manager operations: add top-level or child windows, optionally as firewalls, attach an
 * effect, close one window or all its children, and test whether a window exists.
 */
using Microsoft.Xna.Framework;

namespace Libs.Core.WindowManager
{
    public interface IWindowMgr
    {
        void Add(IWindow win);
        void Add(IWindow win, bool bIsFirewall);
        void AddChild(IWindow parentWin, IWindow win);
        void AddChild(IWindow parentWin, IWindow win, bool bIsFirewall);
        void SetEffect(IWindow win, IWindowEffect effect);
        void Close(IWindow win);
        void CloseAllChildren(IWindow parentWin);
        bool Exists(IWindow win);
    }
}
