/*
 * Lists the profile database tables for the storage layer. It holds one entry, a generic factory
 * for GameOptions, and exposes it by count and index.
 */
using Libs.Services.Storage.DB;

using PictureCollection.Client.Profile.DB;

namespace PictureCollection.EngineBridge
{
    public class ProfileTableRegistry : IDBTableRegistry
    {
        IDBTableFactory[] m_list;
        
        #region IDBTableRegistry Members

        public int Count
        {
            get { return m_list.Length; }
        }

        public IDBTableFactory this[int index]
        {
            // The array is indexed directly, so index must be 0 to Count − 1 or an
            // IndexOutOfRangeException is thrown.
            get { return m_list[index]; }
        }

        #endregion

        public ProfileTableRegistry()
        {
            m_list = new IDBTableFactory[]
            {
                new Libs.Services.Storage.DB.Util.GenericDBTableFactory<GameOptions>()
            };

        }
    }
}
