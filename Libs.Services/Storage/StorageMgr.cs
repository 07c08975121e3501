/*
 * Front for game storage: it sets the storage container on AsyncIO, owns the profile manager, and
 * passes file loads and saves straight to AsyncIO. Update must be called regularly; it drives the
 * profile manager and steps any running save-all job until that job completes, then drops it.
 * Storage counts as ready once a device has been set.
 */
namespace Libs.Services.Storage
{
    using System;
    using Async;
    using DB;
    using Framework;
    using Highscore;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Storage;
    using Profile;
    using Profile.DB;

    public class StorageMgr : IStorageMgr, IPlayerProfileMgr, IDisposable
    {
        private const int m_maxControllers = 4;
        private String m_strContainer;
        private IDBTableRegistry m_profileTableRegistry;
        private ProfileMgr m_profileMgr;
        private StorageDevice m_storageDevice;
        private StorageSaveAll m_saveAll;

        public StorageMgr(String strContainer, IDBTableRegistry profileTableRegistry)
        {
            m_strContainer = strContainer;
            m_profileTableRegistry = profileTableRegistry;

            // AsyncIO is configured statically, so the container name applies to every AsyncIO
            // call, not just to this instance.
            AsyncIO.StorageContainer = strContainer;
            m_profileMgr = new ProfileMgr(m_profileTableRegistry);
        }

        ~StorageMgr()
        {
            Dispose();
        }

        public void Dispose()
        {
            if (m_profileMgr != null)
            {
                m_profileMgr.Dispose();
                m_profileMgr = null;
            }
        }

        public void TEMP_SetDevice(StorageDevice device)
        {
            // The same device goes to the profile manager and to AsyncIO; IsReady checks that it
            // has been set.
            m_profileMgr.SetDevice(device);
            AsyncIO.StorageDevice = device;
            m_storageDevice = device;
        }

        public void Update()
        {
            m_profileMgr.Update();
            if (m_saveAll != null)
            {
                m_saveAll.Execute();
                if (m_saveAll.IsCompleted)
                {
                    // A completed job is released, so the next BeginSaveAll builds a new one.
                    m_saveAll = null;
                }
            }
        }

        public IDBTableMgr GetPlayerProfile(PlayerIndex gamerIndex)
        {
            if (m_profileMgr != null)
            {
                return m_profileMgr.GetPersistencePlayer(gamerIndex);
            }
            // Returns null once the profile manager has been disposed.
            return null;
        }

        public bool IsReady()
        {
            return m_storageDevice != null;
        }

        public bool IsDirty(PlayerIndex gamerIndex)
        {
            return m_profileMgr.IsDirty(gamerIndex);
        }

        public void BeginLoadProfile(PlayerIndex gamerIndex)
        {
            m_profileMgr.Load(gamerIndex);
        }

        public void BeginSaveProfile(PlayerIndex gamerIndex)
        {
            m_profileMgr.Save(gamerIndex);
        }

        public IAsyncStatusLoad BeginLoad(String strFileName)
        {
            return AsyncIO.Load(strFileName);
        }

        public IAsyncStatusSave BeginSave(String strFileName, byte[] content, int cbContent)
        {
            return AsyncIO.Save(strFileName, content, cbContent, true);
        }

        public bool IsAnythingDirty()
        {
            // Checks the profiles of all four controllers plus the static highscore dirty flag.
            return (IsDirty(PlayerIndex.One) ||
                IsDirty(PlayerIndex.Two) ||
                IsDirty(PlayerIndex.Three) ||
                IsDirty(PlayerIndex.Four) ||
                Libs.Services.Highscore.Highscore.IsDirty);
        }

        public IAsyncStatus BeginSaveAll()
        {
            // A save-all still in progress is reused, so repeated calls return the same status
            // object until it completes.
            if (m_saveAll == null)
            {
                m_saveAll = new StorageSaveAll(m_profileMgr);
            }
            return m_saveAll;
        }

        public bool IsPending(StorageState state)
        {
            return AsyncIO.IsPending(state);
        }

        public StorageState State
        {
            get { return AsyncIO.GetStorageState(); }
        }
    }
}
