/*
 * Queues incoming packets in arrival order, holding up to MAX_PACKETS records that share one byte
 * buffer of MAX_STREAM_SIZE (102400) bytes. Packet bytes are stored back to back, so the oldest
 * packet always starts at offset 0. Reading it copies those bytes into a reader or array, then
 * shifts the remaining bytes and records down.
 */
namespace Libs.Services.Net.Adapter.All
{
    using Microsoft.Xna.Framework.Net;
    using BeltaRo.Container;

    public class VirtualPacketStream
    {
        private struct PacketRecord
        {
            public int Offset;
            public int Length;
            public IVirtualGamer Sender;
        }

        private const int MAX_STREAM_SIZE = 4096 * 25;
        private const int MAX_PACKETS = 32;

        private byte[] m_stream = new byte[MAX_STREAM_SIZE];
        private PacketRecord[] m_packets = new PacketRecord[MAX_PACKETS];
        private int m_endOffset = 0;
        private int m_numPackets = 0;

        public bool IsDataAvailable
        {
            get { return m_numPackets > 0; }
        }

        public void AddPacket(byte[] packet, int length, IVirtualGamer sender)
        {
            if (packet == null || length < 0 || length > packet.Length)
            {
                return;
            }

            // Invalid packets and packets that would not fit are dropped silently, with no signal
            // to the caller.
            if (m_numPackets >= MAX_PACKETS || length > MAX_STREAM_SIZE - m_endOffset)
            {
                return;
            }

            m_packets[m_numPackets].Offset = m_endOffset;
            m_packets[m_numPackets].Length = length;
            m_packets[m_numPackets].Sender = sender;

            for (int i = 0; i < length; i++)
            {
                m_stream[m_endOffset + i] = packet[i];
            }

            m_endOffset += length;
            ++m_numPackets;
        }

        /// <summary>
        /// Expects at least one queued packet; callers check IsDataAvailable first.
        /// </summary>
        public void GetPacket(PacketReader reader, out IVirtualGamer rSender)
        {
            rSender = m_packets[0].Sender;

            int length = m_packets[0].Length;

            // The reader's stream is emptied before writing, so reading from position 0 yields
            // only this packet's bytes.
            reader.BaseStream.SetLength(0);
            reader.Position = 0;
            reader.BaseStream.Write(m_stream, 0, length);
            reader.Position = 0;

            RemovePacket();
        }

        public void GetPacket(FixedSerializedArray array, out IVirtualGamer rSender)
        {
            rSender = m_packets[0].Sender;

            int length = m_packets[0].Length;

            array.Clear();
            array.Write(m_stream, 0, length);
            array.Position = 0;

            RemovePacket();
        }

        private void RemovePacket()
        {
            int length = m_packets[0].Length;

            // Down shift offsets
            int i;
            // Example: packets of 10 and 20 bytes sit at offsets 0 and 10 with m_endOffset 30;
            // removing the first leaves m_endOffset 20, moves bytes 10..29 to 0..19 and gives the
            // remaining record offset 0.
            m_endOffset -= length;
            for (i = 0; i < m_endOffset; i++)
            {
                m_stream[i] = m_stream[i + length];
            }
            --m_numPackets;
            for (i = 0; i < m_numPackets; i++)
            {
                m_packets[i] = m_packets[i + 1];
                m_packets[i].Offset -= length;
            }
        }
    }
}
