// Working replacement for Microsoft.Xna.Framework.Storage (XNA 3.1) on the file system: the device is
// the folder $PICTURECOLLECTION_SAVE_DIR, else LocalApplicationData/PictureCollection; each container
// is a folder below it, made when it is opened.
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Storage
{
    /// <summary>
    /// A storage device: a folder on this machine's disk.
    /// </summary>
    public sealed class StorageDevice
    {
        readonly string m_root;

        public StorageDevice()
        {
            m_root = Environment.GetEnvironmentVariable("PICTURECOLLECTION_SAVE_DIR");
            if (string.IsNullOrEmpty(m_root))
            {
                m_root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PictureCollection");
            }
        }

        /// <summary>
        /// The disk is always there.
        /// </summary>
        public bool IsConnected { get { return true; } }

        /// <summary>
        /// Opens the container of the given title, making its folder if needed.
        /// </summary>
        public StorageContainer OpenContainer(string titleName)
        {
            return new StorageContainer(Path.Combine(m_root, titleName));
        }
    }

    /// <summary>
    /// A container: a folder of save files.
    /// </summary>
    public sealed class StorageContainer : IDisposable
    {
        readonly string m_path;

        internal StorageContainer(string path)
        {
            m_path = path;
            Directory.CreateDirectory(m_path);
        }

        public string Path { get { return m_path; } }

        /// <summary>
        /// Nothing to release: the files are written and closed by the callers.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
