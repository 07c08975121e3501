using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using BeltaRo.UI.Widgets;

namespace BeltaRo.UI
{
    public enum WindowEvent
    {
        Focus,          // event for getting or losing focus, pass true if the Window gets focus otherwise false
        Resized,        // resize request expects a Point object with the updated resolution e.g. WindowRect = (Point) someData;
    }

    public enum WindowRenderMode
    {
        Solid,                  // The window blocks input access and draws the background
        Transparent,            // The window blocks input access but doesn't draw the background            
        TransparentSingleton,   // The window blocks input access but doesn't draw the background and Updates once per frame even if other 'TransparentSingleton' windows are open
    }

    // Common interface used by Widgets and Windows 
    public interface IWindow : IDisposable
    {
        // Resident window is a window that is always working ..e.g. game manager
        bool FatalErrorOccured { get; }
        bool IsDisposed { get; }
        /// <summary>
        /// Resident windows have ResidentUpdate as an entry point besides Update.
        /// </summary>
        bool IsResident { get; }
        WindowRenderMode RenderMode { get; }

        // triggered if window gets focused or exposed
        void EventReceiver(WindowEvent winEvent, bool param);
        /// <summary>
        /// Receives the manager so the window can add, close or look up windows while it updates.
        /// </summary>
        void Update(IWindowMgr winMgr);
        void ResidentUpdate(IWindowMgr winMgr);
        
        Rectangle Rect { get; set; }
        Rectangle RectActual { get; set; }
        void Draw();
    }

    /// <summary>
    /// Window list operations handed to Update and ResidentUpdate.
    /// </summary>
    public interface IWindowMgr
    {
        void Add(IWindow win);
        void AddChild(IWindow parentWin, IWindow win);
        void Close(IWindow win);
        void CloseAllChildren(IWindow win);
        bool Exists(IWindow win);
    }    
}
