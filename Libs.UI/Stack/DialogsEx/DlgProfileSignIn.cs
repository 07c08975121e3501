/*
 * Makes sure the given player is signed in with a profile fit for the requested session type, then
 * reports true or false to a result receiver. As needed, it opens the system sign-in UI or a
 * purchase prompt. Update drives a state machine: a scan marks success, pushes a marketplace or
 * purchase-denied sub-dialog, opens sign-in, or marks failure, and the close states close the view
 * and send the result. While a sub-dialog is up the machine pauses until this view regains focus.
 * The receiver is called at most once, and disposal sends false if nothing was sent.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;
using BeltaRo.Input;
using Libs.UI.Stack.Dialogs;
using Libs.Util.Xna;
using Libs.Util;
using Libs.Util.DebugEx;

namespace Libs.UI.Stack.DialogsEx
{
    public class DlgProfileSignIn : ViewDialog
    {
        private enum State
        {
            ScanProfile,
            ScanProfileDuringSignin,
            ShowingMarketPlace,
            BeginCloseOnSuccess,
            BeginCloseOnFail,
            Closed
        }

        private PlayerIndex m_playerIdx;
        private NetworkSessionType m_sessionType;
        private State m_state;
        private DOnDialogResultReceiverBool m_resultReceiver;
        /// <summary>
        /// Ensures the trial purchase prompt is offered only once; after that, a trial player who
        /// still lacks a valid profile is failed instead of being sent to sign-in.
        /// </summary>
        private bool m_bHasShownMarketPlace;
        /// <summary>
        /// Set when a sub-dialog is pushed and cleared when this view regains focus; while it is
        /// set, Update returns before touching the state.
        /// </summary>
        private bool m_bShowingSubDialog;

        public DlgProfileSignIn(ViewBaseServices baseServices, PlayerIndex playerIdx, NetworkSessionType sessionType,
            DOnDialogResultReceiverBool resultReceiver)
            : base(baseServices)
        {
            m_playerIdx = playerIdx;
            m_sessionType = sessionType;
            m_resultReceiver = resultReceiver;
            m_state = State.ScanProfile;
            ShowDefaultUI = false;
        }

        public override void Dispose()
        {
            // Sends false if no result was sent yet, so a dialog closed from outside still answers
            // its caller; after a normal close this does nothing.
            SendFinalResult(false);
            base.Dispose();
        }

        public override void OnEvent(ViewEvent viewEvent, bool b)
        {
            if (viewEvent == ViewEvent.Focus)
            {
                if (b)
                {
                    m_bShowingSubDialog = false;
                }
            }
            base.OnEvent(viewEvent,b);
        }

        public override void Update(IViewMgr viewMgr)
        {
            // Up to seven steps run per frame so chained moves finish at once: a valid profile
            // goes from ScanProfile to BeginCloseOnSuccess on step one, then to Closed, with the
            // view closed and true sent, on step two. While the guide is visible a scan changes
            // nothing, so the loop just repeats and tries again next frame.
            for (int cnt = 0; m_state < State.Closed && cnt < 7; cnt++)
            {
                if (m_bShowingSubDialog)
                {
                    // We don't allow update on state machine since there are pending subdialogs
                    return;
                }
                try
                {
                    switch (m_state)
                    {
                        case State.ScanProfile:
                        case State.ScanProfileDuringSignin:
                            DoScanProfile(viewMgr);
                            break;
                        case State.BeginCloseOnSuccess:
                            m_state = State.Closed;
                            SendFinalResult(true);
                            viewMgr.Close(this);
                            break;
                        case State.BeginCloseOnFail:
                            m_state = State.Closed;
                            SendFinalResult(false);
                            viewMgr.Close(this);
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // Any exception fails the dialog; the next loop step closes it and sends
                    // false.
                    m_state = State.BeginCloseOnFail;
                    ExceptionLog.Add(LogEntryType.Exception, ex);
                }
            }
        }

        private void DoScanProfile(IViewMgr viewMgr)
        {
            if (ValidProfileSignedIn())
            {
                m_state = State.BeginCloseOnSuccess;
                return;
            }

            // While the guide UI is showing, the state is left as it is and checked again on a
            // later frame.
            if (GuideEx.IsVisible == false)
            {
                if (m_bHasShownMarketPlace == false && GuideEx.IsTrialMode && NetworkUtil.IsOnlineSessionType(m_sessionType) && Gamer.SignedInGamers[m_playerIdx] != null)
                {
                    if (Gamer.SignedInGamers[m_playerIdx].Privileges.AllowPurchaseContent)
                    {
                        ShowMarketplace(viewMgr);
                        m_bShowingSubDialog = true;
                    }
                    else
                    {
                        viewMgr.Push(new Dialogs.DlgProfileNotAllowedToPurchase(m_baseServices,
                            Dialogs.DlgProfileNotAllowedToPurchase.FailMsg.Multiplayer));
                        m_bShowingSubDialog = true;
                    }

                    m_bHasShownMarketPlace = true;
                    return;
                }
                else
                {
                    // Sign-in is requested only once; if the guide closes and the profile is still
                    // not valid, the ScanProfileDuringSignin state falls through to failure
                    // instead of opening it again.
                    if (m_state != State.ScanProfileDuringSignin)
                    {
                        if (GuideEx.IsTrialMode == false || m_bHasShownMarketPlace == false)
                        {
                            // only request sign-in if the sign-in UI hasn't been requested recently,
                            // and the display name is no longer available (player signed out)
                            Guide.ShowSignIn(1, NetworkUtil.IsOnlineSessionType(m_sessionType));

                            // at this point, the guide UI is visible;
                            m_state = State.ScanProfileDuringSignin;
                            return;
                        }
                    }

                    m_state = State.BeginCloseOnFail;
                }
            }
        }

        private bool ValidProfileSignedIn()
        {
            try
            {
                SignedInGamer sig = Gamer.SignedInGamers[m_playerIdx];
                if (sig == null)
                    return false;

                if (NetworkUtil.IsOnlineSessionType(m_sessionType))
                {
                    // Needed for multi-player sessions;
                    if (sig.IsSignedInToLive == false)
                        return false;

                    // Needed for multi-player sessions;
                    if (sig.Privileges.AllowOnlineSessions == false)
                        return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                ExceptionLog.Add(LogEntryType.Exception, ex);
            }
            return false;
        }

        private void ShowMarketplace(IViewMgr viewMgr)
        {
            viewMgr.Push(new Dialogs.DlgBuyGame(m_baseServices, m_playerIdx, true));
        }

        private void SendFinalResult(bool bResult)
        {
            if (m_resultReceiver != null)
            {
                try
                {
                    m_resultReceiver(bResult);
                }
                catch (Exception ex)
                {
                    ExceptionLog.Add(LogEntryType.Exception, ex);
                }
                m_resultReceiver = null;
            }
        }
    }
}
