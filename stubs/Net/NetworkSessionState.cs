// Part of the in-process replacement for Microsoft.Xna.Framework.Net (XNA 3.1).
namespace Microsoft.Xna.Framework.Net
{
    /// <summary>
    /// Where a session is: in its lobby, playing, or over.
    /// </summary>
    public enum NetworkSessionState
    {
        Lobby,
        Playing,
        Ended,
    }
}
