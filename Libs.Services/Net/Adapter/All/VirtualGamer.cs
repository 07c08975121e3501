using Microsoft.Xna.Framework.Net;
using BeltaRo.Container;

namespace Libs.Services.Net.Adapter.All
{
    /// <summary>
    /// VirtualGamer class - Gamer needed for a implentation of NetworkGamer.
    /// </summary>
    public class VirtualGamer : IVirtualGamer, IVirtualConnectionEx
    {
        #region Variables
        private VirtualConnectionServer m_connServer;
        private byte m_connId;
        private byte m_hostConnId;
        private bool m_bIsHost;
        private bool m_bIsReady;   // no use
        private VirtualSessionState m_sessionState;
        private NetworkSessionType m_sessionType;
        private string m_strGamerName;

        // public so that file stream is accessible
        public VirtualPacketStream m_packetStream = new VirtualPacketStream();
        #endregion

        #region Constructor
        /// <summary>
        /// Every gamer starts in the Lobby state of a PlayerMatch session; the name is built from
        /// the connection id, so connId 3 gives "Sim3".
        /// </summary>
        public VirtualGamer(VirtualConnectionServer connServer, byte connId, byte hostConnId, bool bIsHost)
        {
            m_connServer = connServer;
            m_connId = connId;
            m_hostConnId = hostConnId;
            m_bIsHost = bIsHost;

            m_sessionState = VirtualSessionState.Lobby;
            m_sessionType = NetworkSessionType.PlayerMatch;
            m_strGamerName = "Sim" + connId;
        }
        #endregion

        #region IVirtualGamerEx Members

        public VirtualSessionState SessionState
        {
            get
            {
                return m_sessionState;
            }
            set
            {
                m_sessionState = value;
            }
        }

        public NetworkSessionType SessionType
        {
            get
            {
                return m_sessionType;
            }
            set
            {
                m_sessionType = value;
            }
        }
        #endregion

        #region IVirtualGamer Members

        /// <summary>
        /// Both IsConnected and IsLocal are fixed at true for every instance.
        /// </summary>
        public bool IsConnected { get { return true; } }

        public void SendData(FixedSerializedArray packetContent, VirtualSendDataOptions options)
        {
            this.m_connServer.SYS_SendPacket(packetContent, options, this);
            // Clearing after the hand-off means the caller gets back an empty array and must
            // refill it before the next send.
            packetContent.Clear();
        }

        public void SendData(FixedSerializedArray packetContent, VirtualSendDataOptions options, byte targetConnId)
        {
            this.m_connServer.SYS_SendPacket(packetContent, options, targetConnId, this);
            packetContent.Clear();
        }

        /// <summary>
        /// Unlike SendData, the array keeps its content after the call.
        /// </summary>
        public void SendDataEx(FixedSerializedArray packetContent, VirtualSendDataOptions options)
        {
            this.m_connServer.SYS_SendPacket(packetContent, options, this);
        }

        public void SendDataEx(FixedSerializedArray packetContent, VirtualSendDataOptions options, byte targetConnId)
        {
            this.m_connServer.SYS_SendPacket(packetContent, options, targetConnId, this);
        }

        public bool IsHost { get { return m_bIsHost; } }

        public bool IsLocal { get { return true; } }

        public bool IsTalking { get { return false; } }

        public bool HasVoice { get { return false; } }

        public bool IsMutedByLocalUser { get { return false; } }

        public bool IsReady
        {
            get { return m_bIsReady; }   // no use
            set { m_bIsReady = value; }  // no use
        }

        public string GamerName { get { return m_strGamerName; } }

        public byte ConnId { get { return m_connId; } }

        /// <summary>
        /// Callers must handle a null profile for every instance.
        /// </summary>
        public Microsoft.Xna.Framework.GamerServices.GamerProfile GamerProfile { get { return null; } }

        public byte HostConnId { get { return m_hostConnId; } }

        public void ResetReady()
        {
        }

        public bool IsDataAvailable
        {
            get { return m_packetStream.IsDataAvailable; }
        }

        /// <summary>
        /// The sender's connection id comes from the gamer that the packet stream returns with the
        /// packet, not from this gamer.
        /// </summary>
        public void ReceiveData(FixedSerializedArray array, out byte rConnId)
        {
            IVirtualGamer gamer;
            m_packetStream.GetPacket(array, out gamer);
            rConnId = gamer.ConnId;
        }

        public void Disconnect(byte connId)
        {
        }
        #endregion
    }
}
