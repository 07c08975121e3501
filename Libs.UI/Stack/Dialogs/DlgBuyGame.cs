/*
 * Runs a purchase flow as a per-frame state machine. It can first push a profile sign-in dialog
 * and wait for that dialog's callback. Once the Guide is hidden, it opens the Marketplace if the
 * signed-in gamer at this index may buy content, and otherwise pushes a not-allowed dialog. Update
 * advances the state each frame, OnEvent moves on when the not-allowed dialog hands focus back,
 * and OnProfileResult ends the sign-in wait. Completion and failure paths set BeginClose, which
 * the next Update turns into Closed and one viewMgr.Close call.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Libs.Util.DebugEx;

namespace Libs.UI.Stack.Dialogs
{
    public class DlgBuyGame : ViewDialog
    {
        #region Enumerations
        /// <summary>
        /// AwaitingProfileResults, ShowingNotAllowedToPurchase and Closed have no Update case. The
        /// dialog idles in the first until OnProfileResult fires, in the second until OnEvent sees
        /// focus return, and in Closed for good.
        /// </summary>
        private enum State
        {
            EnsureProfileSignIn,
            AwaitingProfileResults,

            Start,
            ShowingMarketPlace,
            DoShowingNotAllowedToPurchase,
            ShowingNotAllowedToPurchase,
            BeginClose,
            Closed
        };

        #endregion

        #region Field declarations
        private State m_state;
        private PlayerIndex m_playerIdx;
        #endregion

        #region Initialization methods
         public DlgBuyGame(ViewBaseServices baseServices, PlayerIndex playerIdx, bool bFromSignIn)
             : base(baseServices )
        {
            // A caller coming from sign-in skips the profile step and goes straight to the
            // Marketplace check.
            m_state  = (bFromSignIn) ? State.Start : State.EnsureProfileSignIn;
            m_playerIdx = playerIdx;
            ShowDefaultUI = false;
        }
        #endregion

        #region Updates
         public override void OnEvent(ViewEvent viewEvent, bool b)
        {
            switch (viewEvent)
            {
                case ViewEvent.Focus:
                    if (b)
                    {
                        switch (m_state)
                        {
                            // Focus comes back once the not-allowed dialog pushed in Update is
                            // gone, so the flow closes.
                            case State.ShowingNotAllowedToPurchase:
                                m_state = State.BeginClose;
                                break;
                        }
                    }
                    break;
            }
            base.OnEvent(viewEvent, b); 
        }

        public override void Update(IViewMgr viewMgr)
        {
            try
            {
                switch (m_state)
                {
                    case State.EnsureProfileSignIn:
                        // OnProfileResult picks the next state; until it runs, Update does
                        // nothing.
                        viewMgr.Push(new DialogsEx.DlgProfileSignIn(m_baseServices, m_playerIdx, Microsoft.Xna.Framework.Net.NetworkSessionType.Local, OnProfileResult));
                        m_state = State.AwaitingProfileResults;
                        break;
                    case State.Start:
                        // Checked again every frame, so the Marketplace opens only after the Guide
                        // stops showing.
                        if (Util.Xna.GuideEx.IsVisible == false)
                        {
                            ShowMarketPlace(viewMgr);
                        }
                        break;
                    case State.ShowingMarketPlace:
                        // Polled each frame; once the Guide is no longer visible, the dialog
                        // closes.
                        DoShowMarketPlace();
                        break;
                    case State.DoShowingNotAllowedToPurchase:
                        viewMgr.Push(new  DlgProfileNotAllowedToPurchase(m_baseServices, DlgProfileNotAllowedToPurchase.FailMsg.ExitGame));
                        m_state = State.ShowingNotAllowedToPurchase;
                        break;

                    // Closed is set before Close, so any later Update call finds no case to run.
                    case State.BeginClose:
                        m_state = State.Closed;
                        viewMgr.Close(this);
                        break;
                }
            }
            catch (Exception ex)
            {
                /// Catch any errors - purchase screen has caused XliveGuide to freak out in the past. no good
                ExceptionLog.Add(LogEntryType.Error, ex);
                // Any exception in a state step ends the flow instead of retrying it next frame.
                m_state = State.BeginClose;
            }
            base.Update(viewMgr);
        }

         private void ShowMarketPlace(IViewMgr viewMgr)
         {
             // Purchase needs both a signed-in gamer at this index and AllowPurchaseContent; a
             // missing gamer takes the same not-allowed branch.
             if (SignedInGamer.SignedInGamers[m_playerIdx] != null && SignedInGamer.SignedInGamers[m_playerIdx].Privileges.AllowPurchaseContent)
             {
                 // Set before the call: a throw is overridden to BeginClose by the catch, and a
                 // normal return hands polling to DoShowMarketPlace.
                 m_state = State.ShowingMarketPlace;
                 try
                 {
                     Guide.ShowMarketplace(m_playerIdx);
                 }
                 catch (Exception ex)
                 {
                     m_state = State.BeginClose;
                     ExceptionLog.Add(LogEntryType.Error, ex);
                 }
             } 
             else
             {
                 m_state = State.DoShowingNotAllowedToPurchase;
             }
         }

        private void DoShowMarketPlace()
         {
             m_state = (Util.Xna.GuideEx.IsVisible) ? State.ShowingMarketPlace : State.BeginClose;
         }

         private void OnProfileResult(bool bResult)
         {
             // A false result is handled like a missing purchase privilege.
             m_state = (bResult) ? State.Start : State.DoShowingNotAllowedToPurchase;
         }
         #endregion
    }
}
