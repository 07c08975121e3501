/*
 * Server-side receiver of proxy calls: each overload runs methodId on a target object for
 * connection connId. Its parameter forms match the IShadowProxy.Send overloads: none, one int, two
 * ints, or an array with a length.
 */
using Libs.Util.Container;

namespace Libs.Services.Net.Shadow
{
    public interface IShadowProxyServerObject
    {
        void CallMethod(byte connId, IShadowable targetObj, int methodId);
        void CallMethod(byte connId, IShadowable targetObj, int methodId, int param1);
        void CallMethod(byte connId, IShadowable targetObj, int methodId, int param1, int param2);
        void CallMethod(byte connId, IShadowable targetObj, int methodId, IConstArray<int> array, int length);
    }
}
