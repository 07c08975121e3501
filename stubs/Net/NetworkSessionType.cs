// Part of the in-process replacement for Microsoft.Xna.Framework.Net (XNA 3.1).
namespace Microsoft.Xna.Framework.Net
{
    /// <summary>
    /// The kind of a network session.
    /// </summary>
    public enum NetworkSessionType
    {
        Local,
        SystemLink,
        PlayerMatch,
        Ranked,
    }
}
