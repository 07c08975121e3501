// Part of the in-process replacement for Microsoft.Xna.Framework.Net (XNA 3.1).
using System;

namespace Microsoft.Xna.Framework.Net
{
    /// <summary>
    /// How a packet is to be delivered. The in-memory queues deliver every packet, in order,
    /// whichever options are given.
    /// </summary>
    [Flags]
    public enum SendDataOptions
    {
        None = 0,
        Reliable = 1,
        InOrder = 2,
    }
}
