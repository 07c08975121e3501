/*
 * Writes stored values that pair with IReader: bool, each signed and unsigned integer from 8 to 64
 * bits, and string.
 */
using System;

namespace Libs.Services.Storage.DB
{
	public interface IWriter
	{
        void Write(bool value);
        void Write(byte value);
        void Write(UInt16 value);
        void Write(UInt32 value);
        void Write(UInt64 value);
        void Write(sbyte value);
        void Write(Int16 value);
        void Write(Int32 value);
        void Write(Int64 value);

        void Write(string value);
    }
}
