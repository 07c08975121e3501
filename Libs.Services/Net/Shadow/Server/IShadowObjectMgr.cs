/*
 * Looks up the shadow tag assigned to a shadowed object.
 */
namespace Libs.Services.Net.Shadow.Server
{
    internal interface IShadowObjectMgr
    {
        ShadowTag GetShadowTag(IShadowable obj);
    }
}
