/*
 * Appends client-to-server commands to the inherited m_array, each as a command code followed by
 * its payload.
 */
namespace Libs.Services.Net.Shadow.Shared
{
    /// <summary>
    /// Class: ClientCmdWriter
    /// {Client->Server} Command Pattern
    /// </summary>
    class ClientCmdWriter : CmdWriter
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ClientCmdWriter()
        {
        }

        public void SendHello(int modelVersion)
        {
            m_array.Write(0x20000FA0);
            m_array.Write(2);
            m_array.Write(modelVersion);
        }

        /// <summary>
        /// The byte count is written before the bytes, so only the first length bytes of classDef
        /// are sent.
        /// </summary>
        public void SendStaticClassDef(byte[] classDef, int length)
        {            
            m_array.Write(0x20000FA1);
            m_array.Write(length);
            m_array.Write(classDef, 0, length);
        }
    }
}
