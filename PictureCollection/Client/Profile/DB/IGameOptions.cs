/*
 * Names the stored options table and declares the options a player profile exposes: per-picture
 * lock and enable state, plus the slideshow delay.
 */
using Microsoft.Xna.Framework.GamerServices;

using Libs.Services.Storage;
using Libs.Services.Storage.DB;
using Libs.Services.Storage.Profile.DB;

// Game components
using PictureCollection.EngineBridge;
using PictureCollection.Client.Profile.DB;

namespace PictureCollection.Client.Profile.DB
{
    public enum PersistentTables
    {
        Options = 0,         // Sound volume, pic enable/disable state
    }

    /// <summary>
    /// Interface for game options
    /// </summary>
    public interface IGameOptions : IBaseOptions, IDBTable
    {
        bool IsPicLocked(int picId);
        bool IsPicEnabled(int picId);
        void SetPicEnabled(int picId, bool bEnabled);

        /// <summary>
        /// ImageWin multiplies this by 60 into an update count and treats 0 or less as no timed
        /// advance.
        /// </summary>
        int PictureDelay { get; set; }
    }
}
