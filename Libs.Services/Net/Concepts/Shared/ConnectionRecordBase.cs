using Libs.Services.Net.Shadow;

namespace Libs.Services.Net.Concepts.Shared
{
    /// <summary>
    /// Shared client/server record of one connection, shadowed field by field.
    /// </summary>
    [SYS_Class]
    internal abstract class ConnectionRecordBase : Facade.IConnectionRecord, IShadowable
    {
        #region Fields

        private byte m_connId;
        private bool m_bWasGivenEventMetTheDeveloper;
        private bool m_bWasGivenEventMetPlayerThatMetTheDeveloper;
        private bool m_bWasGivenEventedPlayedOnDevServer;

        private bool m_bIsFullyConnected;
        private bool m_bIsDeveloper;
        private bool m_bIsInvisible;
        private bool m_bIsAFK;
        private bool m_bIsAIControlled;

        private object m_tag;
        private ShadowTag m_shadowTag;
        #endregion

        #region Constructor
        public ConnectionRecordBase(ShadowConstructorOnly v)
        {
        }

        /// <summary>
        /// SetToDefaults sets IsAIControlled to true. The shadow constructor skips it, so those
        /// fields keep CLR defaults until Deserialize.
        /// </summary>
        public ConnectionRecordBase()
        {
            // DO NOT REMOVE THIS, A PART OF THE CODE IS RELYING ON THIS!!
            SetToDefaults();
        }
        #endregion

        #region IConnectionRecord Members

        /// <summary>
        /// The write-only setters are protected, so outside deserialization only derived classes
        /// change these flags.
        /// </summary>
        protected byte ConnIdEx
        {
            set
            {
                m_connId = value;
            }
        }

        protected bool IsFullyConnectedEx
        {
            set
            {
                m_bIsFullyConnected = value;
            }
        }

        protected bool IsAIControlledEx
        {
            set
            {
                m_bIsAIControlled = value;
            }
        }

        protected bool IsAFKEx
        {
            set
            {
                m_bIsAFK = value;
            }
        }

        protected bool IsInvisibleEx
        {
            set
            {
                m_bIsInvisible = value;
            }
        }

        protected bool IsDeveloperEx
        {
            set
            {
                m_bIsDeveloper = value;
            }
        }

        /// <summary>
        /// This will be valid even as a client - Will equal the local connId
        /// </summary>
        public byte ConnId
        {
            get
            {
                return m_connId;
            }
        }

        /// <summary>
        /// Returns true if a gamer is associated to this connection and has been measured to be connected.
        /// </summary>
        public bool IsFullyConnected
        {
            get
            {
                return m_bIsFullyConnected;
            }
        }

        /// <summary>
        /// Returns true if this controlled by AI on the local server or if gamer was not fully connected within the time frame.
        /// </summary>
        public bool IsAIControlled
        {
            get
            {
                return m_bIsAIControlled;
            }
        }

        /// <summary>
        /// Indicates if the status is AFK (Away From Keyboard)
        /// </summary>
        public bool IsAFK
        {
            get
            {
                return m_bIsAFK;
            }
        }

        /// <summary>
        /// Indicates if it it true that this player is not visible to other players
        /// because you are currently in stealth mode. 
        /// </summary>
        public bool IsInvisible
        {
            get
            {
                // Invisibility only counts for developers; a stored invisible flag on a
                // non-developer reads as false.
                return IsDeveloper && m_bIsInvisible;
            }
        }

        /// <summary>
        /// Returns true if this connection belongs to a developer.
        /// </summary>
        public bool IsDeveloper
        {
            get
            {
                return m_bIsDeveloper;
            }
        }

        /// <summary>
        /// This field that you can set anything into
        /// </summary>
        public object Tag
        {
            get
            {
                return m_tag;
            }
            set
            {
                m_tag = value;
            }
        }

        /// <summary>
        /// Used by the server to keep track if it has already given the "met the developer" event.
        /// </summary>
        public bool WasGivenEventMetTheDeveloper
        {
            get
            {
                return m_bWasGivenEventMetTheDeveloper;
            }
            set
            {
                m_bWasGivenEventMetTheDeveloper = value;
            }
        }

        /// <summary>
        /// Used by the server to keep track if it has already given the "met a player that met the developer" event.
        /// </summary>
        public bool WasGivenEventMetPlayerThatMetTheDeveloper
        {
            get
            {
                return m_bWasGivenEventMetPlayerThatMetTheDeveloper;
            }
            set
            {
                m_bWasGivenEventMetPlayerThatMetTheDeveloper = value;
            }
        }

        /// <summary>
        /// Used by the server to keep track if it has already given the "played on the development server" event.
        /// </summary>
        public bool WasGivenEventedPlayedOnDevServer
        {
            get
            {
                return m_bWasGivenEventedPlayedOnDevServer;
            }
            set
            {
                m_bWasGivenEventedPlayedOnDevServer = value;
            }
        }
        #endregion

        #region IShadowable Members

        public ShadowTag SYS_Tag
        {
            get { return m_shadowTag; }
            set { m_shadowTag = value; }
        }


        /// <summary>
        /// The wire format is these nine fields in this exact order; Deserialize must stay in step
        /// with any change here.
        /// </summary>
        public void Serialize(IShadowWriter writer, bool bIsClassFieldScan)
        {
            writer.Write(m_connId);
            writer.Write(m_bIsFullyConnected);
            writer.Write(m_bIsAIControlled);
            writer.Write(m_bIsAFK);
            writer.Write(m_bIsInvisible);
            writer.Write(m_bIsDeveloper);
            writer.Write(m_bWasGivenEventMetTheDeveloper);
            writer.Write(m_bWasGivenEventMetPlayerThatMetTheDeveloper);
            writer.Write(m_bWasGivenEventedPlayedOnDevServer);
        }

        public void Deserialize(IShadowReader reader)
        {
            reader.Read(out m_connId);
            reader.Read(out m_bIsFullyConnected);
            reader.Read(out m_bIsAIControlled);
            reader.Read(out m_bIsAFK);
            reader.Read(out m_bIsInvisible);
            reader.Read(out m_bIsDeveloper);
            reader.Read(out m_bWasGivenEventMetTheDeveloper);
            reader.Read(out m_bWasGivenEventMetPlayerThatMetTheDeveloper);
            reader.Read(out m_bWasGivenEventedPlayedOnDevServer);
        }

        public void DeserializationComplete()
        {
        }
        #endregion

        #region Virtual Function
        public abstract void SYS_SetAFK(bool bAFK);
        public abstract void SYS_SetInvisible(bool bInvisible);
        #endregion

        #region Private functions
        /// <summary>
        /// This method resets variables in base class
        /// </summary>
        protected virtual void SetToDefaults()
        {
            // Reinitialize variables
            m_connId = 0;
            // A new record counts as AI-controlled and not fully connected until a derived class
            // updates it.
            m_bIsAIControlled = true;
            // AFK, invisible and developer flags are not reset here.
            m_bIsFullyConnected = false;
            m_bWasGivenEventMetTheDeveloper = false;
            m_bWasGivenEventMetPlayerThatMetTheDeveloper = false;
            m_bWasGivenEventedPlayedOnDevServer = false;
        }
        #endregion

    }
}
