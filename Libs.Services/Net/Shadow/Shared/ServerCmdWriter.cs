/*
 * Appends server commands to the buffer started by Begin; each command is an int code followed by
 * its payload, so several commands can queue in one message.
 */
namespace Libs.Services.Net.Shadow.Shared
{
    using BeltaRo.Container;

    internal class ServerCmdWriter : CmdWriter
    {
        public ServerCmdWriter()
        {
        }

        public void SendWelcome(int playerIdx)
        {
            this.m_array.Write(0x40000001);
            this.m_array.Write(playerIdx);
        }

        public void SendDisconnect()
        {
            this.m_array.Write(0x40000000);
        }

        public void SendDisconnectEx(NetDisconnectReason reason)
        {
            this.m_array.Write(0x40000002);
            this.m_array.Write((int) reason);
        }

        public void RequestStaticClassDef()
        {
            this.m_array.Write((int) 0x400003e8);
        }

        /// <summary>
        /// Writes the code, idx and length, then the slice of classDef that starts at idx and has
        /// that length.
        /// </summary>
        public void SendClassDef(byte[] classDef, int idx, int length)
        {
            this.m_array.Write((int) 0x400003e9);
            this.m_array.Write(idx);
            this.m_array.Write(length);
            this.m_array.Write(classDef, idx, length);
        }

        /// <summary>
        /// Only the slice starting at offset with the given length is copied; the length is written
        /// before it, but the offset is not.
        /// </summary>
        public void SendNewObject(FixedSerializedArray obj, int offset, int length)
        {
            this.m_array.Write((int) 0x400007d0);
            this.m_array.Write(length);
            this.m_array.Write(obj.AsBytes, offset, length);
        }

        public void SendUpdatedObject(FixedSerializedArray obj, int offset, int length)
        {
            this.m_array.Write((int) 0x400007d1);
            this.m_array.Write(length);
            this.m_array.Write(obj.AsBytes, offset, length);
        }

        public void SendRemoveObject(int objectId)
        {
            this.m_array.Write((int) 0x400007d2);
            this.m_array.Write(objectId);
        }

        /// <summary>
        /// Copies the proxy's content after its header by moving Position to the header size and
        /// restoring it afterwards, so the proxy's own cursor is unchanged; for example, Length 40
        /// with a header of 8 appends 32. No command code is written, and a proxy without content
        /// adds nothing.
        /// </summary>
        public void SendSpecial(ShadowProxy shadowProxy)
        {
            if (shadowProxy.HasContent)
            {
                FixedSerializedArray sYS_Content = shadowProxy.SYS_Content;
                int sYS_HeaderSize = shadowProxy.SYS_HeaderSize;
                int position = sYS_Content.Position;
                sYS_Content.Position = sYS_HeaderSize;
                this.m_array.Write(sYS_Content, sYS_Content.Length - sYS_HeaderSize);
                sYS_Content.Position = position;
            }
        }
    }
}
