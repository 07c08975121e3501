/*
 * Configures the engine for this game, with 1080p allowed, debug and fast play off, trial mode
 * simulated, the safe area shown, an SD forced resolution and this project's profile table
 * registry, and exposes static defaults. OptionsMenu uses the two default volumes as the values a
 * volume returns to when it is toggled back on.
 */
using PictureCollection.Properties;
using Microsoft.Xna.Framework;
using Libs.Core;
using Libs.Services.Storage.Profile.DB;
using Libs.Services.Storage.DB;


namespace PictureCollection.EngineBridge {
    public class Config : EngineConfig {

        public override void Configure() {
            this.GameId = "15Puzzle";
            this.Allow1080p = true;
            this.DebugEnabled = false;
			this.DebugSimulateTrialMode = true;
            this.ShowSafeArea = true;
            this.FastPlayEnabled = false;
            this.DebugForcedResolution = Libs.Util.ConfigData.Resolution.SD;
            this.ProfileTableRegistry = new ProfileTableRegistry();
        }

        #region defaults used during coding

        private static bool g_debugMonitorControllers = false;
        public static bool MonitorControllers {
            // With debug enabled this returns the private flag, false as set here; otherwise
            // controllers are monitored except in dev mode.
            get { return (Libs.Util.Config.DebugEnabled) ? g_debugMonitorControllers : !Libs.Util.Config.IsDevMode; }
        }

        private static int g_menuTransitionSteps = 20;
        public static int MenuTransitionSteps {
            // Fast play collapses menu transitions to a single step; otherwise they take 20 steps.
            get { return (Libs.Util.Config.FastPlayEnabled) ? 1 : g_menuTransitionSteps; }
        }

        private static bool g_bDefaultForceCenterMenuX = false;
        public static bool DefaultForceCenterMenuX {
            get { return g_bDefaultForceCenterMenuX; }
        }

        private static bool g_bDefaultForceCenterMenuY = true;
        public static bool DefaultForceCenterMenuY {
            get { return g_bDefaultForceCenterMenuY; }
        }

        private static Point g_defaultMenuOffset = new Point(325, 275);
        public static Point DefaultMenuOffset {
            get { return g_defaultMenuOffset; }
        }

		private static int g_defaultMusicVolume = 200;
		public static int DefaultMusicVolume {
			get { return g_defaultMusicVolume; }
		}

		private static int g_defaultSoundFxVolume = 300;
		public static int DefaultSoundFxVolume {
			get { return g_defaultSoundFxVolume; }
		}
        #endregion

    }
}
