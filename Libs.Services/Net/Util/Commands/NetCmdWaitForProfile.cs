/*
 * Runs as an active object that asks a profile-choosing delegate for a choice and closes itself on
 * the stack with the boolean result. Update advances a small state machine one step per call,
 * while ChooseProfileResult records the answer. Closing takes at least two further updates after
 * the answer arrives.
 */
using System;
using Microsoft.Xna.Framework;
using Libs.Util.DebugEx;
using Libs.Util.Threading.ActiveObjects;
using Microsoft.Xna.Framework.Net;

namespace Libs.Services.Net.Util.Commands
{
    class NetCmdWaitForProfile : ActiveStackObject
    {
        enum State
        {
            WaitForProfileBegin,
            WaitForProfile,
            ResultReceived,
            CloseBegin,
            Closed
        }

        private PlayerIndex m_playerIdx;
        private NetworkSessionType m_sessionType;
        private DOnAOResultObjEx m_chooseProfile;

        private bool m_bProfileResult;
        private State m_state;
        
        public NetCmdWaitForProfile(PlayerIndex playerIdx, NetworkSessionType sessionType, DOnAOResultObjEx chooseProfile)
        {
            m_playerIdx = playerIdx;
            m_sessionType = sessionType;
            m_chooseProfile = chooseProfile;
            m_state = State.WaitForProfileBegin;
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        protected override void Update(IActiveObjectStack stack)
        {
            try
            {
                switch (m_state)
                {
                    case State.WaitForProfileBegin:
                        // Without a delegate, the command closes with the default result, false.
                        if (m_chooseProfile != null)
                        {
                            // The delegate gets no object and the callback. Update then waits in
                            // WaitForProfile, which has no case, until the callback fires.
                            m_chooseProfile(null, ChooseProfileResult);
                            m_state = State.WaitForProfile;
                        }
                        else
                        {
                            m_state = State.CloseBegin;
                        }
                        break;

                    case State.ResultReceived:
                        m_state = State.CloseBegin;
                        break;

                    case State.CloseBegin:
                        m_state = State.Closed;
                        stack.Close(this, m_bProfileResult);
                        break;

                    case State.Closed:
                        break;
                }
            }
            catch (System.Exception e)
            {
                ExceptionLog.Add(LogEntryType.Debug, e);
                // Any error closes the command on the next update with the result stored so far.
                m_state = State.CloseBegin;
            }
        }

        /// <summary>
        /// Answers arriving in any other state, including repeats, are ignored.
        /// </summary>
        private void ChooseProfileResult(bool result)
        {
            if (m_state == State.WaitForProfile)
            {
                m_state = State.ResultReceived;
                m_bProfileResult = result;
            }
        }
    }
}
