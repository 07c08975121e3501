/*
 * Declares the view-stack contracts. A view handles events, virtual button changes, per-frame
 * Update and Draw, and a close notification. An extended view adds a render mode, a settable alpha
 * and a resident flag with its own update. The manager pushes views, optionally with a transition
 * effect, closes them and exposes the virtual gamepad and button-repeat setting. Callbacks receive
 * the IViewMgr, so a view can close itself from inside a handler, as MenuAreYouSure does.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using BeltaRo.Input;
using BeltaRo.Transition;
using BeltaRo.UI.Widgets;

namespace Libs.UI.Stack
{
    public enum ViewEvent
    { 
        ViewportResized,
        Focus,
    }

    public enum ViewEffect
    { 
        None,
        Fade,
        Scroll,
    }

    public interface IView
    {
        bool IsDisposed { get;}

        /// <summary>
        /// A null value names no controller.
        /// </summary>
        PlayerIndex? ControllerLock { get; }

        void OnEvent(ViewEvent viewEvent, bool b);
        void OnButtonStatusChanged(IViewMgr viewMgr, VirtualButtons btn, bool bPressed);
        void OnClose(IViewMgr viewMgr);

        void Update(IViewMgr viewMgr);
        void Draw();
        void Dispose();
    }

    public enum ViewRenderMode
    {
        Solid,
        Transparent,
        TransparentSingleton
    }

    /// <summary>
    /// Adds a render mode, a settable alpha, and a resident flag paired with ResidentUpdate to
    /// IView.
    /// </summary>
    public interface IViewEx : IView
    {
        ViewRenderMode RenderMode
        {
            get;
        }
        float ViewAlpha
        {
            get;
            set;
        }

        bool IsResident
        {
            get;
            set;
        }
        void ResidentUpdate(IViewMgr viewMgr);
    }

    public interface IViewMgr
    {
        void Push(IView view);
        /// <summary>
        /// Same as Push(view) but also names a ViewEffect, of which None is one choice.
        /// </summary>
        void Push(IView view, ViewEffect viewEffect);
        void Close(IView view);
        void CloseAllAbove(IView view);
        bool Exists(IView view);

        IVirtualGamepad GamePad
        {
            get;
        }

        // should key-down events be interpreted as continous button presses
        bool SYS_ButtonRepeat { get; set; }

        void SYS_SetControllingPlayerNow(bool bInControl);
    }
}
