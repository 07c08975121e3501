/*
 * Resolves the server-side proxy object that handles calls for a class id.
 */
namespace Libs.Services.Net.Shadow
{
    public interface IShadowProxyRegistry
    {
        IShadowProxyServerObject GetProxyClassObject(int classId);
    }
}
