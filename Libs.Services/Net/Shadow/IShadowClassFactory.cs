/*
 * Creates a shadowable bound to a proxy, from a class id or, for arrays, from an element class id.
 */
namespace Libs.Services.Net.Shadow
{
    public interface IShadowClassFactory
    {
        IShadowable NewInstance(IShadowProxy proxy, int classId);
        IShadowable NewArrayInstance(IShadowProxy proxy, int contentClassId);

        int ConnClassId { get; }
    }
}
