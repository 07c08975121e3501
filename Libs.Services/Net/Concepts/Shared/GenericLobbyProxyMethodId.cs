/*
 * Method ids for lobby proxy calls: SelectSeat is 0, KickPlayer is 1.
 */
namespace Libs.Services.Net.Concepts.Shared
{
    public enum GenericLobbyProxyMethodId
    {
        SelectSeat,
        KickPlayer
    }
}
