/*
 * Server-side events on a shadowed object, sent with zero, one or two int parameters.
 */
namespace Libs.Services.Net.Shadow.Server
{
    public interface IShadowEventSystem
    {
        void SendEvent(IShadowable obj, int eventId);
        void SendEvent(IShadowable obj, int eventId, int param1);
        void SendEvent(IShadowable obj, int eventId, int param1, int param2);
    }
}
