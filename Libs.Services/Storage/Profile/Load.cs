/*
 * Loads a player's profile data asynchronously, keyed by the gamertag of the gamer signed in on a
 * controller, or by "default" when there is none. Start cancels any load already pending before
 * issuing a new one, and Retry repeats Start for the same controller. Dispose, also run by the
 * finalizer, cancels whatever load remains.
 */
namespace Libs.Services.Storage.Profile
{
    using System;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.GamerServices;
    using Async;
    using Util.Xna;

    public class Load : ICmd, IDisposable
    {
        private String m_profileName;
        private PlayerIndex m_controllerId;
        private IAsyncStatusLoad m_loadStatus;

        ~Load()
        {
            Dispose();
        }

        public byte[] Content
        {
            // Null before Start and after Dispose.
            get { return m_loadStatus == null ? null : m_loadStatus.Content; }
        }

        public String ProfileName
        {
            get { return m_profileName; }
        }

        public void Start(PlayerIndex controllerId)
        {
            this.m_controllerId = controllerId;
            
            String strProfileName;
            try
            {
                SignedInGamer gamer = Gamer.SignedInGamers[controllerId];
                strProfileName = gamer != null ? gamer.Gamertag : "default";
            }
            catch
            {
                // Any failure while looking up the signed-in gamer falls back to the default
                // profile name.
                strProfileName = "default";
            }
            
            m_profileName = strProfileName;

            // Only one load is tracked at a time; the previous request is cancelled rather than
            // left running.
            if (m_loadStatus != null)
            {
                AsyncIO.Cancel(m_loadStatus);
                m_loadStatus = null;
            }

            int controller = PlayerIndexEx.Convert(m_controllerId);
            m_loadStatus = AsyncIO.Load(strProfileName, controller);
        }

        public void Retry()
        {
            Start(m_controllerId);
        }

        public bool IsDone
        {
            get
            {
                // With no load pending, the command counts as finished.
                if (m_loadStatus == null)
                {
                    return true;
                }

                return m_loadStatus.IsCompleted;
            }
        }

        public void Dispose()
        {
            if (m_loadStatus != null)
            {
                AsyncIO.Cancel(m_loadStatus);
                m_loadStatus = null;
            }
        }
    }
}
