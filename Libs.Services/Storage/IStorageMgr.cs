/*
 * Storage manager contract that extends player-profile access. It adds a readiness check,
 * per-gamer dirty checks and profile load and save, and asynchronous file load and save that
 * return status objects. It also has autosave, which checks for dirty data and saves it all.
 * StorageState gives the current activity through State, and IsPending is asked about one given
 * state.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;

using Libs.Services.Framework;
using Libs.Services.Storage.Async;
using Libs.Services.Storage.Profile.DB;

namespace Libs.Services.Storage
{
    public enum StorageState
    {
        Idle,
        Loading,
        Saving,
        None        // IsPending: any command, load or save
    }

    public interface IStorageMgr : IPlayerProfileMgr
    {
        #region Ready //////////////////////////////////////////////////////////

        bool IsReady();

        #endregion

        #region Profile ////////////////////////////////////////////////////////

        bool IsDirty(PlayerIndex gamerIndex);
        void BeginLoadProfile(PlayerIndex gamerIndex);
        void BeginSaveProfile(PlayerIndex gamerIndex);


        #endregion

        #region FILE I/O ///////////////////////////////////////////////////////

        IAsyncStatusLoad BeginLoad(string strFileName);
        IAsyncStatusSave BeginSave(string strFileName, byte[] content, int cbContent);

        StorageState State { get; }
        bool IsPending(StorageState state);

        #endregion

        #region AUTOSAVE ///////////////////////////////////////////////////////

        bool IsAnythingDirty();
        IAsyncStatus BeginSaveAll();

        #endregion

        #region WIP ////////////////////////////////////////////////////////////

        /// <summary>
        /// Sets the XNA StorageDevice that the manager is to use.
        /// </summary>
        void TEMP_SetDevice(StorageDevice device);

        #endregion
    }
}
