/*
 * Wraps an XNA network session and one gamer in it behind the virtual gamer and connection
 * interfaces. The constructor looks up the local gamer signed in at the given controller index. It
 * then reads that gamer's profile either immediately or through an asynchronous request that
 * OnProfile completes later. Session state, ready flags and voice queries pass straight through to
 * the session or gamer, and the private lookup helpers translate the enums in each direction.
 * Sending and receiving happen only when a local gamer was found. SendData clears the packet
 * buffer afterwards, while SendDataEx leaves the buffer intact.
 */
using System;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework;
using BeltaRo.Container;
using Libs.Services.Net.Exception;
using Microsoft.Xna.Framework.GamerServices;
using Libs.Util.DebugEx;

namespace Libs.Services.Net.Adapter.Xna
{
    public class XNAGamer : IVirtualGamer, IVirtualConnectionEx
    {
        //-----------------------------

        private NetworkSession m_networkSession;

        //-----------------------------

        private LocalNetworkGamer m_localGamer;

        //-----------------------------

        private NetworkGamer m_gamer;

        //-----------------------------

        private IAsyncResult m_findProfile;

        //-----------------------------

        private GamerProfile m_gamerProfile;

        //-----------------------------
        //-----------------------------
        //-----------------------------

        public XNAGamer(NetworkSession networkSession, PlayerIndex playerIndex)
        {
            // FindGamer returns null when no local gamer uses this controller index. In that case
            // m_gamer and m_localGamer both stay null and neither profile request below runs.
            NetworkGamer gamer = FindGamer(networkSession, playerIndex);

            m_networkSession = networkSession;

            // The cast yields null for a null gamer. Every send and receive path checks this field
            // through IsLocal.
            m_localGamer = gamer as LocalNetworkGamer;

            m_gamer = gamer;

            // A local gamer's profile is read synchronously. A failure is only logged as a warning
            // and leaves the profile null, so the asynchronous request below is tried next.
            if (m_gamer != null && m_gamer.IsLocal)
            {
                try
                {
                    m_gamerProfile = m_gamer.GetProfile();
                }
                catch (System.Exception ex)
                {
                    ExceptionLog.Add(LogEntryType.Warning, ex, "Failed to get local profile");
                }
            }            

            // This runs when the synchronous read was skipped or failed. The profile arrives later
            // in OnProfile, so GamerProfile can read null until then.
            if (m_gamerProfile == null && m_gamer != null)
            {
                try
                {
                    m_findProfile = m_gamer.BeginGetProfile(OnProfile, null);
                }
                catch (System.Exception ex)
                {
                    ExceptionLog.Add(LogEntryType.Warning, ex, "Failed to get remote profile");
                }
            }
        }

        /// <summary>
        /// Completion callback for BeginGetProfile. It clears the pending handle and stores the
        /// fetched profile on the gamer.
        /// </summary>
        private void OnProfile(IAsyncResult result)
        {
            if (result.IsCompleted == true)
            {
                m_findProfile = null;

                try
                {
                    m_gamerProfile = m_gamer.EndGetProfile(result);
                }
                catch (System.Exception ex)
                {
                    // Any failure while ending the request is logged, and the profile is left
                    // null.
                    ExceptionLog.Add(LogEntryType.Error, ex);

                    // to reset the async call
                    // even for hosts, that lost the peer
                    m_gamerProfile = null;
                }
            }
        }

        /// <summary>
        /// Scans the session's local gamers in order and returns the first whose signed-in gamer
        /// uses the given controller index. Entries with no signed-in gamer are skipped, and null
        /// is returned when nothing matches.
        /// </summary>
        private NetworkGamer FindGamer(NetworkSession networkSession, PlayerIndex playerIdx)
        {
            int a;
            SignedInGamer sig;

            for (a = 0; a < networkSession.LocalGamers.Count; a++)
            {
                sig = networkSession.LocalGamers[a].SignedInGamer;

                if (sig != null && sig.PlayerIndex == playerIdx)
                {
                    return networkSession.LocalGamers[a];
                }
            }

            return null;
        }

        //--------------------------------------------
        #region  Management

        public VirtualSessionState SessionState
        {
            get
            {
                // Any session state other than Ended or Playing is reported as Lobby.
                return ToVirtualSessionState(m_networkSession.SessionState);
            }
            set
            {
                try
                {
                    // Requesting the current state does nothing. From another state, Lobby ends
                    // the running game and Playing starts one, while Ended changes nothing. Errors
                    // from the session are logged, not rethrown.
                    if (value != ToVirtualSessionState(m_networkSession.SessionState))
                    {
                        switch (value)
                        {
                            case VirtualSessionState.Ended:
                                break;
                            case VirtualSessionState.Lobby:
                                m_networkSession.EndGame();
                                break;
                            case VirtualSessionState.Playing:
                                m_networkSession.StartGame();
                                break;
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    ExceptionLog.Add(LogEntryType.Error, ex);
                }
            }
        }

        //--------------------------------------------

        public bool IsConnected
        {
            get
            {
                try
                {
                    // The session counts as connected in every state except Ended. If reading the
                    // state throws, the property returns false.
                    return m_networkSession.SessionState != NetworkSessionState.Ended;
                }
                catch (System.Exception ex)
                {
                    ExceptionLog.Add(LogEntryType.Error, ex);
                    return false;
                }
            }
        }
        
        //--------------------------------------------

        public NetworkSessionType SessionType
        {
            get
            {
                try
                {
                    return m_networkSession.SessionType;
                }
                catch (System.Exception ex)
                {
                    ExceptionLog.Add(LogEntryType.Error, ex);
                }

                // This fallback is reached only after a failure has been logged.
                return NetworkSessionType.Local;
            }
        }

        #endregion
        #region  Networking
        //--------------------------------------------

        public void SendData(FixedSerializedArray packetContent, VirtualSendDataOptions options)
        {
            // Only a local gamer can send. For a remote gamer nothing goes out, but the buffer is
            // still cleared below.
            if (IsLocal)
            {
                SendDataOptions opt;

                opt = ToXNAOptions(options);

                // Sends the first Length bytes of the backing array to every gamer in the session.
                m_localGamer.SendData(packetContent.AsBytes, 0, packetContent.Length, opt);
            }

            // Clearing here hands the caller an empty buffer, ready for the next packet.
            packetContent.Clear();
        }

        //--------------------------------------------

        public void SendData(FixedSerializedArray packetContent, VirtualSendDataOptions options, byte targetConnId)
        {
            if (IsLocal)
            {
                SendDataOptions opt;
                NetworkGamer gamer;

                opt = ToXNAOptions(options);
                // The target is looked up by its id byte within the session.
                gamer = m_networkSession.FindGamerById(targetConnId);

                m_localGamer.SendData(
                    packetContent.AsBytes, 0, packetContent.Length, opt, gamer);
            }

            packetContent.Clear();
        }

        //--------------------------------------------

        public void SendDataEx(FixedSerializedArray packetContent, VirtualSendDataOptions options)
        {
            // Behaves like SendData but leaves the packet content in place, so the caller can send
            // the same bytes again.
            if (IsLocal)
            {
                SendDataOptions opt;

                opt = ToXNAOptions(options);

                m_localGamer.SendData(packetContent.AsBytes, 0, packetContent.Length, opt);
            }
        }

        //--------------------------------------------

        public void SendDataEx(FixedSerializedArray packetContent, VirtualSendDataOptions options, byte targetConnId)
        {
            if (IsLocal)
            {
                SendDataOptions opt;
                NetworkGamer gamer;

                opt = ToXNAOptions(options);
                gamer = m_networkSession.FindGamerById(targetConnId);

                m_localGamer.SendData(
                    packetContent.AsBytes, 0, packetContent.Length, opt, gamer);
            }
        }

        #endregion
        #region  Consistancy

        //--------------------------------------------

        public bool IsHost
        {
            get
            {
                // Both ids are read live from the gamer and the session, so the result follows any
                // host change.
                return this.ConnId == HostConnId;
            }
        }

        //--------------------------------------------

        public bool IsLocal
        {
            get
            {
                // True only when the constructor found a LocalNetworkGamer for the controller
                // index.
                return m_localGamer != null;
            }
        }

        #endregion
        #region  Connection

        //--------------------------------------------
        //--------------------------------------------

        public bool IsTalking
        {
            get
            {
                // The voice and name properties below read straight from the wrapped gamer.
                return m_gamer.IsTalking;
            }
        }

        //--------------------------------------------

        public bool HasVoice
        {
            get
            {
                return m_gamer.HasVoice;
            }
        }

        //--------------------------------------------

        public bool IsMutedByLocalUser
        {
            get
            {
                return m_gamer.IsMutedByLocalUser;
            }
        }

        //--------------------------------------------

        public bool IsReady
        {
            get
            {
                return m_gamer.IsReady;
            }

            set
            {
                try
                {
                    // The ready flag is written only while the session is in the lobby. In other
                    // states the request is ignored, and errors are logged.
                    if (m_networkSession.SessionState == NetworkSessionState.Lobby)
                    {
                        m_gamer.IsReady = value;
                    }
                }
                catch (System.Exception ex)
                {
                    ExceptionLog.Add(LogEntryType.Error, ex);
                }
            }
        }

        //--------------------------------------------

        public string GamerName
        {
            get
            {
                return m_gamer.Gamertag;
            }
        }

        //--------------------------------------------

        public byte ConnId
        {
            get
            {
                return m_localGamer.Id;
            }
        }

        //--------------------------------------------

        public byte HostConnId
        {
            get
            {
                return m_networkSession.Host.Id;
            }
        }

        //--------------------------------------------

        public GamerProfile GamerProfile
        {
            get
            {
                // Null until a profile read succeeds; OnProfile can set it later.
                return m_gamerProfile;
            }
        }

        //--------------------------------------------

        public void ResetReady()
        {
            // Only the host resets the ready flags of all gamers in the session. For any other
            // gamer the call does nothing.
            if (this.IsHost == true)
            {
                try
                {
                    m_networkSession.ResetReady();
                }
                catch (System.Exception ex)
                {
                    ExceptionLog.Add(LogEntryType.Error, ex);
                }
            }
        }

        #endregion
        #region  RecieveData

        //--------------------------------------------

        public bool IsDataAvailable
        {
            get
            {
                // The && stops before touching m_localGamer when this gamer is not local.
                return IsLocal && m_localGamer.IsDataAvailable;
            }
        }


        //--------------------------------------------

        public void ReceiveData(FixedSerializedArray packetContent, out byte rConnId)
        {
            NetworkGamer gamer;
            int cbContent;

            if (IsLocal)
            {
                // Reads one pending packet into the backing array. It returns the number of bytes
                // received and reports the sending gamer.
                cbContent = m_localGamer.ReceiveData(packetContent.AsBytes, out gamer);

                // ----------

                packetContent.SetLength(cbContent);
                // The length is set to the received byte count and the position is rewound, so the
                // caller reads the packet from its start.
                packetContent.Position = 0;

                rConnId = gamer.Id;

            }
            else
            {
                // A wrapper around a remote gamer cannot receive, so the call throws instead of
                // returning data.
                throw new ShadowException();
            }
        }

        #endregion
        #region  Disconnecting

        //--------------------------------------------

        public void Disconnect(byte connId)
        {
            try
            {
                // Removes the whole machine of the gamer with this id, so every gamer on that
                // machine leaves. A failed lookup or removal is logged.
                m_networkSession.FindGamerById(connId).Machine.RemoveFromSession();
            }
            catch (System.Exception ex)
            {
                ExceptionLog.Add(LogEntryType.Error, ex, "Failed to disconnect user");
            }
        }

        #endregion

        //-------------------------------
        #region  Lookups

        private SendDataOptions ToXNAOptions(VirtualSendDataOptions options)
        {
            // Maps each virtual option to its XNA equivalent. Any unlisted value falls back to
            // reliable, in-order delivery.
            switch (options)
            {
                case VirtualSendDataOptions.None:
                    return SendDataOptions.None;

                case VirtualSendDataOptions.InOrder:
                    return SendDataOptions.InOrder;

                case VirtualSendDataOptions.Reliable:
                    return SendDataOptions.Reliable;

                case VirtualSendDataOptions.ReliableInOrder:
                    return SendDataOptions.Reliable | SendDataOptions.InOrder;
            }

            return SendDataOptions.Reliable | SendDataOptions.InOrder;
        }

        /// <summary>
        /// Translates XNA session states into virtual states. Lobby and any unlisted state map to
        /// Lobby.
        /// </summary>
        private VirtualSessionState ToVirtualSessionState(NetworkSessionState state)
        {
            switch (state)
            {
                case NetworkSessionState.Ended:
                    return VirtualSessionState.Ended;
                case NetworkSessionState.Playing:
                    return VirtualSessionState.Playing;
                default:
                case NetworkSessionState.Lobby:
                    return VirtualSessionState.Lobby;
            }
        }

        #endregion
    }
}
