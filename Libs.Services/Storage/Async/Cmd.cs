/*
 * Defines async storage commands that run against a storage device. Cmd fixes the container name
 * when it is constructed and keeps the file name. CmdLoad reads "<name>.sav" from that container,
 * first promoting any leftover "<name>.old" file over the save file. It publishes the bytes and
 * the outcome through lock-guarded properties so other threads can read them.
 */
using System;

using Framework = Libs.Services.Framework;
using Xna = Microsoft.Xna.Framework;
using XnaStorage = Microsoft.Xna.Framework.Storage;

namespace Libs.Services.Storage.Async
{
    /// <summary>
    /// Class: Services.Storage.Async.Cmd
    /// </summary>
    abstract class Cmd : Framework.CmdBase, IAsyncStatusIO
    {
        protected String m_strContainer;
        protected String m_sharedStrFileName;

        public Cmd(String strFileName, Object tag) : base(tag)
        {
            // The container is captured here, so later changes to AsyncIOQueue.StorageContainer do
            // not affect a command that already exists.
            m_strContainer = AsyncIOQueue.StorageContainer;
            m_sharedStrFileName = strFileName;
        }

        virtual public void Execute(XnaStorage.StorageDevice device)
        {
            this.ExecuteNow();
        }

        public String FileName
        {
            get { lock (m_lock) return m_sharedStrFileName; }
        }
    }

    /// <summary>
    /// Class: Services.Storage.Async.CmdLoad
    /// </summary>
    class CmdLoad : Cmd, IAsyncStatusLoad
    {
        byte[] m_sharedContent = null;

        public CmdLoad(String strFileName, Object tag) : base(strFileName, tag)
        {
            this.CmdReady();
        }

        // Framework.CmdBase
        override public void Execute(XnaStorage.StorageDevice device)
        {
            base.Execute(device);
            this.Status = Framework.AsyncStatus.Working;
            try
            {
                using (XnaStorage.StorageContainer container = device.OpenContainer(m_strContainer))
                {
                    String sSavePath = System.IO.Path.Combine(container.Path, m_sharedStrFileName + ".sav");
                    String sOldPath = System.IO.Path.Combine(container.Path, m_sharedStrFileName + ".old");
                    // An existing .old file replaces the .sav file before reading, so when both
                    // exist the load returns the .old contents.
                    if (System.IO.File.Exists(sOldPath))
                    {
                        if (System.IO.File.Exists(sSavePath))
                        {
                            System.IO.File.Delete(sSavePath);
                        }
                        System.IO.File.Move(sOldPath, sSavePath);
                    }
                    if (System.IO.File.Exists(sSavePath))
                    {
                        byte[] iobytes = null;
                        try
                        {
                            using (System.IO.FileStream s = System.IO.File.Open(sSavePath,
                                  System.IO.FileMode.Open, System.IO.FileAccess.Read))
                            {
                                // The whole file is read into one array sized from the stream
                                // length.
                                int length = (int)s.Length;
                                iobytes = new byte[length];
                                s.Read(iobytes, 0, length);
                            }
                            this.Content = iobytes;
                            this.Status = Framework.AsyncStatus.Completed;
                        }
                        catch (Exception ex)
                        {
                            Libs.Util.DebugEx.ExceptionLog.Add(Libs.Util.DebugEx.LogEntryType.Error, ex);
                            // A failed read marks the command Failing. A failure opening the
                            // container, handled below, marks it Retrying instead, so callers can
                            // tell the two apart.
                            this.Status = Framework.AsyncStatus.Failing;
                        }
                    }
                    else // pretend we have loaded the file to create a file
                    {
                        // A missing file gives zero bytes and Completed, the same outcome as an
                        // empty file.
                        this.Content = new byte[0];
                        this.Status = Framework.AsyncStatus.Completed;
                    }
                }
            }
            catch (Exception ex)
            {
                Libs.Util.DebugEx.ExceptionLog.Add(Libs.Util.DebugEx.LogEntryType.Error, ex);
                this.Status = Framework.AsyncStatus.Retrying;
            }
        }

        // Services.Storage.Async.IAsyncStatusLoad
        public byte[] Content
        {
            // Reads and writes go through the base class lock, so a reader on another thread sees
            // either null or the whole array.
            get { lock (m_lock) return m_sharedContent; }
            set { lock (m_lock) m_sharedContent = value; }
        }
    }
}
