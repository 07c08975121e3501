/*
 * Adapts a FixedSerializedArray to the IWriter and IReader interfaces by forwarding each typed
 * Write and Read straight to the matching call on the wrapped array. The wrapper holds no data of
 * its own. The array can be swapped through Array, so one wrapper can be pointed at different
 * buffers between uses.
 */
using System;
using BeltaRo.Container;

namespace Libs.Services.Storage.DB
{
    /// <summary>
    /// Class: ArrayWrapper
    /// To help retain compatibility to the write-able area
    /// </summary>
    internal sealed class ArrayWrapper : IWriter, IReader
    {
        /// <summary>
        /// This is null until the constructor or Array sets it, and every Write and Read needs it
        /// set first.
        /// </summary>
        private FixedSerializedArray m_array;

        /// <summary>
        /// Leaves the array unset, so Array must be assigned before any read or write.
        /// </summary>
        public ArrayWrapper()
        {
        }

        public ArrayWrapper(FixedSerializedArray array)
        {
            this.Array = array;
        }

        public FixedSerializedArray Array
        {
            set
            {
                m_array = value;
            }

            get
            {
                return m_array;
            }
        }

        // IWriter
        public void Write(bool value)
        {
            m_array.Write(value);
        }

        public void Write(byte value)
        {
            m_array.Write(value);
        }

        public void Write(System.UInt16 value)
        {
            m_array.Write(value);
        }

        public void Write(System.UInt32 value)
        {
            m_array.Write(value);
        }

        public void Write(System.UInt64 value)
        {
            m_array.Write(value);
        }

        public void Write(sbyte value)
        {
            m_array.Write(value);
        }

        public void Write(Int16 value)
        {
            m_array.Write(value);
        }

        public void Write(Int32 value)
        {
            m_array.Write(value);
        }

        public void Write(Int64 value)
        {
            m_array.Write(value);
        }

        public void Write(String value)
        {
            m_array.Write(value);
        }

        // IReader
        public void Read(out bool rValue)
        {
            // Each Read mirrors the matching Write, so values must be read back in the same order
            // and with the same types they were written.
            rValue = m_array.ReadBoolean();
        }

        public void Read(out byte rValue)
        {
            rValue = m_array.ReadByte();
        }

        public void Read(out System.UInt16 rValue)
        {
            rValue = m_array.ReadUInt16();
        }

        public void Read(out System.UInt32 rValue)
        {
            rValue = m_array.ReadUInt32();
        }

        public void Read(out System.UInt64 rValue)
        {
            rValue = m_array.ReadUInt64();
        }

        public void Read(out sbyte rValue)
        {
            rValue = m_array.ReadSByte();
        }

        public void Read(out Int16 rValue)
        {
            rValue = m_array.ReadInt16();
        }

        public void Read(out Int32 rValue)
        {
            rValue = m_array.ReadInt32();
        }

        public void Read(out Int64 rValue)
        {
            rValue = m_array.ReadInt64();
        }

        public void Read(out String rValue)
        {
            rValue = m_array.ReadString();
        }
    }
}
