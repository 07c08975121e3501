/*
 * Runs a profile save behind a busy dialog and closes itself when the save finishes. A small state
 * machine moves from Init to WaitReady on the first Update, to SaveNow when the dialog gains
 * focus, to Waiting once BeginSaveProfile is called, and to Closed when the storage manager no
 * longer reports a pending save. In trial mode, or when the profile has no unsaved changes, it
 * closes on the first Update without saving, and in trial mode it is never drawn.
 */
using System.Collections.Generic;
using Libs.Util;
using Libs.Util.Xna;
using Libs.Services.Storage;
using BeltaRo.UI.Widgets;
using BeltaRo.Input;

namespace Libs.UI.Stack.Dialogs
{
    public class SaveDialog : InfoDialog
    {
        private enum State
        {
            Init,
            WaitReady,
            SaveNow,
            Waiting,
            Closed
        }

        private State m_dialogState;

        public SaveDialog(ViewBaseServices baseServices)
            : base(baseServices, string.Empty, string.Empty, string.Empty)
        {
            // The texts and busy icon are set only outside trial mode; in trial mode they stay
            // empty and Draw skips the dialog.
            if (false == GuideEx.IsTrialMode)
            {
                UIAlpha = 0.9f;
                Caption = Properties.Strings.TEXT_SAVING;
                Content = string.Empty;
                Footer = Properties.Strings.TEXT_PLEASE_DO_NOT_TURNOFF_YOUR_XBOX;
                ShowBusyIcon = true;
            }
        }

        public override void OnButtonStatusChanged(IViewMgr viewMgr, VirtualButtons btn, bool bPressed)
        {
            // do not allow buttons to press.. only allow the dialog to be closed (eventually) automatically.
        }

        public override void OnEvent(ViewEvent viewEvent, bool b)
        {
            if (viewEvent == ViewEvent.Focus)
            {
                if (b)
                {
                    // Saving starts only after focus is gained, so the dialog is on top before
                    // BeginSaveProfile is called; later focus events leave a running or finished
                    // save alone.
                    if (m_dialogState == State.WaitReady || m_dialogState == State.Init)
                    {
                        m_dialogState = State.SaveNow;
                    }
                }
            }
            base.OnEvent(viewEvent, b);
        }

        public override void Update(IViewMgr viewMgr)
        {
            base.Update(viewMgr);

            if (m_dialogState == State.Init)
            {
                if ((GuideEx.IsTrialMode == true) ||
                    (m_baseServices.StorageMgr.IsDirty(InputConfig.LastControllingPlayer) == false))
                {
                    m_dialogState = State.Closed;
                    viewMgr.Close(this);
                    return;
                }
            }

            if (m_dialogState == State.Init)
            {
                m_dialogState = State.WaitReady;
            }

            if (m_dialogState == State.SaveNow)
            {
                m_baseServices.StorageMgr.BeginSaveProfile(InputConfig.ControllingPlayer);
                m_dialogState = State.Waiting;
            }

            if (m_dialogState == State.Waiting)
            {
                // This is polled every frame with no timeout, so the dialog stays open for as long
                // as a save is pending.
                if (m_baseServices.StorageMgr.IsPending(StorageState.Saving) == false)
                {
                   viewMgr.Close(this);
                    m_dialogState = State.Closed;
                }
            }
        }

        public override void Draw()
        {
            if (GuideEx.IsTrialMode == false)
            {
                base.Draw();
            }
        }
    }
}
