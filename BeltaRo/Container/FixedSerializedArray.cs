using System;
using System.Text;
using System.IO;

namespace BeltaRo.Container
{
    public class FixedSerializedArray
    {
        private byte[] m_content;
        private int m_length;
        private int m_position;

        public int Length
        {
            get { return m_length; }
        }

        public int Capacity
        {
            get { return m_content.Length; }
        }

        public int Position
        {
            get { return m_position; }
            set { m_position = value; }
        }

        public byte[] AsBytes
        {
            get { return m_content; }
        }

        /// <summary>
        /// Creates an internal fixed size buffer for serialization write and reading.
        /// </summary>
        /// <param name="capacity">The fixed size buffer capacity</param>
        public FixedSerializedArray(int capacity)
        {
            m_content = new byte[capacity];
        }

        /// <summary>
        /// Sets the current amount of bytes written to the buffer
        /// </summary>
        /// <param name="length"></param>
        public void SetLength(int length)
        {
            m_length = (length <= m_content.Length) ? length : m_content.Length;
        }

        public bool CanRead(int numBytes)
        {
            return ((m_length - m_position) >= numBytes);
        }

        /// <summary>
        /// Clears the buffer
        /// </summary>
        public void Clear()
        {
            m_length = 0;
            m_position = 0;
        }

        /// <summary>
        /// Copies the data of the given read and write buffer into the current one.
        /// </summary>
        /// <param name="obj">The instance to copy the writable data from.</param>
        /// <returns>The amount of different bytes</returns>
        public int Copy(FixedSerializedArray obj)
        {
            int dst_len = Math.Min(obj.m_content.Length, m_content.Length);
            int diffCount = 0;
            if (true)
            {
                for (int i = 0; i < dst_len; ++i)
                {
                    diffCount += (m_content[i] == obj.m_content[i]) ? 0 : 1;
                    m_content[i] = obj.m_content[i];
                }
            }
            SetLength(obj.m_length);
            return diffCount;
        }

        #region WRITE

        public void Write(bool value)
        {
            m_content[m_position] = value ? (byte)0x01 : (byte)0x0;
            ++m_position;
            if (m_position > m_length)
                m_length = m_position;
        }

        public void Write(byte value)
        {
            m_content[m_position] = value;
            ++m_position;
            if (m_position > m_length)
                m_length = m_position;
        }
        public void Write(int idx, byte value)
        {
            m_content[idx] = value;
            ++idx;
            if (idx > m_length)
                m_length = idx;
        }

        /// <summary>
        /// Writes 2 bytes
        /// </summary>
        /// <param name="value"></param>
        public void Write(UInt16 value)
        {
            m_content[m_position] = (byte)(value & 0xff);
            m_content[m_position + 1] = (byte)((value >> 8) & 0xff);
            m_position += 2;
            if (m_position > m_length)
                m_length = m_position;
        }

        /// <summary>
        /// Writes 4 bytes
        /// </summary>
        /// <param name="value"></param>
        public void Write(UInt32 value)
        {
            m_content[m_position] = (byte)(value & 0xff);
            m_content[m_position + 1] = (byte)((value >> 8) & 0xff);
            m_content[m_position + 2] = (byte)((value >> 16) & 0xff);
            m_content[m_position + 3] = (byte)((value >> 24) & 0xff);
            m_position += 4;
            if (m_position > m_length)
                m_length = m_position;
        }

        /// <summary>
        /// Writes 8 bytes
        /// </summary>
        /// <param name="value"></param>
        public void Write(UInt64 value)
        {
            m_content[m_position] = (byte)(value & 0xff);
            m_content[m_position + 1] = (byte)((value >> 8) & 0xff);
            m_content[m_position + 2] = (byte)((value >> 16) & 0xff);
            m_content[m_position + 3] = (byte)((value >> 24) & 0xff);
            m_content[m_position + 4] = (byte)((value >> 32) & 0xff);
            m_content[m_position + 5] = (byte)((value >> 40) & 0xff);
            m_content[m_position + 6] = (byte)((value >> 48) & 0xff);
            m_content[m_position + 7] = (byte)((value >> 56) & 0xff);
            m_position += 8;
            if (m_position > m_length)
                m_length = m_position;
        }

        /// <summary>
        /// Writes 1 byte
        /// </summary>
        /// <param name="value"></param>
        public void Write(SByte value)
        {
            m_content[m_position] = (byte)(value);
            ++m_position;
            if (m_position > m_length)
                m_length = m_position;
        }

        /// <summary>
        /// Writes 2 bytes
        /// </summary>
        /// <param name="value"></param>
        public void Write(Int16 value)
        {
            m_content[m_position] = (byte)(value & 0xff);
            m_content[m_position + 1] = (byte)((value >> 8) & 0xff);
            m_position += 2;
            if (m_position > m_length)
                m_length = m_position;
        }

        /// <summary>
        /// Writes 4 bytes
        /// </summary>
        /// <param name="value"></param>
        public void Write(Int32 value)
        {
            m_content[m_position] = (byte)(value & 0xff);
            m_content[m_position + 1] = (byte)((value >> 8) & 0xff);
            m_content[m_position + 2] = (byte)((value >> 16) & 0xff);
            m_content[m_position + 3] = (byte)((value >> 24) & 0xff);
            m_position += 4;
            if (m_position > m_length)
                m_length = m_position;
        }

        /// <summary>
        /// Writes 8 bytes
        /// </summary>
        /// <param name="value"></param>
        public void Write(Int64 value)
        {
            m_content[m_position] = (byte)(value & 0xff);
            m_content[m_position + 1] = (byte)((value >> 8) & 0xff);
            m_content[m_position + 2] = (byte)((value >> 16) & 0xff);
            m_content[m_position + 3] = (byte)((value >> 24) & 0xff);
            m_content[m_position + 4] = (byte)((value >> 32) & 0xff);
            m_content[m_position + 5] = (byte)((value >> 40) & 0xff);
            m_content[m_position + 6] = (byte)((value >> 48) & 0xff);
            m_content[m_position + 7] = (byte)((value >> 56) & 0xff);
            m_position += 8;
            if (m_position > m_length)
                m_length = m_position;
        }

        public void Write(Single value)
        {
            Write(BitConverter.SingleToInt32Bits(value));
        }

        public void Write(double value)
        {
            Write(BitConverter.DoubleToInt64Bits(value));
        }

        public void Write(string value)
        {
            if (value != null)
            {
                byte[] byteArr = Encoding.UTF8.GetBytes(value);
                Write((int)(byteArr.Length));
                Write(byteArr, 0, byteArr.Length);
            }
            else
            {
                Write((int)(-1));
            }
        }

        /// <summary>
        /// Writes a given byte array into the internal buffer
        /// </summary>
        /// <param name="data">Byte array</param>
        /// <param name="srcIdx">Where to start</param>
        /// <param name="length">Length of the array</param>
        public void Write(byte[] data, int srcIdx, int length)
        {
            int src_end = srcIdx + length;
            int dst_end = m_position + length;
            if (srcIdx >= 0 && length >= 0 && src_end <= data.Length && dst_end <= m_content.Length)
            {
                for (int i = 0; i < length; ++i)
                {
                    m_content[m_position] = data[srcIdx + i];
                    ++m_position;
                }
                if (m_position > m_length)
                    m_length = m_position;
            }
            else
                throw new Exception();
        }

        /// <summary>
        /// Reads the given amount of bytes from the reader into the internal data array, starting from the current position
        /// </summary>
        /// <param name="reader">Reader stream</param>
        /// <param name="length">The length of data to write</param>
        public void Write(BinaryReader reader, int length)
        {
            Write(m_position, reader, length);
            m_position += length;
        }

        /// <summary>
        /// Reads the given amount of bytes from the reader into the internal data array, starting from the given position
        /// </summary>
        /// <param name="idx">Where to start writing to in internal byte array</param>
        /// <param name="reader">Reader stream</param>
        /// <param name="length">The length of data to write</param>
        public void Write(int idx, BinaryReader reader, int length)
        {
            int end = idx + length;
            if (idx >= 0 && length >= 0 && end <= m_content.Length)
            {
                reader.Read(m_content, idx, length);
                if (end > m_length)
                    m_length = end;
            }
            else
                throw new Exception();
        }

        /// <summary>
        /// Writes from the given array instance, starting from the current position into the internal data array.
        /// This method also increases the internal position counter
        /// </summary>
        /// <param name="srcArray">The array to write from to the internal buffer</param>
        /// <param name="length">The length of the copy bytes</param>
        public void Write(FixedSerializedArray srcArray, int length)
        {
            Write(m_position, srcArray, length);
            m_position += length;
        }

        /// <summary>
        /// Writes the given array instance, starting from the given position into the internal data array
        /// </summary>
        /// <param name="idx">Where to start writing to in internal byte array</param>
        /// <param name="srcArray">The array to copy from</param>
        /// <param name="length">The length of data to copy</param>
        public void Write(int idx, FixedSerializedArray srcArray, int length)
        {
            int end = idx + length;
            if (idx >= 0 && length >= 0 && end <= m_content.Length && (srcArray.m_position + length) <= srcArray.Length)
            {
                if (true)
                {
                    byte[] pSrc = srcArray.m_content;
                    byte[] pDst = m_content;
                    int dst_idx = idx;
                    int src_idx = srcArray.m_position;
                    int src_end = src_idx + length;
                    while (src_idx < src_end)
                    {
                        pDst[dst_idx] = pSrc[src_idx];
                        ++src_idx;
                        ++dst_idx;
                    }
                }
                srcArray.m_position += length;

                if (end > m_length)
                    m_length = end;
            }
            else
                throw new Exception();
        }
        #endregion

        #region READ

        public bool ReadBoolean()
        {
            byte b = m_content[m_position];
            ++m_position;
            return (b == 0x0) ? false : true;
        }

        public bool ReadBoolean(int idx)
        {
            byte b = m_content[idx];
            return (b == 0x0) ? false : true;
        }

        public byte ReadByte()
        {
            byte retByte = m_content[m_position];
            ++m_position;
            return retByte;
        }

        public byte ReadByte(int idx)
        {
            return m_content[idx];
        }

        public UInt16 ReadUInt16()
        {
            byte byte1 = m_content[m_position];
            byte byte2 = m_content[m_position + 1];
            m_position += 2;
            return (UInt16)(byte1 | (byte2 << 8));
        }

        public UInt16 ReadUInt16(int idx)
        {
            byte byte1 = m_content[idx];
            byte byte2 = m_content[idx + 1];
            return (UInt16)(byte1 | (byte2 << 8));
        }

        public UInt32 ReadUInt32()
        {
            byte byte1 = m_content[m_position];
            byte byte2 = m_content[m_position + 1];
            byte byte3 = m_content[m_position + 2];
            byte byte4 = m_content[m_position + 3];
            m_position += 4;
            return (UInt32)(byte1 | (byte2 << 8) | (byte3 << 16) | (byte4 << 24));
        }

        public UInt32 ReadUInt32(int idx)
        {
            byte byte1 = m_content[idx];
            byte byte2 = m_content[idx + 1];
            byte byte3 = m_content[idx + 2];
            byte byte4 = m_content[idx + 3];
            return (UInt32)(byte1 | (byte2 << 8) | (byte3 << 16) | (byte4 << 24));
        }

        public UInt64 ReadUInt64()
        {
            UInt64 byte1 = m_content[m_position];
            UInt64 byte2 = m_content[m_position + 1];
            UInt64 byte3 = m_content[m_position + 2];
            UInt64 byte4 = m_content[m_position + 3];
            UInt64 byte5 = m_content[m_position + 4];
            UInt64 byte6 = m_content[m_position + 5];
            UInt64 byte7 = m_content[m_position + 6];
            UInt64 byte8 = m_content[m_position + 7];
            m_position += 8;
            return byte1 | (byte2 << 8) | (byte3 << 16) | (byte4 << 24) | (byte5 << 32) | (byte6 << 40) | (byte7 << 48) | (byte8 << 56);
        }

        public UInt64 ReadUInt64(int idx)
        {
            UInt64 byte1 = m_content[idx];
            UInt64 byte2 = m_content[idx + 1];
            UInt64 byte3 = m_content[idx + 2];
            UInt64 byte4 = m_content[idx + 3];
            UInt64 byte5 = m_content[idx + 4];
            UInt64 byte6 = m_content[idx + 5];
            UInt64 byte7 = m_content[idx + 6];
            UInt64 byte8 = m_content[idx + 7];
            return byte1 | (byte2 << 8) | (byte3 << 16) | (byte4 << 24) | (byte5 << 32) | (byte6 << 40) | (byte7 << 48) | (byte8 << 56);
        }

        public SByte ReadSByte()
        {
            byte retByte = m_content[m_position];
            ++m_position;
            return (SByte)(retByte);
        }

        public SByte ReadSByte(int idx)
        {
            byte retByte = m_content[idx];
            return (SByte)(retByte);
        }

        public Int16 ReadInt16()
        {
            byte byte1 = m_content[m_position];
            byte byte2 = m_content[m_position + 1];
            m_position += 2;
            return (Int16)(byte1 | (byte2 << 8));
        }

        public Int16 ReadInt16(int idx)
        {
            byte byte1 = m_content[idx];
            byte byte2 = m_content[idx + 1];
            return (Int16)(byte1 | (byte2 << 8));
        }

        public Int32 ReadInt32()
        {
            byte byte1 = m_content[m_position];
            byte byte2 = m_content[m_position + 1];
            byte byte3 = m_content[m_position + 2];
            byte byte4 = m_content[m_position + 3];
            m_position += 4;
            return (Int32)(byte1 | (byte2 << 8) | (byte3 << 16) | (byte4 << 24));
        }

        public Int32 ReadInt32(int idx)
        {
            byte byte1 = m_content[idx];
            byte byte2 = m_content[idx + 1];
            byte byte3 = m_content[idx + 2];
            byte byte4 = m_content[idx + 3];
            return (Int32)(byte1 | (byte2 << 8) | (byte3 << 16) | (byte4 << 24));
        }

        public Int64 ReadInt64()
        {
            Int64 byte1 = m_content[m_position];
            Int64 byte2 = m_content[m_position + 1];
            Int64 byte3 = m_content[m_position + 2];
            Int64 byte4 = m_content[m_position + 3];
            Int64 byte5 = m_content[m_position + 4];
            Int64 byte6 = m_content[m_position + 5];
            Int64 byte7 = m_content[m_position + 6];
            Int64 byte8 = m_content[m_position + 7];
            m_position += 8;
            return byte1 | (byte2 << 8) | (byte3 << 16) | (byte4 << 24) | (byte5 << 32) | (byte6 << 40) | (byte7 << 48) | (byte8 << 56);
        }

        public Int64 ReadInt64(int idx)
        {
            Int64 byte1 = m_content[idx];
            Int64 byte2 = m_content[idx + 1];
            Int64 byte3 = m_content[idx + 2];
            Int64 byte4 = m_content[idx + 3];
            Int64 byte5 = m_content[idx + 4];
            Int64 byte6 = m_content[idx + 5];
            Int64 byte7 = m_content[idx + 6];
            Int64 byte8 = m_content[idx + 7];
            return byte1 | (byte2 << 8) | (byte3 << 16) | (byte4 << 24) | (byte5 << 32) | (byte6 << 40) | (byte7 << 48) | (byte8 << 56);
        }

        public Single ReadSingle()
        {
            return BitConverter.Int32BitsToSingle(ReadInt32());
        }

        public Single ReadSingle(int idx)
        {
            return BitConverter.Int32BitsToSingle(ReadInt32(idx));
        }

        public double ReadDouble()
        {
            return BitConverter.Int64BitsToDouble(ReadInt64());
        }

        public double ReadDouble(int idx)
        {
            return BitConverter.Int64BitsToDouble(ReadInt64(idx));
        }

        public string ReadString()
        {
            string retStr = null;
            int stringLen = ReadInt32();
            if (stringLen >= 0)
            {
                retStr = Encoding.UTF8.GetString(m_content, m_position, stringLen);
                m_position += stringLen;
            }
            return retStr;
        }

        public string ReadString(int idx)
        {
            string retStr = null;
            Int32 stringLen = ReadInt32(idx);
            if (stringLen >= 0)
            {
                retStr = Encoding.UTF8.GetString(m_content, (idx + 4), stringLen);
            }
            return retStr;
        }

        /// <summary>
        /// Compares a section of this array with the given src array
        /// </summary>
        /// <param name="dstOffset">The start of this array to compare</param>
        /// <param name="src">The src array to compare with</param>
        /// <param name="srcOffset">The start of the src array to compare</param>
        /// <param name="length">How many bytes to compare</param>
        /// <returns>True if arrays are equal, otherwise false</returns>
        public bool IsEqual(int dstOffset, FixedSerializedArray src, int srcOffset, int length)
        {
            bool ret = false;
            if ((dstOffset + length) <= m_length && (srcOffset + length) <= src.m_length)
            {
                for (int i = 0; i < length; ++i)
                {
                    if (m_content[dstOffset + i] != src.m_content[srcOffset + i])
                        return false;
                }
                ret = true;
            }
            return ret;
        }

        /// <summary>
        /// Compares a section of this array with the given src array
        /// </summary>
        /// <param name="dstOffset">The start of this array to compare</param>
        /// <param name="src">The src array to compare with</param>
        /// <param name="srcOffset">The start of the src array to compare</param>
        /// <param name="length">How many bytes to compare</param>
        /// <returns>True if arrays are equal, otherwise false</returns>
        public bool IsEqual(int dstOffset, byte[] src, int srcOffset, int length)
        {
            bool ret = false;
            if ((dstOffset + length) <= m_length && (srcOffset + length) <= src.Length)
            {
                for (int i = 0; i < length; ++i)
                {
                    if (m_content[dstOffset + i] != src[srcOffset + i])
                        return false;
                }
                ret = true;
            }
            return ret;
        }

        #endregion

        /// <summary>
        /// Appends the given amount of bytes to the buffer, returning the start postion of the concatenated ByteArray.
        /// </summary>
        /// <param name="srcArray">Source array to copy from</param>
        /// <param name="length">Length of bytes to copy</param>
        /// <returns></returns>
        public int Add(FixedSerializedArray srcArray, int length)
        {
            int startPos = m_length;
            this.Write(m_length, srcArray, length);
            return startPos;
        }

        /// <summary>
        /// Appends the given byte to the buffer, returning the postion of the concatenated byte.
        /// </summary>
        /// <param name="value">The byte value</param>
        /// <returns></returns>
        public int Add(byte value)
        {
            this.Write(m_length, value);
            return (m_length - 1);
        }
    }
}
