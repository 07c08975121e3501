/*
 * Holds runtime configuration flags, and most of the debug options are gated by other flags. Their
 * getters report the stored value only while DebugEnabled is true, and ShowSafeArea and
 * FastPlayEnabled also report it when dev mode is set. Turning DebugEnabled on also turns dev mode
 * on, but turning it off leaves dev mode as it was, so the two flags can disagree. Each setter
 * stores the raw value, so a setting made while debugging is off takes effect once debugging is
 * enabled.
 */
using System;

namespace Libs.Util
{
    public class ConfigData
    {
        public enum Resolution
        {
            Auto,
            SD,
            HD720,
            HD1080
        }

        public enum Console
        {
            Auto,
            Fullscreen,
            Half,
            Quarter,
            Hidden
        }

        public ConfigData()
        {
            // Copies the debug flag, which is still false here, so dev mode starts off.
            m_bSYS_DevMode = m_bDebugEnabled;
            m_bAllowForce1080p = false;
        }

        #region Configuration
        bool m_bDebugEnabled;

        public bool DebugEnabled
        {
            get
            {
                return m_bDebugEnabled;
            }
            set
            {
                m_bDebugEnabled = value;
                if(value)
                {
                    // Only switching on carries over: setting false leaves dev mode untouched, so
                    // IsDevMode stays true after debugging is turned off again.
                    m_bSYS_DevMode = true;
                }
            }
        }

        bool m_debugSimulateTrialMode;
        public bool DebugSimulateTrialMode
        {
            get
            {
                return DebugEnabled && m_debugSimulateTrialMode;
            }
            set
            {
                m_debugSimulateTrialMode = value;
            }
        }

        /// <summary>
        /// Defaults to true, so DebugIndicateTrialMode reads true as soon as DebugEnabled is set.
        /// </summary>
        bool m_debugIndicateTrialMode = true;
        public bool DebugIndicateTrialMode
        {
            get
            {
                return DebugEnabled && m_debugIndicateTrialMode;
            }
            set
            {
                m_debugIndicateTrialMode = value;
            }
        }
        
       ConfigData.Resolution m_debugForcedResolution;

        public ConfigData.Resolution DebugForcedResolution
        {
            get
            {
                if (!DebugEnabled)
                {
                    // Outside debug mode a stored forced resolution is ignored; for example,
                    // HD1080 stored with debugging off reads as Auto.
                    return ConfigData.Resolution.Auto;
                }

                return m_debugForcedResolution;
            }
            set
            {
                m_debugForcedResolution = value;
            }
        }
        

        bool m_bShowSafeArea;
        public bool ShowSafeArea
        {
            get
            {
                // Either flag is enough: with DebugEnabled false but IsDevMode true, the stored
                // value is returned.
                if(!DebugEnabled && !m_bSYS_DevMode)
                {
                    return false;
                }
                return m_bShowSafeArea;
            }
            set 
            {
                m_bShowSafeArea = value;
            }
        }

        bool m_bFastPlayEnabled;
        public bool FastPlayEnabled
        {
            get
            {
                if(!DebugEnabled && !m_bSYS_DevMode)
                {
                    return false;
                }
                return m_bFastPlayEnabled;
            }
            set
            {
                m_bFastPlayEnabled = value;
            }
        }

		/// <summary>
		/// Defaults to 1 and, unlike the flags above, is not gated by DebugEnabled or dev mode.
		/// </summary>
		int m_bFastPlayUpdates = 1;
		public int FastPlayUpdates
		{
			get
			{
				return m_bFastPlayUpdates;
			}
			set
			{
				m_bFastPlayUpdates = value;
			}
		}
        #endregion Configuration

        bool m_bSYS_DevMode;

        public bool IsDevMode
        {
            get
            {
                return m_bSYS_DevMode;
            }
            set
            {
                m_bSYS_DevMode = value;
            }
        }

        ConfigData.Console m_SYS_ConsoleConfig;

        public ConfigData.Console ConsoleConfig
        {
            get
            {
                return m_SYS_ConsoleConfig;
            }
            set
            {
                m_SYS_ConsoleConfig = value;
            }
        }

        bool m_bAllowForce1080p;

        public bool DebugAllowForce1080p
        {
            get
            {
                // The backing field is set to false in the constructor and has no setter, so this
                // reads false even with debugging on.
                if (!DebugEnabled) return false;
                return m_bAllowForce1080p;
            }
        }

    }
}
