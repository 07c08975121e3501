/*
 * Disconnect reasons that name whether the server or the client version is too old.
 */
namespace Libs.Services.Net.Shadow
{
    public enum NetDisconnectReason
    {
        OldServerVersion, OldClientVersion
    }
}
