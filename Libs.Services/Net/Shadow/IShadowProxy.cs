/*
 * Sends a proxy method call for a shadowed object, with no parameters, one or two ints, or an int
 * array with a length.
 */
using Libs.Util.Container;

namespace Libs.Services.Net.Shadow
{
    public interface IShadowProxy
    {
        void Send(IShadowable obj, int methodId);
        void Send(IShadowable obj, int methodId, int param1);
        void Send(IShadowable obj, int methodId, int param1, int param2);
        void Send(IShadowable obj, int methodId, IConstArray<int> array, int length);
    }
}
