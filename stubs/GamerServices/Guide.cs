// Stand-in for Microsoft.Xna.Framework.GamerServices.Guide (XNA 3.1), the Xbox LIVE sign-in,
// marketplace and storage-selector service. It is not rebuilt: nobody is signed in, the sign-in
// signs nobody in, the marketplace sells nothing and the game stays unpaid (trial).
using System;
using Microsoft.Xna.Framework.Storage;

namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// The guide: sign-in, marketplace and storage device selector.
    /// </summary>
    public static class Guide
    {
        static bool g_bSimulateTrialMode;
        static bool g_bIsTrialMode = true;

        /// <summary>
        /// Always true: the game has not been bought. Only a test's own call to SYS_SetTrialMode changes it.
        /// </summary>
        public static bool IsTrialMode { get { return g_bIsTrialMode; } }

        /// <summary>
        /// Kept as set; it does not change IsTrialMode, which answers unpaid anyway.
        /// </summary>
        public static bool SimulateTrialMode
        {
            get { return g_bSimulateTrialMode; }
            set { g_bSimulateTrialMode = value; }
        }

        /// <summary>
        /// The guide never opens a window of its own.
        /// </summary>
        public static bool IsVisible { get { return false; } }

        /// <summary>
        /// Test-only: sets the paid state.
        /// </summary>
        internal static void SYS_SetTrialMode(bool bIsTrialMode)
        {
            g_bIsTrialMode = bIsTrialMode;
        }

        /// <summary>
        /// Shows the sign-in: nobody signs in.
        /// </summary>
        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
        }

        /// <summary>
        /// Shows the marketplace: nothing is sold.
        /// </summary>
        public static void ShowMarketplace(PlayerIndex player)
        {
        }

        /// <summary>
        /// Starts the storage device selector; it completes at once with the local device.
        /// </summary>
        public static IAsyncResult BeginShowStorageDeviceSelector(AsyncCallback callback, object state)
        {
            // Unlike XNA, which shows a selector first, the callback runs inside this call, before
            // the result is returned.
            return GuideAsyncResult.Complete(state, new StorageDevice(), callback);
        }

        /// <summary>
        /// Returns the device chosen by BeginShowStorageDeviceSelector.
        /// </summary>
        public static StorageDevice EndShowStorageDeviceSelector(IAsyncResult result)
        {
            return (StorageDevice)((GuideAsyncResult)result).Result;
        }
    }
}
