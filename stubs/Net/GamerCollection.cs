// Stand-in for Microsoft.Xna.Framework.Net.GamerCollection<T> (XNA 3.1): a read-only view of
// a session's gamer list that follows the list as gamers join and leave.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    public sealed class GamerCollection<T> : ReadOnlyCollection<T> where T : Gamer
    {
        internal GamerCollection(IList<T> gamers)
            : base(gamers)
        {
        }
    }
}
