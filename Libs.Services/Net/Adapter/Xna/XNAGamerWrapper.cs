/*
 * Adapts an XNA NetworkGamer to the IVirtualGamer interface, passing its status properties through
 * and loading the gamer's profile. A local gamer's profile is read synchronously in the
 * constructor. If that fails, or the gamer is remote, an asynchronous request is started and
 * OnProfile stores the result when it arrives. Until then, or after any failure, GamerProfile is
 * null; failures are logged, never thrown.
 */
using System;
using Libs.Util.DebugEx;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;

namespace Libs.Services.Net.Adapter.Xna
{
    public class XNAGamerWrapper : IVirtualGamer
    {
        private NetworkGamer m_gamer;
        /// <summary>
        /// Pending asynchronous profile request; cleared once the callback sees it completed.
        /// </summary>
        private IAsyncResult m_findProfile = null;
        private GamerProfile m_gamerProfile = null;

        public XNAGamerWrapper(NetworkGamer gamer)
        {
            m_gamer = gamer;

            if (m_gamer.IsLocal)
            {
                try
                {
                    m_gamerProfile = m_gamer.GetProfile();
                }
                catch (System.Exception e)
                {
                    ExceptionLog.Add(LogEntryType.Warning, e, "Failed to get local profile");
                }
            }

            if (m_gamerProfile == null)
            {
                try
                {
                    m_findProfile = m_gamer.BeginGetProfile(OnProfile, null);
                }
                catch (System.Exception e)
                {
                    ExceptionLog.Add(LogEntryType.Warning, e, "Failed to get remote profile");
                }
            }
        }

        /// <summary>
        /// Callback for BeginGetProfile; an EndGetProfile failure is logged at debug level and
        /// leaves the profile null.
        /// </summary>
        private void OnProfile(IAsyncResult result)
        {
            if (result.IsCompleted)
            {
                m_findProfile = null;
                try
                {
                    m_gamerProfile = m_gamer.EndGetProfile(result);
                }
                catch (System.Exception e)
                {
                    ExceptionLog.Add(LogEntryType.Debug, e);
                    m_gamerProfile = null;
                }
            }
        }

        #region IVirtualGamer Members

        public bool IsHost
        {
            get { return m_gamer.IsHost; }
        }

        public bool IsLocal
        {
            get { return m_gamer.IsLocal; }
        }

        public bool IsTalking
        {
            get { return m_gamer.IsTalking; }
        }

        public bool HasVoice
        {
            get { return m_gamer.HasVoice; }
        }

        public bool IsMutedByLocalUser
        {
            get { return m_gamer.IsMutedByLocalUser; }
        }

        /// <summary>
        /// Setting applies only to local gamers and is ignored for remote ones; errors are logged
        /// instead of thrown.
        /// </summary>
        public bool IsReady
        {
            get { return m_gamer.IsReady; }
            set
            {
                try
                {
                    if (m_gamer.IsLocal)
                    {
                        m_gamer.IsReady = value;
                    }
                }
                catch (System.Exception e)
                {
                    ExceptionLog.Add(LogEntryType.Debug, e);
                }
            }
        }

        public string GamerName
        {
            get { return m_gamer.Gamertag; }
        }

        /// <summary>
        /// Exposes the XNA gamer Id as the connection id.
        /// </summary>
        public byte ConnId
        {
            get { return m_gamer.Id; }
        }

        public GamerProfile GamerProfile
        {
            get { return m_gamerProfile; }
        }

        #endregion
    }
}
