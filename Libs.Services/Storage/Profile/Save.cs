/*
 * Saves one profile's bytes through the async IO layer for a given controller and lets the caller
 * poll until it is done. Start skips the save in trial mode or when the controller's gamer tag
 * differs from the profile name. Otherwise it cancels any save still pending and dispatches a new
 * one. IsDone polls and releases the finished status, and Dispose cancels a pending save and drops
 * the content.
 */
using System;
using System.Text;

using Xna = Microsoft.Xna.Framework;

namespace Libs.Services.Storage.Profile
{
    /// <summary>
    /// Class: Save
    /// </summary>
    public class Save : ICmd, IDisposable
    {
        Xna.PlayerIndex m_controllerId;
        String m_strProfileName;
        Async.IAsyncStatusSave m_saveStatus;
        bool m_bIsCompleted = false;
        byte[] m_content = null;
        int m_cbContent = 0;

        public Save(String strProfileName, byte[] content, int cbContent)
        {
            m_strProfileName = strProfileName;
            m_content = content;
            m_cbContent = cbContent;
        }

        ~Save()
        {
            this.Dispose();
        }

        public void Start(Xna.PlayerIndex controllerId)
        {
            m_bIsCompleted = false;
            m_controllerId = controllerId;

            if (Util.Xna.GuideEx.IsTrialMode)
            {
                return;
            }

            String strPlayer = GetProfileName(controllerId);
            // The save only goes ahead when the named profile belongs to the gamer on this
            // controller. A mismatch, like trial mode above, leaves any earlier pending save
            // untouched.
            if (strPlayer != m_strProfileName)
            {
                return;
            }

            // Cancelling first keeps at most one outstanding save per instance.
            if (m_saveStatus != null)
            {
                Async.AsyncIO.Cancel(m_saveStatus);
                m_saveStatus = null;
            }

            int player = Util.Xna.PlayerIndexEx.Convert(m_controllerId);

            m_saveStatus = Async.AsyncIO.Save(strPlayer, m_content, m_cbContent, true, player);
        }

        public void Retry()
        {
            this.Start(m_controllerId);
        }

        public bool IsDone
        {
            get
            {
                // No pending save counts as done, whether the save was skipped or never started.
                if (m_saveStatus == null)
                {
                    return true;
                }

                m_bIsCompleted = m_saveStatus.IsCompleted;
                if (m_bIsCompleted)
                {
                    m_saveStatus = null;
                }
                return m_bIsCompleted;
            }
        }

        public void Dispose()
        {
            if (m_saveStatus != null)
            {
                Async.AsyncIO.Cancel(m_saveStatus);
                m_saveStatus = null;
            }

            m_content = null;
            m_cbContent = 0;
        }

        String GetProfileName(Xna.PlayerIndex playerIdx)
        {
            try
            {
                var gamer = Xna.GamerServices.Gamer.SignedInGamers[playerIdx];
                // A controller with no signed-in gamer, or a failed lookup, both give "default",
                // so a profile named "default" is saved for such controllers.
                return (gamer != null) ? gamer.Gamertag : "default";
            }
            catch (Exception ex)
            {
                Util.DebugEx.ExceptionLog.Add(Util.DebugEx.LogEntryType.Warning, ex, "No profile signed in - Using the default profile");
                return "default";
            }
        }
    }
}
