/*
 * Tags for serialized values: Invalid is 0, then class kinds, primitive types and object ids.
 */
namespace Libs.Services.Net.Shadow
{
    public enum NetSerializedDataTypes
    {
        Invalid,
        Class, DynamicClass, Object,

        Bool,
        UInt8, UInt16, UInt32, UInt64,
        SInt8, SInt16, SInt32, SInt64,
        Float, Double,

        ObjectId,
    }
}
