// Stand-in for Microsoft.Xna.Framework.Net.PacketReader (XNA 3.1): a BinaryReader over a memory
// stream that a packet is copied into.
using System.IO;

namespace Microsoft.Xna.Framework.Net
{
    /// <summary>
    /// Reads a received packet.
    /// </summary>
    public class PacketReader : BinaryReader
    {
        public PacketReader()
            : base(new MemoryStream())
        {
        }

        /// <summary>
        /// The read position in the packet.
        /// </summary>
        public int Position
        {
            get { return (int)BaseStream.Position; }
            set { BaseStream.Position = value; }
        }
    }
}
