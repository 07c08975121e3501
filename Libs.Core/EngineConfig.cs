/*
 * Holds the engine-wide settings a game supplies by subclassing and overriding Configure. The
 * values are plain read/write properties, and the network settings object is created with the
 * instance and exposed without a setter.
 */
using Libs.Services.Storage;
using Libs.Services.Storage.DB;
using LibsNet = Libs.Services.Net;
using Libs.Util;

namespace Libs.Core
{
    public abstract class EngineConfig : ConfigData
    {
        private string m_strGameId;
        private bool m_bAllow1080p;
        private IDBTableRegistry m_profileTableRegistry;
        private IDBTableRegistry m_highscoreTableRegistry;
        /// <summary>
        /// Widescreen is the virtual screen type unless Configure assigns another.
        /// </summary>
        private VirtualScreenType m_virtualScreenType = VirtualScreenType.WideScreen;
        private LibsNet.ConfigData m_netConfig = new Libs.Services.Net.ConfigData();
                
        public EngineConfig()
        {
            // Configure runs from the base constructor, before any constructor body of the derived
            // class, so an override must set its values without relying on state that the derived
            // constructor assigns.
            Configure();
        }

        public abstract void Configure();
        
        public string GameId
        {
            get { return m_strGameId; }
            set { m_strGameId = value; }
        }

        public bool Allow1080p
        {
            get { return m_bAllow1080p; }
            set { m_bAllow1080p = value; }
        }

        public VirtualScreenType VirtualScreenType
        {
            get { return m_virtualScreenType; }
            set { m_virtualScreenType = value; }
        }

        public IDBTableRegistry ProfileTableRegistry
        {
            get { return m_profileTableRegistry; }
            set { m_profileTableRegistry = value; }
        }

        public IDBTableRegistry HighscoreTableRegistry
        {
            get { return m_highscoreTableRegistry; }
            set { m_highscoreTableRegistry = value; }
        }

        public LibsNet.ConfigData Net
        {
            get { return m_netConfig; }
        }
    }
}
