using System;
using Libs.Services.Net.Shadow;
using Libs.Services.Net.Concepts.Facade;
using Libs.Services.Net.Concepts.Shared;

namespace Libs.Services.Net.Concepts.Server
{
    internal class ConnectionRecordEx : ConnectionRecordBase, IConnectionRecordEx
    {
        #region Constants
        private const int DEV_FULLY_CONNECTED_DELAY = 40;   // In Seconds
        #endregion

        #region Fields
        private IVirtualGamer m_gamer;
        private bool m_bForceDisconnect;
        private DateTime m_timestamp;
        private string m_strLastGamerName;
        #endregion

        #region Constructor
        public ConnectionRecordEx(ShadowConstructorOnly v)
            : base(v)
        {
        }

        public ConnectionRecordEx()
        {
            // DO NOT REMOVE THIS, A PART OF THE CODE IS RELYING ON THIS!!
            SetGamer(null);
        }
        #endregion

        #region Virtual Method
        public override void SYS_SetAFK(bool bAFK)
        {
            IsAFKEx = bAFK;
        }

        public override void SYS_SetInvisible(bool bInvisible)
        {
            IsInvisibleEx = bInvisible;
        }
        #endregion

        #region Public functions

        /// <summary>
        /// This method prepares the connection record to a particular virtual
        /// gamer; setting variables to specific values
        /// </summary>
        /// <param name="gamer">
        /// Gamer to prepare the record for or/and (null) to reset record.
        /// </param>
        public void SetGamer(IVirtualGamer gamer)
        {
            // Store our copies early
            bool bIsDeveloperMetTheDeveloper = this.WasGivenEventMetTheDeveloper;
            bool bIsDeveloperMetPlayerThatMetTheDeveloper = this.WasGivenEventMetPlayerThatMetTheDeveloper;
            bool bWasGivenEventedPlayedOnDevServer = this.WasGivenEventedPlayedOnDevServer;

            // Set variable to defaults
            SetToDefaults();

            // Is gamer null? 
            // 
            m_gamer = gamer;
            if (m_gamer != null)
            {
                // Prepare variables related to the gamer
                // 
                ConnIdEx = m_gamer.ConnId;

                // Store variables related to the old gamer
                // to see if there is a gamer coming back
                // in this records slot
                // 
                string strNewGamerName = m_gamer.GamerName;
                if (strNewGamerName == this.m_strLastGamerName)
                {
                    this.WasGivenEventMetTheDeveloper = bIsDeveloperMetTheDeveloper;
                    this.WasGivenEventMetPlayerThatMetTheDeveloper = bIsDeveloperMetPlayerThatMetTheDeveloper;
                    this.WasGivenEventedPlayedOnDevServer = bWasGivenEventedPlayedOnDevServer;
                }
                m_strLastGamerName = strNewGamerName;
            }

            // Prepare variables not related to the gamer
            // 
            IsAIControlledEx = m_gamer == null;
        }

        /// <summary>
        /// Developers sometimes still need the connIds even though they
        /// have no gamer attached to the slot.  
        /// 
        /// This will only work for Dev bots or when no gamer is associated with that
        /// connId.
        /// </summary>
        public void SetFakeConnId(byte connId)
        {
            if (m_gamer == null)
            {
                ConnIdEx = connId;
            }
        }

        /// <summary>
        /// Can be set to null or a valid gamer
        /// </summary>
        public IVirtualGamer Gamer
        {
            get
            {
                return m_gamer;
            }
        }

        /// <summary>
        /// This will contain the last gamerName, even if gamer has not been associated wiht this record
        /// for a while.
        /// </summary>
        public string StrLastGamerName
        {
            get
            {
                return m_strLastGamerName;
            }
        }

        /// <summary>
        /// Only the server should check this
        /// </summary>
        public bool ForceDisconnect
        {
            get
            {
                return m_bForceDisconnect;
            }
            set
            {
                m_bForceDisconnect = value;
            }
        }

        /// <summary>
        /// Checks to observer a change in the gamer state to determine if we should
        /// re-call back to the developer for a new connection record
        /// </summary>
        public void Update(IVirtualConnection server)
        {
            // Cannot update the variable if no gamer is connected
            if (m_gamer != null)
            {
                IsDeveloperEx = Dev.IsValidDeveloper(server, m_gamer);

                // Only developers may stay invisible
                if (IsDeveloper == false)
                {
                    IsInvisibleEx = false;
                }
            }

            if (ForceDisconnect)
            {
                server.Disconnect(Gamer.ConnId);
            }
            else
            {
                // See if the gamer is fully connected by measuring the amount
                // of time the gamer has been connected for.
                // 
                if (IsFullyConnected == false)
                {
                    DateTime now = DateTime.UtcNow;
                    TimeSpan elapsed = now - m_timestamp;
                    IsFullyConnectedEx = (m_gamer != null) && (elapsed.TotalSeconds >= DEV_FULLY_CONNECTED_DELAY);
                }
            }
        }
        #endregion

        #region Private functions
        /// <summary>
        /// This method resets variables in child class
        /// </summary>
        protected override void SetToDefaults()
        {
            base.SetToDefaults();

            // Reinitialize variables
            m_timestamp = DateTime.UtcNow;
            m_bForceDisconnect = false;
        }
        #endregion

        #region IConnectionRecordEx Members
        public bool WasGivenEventMetTheDeveloperEx
        {
            get
            {
                return base.WasGivenEventMetTheDeveloper;
            }
            set
            {
                base.WasGivenEventMetTheDeveloper = value;
            }
        }

        public bool WasGivenEventMetPlayerThatMetTheDeveloperEx
        {
            get
            {
                return base.WasGivenEventMetPlayerThatMetTheDeveloper;
            }
            set
            {
                base.WasGivenEventMetPlayerThatMetTheDeveloper = value;
            }
        }

        public bool WasGivenEventedPlayedOnDevServerEx
        {
            get
            {
                return base.WasGivenEventedPlayedOnDevServer;
            }
            set
            {
                base.WasGivenEventedPlayedOnDevServer = value;
            }
        }
        #endregion
    }
}
