/*
 * A command that, when constructed, saves every dirty profile and starts a highscore save, then on
 * each Execute reports Working until both have finished and Completed afterwards.
 */
using Libs.Services.Framework;
using Libs.Services.Highscore;
using Libs.Services.Storage.Profile;

namespace Libs.Services.Storage
{
    internal class StorageSaveAll : CmdBase
    {
        #region Variables
        private ProfileMgr m_profileMgr;
        private IAsyncStatus m_status;
        #endregion

        #region Constructors
        public StorageSaveAll(ProfileMgr profileMgr)
            : base(null)
        {
            // Remember some variables
            m_profileMgr = profileMgr;

            // Saving
            for (int i = 0; i < 4; i++)
            {
                // Indices 0 to 3 cast to the four PlayerIndex values; profiles that are not dirty
                // are skipped.
                if (m_profileMgr.IsDirty((Microsoft.Xna.Framework.PlayerIndex)i))
                {
                    m_profileMgr.Save((Microsoft.Xna.Framework.PlayerIndex)i);
                }
            }

            // Saving
            m_status = Libs.Services.Highscore.Highscore.BeginSave();
            CmdReady();
        }
        #endregion

        #region Public functions
        public void Execute()
        {
            // The status check runs after the base step, so a pending profile command or an
            // incomplete highscore save keeps the command Working.
            base.ExecuteNow();

            // Pending operation(s)?
            if (m_profileMgr.CmdPending || !m_status.IsCompleted)
            {
                Status = AsyncStatus.Working;
            }
            else
            {
                Status = AsyncStatus.Completed;
            }
        }
        #endregion
    }
}
