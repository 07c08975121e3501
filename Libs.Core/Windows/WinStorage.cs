using System;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;
using Libs.Core.WindowManager;
using Libs.Services.Storage;

namespace Libs.Core.Windows
{
    /// <summary>
    /// Selects the storage device through the guide and hands it to the storage manager,
    /// which loads and saves nothing until it has one; then closes.
    /// </summary>
    internal class WinStorage : WindowBase
    {
        private IStorageMgr m_storageMgr;
        private IAsyncResult m_deviceSelector;

        public WinStorage(IBaseServices baseServices, IStorageMgr storageMgr)
            : base(baseServices)
        {
            m_storageMgr = storageMgr;
            IsTransparent = true;
        }

        public override void Update(IWindowMgr winMgr)
        {
            base.Update(winMgr);

            if (m_deviceSelector == null)
            {
                // The selector opens only while the guide is hidden. Until then the window tries
                // again on each update.
                if (Guide.IsVisible == false)
                {
                    m_deviceSelector = Guide.BeginShowStorageDeviceSelector(null, null);
                }
            }
            else if (m_deviceSelector.IsCompleted == true)
            {
                StorageDevice device = Guide.EndShowStorageDeviceSelector(m_deviceSelector);
                // A null result leaves the storage manager without a device. The window closes
                // either way.
                if (device != null)
                {
                    m_storageMgr.TEMP_SetDevice(device);
                }

                winMgr.Close(this);
            }
        }
    }
}
