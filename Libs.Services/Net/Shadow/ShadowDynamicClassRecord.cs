/*
 * Record filled by IShadowableEx, holding the content class id of a dynamic class.
 */
namespace Libs.Services.Net.Shadow
{
    public struct ShadowDynamicClassRecord
    {
        public int ContentClassId;
    }
}
