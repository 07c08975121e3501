/*
 * Serialization sink that pairs with IShadowReader. It has one Write overload for bool, each 8 to
 * 64-bit signed and unsigned integer, float and double, and a Write(IShadowable) for a shadowed
 * object.
 */
using System;

namespace Libs.Services.Net.Shadow
{
    public interface IShadowWriter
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
        void Write(float value);
        void Write(double value);

        void Write(IShadowable obj);
    }
}
