/*
 * Pairs a shadowable instance with the numeric class id it is registered under.
 */
using System;

namespace Libs.Services.Net.Shadow
{
    // serialization
    public struct ShadowRegistryEntry
    {
        public IShadowable Object;
        public int ClassId;

        public ShadowRegistryEntry(IShadowable obj, int classId)
        {
            Object = obj;
            ClassId = classId;
        }

    }
}
