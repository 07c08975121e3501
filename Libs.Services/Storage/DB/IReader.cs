/*
 * Reads stored values into out parameters: bool, each signed and unsigned integer from 8 to 64
 * bits, and string. Unlike IShadowReader, it has no float or double overloads.
 */
using System;

namespace Libs.Services.Storage.DB
{
	public interface IReader
	{
        void Read(out bool rValue);
        void Read(out byte rValue);
        void Read(out UInt16 rValue);
        void Read(out UInt32 rValue);
        void Read(out UInt64 rValue);
        void Read(out sbyte rValue);
        void Read(out Int16 rValue);
        void Read(out Int32 rValue);
        void Read(out Int64 rValue);

        void Read(out string rValue);
    }
}
