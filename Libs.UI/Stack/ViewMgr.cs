/*
 * Keeps a stack of up to 32 views and drives it with a per-frame state machine. Update polls
 * input, moves the active view one step through the prepare, fade-in, normal, fade-out and switch
 * states, then updates the active view and any resident views. Draw renders the active view, the
 * views showing through beneath it, and the fade overlay. Push sets a new target and adjusts the
 * state, while Close, CloseAllAbove and Remove only mark records; views leave the stack in the
 * Next state, after the outgoing view has faded out. Every call into a view goes through a Secure*
 * wrapper that opens the public mutators for the call and, when secure calling is on, logs
 * exceptions and, for most wrappers, crash-closes the view. Button events reach the active view
 * only in the Normal state, and they also feed a button sequence that toggles developer mode.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Libs.UI.Stack.Dialogs;
using Libs.UI.Stack.Effects;
using Libs.Util;
using Libs.Util.DebugEx;
using Libs.Util.Xna;
using BeltaRo.Input;
using Libs.UI;

namespace Libs.UI.Stack
{
    /// <summary>
    /// One instance owns the whole view stack, the UI gamepad mappings and the single fade effect
    /// that every transition shares.
    /// </summary>
    public class ViewMgr : IViewMgr
    {
        #region Private Types

        /// <summary>
        /// Transition states, advanced once per Update. The usual cycle is Prepare, FadeInInit,
        /// FadeIn, FadeInCompleted, NormalInit, Normal, then NormalShutdown, FadeOutInit, FadeOut,
        /// Next, NextFirstUpdate and NextDone. NextDone returns to Prepare for the next view, or to
        /// Next if that view is no longer open. Idle is only the starting state, and Update has no
        /// case for it.
        /// </summary>
        private enum State
        {
            Idle,
            Prepare,
            FadeInInit,
            FadeIn,
            FadeInCompleted,
            NormalInit,
            Normal,
            NormalShutdown,
            FadeOutInit,
            FadeOut,
            Next,
            /// <summary>
            /// NextFirstUpdate and NextDone each last one Update call. SecureUpdate still runs for
            /// the newly active view during them, so that view is updated before its fade-in is
            /// prepared.
            /// </summary>
            NextFirstUpdate,
            NextDone
        }

        /// <summary>
        /// Bookkeeping for one stacked view. Instances are pooled in m_viewCache and reused through
        /// Set instead of being allocated for each push.
        /// </summary>
        private class ViewRecord
        {
            /// <summary>
            /// Open is the only live state. Close, Remove and CrashClosed mark a record for removal
            /// at the next Next state, and Disposed makes every Secure* wrapper skip the view. Of
            /// the marked records, only Close ones are disposed during removal.
            /// </summary>
            public enum State
            {
                Open,
                Close,
                Remove,
                Disposed,
                CrashClosed
            }
            
            public IView                        View;
            public ViewEffect                   Effect;
            public State                        ViewState;
            /// <summary>
            /// RenderMode is the view's own mode. CurrentRenderMode decides the fade and whether
            /// the views below keep updating; a transition may override it, and it is later reset
            /// to RenderMode.
            /// </summary>
            public ViewRenderMode               RenderMode;
            public ViewRenderMode               CurrentRenderMode;
            /// <summary>
            /// Alpha handed to IViewEx views before each Update and Draw. UpdateResidentViews steps
            /// it for every record, FadeInInit sets it to 1 and NormalShutdown sets it to 0.
            /// </summary>
            public BeltaRo.Transition.TransitionValue ViewAlpha;

            /// <summary>
            /// Resets a pooled record for a new view. Views that do not implement IViewEx are
            /// treated as Solid, so they hide everything below them.
            /// </summary>
            public void Set(IView view, ViewEffect effect, int steps)
            {
                View = view;
                Effect = effect;
                ViewState = State.Open;
                ViewAlpha = new BeltaRo.Transition.TransitionValue(steps);

                if (view is IViewEx)
                {
                    RenderMode = ((IViewEx)view).RenderMode;
                }
                else
                {
                    RenderMode = ViewRenderMode.Solid;
                }

                CurrentRenderMode = RenderMode;
            }
        }

        #endregion

        #region Fields

        /// <summary>
        /// Capacity of both the record pool and the handle array. The two must match, because each
        /// stacked view holds one pooled record.
        /// </summary>
        private const            int                m_iMaxView            = 32;
        /// <summary>
        /// Buttons that toggle developer mode when pressed in this order by a player that
        /// Dev.IsValidDeveloper accepts; see DevModeCheck.
        /// </summary>
        private static readonly  VirtualButtons[]   g_devModeSequence     = new VirtualButtons[]
                                                                                {
                                                                                    VirtualButtons.X,
                                                                                    VirtualButtons.X,
                                                                                    VirtualButtons.X,
                                                                                    VirtualButtons.X,
                                                                                    VirtualButtons.B,
                                                                                    VirtualButtons.B,
                                                                                    VirtualButtons.RB
                                                                                };
        /// <summary>
        /// Marker text drawn in the bottom-right corner while developer mode is on.
        /// </summary>
        private static readonly  string             g_strDevMode          = "D";
        /// <summary>
        /// When true, calls into views catch and log exceptions and crash-close the view. With
        /// debugging enabled, exceptions reach the caller instead.
        /// </summary>
        private          bool               USE_SECURE_CALLING    = !Config.DebugEnabled;

        private           ViewBaseServices         m_baseServices        = null;
        private           InputEventManager        m_inputMgr            = null;
        private           VirtualGamepad           m_gamepad             = null;
        /// <summary>
        /// Preallocated records. Slots [0, m_viewCacheEntries) are in use, and the next push takes
        /// the slot at m_viewCacheEntries.
        /// </summary>
        private readonly  ViewRecord[]             m_viewCache           = new ViewRecord[m_iMaxView];
        private           int                      m_viewCacheEntries    = 0;
        /// <summary>
        /// Set whenever the stack changes or a garbage collection is forced. The next Update then
        /// returns false once and clears it.
        /// </summary>
        private           bool                     m_bTickTimerReset     = false;
        /// <summary>
        /// The view stack, ordered bottom to top by index. Views are addressed by handles,
        /// converted with HandleToIndex and IndexToHandle.
        /// </summary>
        private readonly  BeltaRo.Container.FixedHandleArrayEx<ViewRecord>
                                                   m_views               = new BeltaRo.Container.FixedHandleArrayEx<ViewRecord>(m_iMaxView);
        /// <summary>
        /// Handle of the view currently shown and updated, or int.MaxValue when no view is active.
        /// </summary>
        private           int                      m_hActiveView         = int.MaxValue;
        /// <summary>
        /// Handle of the view that should become active after the current transition. Push sets it
        /// to the new top, and Next revalidates it.
        /// </summary>
        private           int                      m_hTargetView         = int.MaxValue;
        /// <summary>
        /// True when the last switch moved to a view at or above the old one, or from no view.
        /// DoPrepareState can skip a fade-in only when this is false.
        /// </summary>
        private           bool                     m_bChangeWasPush      = true;
        /// <summary>
        /// Render mode of the previously shown view. It decides whether the next fade-in covers the
        /// full screen or is skipped.
        /// </summary>
        private           ViewRenderMode           m_previousViewRenderMode = ViewRenderMode.Transparent;
        private           State                    m_state               = State.Idle;
        private           SpriteBatch              m_spriteBatch         = null;
        private           Effects.Fade             m_fade                = null;
        /// <summary>
        /// Gate for the public mutators and for GamePad. It is true only while a Secure* wrapper or
        /// SecurePush runs, so views can change the stack from their callbacks, while outside calls
        /// to Push, Close, CloseAllAbove and Remove are ignored.
        /// </summary>
        private           bool                     m_bIViewMgrEnabled    = false;
        /// <summary>
        /// Stays set while the reconnect dialog is up, so the dialog is not pushed again every
        /// frame. OnControllerReconnected clears it.
        /// </summary>
        private           bool                     m_bControllerNotConnected = false;
        private           ControllerMgr            m_controllerMgr       = new ControllerMgr();
        /// <summary>
        /// Position of the next expected button in g_devModeSequence.
        /// </summary>
        private           int                      m_devModeSequenceIdx  = 0;


        #endregion

        #region Public Properties

        /// <summary>
        /// Counts every record in the stack, including views marked for closing that the Next state
        /// has not yet removed.
        /// </summary>
        public int  Count 
        {
            get
            {
                return m_views.Count;
            }
        }

        #endregion

        #region Inits and Terms
        /// <summary>
        /// Builds the record pool, the fade effect on the shared device and the default input
        /// mappings. SetDefaultGamepadMappings forces a garbage collection, which sets
        /// m_bTickTimerReset, so the first Update returns false.
        /// </summary>
        public ViewMgr(ViewBaseServices baseServices)
        {
            m_baseServices = baseServices;

            for (int i = 0; i < m_viewCache.Length; i++)
            {
                m_viewCache[i] = new ViewRecord();
            }

            m_hActiveView = m_hTargetView = int.MaxValue;
            m_state = State.Idle;
            m_fade = new Effects.Fade(m_baseServices.Device);

            m_spriteBatch = m_baseServices.SpriteBatch;

            SetDefaultGamepadMappings();

            m_controllerMgr.OnButtonStatusChanged += new DOnButtonStatusChanged(OnButtonStatusChanged);
        }

        /// <summary>
        /// Detaches this manager's handlers from the gamepad and from the controller manager.
        /// </summary>
        ~ViewMgr()
        {
            if (m_gamepad != null)
            {
                m_gamepad.OnButtonStatusChanged -= new VirtualGamepad.DOnButton(OnButtonStatusChanged);
            }
            if (m_controllerMgr != null)
            {
                m_controllerMgr.OnButtonStatusChanged -= new DOnButtonStatusChanged(OnButtonStatusChanged );
                m_controllerMgr = null;
            }
        }
        #endregion

        #region Input Events        
        /// <summary>
        /// Handler for button events that carry no player index. The event reaches the active view
        /// only when the view reports no controlling player; locked views get input only through
        /// the player-indexed overload. Nothing happens outside the Normal state, while
        /// GuideEx.IsVisible is true, or when there is no active view.
        /// </summary>
        private void OnButtonStatusChanged(VirtualButtons btn, bool bPressed)
        {
            if (!GuideEx.IsVisible && m_hActiveView != int.MaxValue && m_state == State.Normal)
            {
                ViewRecord rec = m_views.Get(m_hActiveView);
                // どのプレイヤーが視覚に制御権を持っているのかを聞く
                var controllingPlayerIndex = SecureControllerLock(rec);
                // 制限なしの場合はViewに送る
                if (!controllingPlayerIndex.HasValue)
                {
                    SecureOnButtonStatusChanged(m_views.Get(m_hActiveView), btn, bPressed);
                }

                DevModeCheck(btn, bPressed);
            }
        }

        /// <summary>
        /// Forwards the event only when the active view is locked to exactly this player. In both
        /// overloads, DevModeCheck sees every event that passes the outer checks, whether or not it
        /// was forwarded.
        /// </summary>
        private void OnButtonStatusChanged(PlayerIndex playerIndex, VirtualButtons btn, bool bPressed, object tag)
        {
            if (!GuideEx.IsVisible && m_hActiveView != int.MaxValue && m_state == State.Normal)
            {
                ViewRecord rec = m_views.Get(m_hActiveView);
                // どのプレイヤーが視覚に制御権を持っているのかを聞く
                var controllingPlayerIndex = SecureControllerLock(rec);
                if (controllingPlayerIndex.HasValue && controllingPlayerIndex.Value == playerIndex)
                {
                    SecureOnButtonStatusChanged(rec, btn, bPressed);
                }

                DevModeCheck(btn, bPressed);
            }
        }

        #endregion

        #region IViewMgr Implementations

        /// <summary>
        /// Advances one frame. Input is polled, the state machine takes one step, the possibly new
        /// active view is updated, then every record's alpha and resident update run. Returns false
        /// when the stack changed or a collection was forced since the previous Update, and true
        /// otherwise.
        /// </summary>
        public bool Update()
        {
            {
                if (m_gamepad != null)
                {
                    // Resyncs the gamepad's repeat setting with Config.KeyRepeat every frame, so a
                    // different value set through SYS_ButtonRepeat lasts only until the next
                    // Update.
                    if (m_gamepad.ButtonRepeatEnabled != m_baseServices.Config.KeyRepeat)
                    {
                        m_gamepad.ButtonRepeatEnabled = m_baseServices.Config.KeyRepeat;
                    }
                }
                m_controllerMgr.Update(null);

                if (m_inputMgr != null)
                {
                    m_inputMgr.Scan();
                }
            }

            if (m_hActiveView != int.MaxValue)
            {
                ViewRecord    rec = m_views.Get(m_hActiveView);
                IEffect effect = m_fade;

                // Views below keep updating only while the active view's CurrentRenderMode lets
                // them show through. During a fade this mode may be forced to Solid by
                // DoFadeInInit, or to the incoming view's mode by UpdateEffectOnFadeOut.
                switch(rec.CurrentRenderMode)
                {
                    case ViewRenderMode.Transparent:
                    case ViewRenderMode.TransparentSingleton:
                        UpdateViewsBelow(m_hActiveView);
                        break;
                }

                switch(m_state)
                {
                    case State.Prepare:
                        DoPrepareState(rec, m_bChangeWasPush, m_previousViewRenderMode, effect);
                        break;

                    case State.FadeInInit:
                        DoFadeInInit(rec, m_previousViewRenderMode, effect);
                        // The view's alpha is set to 1 as its fade-in starts; NormalShutdown sets
                        // it back to 0.
                        rec.ViewAlpha.Value = 1.0f;
                        break;

                    case State.FadeIn:
                        {
                            // A false return from effect.Update ends the fade.
                            if (!effect.Update())
                            {
                                m_state = State.FadeInCompleted;
                            }
                        } break;

                    case State.FadeInCompleted:
                        {
                            // Undoes any Solid override from DoFadeInInit. If a Push changed the
                            // target during the fade-in, the view fades straight out again without
                            // ever receiving focus.
                            rec.CurrentRenderMode = rec.RenderMode;
                            if (m_hActiveView == m_hTargetView)
                            {
                                m_state = State.NormalInit;
                            }
                            else
                            {
                                m_state = State.FadeOutInit;
                            }
                        } break;

                    case State.NormalInit:
                        {
                            // The view gains focus only once it is fully shown. Its mode is then
                            // remembered for the next transition.
                            SecureOnEvent(rec, ViewEvent.Focus, true);
                            m_state = State.Normal;

                            m_previousViewRenderMode = rec.RenderMode;
                        } break;

                    case State.Normal:
                        {
                            // Close, Remove, CrashClosed or Disposed all start the shutdown. A
                            // Push moves the state to NormalShutdown directly.
                            if (rec.ViewState != ViewRecord.State.Open)
                            {
                                m_state = State.NormalShutdown;
                            }
                        } break;
                    
                    case State.NormalShutdown:
                        {
                            // Withdraws focus before the fade-out, matching the Focus true sent in
                            // NormalInit.
                            SecureOnEvent(rec, ViewEvent.Focus, false);
                            m_state = State.FadeOutInit;
                            rec.ViewAlpha.Value = 0.0f;
                        } break;

                    case State.FadeOutInit:
                        {
                            // When the next view is at or above this one, the fade-out uses the
                            // incoming view's mode. Pushing a Solid view over a Transparent one
                            // therefore fades the whole screen. The mode used here becomes
                            // m_previousViewRenderMode for the next fade-in.
                            UpdateEffectOnFadeOut(m_hActiveView, rec);
                            m_previousViewRenderMode = rec.CurrentRenderMode;
                            effect.SetType(
                                bFadeIn:            false, 
                                time:               m_baseServices.Config.MenuTransitionSteps, 
                                bFullscreenFade:    (rec.CurrentRenderMode == ViewRenderMode.Solid)
                            );
                            m_state = State.FadeOut;
                        } break;

                    case State.FadeOut:
                        {
                            // Views marked as closed stay in the stack until this fade-out
                            // finishes.
                            if (!effect.Update())
                            {
                                m_state = State.Next;
                            }
                        } break;

                    case State.Next:
                        {
                            // The order matters here. The target is revalidated and the push or
                            // pop direction measured while the marked records are still in the
                            // stack, because CloseMarkedViews removes them and shifts the indices.
                            m_state = State.NextFirstUpdate;
                            rec.CurrentRenderMode = rec.RenderMode;
                            m_hTargetView         = LocateTargetView(m_hTargetView);
                            m_bChangeWasPush      = (CompareZPosition(m_hActiveView, m_hTargetView) >= 0);
                            CloseMarkedViews();
                            m_hActiveView = m_hTargetView;
                        }
                        break;

                    case State.NextFirstUpdate:
                        m_state = State.NextDone;
                        break;

                    case State.NextDone:
                        // rec is the view that Next made active. If that view was closed during
                        // the waiting frames, Next runs again to find another one.
                        m_state = (rec.ViewState == ViewRecord.State.Open)?
                                    State.Prepare : State.Next;
                        break;
                }

                // Next may have changed or cleared the active handle, so the record is fetched
                // again. The active view is updated in every state, fades included.
                if (m_hActiveView != int.MaxValue)
                {
                    rec = m_views.Get(m_hActiveView);
                    SecureUpdate(rec);
                }
            }

            // Resident views run even when no view is active.
            UpdateResidentViews();

            if (m_bTickTimerReset)
            {
                m_bTickTimerReset = false;
                return false;
            }

            // Pushes the reconnect dialog once when a controlling player is set, controller
            // monitoring is on and the gamepad is disconnected. SecurePush is needed because this
            // code runs outside any view callback, where Push would be ignored.
            if (InputConfig.HasControllingPlayer && m_baseServices.Config.MonitorControllers && !m_gamepad.IsConnected && !m_bControllerNotConnected)
            {
                m_bControllerNotConnected = true;
                SecurePush(new DlgReconnectController(m_baseServices, m_gamepad, OnControllerReconnected));
            }

            return true;
        }

        /// <summary>
        /// Draws the active view, whatever shows through beneath it, then the fade overlay. This
        /// switch reads RenderMode, not CurrentRenderMode, so the views below a transparent view
        /// are drawn even while its fade is treated as Solid.
        /// </summary>
        public void Draw()
        {
            if (m_hActiveView != int.MaxValue)
            {
                ViewRecord rec = m_views.Get(m_hActiveView);

                switch(rec.RenderMode)
                {
                    case ViewRenderMode.Transparent:
                    case ViewRenderMode.TransparentSingleton:
                        DrawViewsBelow(m_hActiveView);
                        SecureDraw(rec);
                        DrawEffect();
                        break;

                    case ViewRenderMode.Solid:
                        SecureDraw(rec);
                        DrawEffect();
                        break;
                }
            }
            else
            {
                // With no active view, the screen is only cleared to black.
                m_baseServices.Device.Clear(Color.Black);
            }

            if (Config.IsDevMode)
            {
                // Faint white at 20 percent alpha.
                Color color        = new Color(1.0f, 1.0f, 1.0f, 0.2f);
                Viewport viewport  = m_baseServices.Device.Viewport;
                SpriteBatch sprite = m_baseServices.SpriteBatch;
                SpriteFont    font  = m_baseServices.UITexMgr.FontSmall;
                // Measuring the text lets its right and bottom edges sit exactly on the viewport
                // corner.
                Vector2       size  = font.MeasureString(g_strDevMode);

                sprite.Begin(SpriteBlendMode.AlphaBlend);
                sprite.DrawString(font, g_strDevMode, 
                                    new Vector2(viewport.Width - size.X, viewport.Height - size.Y), 
                                    color);
                sprite.End();
            }
        }
        #endregion

        #region Publicly Accessible Operations
        /// <summary>
        /// Disposes every record at once, whatever its state, and empties the stack with no fades
        /// and no OnClose calls. Resetting the pool count is enough because every record is
        /// released. m_state is left as it is, but with an empty stack and no active view, the next
        /// Push restarts from Prepare.
        /// </summary>
        public void CloseAll()
        {
            for (int i = 0; i < m_views.Count; i++)
            {
                SecureDispose(m_views.At(i));
            }
            m_views.Clear();
            m_viewCacheEntries          = 0;
            m_hActiveView               = int.MaxValue;
            m_hTargetView               = int.MaxValue;
            m_previousViewRenderMode    = ViewRenderMode.Solid;
            m_bChangeWasPush            = true;
        }

        /// <summary>
        /// Pushes even from outside a view callback, by opening the gate for the call and then
        /// restoring its earlier value.
        /// </summary>
        public void SecurePush(IView view)
        {
            bool bIViewMgrEnabled   = m_bIViewMgrEnabled;
            m_bIViewMgrEnabled      = true;
            Push(view);
            m_bIViewMgrEnabled      = bIViewMgrEnabled;
        }

        /// <summary>
        /// Ignored unless called from inside a view callback. The new view uses the fade effect.
        /// </summary>
        public void Push(IView view)
        {
            if (m_bIViewMgrEnabled)
            {
                Push(view, ViewEffect.Fade);
            }
        }
        /// <summary>
        /// Pushing a view that is already in the stack adds nothing but still sets
        /// m_bTickTimerReset. The pool and the handle array each hold m_iMaxView records.
        /// </summary>
        public void Push(IView view, ViewEffect effect)
        {
            if (m_bIViewMgrEnabled)
            {
                if (HandleOfView(view) == int.MaxValue)
                {
                    int                 viewsCount  = m_views.Count;
                    // Takes the first free pooled record; ReleaseCachedRecord keeps the free
                    // records after m_viewCacheEntries.
                    ViewRecord          rec         = m_viewCache[m_viewCacheEntries];

                    rec.Set(view, effect, m_baseServices.Config.MenuTransitionSteps);
                    m_viewCacheEntries++;
                    m_hTargetView = m_views.Add(rec);

                    // Decides how the running transition reacts to the new top. Before anything is
                    // shown (Idle, Prepare, FadeInInit), the new view becomes active and
                    // preparation restarts. A shown view is shut down. The remaining states keep
                    // running and pick up the new m_hTargetView later.
                    switch(m_state)
                    {
                        case State.Idle:
                        case State.Prepare:
                        case State.FadeInInit:
                            m_state = State.Prepare;
                            m_hActiveView = m_views.IndexToHandle(m_views.Count - 1);
                            break;

                        case State.NormalInit:
                        case State.Normal:
                            m_state = State.NormalShutdown;
                            break;

                        case State.NormalShutdown:
                            m_state = State.FadeOutInit;
                            break;

                        case State.FadeOutInit:
                            break;

                        case State.FadeOut:
                            break;
                    }

                    // Covers a push onto an empty stack when the switch above did not set an
                    // active view, for example after CloseAll or after Next closed the last view.
                    // The fade is forced to black and the previous mode set to Solid, so the new
                    // view fades in over the full screen.
                    if (viewsCount < 1 && m_hActiveView == int.MaxValue)
                    {
                        m_hActiveView                   = m_views.IndexToHandle(m_views.Count - 1);
                        m_previousViewRenderMode        = ViewRenderMode.Solid;
                        m_state                         = State.Prepare;
                        m_fade.ForceBlack();
                    }
                }

                m_bTickTimerReset = true;
            }
        }

        /// <summary>
        /// Calls the view's OnClose at once but only marks the record. Dispose and removal wait for
        /// the Next state. A view that is not in the stack, or is already marked, is ignored.
        /// </summary>
        public void Close(IView view)
        {
            if (m_bIViewMgrEnabled)
            {
                int h = HandleOfView(view);
                if (h != int.MaxValue)
                {
                    ViewRecord rec = m_views.Get(h);
                    if (rec.ViewState == ViewRecord.State.Open)
                    {
                        SecureOnClose(rec);
                        rec.ViewState = ViewRecord.State.Close;
                    }
                }
            }
        }

        /// <summary>
        /// Marks every open view above the given one as Close without calling their OnClose. The
        /// given view stays open, and the marked views are disposed when Next runs.
        /// </summary>
        public void CloseAllAbove(IView view)
        {
            if (m_bIViewMgrEnabled)
            {
                int h = HandleOfView(view);
                if (h != int.MaxValue)
                {
                    for (int i = m_views.HandleToIndex(h) + 1; i < m_views.Count; i++)
                    {
                        ViewRecord rec = m_views.At(i);
                        if (rec.ViewState == ViewRecord.State.Open)
                        {
                            rec.ViewState = ViewRecord.State.Close;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Also true for views that are marked for closing but not yet removed.
        /// </summary>
        public bool Exists(IView view)
        {
            return (HandleOfView(view) != int.MaxValue);
        }

        /// <summary>
        /// Marks the view for removal without calling OnClose. CloseView then takes Remove records
        /// out without calling Dispose.
        /// </summary>
        public void Remove(IView view)
        {
            if (m_bIViewMgrEnabled)
            {
                int h = HandleOfView(view);
                if (h != int.MaxValue)
                {
                    m_views.Get(h).ViewState = ViewRecord.State.Remove;
                }
            }
        }
        #endregion

        #region System Only

        /// <summary>
        /// Returns null outside view callbacks, since the gate is open only then.
        /// </summary>
        public IVirtualGamepad GamePad
        {
            get
            {
                return (m_bIViewMgrEnabled)? m_gamepad : null;
            }
        }

        /// <summary>
        /// Reports true when no gamepad exists, and the setter does nothing in that case.
        /// </summary>
        public bool SYS_ButtonRepeat
        {
            get
            {
                return (m_gamepad == null)? true : m_gamepad.ButtonRepeatEnabled;
            }
            set
            {
                if (m_gamepad != null)
                {
                    m_gamepad.ButtonRepeatEnabled = value;
                }
            }
        }

        /// <summary>
        /// True hands control to the player the gamepad picks and records that player in
        /// InputConfig. False rebuilds the default mappings and clears the controlling player.
        /// Ignored outside view callbacks.
        /// </summary>
        public void SYS_SetControllingPlayerNow(bool bInControl)
        {
            if (m_bIViewMgrEnabled && m_gamepad != null)
            {
                if (bInControl)
                {
                    PlayerIndex index   = m_gamepad.SYS_SetControllingPlayerNow();
                    InputConfig.SYS_SetControllingPlayer(index);
                }
                else
                {
                    SetDefaultGamepadMappings();
                    InputConfig.SYS_ClearControllingPlayer();
                }
            }
        }

        #endregion

        #region Private Operations

        // m_hTargetViewのViewが無効になっている場合、再検索
        private int LocateTargetView(int hTargetView)
        {
            // Keeps the given target if it is still valid and open. Otherwise the topmost open
            // view is chosen, and int.MaxValue means no view is open.
            if (m_views.IsValidHandle(hTargetView))
            {
                ViewRecord target = m_views.Get(hTargetView);
                if (target.ViewState == ViewRecord.State.Open)
                {
                    return hTargetView;
                }
            }

            for (int i = m_views.Count - 1; i >= 0; i--)
            {
                ViewRecord target = m_views.At(i);
                if (target.ViewState == ViewRecord.State.Open)
                {
                    return m_views.IndexToHandle(i);
                }
            }

            return int.MaxValue;
        }

        /// <summary>
        /// Compares the stack positions of the fading view and the upcoming target. Only a target
        /// at or above it changes CurrentRenderMode, so on a pop the fade keeps the closing view's
        /// own mode.
        /// </summary>
        private void UpdateEffectOnFadeOut(int hCurrent, ViewRecord rec)
        {
            int i = m_views.HandleToIndex(hCurrent);
            int h = LocateTargetView(m_hTargetView);
            if (h != int.MaxValue)
            {
                int j = m_views.HandleToIndex(h);
                if (j >= i)
                {
                    rec.CurrentRenderMode = m_views.Get(h).RenderMode;
                }
            }
        }

        /// <summary>
        /// Returns the index distance from h1 up to h2; zero or positive means h2 is at or above
        /// h1. For example, active at index 2 and target at index 3 gives 1, a push, while a target
        /// at index 1 gives -1, a pop. A missing h1 counts as a push and a missing h2 as a pop.
        /// </summary>
        private int CompareZPosition(int h1, int h2)
        {
            if (h1 == h2)
            {
                return 0;
            }
            else if (h1 == int.MaxValue)
            {
                return 1;
            }
            else if (h2 == int.MaxValue)
            {
                return -1;
            }
            else
            {
                int i1 = m_views.HandleToIndex(h1);
                int i2 = m_views.HandleToIndex(h2);
                return (i2 - i1);
            }
        }

        /// <summary>
        /// A non-Solid view that follows a Solid one fades in as Solid, so the fade covers the full
        /// screen. FadeInCompleted restores the view's own mode.
        /// </summary>
        private void DoFadeInInit(ViewRecord rec, ViewRenderMode previousRenderMode, IEffect effect)
        {
            if (   rec.RenderMode         != ViewRenderMode.Solid
                && previousRenderMode     == ViewRenderMode.Solid)
            {
                rec.CurrentRenderMode = ViewRenderMode.Solid;
            }

            effect.SetType(
                            bFadeIn         :   true,
                            time            :   m_baseServices.Config.MenuTransitionSteps,
                            bFullscreenFade :   (rec.CurrentRenderMode == ViewRenderMode.Solid) 
                          );
            m_state = State.FadeIn;
        }

        /// <summary>
        /// Only a pop back onto a Solid view from a non-Solid one skips the fade-in, going straight
        /// to FadeInCompleted.
        /// </summary>
        private void DoPrepareState(ViewRecord rec, bool bPush, ViewRenderMode previousRenderMode, IEffect effect)
        {        
            if (   !bPush
                && rec.RenderMode             == ViewRenderMode.Solid
                && m_previousViewRenderMode   != ViewRenderMode.Solid)
            {
                // Solid でないものを Solid で上書きする時は
                // Fade 無しで即描画を行ってしまう
                m_state = State.FadeInCompleted;
            }
            else
            {
                m_state = State.FadeInInit;
            }
        }

        /// <summary>
        /// The overlay is drawn during the fade-in, fade-out and switch states. In Idle,
        /// FadeInCompleted, NormalInit, Normal and NormalShutdown, nothing is drawn over the view.
        /// </summary>
        private void DrawEffect()
        {
            switch(m_state)
            {
                case State.Prepare:
                case State.FadeInInit:
                case State.FadeIn:

                case State.FadeOutInit:
                case State.FadeOut:
                case State.Next:
                case State.NextFirstUpdate:
                case State.NextDone:
                    {
                        m_fade.Draw();
                    } break;
            }
        }

        // Top View から見た hView までの View を再帰的に Update
        // hView  の View は Update しない
        private void UpdateViewsBelow(int hView)
        {
            // Walks down from the view just below hView. A Solid view is updated and ends the
            // walk. A Transparent view first recurses, then updates itself, so updates run bottom
            // to top. A TransparentSingleton view is skipped but lets the walk continue. Index 0
            // has nothing below it.
            int i = m_views.HandleToIndex(hView);
            if (i <= 0)
            {
                return;
            }
            i--;

            hView = m_views.IndexToHandle(i);
            ViewRecord rec = m_views.Get(hView);

            switch(rec.RenderMode)
            {
                default:
                    break;
            
                case ViewRenderMode.Solid:
                    SecureUpdate(rec);
                    break;

                case ViewRenderMode.Transparent:
                    UpdateViewsBelow(hView);
                    SecureUpdate(rec);
                    break;

                case ViewRenderMode.TransparentSingleton:
                    UpdateViewsBelow(hView);
                    break;
            }
        }

        // Top View から見た hView までの View を再帰的に Draw
        // hView  の View は Draw しない
        private void DrawViewsBelow(int hView)
        {
            // The same walk, drawing bottom to top. For a stack of Solid A, Transparent B and
            // active Transparent C, the call from Draw recurses from B to A, draws A, then B, and
            // Draw then draws C. If the walk reaches the bottom without finding a Solid view, the
            // screen is cleared to black first.
            int i = m_views.HandleToIndex(hView);
            if (i <= 0)
            {
                m_baseServices.Device.Clear(Color.Black);
                return;
            }
            i--;

            hView = m_views.IndexToHandle(i);
            ViewRecord rec = m_views.Get(hView);

            switch(rec.RenderMode)
            {
                default:
                    break;
            
                case ViewRenderMode.Solid:
                    SecureDraw(rec);
                    break;

                case ViewRenderMode.Transparent:
                    DrawViewsBelow(hView);
                    SecureDraw(rec);
                    break;

                case ViewRenderMode.TransparentSingleton:
                    DrawViewsBelow(hView);
                    break;
            }
        }

        /// <summary>
        /// Walks from the top down, so removing index i never shifts the indices still to be
        /// visited. A forced collection follows each crash-closed view.
        /// </summary>
        private void CloseMarkedViews()
        {
            int i = m_views.Count;
            while (--i >= 0)
            {
                ViewRecord rec = m_views.At(i);
                if (rec.ViewState != ViewRecord.State.Open)
                {
                    CloseView(i);
                    if (rec.ViewState == ViewRecord.State.CrashClosed)
                    {
                        ForceGarbageCollection();
                    }
                }
            }

            m_bTickTimerReset = true;
        }

        /// <summary>
        /// Only records marked Close are disposed here; Remove and CrashClosed views leave the
        /// stack without Dispose. The record then goes back to the pool.
        /// </summary>
        private void CloseView(int idx)
        {
            ViewRecord rec = m_views.At(idx);
    
            if (rec.ViewState == ViewRecord.State.Close)
            {
                SecureDispose(rec);
            }

            m_views.RemoveAt(idx);
            ReleaseCachedRecord(rec);
            m_bTickTimerReset = true;
        }

        /// <summary>
        /// Searches from the top by reference; int.MaxValue means the view is not in the stack.
        /// </summary>
        private int HandleOfView(IView view)
        {
            for (int i = m_views.Count - 1; i >= 0; i--)
            {
                if ((object)(m_views.At(i).View) == view)
                {
                    return m_views.IndexToHandle(i);
                }
            }
            return int.MaxValue;
        }

        /// <summary>
        /// Swaps the released record with the last used pool slot, so used records stay packed at
        /// the front. For example, with [A,B,C] in use and A released, i is 0 and the count becomes
        /// 2. Slot 0 gets C and slot 2 gets A, so the next Push reuses A.
        /// </summary>
        private void ReleaseCachedRecord(ViewRecord rec)
        {
            int i = LastIndexOfCachedRecord(rec);

            m_viewCacheEntries--;
            m_viewCache[i] = m_viewCache[m_viewCacheEntries];
            m_viewCache[m_viewCacheEntries] = rec;
        }

        /// <summary>
        /// Compares by reference and returns -1 when the record is not in the pool.
        /// </summary>
        private int LastIndexOfCachedRecord(ViewRecord rec)
        {
			// 末尾から見つかりやすいと仮定して、最後の方から検索する。
            for (var i=m_viewCache.Length-1;i>=0;--i)
            {
                if ( object.ReferenceEquals(m_viewCache[i], rec) )
                {
                    return i;
                }
            }
            return -1;
        }
        
        /// <summary>
        /// Only marks the record. The view is removed without Dispose when Next calls
        /// CloseMarkedViews.
        /// </summary>
        private void CloseDueToCrash(IView view)
        {
            int h = HandleOfView(view);
            if (h != int.MaxValue)
            {
                m_views.Get(h).ViewState = ViewRecord.State.CrashClosed;
            }
        }
        
        /// <summary>
        /// Also sets m_bTickTimerReset, so the next Update returns false.
        /// </summary>
        private void ForceGarbageCollection()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            m_bTickTimerReset = true;
        }

        /// <summary>
        /// Steps every record's alpha each frame, including views below the active one. Then runs
        /// ResidentUpdate for IViewEx views that report IsResident.
        /// </summary>
        private void UpdateResidentViews()
        {
            ViewRecord rec;

            for (int i = 0; i < m_views.Count; i++)
            {
                rec = m_views.At(i);
                rec.ViewAlpha.Update();
                if ((rec.View is IViewEx) && SecureIsResident(rec))
                {
                    SecureResidentUpdate(rec);
                }
            }
        }
        #endregion

        #region IView methods with Crash Catch
        // IView メソッド呼び出しが安全に呼べるように、例外処理
        
        private PlayerIndex? SecureControllerLock(ViewRecord rec)
        {
            // Each wrapper skips disposed views, opens the manager gate for the call and restores
            // the earlier gate value afterwards, so nested calls work. With secure calling on, it
            // also logs exceptions. Here a crash crash-closes the view and returns null, which
            // reads as no controller lock.
            if (rec.ViewState == ViewRecord.State.Disposed)
            {
                return null;
            }
            bool orgMode = m_bIViewMgrEnabled;
            m_bIViewMgrEnabled = true;
            PlayerIndex? controllingIndex = null;
            if (USE_SECURE_CALLING)
            {
                try
                {
                    controllingIndex = rec.View.ControllerLock;
                }
                catch (Exception ex)
                {
                    ExceptionLog.Add(LogEntryType.Crash, ex);
                    CloseDueToCrash(rec.View);
                }
            }
            else
            {
                controllingIndex = rec.View.ControllerLock;
            }
            m_bIViewMgrEnabled = orgMode;
            return controllingIndex;
        }
        
        /// <summary>
        /// Passes the manager itself, so the view can call back into it while the gate is open.
        /// </summary>
        private void SecureOnButtonStatusChanged(ViewRecord rec, VirtualButtons btn, bool bPressed)
        {
            if (rec.ViewState == ViewRecord.State.Disposed)
            {
                return;
            }
            bool orgMode = m_bIViewMgrEnabled;
            m_bIViewMgrEnabled = true;
            if (USE_SECURE_CALLING)
            {
                try
                {
                    rec.View.OnButtonStatusChanged(this, btn, bPressed);
                }
                catch (Exception ex)
                {
                    ExceptionLog.Add(LogEntryType.Crash, ex);
                    CloseDueToCrash(rec.View);
                }
            }
            else
            {
                rec.View.OnButtonStatusChanged(this, btn, bPressed);
            }
            m_bIViewMgrEnabled = orgMode;
        }

        /// <summary>
        /// Used for the Focus events sent from NormalInit and NormalShutdown.
        /// </summary>
        private void SecureOnEvent(ViewRecord rec, ViewEvent viewEvent, bool b)
        {
            if (rec.ViewState == ViewRecord.State.Disposed)
            {
                return;
            }
            bool orgMode = m_bIViewMgrEnabled;
            m_bIViewMgrEnabled = true;
            if (USE_SECURE_CALLING)
            {
                try
                {
                    rec.View.OnEvent(viewEvent, b);
                }
                catch (Exception ex)
                {
                    ExceptionLog.Add(LogEntryType.Crash, ex);
                    CloseDueToCrash(rec.View);
                }
            }
            else
            {
                rec.View.OnEvent(viewEvent, b);
            }
            m_bIViewMgrEnabled = orgMode;
        }

        /// <summary>
        /// A view that throws in OnClose is marked CrashClosed. Close then overwrites that with
        /// Close, so the view is still disposed on removal.
        /// </summary>
        private void SecureOnClose(ViewRecord rec)
        {
            if (rec.ViewState == ViewRecord.State.Disposed)
            {
                return;
            }
            bool orgMode = m_bIViewMgrEnabled;
            m_bIViewMgrEnabled = true;
            if (USE_SECURE_CALLING)
            {
                try
                {
                    rec.View.OnClose(this);
                }
                catch (Exception ex)
                {
                    ExceptionLog.Add(LogEntryType.Crash, ex);
                    CloseDueToCrash(rec.View);
                }
            }
            else
            {
                rec.View.OnClose(this);
            }
            m_bIViewMgrEnabled = orgMode;
        }

        /// <summary>
        /// Copies the record's alpha into IViewEx views before Update, so the view sees the current
        /// transition value.
        /// </summary>
        private void SecureUpdate(ViewRecord rec)
        {
            if (rec.ViewState == ViewRecord.State.Disposed)
            {
                return;
            }
            bool orgMode = m_bIViewMgrEnabled;
            m_bIViewMgrEnabled = true;
            if (USE_SECURE_CALLING)
            {
                try
                {
                    if (rec.View is IViewEx)
                    {
                        IViewEx viewEx = (IViewEx)rec.View;
                        viewEx.ViewAlpha = rec.ViewAlpha.Value;
                    }

                    rec.View.Update(this);
                }
                catch (Exception ex)
                {
                    ExceptionLog.Add(LogEntryType.Crash, ex);
                    CloseDueToCrash(rec.View);
                }
            }
            else
            {
                if (rec.View is IViewEx)
                {
                    IViewEx viewEx = (IViewEx)rec.View;
                    viewEx.ViewAlpha = rec.ViewAlpha.Value;
                }

                rec.View.Update(this);
            }
            m_bIViewMgrEnabled = orgMode;
        }

        /// <summary>
        /// The same alpha hand-off as SecureUpdate, done before Draw.
        /// </summary>
        private void SecureDraw(ViewRecord rec)
        {
            if (rec.ViewState == ViewRecord.State.Disposed)
            {
                return;
            }
            bool orgMode = m_bIViewMgrEnabled;
            m_bIViewMgrEnabled = true;
            if (USE_SECURE_CALLING)
            {
                try
                {
                    if (rec.View is IViewEx)
                    {
                        IViewEx viewEx = (IViewEx)rec.View;
                        viewEx.ViewAlpha = rec.ViewAlpha.Value;
                    }

                    rec.View.Draw();
                }
                catch (Exception ex)
                {
                    ExceptionLog.Add(LogEntryType.Crash, ex);
                    CloseDueToCrash(rec.View);
                }
            }
            else
            {
                if (rec.View is IViewEx)
                {
                    IViewEx viewEx = (IViewEx)rec.View;
                    viewEx.ViewAlpha = rec.ViewAlpha.Value;
                }
                rec.View.Draw();
            }
            m_bIViewMgrEnabled = orgMode;
        }

        /// <summary>
        /// The record is marked Disposed before Dispose runs. A view whose Dispose throws is
        /// therefore never disposed again, and every other wrapper skips it. Exceptions are logged
        /// but do not crash-close the view.
        /// </summary>
        private void SecureDispose(ViewRecord rec)
        {
            if (rec.ViewState == ViewRecord.State.Disposed)
            {
                return;
            }
            bool orgMode = m_bIViewMgrEnabled;
            m_bIViewMgrEnabled = true;
            rec.ViewState = ViewRecord.State.Disposed;
            if (USE_SECURE_CALLING)
            {
                try
                {
                    rec.View.Dispose();
                }
                catch (Exception ex)
                {
                    ExceptionLog.Add(LogEntryType.Crash, ex);
                }
            }
            else
            {
                rec.View.Dispose();
            }    
            m_bIViewMgrEnabled = orgMode;
        }

        /// <summary>
        /// Requires an IViewEx view, which UpdateResidentViews checks first. An exception is logged
        /// and the view is reported as not resident, without crash-closing it.
        /// </summary>
        private bool SecureIsResident(ViewRecord rec)
        {
            if (rec.ViewState == ViewRecord.State.Disposed)
            {
                return false;
            }
            bool orgMode = m_bIViewMgrEnabled;
            m_bIViewMgrEnabled = true;
            bool residentCalled = false;
            if (USE_SECURE_CALLING)
            {
                try
                {
                    residentCalled = ((IViewEx)rec.View).IsResident;
                }
                catch (Exception ex)
                {
                    ExceptionLog.Add(LogEntryType.Crash, ex);
                }
            }
            else
            {
                residentCalled = ((IViewEx)rec.View).IsResident;
            }
            m_bIViewMgrEnabled = orgMode;
            return residentCalled;
        }

        /// <summary>
        /// Exceptions here are only logged; the view stays in the stack.
        /// </summary>
        private void SecureResidentUpdate(ViewRecord rec)
        {
            if (rec.ViewState == ViewRecord.State.Disposed)
            {
                return;
            }
            bool orgMode = m_bIViewMgrEnabled;
            m_bIViewMgrEnabled = true;
            if (USE_SECURE_CALLING)
            {
                try
                {
                    ((IViewEx)rec.View).ResidentUpdate(this);
                }
                catch (Exception ex)
                {
                    ExceptionLog.Add(LogEntryType.Crash, ex);
                }
            }
            else
            {
                ((IViewEx)rec.View).ResidentUpdate(this);
            }
            m_bIViewMgrEnabled = orgMode;
        }

        #endregion

        #region Input Config Overrides

        /// <summary>
        /// Rebuilds the UI input from scratch. It detaches and drops the old gamepad and input
        /// manager and forces a collection. It then creates new ones with the configured repeat
        /// setting, all four controller slots, keyboard keys and the mouse. Because of the
        /// collection, the next Update returns false.
        /// </summary>
        private void SetDefaultGamepadMappings()
        {
            if (m_gamepad != null)
            {
                m_gamepad.OnButtonStatusChanged -= new VirtualGamepad.DOnButton(OnButtonStatusChanged);
                m_gamepad = null;
            }
            m_inputMgr = null;
            ForceGarbageCollection();

            // Override Settings for UI
            m_inputMgr = new BeltaRo.Input.InputEventManager();
            m_gamepad  = new VirtualGamepad(m_inputMgr);

            m_gamepad.ButtonRepeatEnabled = m_baseServices.Config.KeyRepeat;

            m_gamepad.OnButtonStatusChanged += new VirtualGamepad.DOnButton(OnButtonStatusChanged);

            // All four controller slots are mapped to the same virtual gamepad.
            m_gamepad.AddMapping(PlayerIndex.One);
            m_gamepad.AddMapping(PlayerIndex.Two);
            m_gamepad.AddMapping(PlayerIndex.Three);
            m_gamepad.AddMapping(PlayerIndex.Four);

            // Key
            m_gamepad.AddMapping(Keys.Left,  VirtualButtons.PadLeft);
            m_gamepad.AddMapping(Keys.Right, VirtualButtons.PadRight);
            m_gamepad.AddMapping(Keys.Up,    VirtualButtons.PadUp);
            m_gamepad.AddMapping(Keys.Down,  VirtualButtons.PadDown);
            // Each arrow key is mapped a second time, to the menu direction, so it drives both the
            // pad and the menu buttons.
            m_gamepad.AddMapping(Keys.Left,  VirtualButtons.MenuLeft);
            m_gamepad.AddMapping(Keys.Right, VirtualButtons.MenuRight);
            m_gamepad.AddMapping(Keys.Up,    VirtualButtons.MenuUp);
            m_gamepad.AddMapping(Keys.Down,  VirtualButtons.MenuDown);

            m_gamepad.AddMapping(Keys.J, VirtualButtons.RStickLeft);
            m_gamepad.AddMapping(Keys.L, VirtualButtons.RStickRight);
            m_gamepad.AddMapping(Keys.I, VirtualButtons.RStickUp);
            m_gamepad.AddMapping(Keys.K, VirtualButtons.RStickDown);

            // Space and Enter both map to Start. A also maps to Start, and Space is mapped to
            // Select too.
            m_gamepad.AddMapping(Keys.Space, VirtualButtons.Start);
            m_gamepad.AddMapping(Keys.Enter, VirtualButtons.Start);

            m_gamepad.AddMapping(Keys.Y, VirtualButtons.PageUp);
            m_gamepad.AddMapping(Keys.X, VirtualButtons.PageDown);

            m_gamepad.AddMapping(Keys.A,  VirtualButtons.Start);
            m_gamepad.AddMapping(Keys.B,  VirtualButtons.Back);
            m_gamepad.AddMapping(Keys.Escape, VirtualButtons.Xbox);

            m_gamepad.AddMapping(Keys.Space, VirtualButtons.Select);

            m_gamepad.AddMapping(Keys.X, VirtualButtons.PageDown);
            m_gamepad.AddMapping(Keys.Y, VirtualButtons.PageUp);

            // T, G, F and H stand in for the face buttons.
            m_gamepad.AddMapping(Keys.T, VirtualButtons.Y);
            m_gamepad.AddMapping(Keys.G, VirtualButtons.A);
            m_gamepad.AddMapping(Keys.F, VirtualButtons.X);
            m_gamepad.AddMapping(Keys.H, VirtualButtons.B);

            m_gamepad.AddMapping(Keys.Q, VirtualButtons.LeftStick);
            m_gamepad.AddMapping(Keys.E, VirtualButtons.RightStick);

            m_gamepad.AddMapping(Keys.O, VirtualButtons.LB);
            m_gamepad.AddMapping(Keys.P, VirtualButtons.RB);

            m_gamepad.AddMapping(Keys.N, VirtualButtons.LT);
            m_gamepad.AddMapping(Keys.M, VirtualButtons.RT);

            // Mouse
            m_gamepad.AddMouseMapping();
        }
        #endregion

        #region Others

        /// <summary>
        /// Callback from the reconnect dialog. It lets the dialog be pushed again on a later
        /// disconnection.
        /// </summary>
        private void OnControllerReconnected()
        {
            m_bControllerNotConnected = false;
        }

        /// <summary>
        /// Counts consecutive matching presses of the sequence for an accepted developer. A wrong
        /// button resets the count to 0 without checking whether it starts a new run, so in X X X X
        /// X the fifth X resets the count to 0, not 1. Seven matches in a row toggle developer
        /// mode. For any other controlling player, each press forces developer mode off.
        /// </summary>
        private void DevModeCheck(VirtualButtons btn, bool bPressed)
        {
            if (!bPressed)
            {
                return;
            }
            if (Dev.IsValidDeveloper(InputConfig.LastControllingPlayer))
            {
                if (btn != g_devModeSequence[m_devModeSequenceIdx])
                {
                    // シーケンスが正しくない？ 再一致で合致するパターンは稀できっちりやる
                    m_devModeSequenceIdx = 0;
                }
                else
                {
                    m_devModeSequenceIdx++;
                }
                if (m_devModeSequenceIdx >= g_devModeSequence.Length)
                {
                    // 特定ボタン並びで DevMode のスイッチ
                    m_devModeSequenceIdx = 0;
                    Config.SYS_DevMode = !Config.IsDevMode;
                }
            }
            else
            {
                // 無権限で DevMode はあり得ない
                Config.SYS_DevMode = false;
            }
        }
        #endregion
    }
}
