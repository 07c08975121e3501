// Stand-in for Microsoft.Xna.Framework.Net.NetworkSessionProperties (XNA 3.1), the matchmaking
// properties of a session. The callers only pass it through to Create and Find.
namespace Microsoft.Xna.Framework.Net
{
    /// <summary>
    /// The properties a session is created or searched with.
    /// </summary>
    public class NetworkSessionProperties
    {
    }
}
