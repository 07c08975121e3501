/*
 * Method ids for connection-record proxy calls: SendSYS_SetAFK is 0, SendSYS_SetInvisible is 1.
 */
namespace Libs.Services.Net.Concepts.Shared
{
    public enum ConnectionRecordProxyMethodId
    {
        SendSYS_SetAFK,

        SendSYS_SetInvisible
    }
}
