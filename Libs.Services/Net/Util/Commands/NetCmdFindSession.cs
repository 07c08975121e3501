#region Using Directives

using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using Libs.Util.DebugEx;
using Libs.Util.Threading.ActiveObjects;

#endregion

namespace Libs.Services.Net.Util.Commands
{
    /// <summary>
    /// Find match making session
    /// </summary>
    public class NetCmdFindSession : ActiveStackObject
    {
        #region Nested Class Declaration

        /// <summary>
        /// State of execution of this command.
        /// </summary>
        private enum State
        {
            /// <summary>
            /// Begin the find command.
            /// </summary>
            FindBegin,

            /// <summary>
            /// Wait until find is complete
            /// </summary>
            FindInProgress,

            /// <summary>
            /// Find operation has completed
            /// </summary>
            FindCompleted,

            /// <summary>
            /// State of the class when it has completed
            /// </summary>
            Done,

            /// <summary>
            /// Wait until data profile is signed in by the user.
            /// </summary>
            WaitForProfileIn,

            /// <summary>
            /// Wait for profile command is pending.
            /// </summary>
            WaitForProfileInProgress,

            /// <summary>
            /// Operation has failed at the beginning
            /// </summary>
            BeginFail,

            /// <summary>
            /// State of the class when it has failed
            /// </summary>
            Failed
        }

        #endregion

        #region Private Attributes

        /// <summary>
        /// Properties of the session.
        /// </summary>
        private NetworkSessionProperties m_sessionProperties;

        /// <summary>
        /// Objecti jeda fungsi notifikasi.
        /// </summary>
        private DOnAOResultObjEx m_chooseProfile;

        /// <summary>
        /// State where the command is currently on.
        /// </summary>
        private State m_state;

        /// <summary>
        /// Hasil dari penelusuran. Null bila operasi pencarian belum selesai.
        /// </summary>
        private AvailableNetworkSessionCollection m_sessions;

        /// <summary>
        /// Hasil pencarian.  Null bila operasi belum dilakukan.
        /// </summary>
        private IAsyncResult m_findResult;

        /// <summary>
        /// Network config.
        /// </summary>
        NetSessionConfig m_config;

        #endregion

        #region Constructor

        /// <summary>
        /// Konstruktor objek.
        /// </summary>
        /// <param name="config">Network configuration.</param>
        /// <param name="sessionProperties">Properties of the session.</param>
        /// <param name="chooseProfile">Fungsi yg dijalankan untuk memilih nama profil.</param>
        public NetCmdFindSession(NetSessionConfig config, NetworkSessionProperties sessionProperties, 
            DOnAOResultObjEx chooseProfile)
        {
            m_config = config;
            m_sessionProperties = sessionProperties;
            m_chooseProfile = chooseProfile;

            // Starts by running the profile chooser; with no chooser, ShowProfileSignIn moves
            // straight on to FindBegin.
            m_state = State.WaitForProfileIn;
        }

        #endregion

        #region Main Logic

        /// <summary>
        /// Release resources used by this class.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            if (m_sessions != null)
            {
                try
                {
                    m_sessions.Dispose();
                }
                catch (System.Exception e)
                {
                    ExceptionLog.Add(LogEntryType.ErrRecover, e);
                }

                m_sessions = null;
            }

            // Unlike create and join, a pending find is ended whenever m_findResult is set. The
            // collection EndFind returns here is not kept or disposed.
            if (m_findResult != null)
            {
                try
                {
                    NetworkSession.EndFind(m_findResult);
                }
                catch (System.Exception e)
                {
                    ExceptionLog.Add(LogEntryType.ErrRecover, e);
                }

                m_findResult = null;
            }
        }

        /// <summary>
        /// Perform one time operation of this command.
        /// </summary>
        /// <param name="stack">Execution stack.</param>
        protected override void Update(IActiveObjectStack stack)
        {
            // One transition per call, so reaching FindInProgress from the start takes two
            // Updates.
            try
            {
                switch (m_state)
                {
                    case State.FindBegin:
                        ScheduleFind();
                        break;
                    case State.FindCompleted:
                        // The collection now belongs to the stack result; clearing it keeps
                        // Dispose from disposing it.
                        stack.Close(this, true, m_sessions);
                        m_sessions = null;
                        m_state = State.Done;
                        break;
                    case State.WaitForProfileIn:
                        ShowProfileSignIn(stack);
                        break;
                    case State.BeginFail:
                        m_state = State.Failed;
                        stack.Close(this, false, null);
                        break;
                }
            }
            catch (GamerPrivilegeException e)
            {
                ExceptionLog.Add(LogEntryType.Exception, e, "Profile issue, showing signin");

                // Show the profile sign-in dialog and try again, or fail when there is no chooser
                m_state = (m_chooseProfile != null) ? State.WaitForProfileIn : State.BeginFail;
            }
            catch (System.Exception e)
            {
                ExceptionLog.Add(LogEntryType.ErrRecover, e);
                m_state = State.BeginFail;
            }
        }

        #endregion

        #region State - Start Command

        /// <summary>
        /// Schedule finding sessions
        /// </summary>
        private void ScheduleFind()
        {
            // Set before BeginFind so a callback that completes during the call is not
            // overwritten; if BeginFind throws, the catch fails the command.
            m_state = State.FindInProgress;

            var playerList = new System.Collections.Generic.List<SignedInGamer>();
            // Only the gamer at PlayerIdx searches; this throws if that index has no signed-in
            // gamer.
            playerList.Add(Gamer.SignedInGamers[m_config.PlayerIdx]);
            m_findResult = NetworkSession.BeginFind(m_config.Type, playerList, m_sessionProperties,
                FindCompleted, null);
        }

        /// <summary>
        /// Show profile sign-in if the player has not sign-in.
        /// 
        /// Bila tidak ada fungsi yg dapat dipanggil, berarti langsung diinjeksi untuk menjalankan berikutnya.
        /// </summary>
        /// <param name="stack">Execution stack.</param>
        private void ShowProfileSignIn(IActiveObjectStack stack)
        {
            if (m_chooseProfile != null)
            {
                m_state = State.WaitForProfileInProgress;
                stack.Push(new NetCmdWaitForProfile(m_config.PlayerIdx, m_config.Type, m_chooseProfile),
                    OnWaitForProfileCompleted);
            }
            else
                m_state = State.FindBegin;
        }

        #endregion

        #region State - Find Completed

        /// <summary>
        /// Find operation completed.
        /// </summary>
        /// <param name="result"></param>
        private void FindCompleted(IAsyncResult result)
        {
            // Dispose has already ended the find, so a late callback leaves the fields alone.
            if (IsDisposed)
                return;

            try
            {
                if (result.IsCompleted)
                {
                    // Cleared before EndFind so Dispose does not end this result again.
                    m_findResult = null;
                    m_sessions = NetworkSession.EndFind(result);
                    m_state = State.FindCompleted;
                }
            }
            catch (GamerPrivilegeException e)
            {
                ExceptionLog.Add(LogEntryType.Exception, e);

                // Show the profile sign-in dialog and try again, or fail when there is no chooser
                m_state = (m_chooseProfile != null) ? State.WaitForProfileIn : State.BeginFail;
            }
            catch (System.Exception e)
            {
                ExceptionLog.Add(LogEntryType.ErrRecover, e);
                m_state = State.BeginFail;
            }
        }

        #endregion

        #region State - Wait For Profile

        /// <summary>
        /// User has selected profile.
        /// </summary>
        /// <param name="result">Result of the wait.</param>
        private void OnWaitForProfileCompleted(AOResult result)
        {
            // A profile result that arrives after the state has changed is ignored.
            if (m_state == State.WaitForProfileInProgress)
            {
                if (result.Status == AOCompletionStatus.OK)
                    m_state = State.FindBegin;
                else
                    m_state = State.BeginFail;
            }
        }

        #endregion
    }
}
