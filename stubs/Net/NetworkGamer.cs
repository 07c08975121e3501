// Stand-in for Microsoft.Xna.Framework.Net.NetworkGamer, LocalNetworkGamer and NetworkMachine
// (XNA 3.1), inside one process. Every machine (NetworkSession) has its own NetworkGamer for each
// gamer of the session; the gamer's own machine has it as a LocalNetworkGamer, which holds what
// all machines share (Id, IsReady) and the gamer's queue of received packets.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    /// <summary>
    /// A gamer of a session as one machine sees it.
    /// </summary>
    public class NetworkGamer : Gamer
    {
        readonly NetworkSession m_session;
        readonly LocalNetworkGamer m_owner;

        internal NetworkGamer(NetworkSession session, LocalNetworkGamer owner)
        {
            m_session = session;
            m_owner = owner ?? (LocalNetworkGamer)this;
            if (owner != null) Gamertag = owner.Gamertag;
        }

        /// <summary>
        /// The machine (session view) this object belongs to.
        /// </summary>
        internal NetworkSession Session { get { return m_session; } }

        /// <summary>
        /// The same gamer as its own machine sees it.
        /// </summary>
        internal LocalNetworkGamer Owner { get { return m_owner; } }

        /// <summary>
        /// The gamer's number, unique in the session.
        /// </summary>
        public byte Id { get { return m_owner.m_id; } }

        /// <summary>
        /// True for the gamer hosting the session.
        /// </summary>
        public bool IsHost { get { return m_owner == m_session.HostGamer; } }

        /// <summary>
        /// True when the gamer plays on the machine that owns this object.
        /// </summary>
        public bool IsLocal { get { return m_owner == this; } }

        /// <summary>
        /// Whether the gamer is ready to leave the lobby; seen alike by all machines.
        /// </summary>
        public bool IsReady
        {
            get { return m_owner.m_bIsReady; }
            set { m_owner.m_bIsReady = value; }
        }

        // There is no voice chat.
        public bool IsTalking { get { return false; } }
        public bool HasVoice { get { return false; } }
        public bool IsMutedByLocalUser { get { return false; } }

        /// <summary>
        /// The machine the gamer plays on.
        /// </summary>
        public NetworkMachine Machine { get { return m_owner.m_session.Machine; } }
    }

    /// <summary>
    /// A gamer playing on this machine: sends and receives the packets.
    /// </summary>
    public sealed class LocalNetworkGamer : NetworkGamer
    {
        struct Packet
        {
            public byte[] Data;
            public NetworkGamer Sender;
        }

        readonly SignedInGamer m_signedInGamer;
        readonly Queue<Packet> m_packets = new Queue<Packet>();
        internal readonly byte m_id;
        internal bool m_bIsReady;

        internal LocalNetworkGamer(NetworkSession session, SignedInGamer signedInGamer, byte id)
            : base(session, null)
        {
            m_signedInGamer = signedInGamer;
            m_id = id;
            Gamertag = signedInGamer.Gamertag;
        }

        /// <summary>
        /// The profile playing as this gamer.
        /// </summary>
        public SignedInGamer SignedInGamer { get { return m_signedInGamer; } }

        /// <summary>
        /// True while a received packet waits.
        /// </summary>
        public bool IsDataAvailable { get { return m_packets.Count > 0; } }

        /// <summary>
        /// Takes the oldest received packet into data and returns its length (0 when none waits).
        /// </summary>
        public int ReceiveData(byte[] data, out NetworkGamer sender)
        {
            if (m_packets.Count == 0)
            {
                sender = null;
                return 0;
            }

            Packet packet = m_packets.Peek();
            Array.Copy(packet.Data, data, packet.Data.Length);
            m_packets.Dequeue();

            sender = packet.Sender;
            return packet.Data.Length;
        }

        /// <summary>
        /// Sends a packet to every gamer of the session, this one and the other local gamers included.
        /// </summary>
        public void SendData(byte[] data, int offset, int count, SendDataOptions options)
        {
            foreach (LocalNetworkGamer gamer in Session.Gamers)
            {
                gamer.Deliver(data, offset, count, this);
            }
        }

        /// <summary>
        /// Sends a packet to one gamer.
        /// </summary>
        public void SendData(byte[] data, int offset, int count, SendDataOptions options, NetworkGamer recipient)
        {
            recipient.Owner.Deliver(data, offset, count, this);
        }

        /// <summary>
        /// Queues a copy of the packet here, when both gamers are still in the session.
        /// </summary>
        void Deliver(byte[] data, int offset, int count, LocalNetworkGamer sender)
        {
            List<LocalNetworkGamer> gamers = Session.Gamers;

            if (gamers.Contains(this) && gamers.Contains(sender))
            {
                Packet packet;
                packet.Data = new byte[count];
                packet.Sender = Session.FindGamerById(sender.m_id);
                Array.Copy(data, offset, packet.Data, 0, count);
                m_packets.Enqueue(packet);
            }
        }
    }

    /// <summary>
    /// A machine taking part in a session, with its local gamers.
    /// </summary>
    public sealed class NetworkMachine
    {
        readonly NetworkSession m_session;

        internal NetworkMachine(NetworkSession session)
        {
            m_session = session;
        }

        /// <summary>
        /// Puts the machine and its gamers out of the session; its session ends.
        /// </summary>
        public void RemoveFromSession()
        {
            m_session.Remove();
        }
    }
}
