/*
 * Gives static read access to one shared ConfigData instance, and SYS_ members to replace it or
 * change some of its fields. Each getter and SYS_ setter goes through GetConfigData, which creates
 * a default ConfigData the first time it is needed. Call order matters: SYS_Init swaps in a whole
 * new instance, so anything written through a SYS_ setter before it is lost.
 */
using System;
namespace Libs.Util {
    public class Config {
        public static bool DebugEnabled {
            get { return GetConfigData().DebugEnabled; }
        }
        public static bool DebugIndicateTrialMode {
            get { return GetConfigData().DebugIndicateTrialMode; }
        }
        public static bool DebugSimulateTrialMode {
            get { return GetConfigData().DebugSimulateTrialMode; }
        }
        public static ConfigData.Resolution DebugForcedResolution {
            get { return GetConfigData().DebugForcedResolution; }
        }
        public static bool FastPlayEnabled {
            get { return GetConfigData().FastPlayEnabled; }
        }
        public static int FastPlayUpdates {
            get { return GetConfigData().FastPlayUpdates; }
        }
        public static bool ShowSafeArea {
            get { return GetConfigData().ShowSafeArea; }
        }
        public static bool IsDevMode {
            get { return GetConfigData().IsDevMode;  }
        }
        public static ConfigData.Console ConsoleConfig {
            get { return GetConfigData().ConsoleConfig; }
        }
        public static bool DebugAllowForce1080p {
            get { return GetConfigData().DebugAllowForce1080p; }
        }

        // ---------------- [ System functions] ---------------
        static ConfigData g_configData;
        /// <summary>
        /// The SYS_ setters are write-only and change the shared instance in place, so every later
        /// read of the matching getter sees the new value.
        /// </summary>
        public static bool SYS_DevMode {
            set { GetConfigData().IsDevMode = value; }
        }
        public static bool SYS_FastPlayEnabled {
            set { GetConfigData().FastPlayEnabled = value; }
        }
        public static ConfigData.Console SYS_ConsoleConfig {
            set { GetConfigData().ConsoleConfig = value; }
        }

        /// <summary>
        /// Replaces the instance rather than copying fields into it. Passing null makes the next
        /// read create a fresh default ConfigData.
        /// </summary>
        public static void SYS_Init(ConfigData data) {
            g_configData = data;
        }

        // ---------------- [ Private functions] ---------------
        static ConfigData GetConfigData() {
            // Lazy creation lets reads made before SYS_Init return whatever defaults the
            // parameterless ConfigData constructor sets.
            if ( g_configData == null ) {
                g_configData = new ConfigData();
            }
            return g_configData;
        }
    }
}
