// Stand-in for Microsoft.Xna.Framework.Net.AvailableNetworkSession and
// AvailableNetworkSessionCollection (XNA 3.1): what NetworkSession.BeginFind found among the
// sessions hosted in this process, ready for NetworkSession.BeginJoin.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    /// <summary>
    /// A session found by BeginFind. Joining it joins the local gamers that searched for it.
    /// </summary>
    public sealed class AvailableNetworkSession
    {
        readonly NetworkSession m_hostSession;
        readonly List<SignedInGamer> m_localGamers;
        readonly int m_openPublicGamerSlots;

        internal AvailableNetworkSession(NetworkSession hostSession, List<SignedInGamer> localGamers, int openPublicGamerSlots)
        {
            m_hostSession = hostSession;
            m_localGamers = localGamers;
            m_openPublicGamerSlots = openPublicGamerSlots;
        }

        /// <summary>
        /// The public slots that were free when the session was found.
        /// </summary>
        public int OpenPublicGamerSlots { get { return m_openPublicGamerSlots; } }

        internal NetworkSession HostSession { get { return m_hostSession; } }
        internal List<SignedInGamer> LocalGamers { get { return m_localGamers; } }
    }

    /// <summary>
    /// The sessions found by BeginFind.
    /// </summary>
    public sealed class AvailableNetworkSessionCollection : ReadOnlyCollection<AvailableNetworkSession>, IDisposable
    {
        internal AvailableNetworkSessionCollection(IList<AvailableNetworkSession> sessions)
            : base(sessions)
        {
        }

        /// <summary>
        /// Nothing is held open for a found session in this process.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
