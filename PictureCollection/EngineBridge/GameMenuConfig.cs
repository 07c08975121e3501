/*
 * Supplies menu settings to the UI stack by forwarding to the static Config values, except for key
 * repeat.
 */
using Microsoft.Xna.Framework;
using Libs.UI.Stack;

namespace PictureCollection.EngineBridge {
	public class GameMenuConfig : IMenuConfig {
		public GameMenuConfig() {
		}
		
		//Menu
		public bool DefaultForceCenterMenuX {
			get {return Config.DefaultForceCenterMenuX;}
		}
		public bool DefaultForceCenterMenuY {
			get {return Config.DefaultForceCenterMenuY;}
		}
		public Point DefaultMenuOffset {
			get {return Config.DefaultMenuOffset;}
		}
		public int MenuTransitionSteps {
			get { return Config.MenuTransitionSteps;}
		}
		public bool MonitorControllers {
			get {return Config.MonitorControllers;}
		}
		/// <summary>
		/// Fixed at true rather than read from Config, so Config cannot turn key repeat off.
		/// </summary>
		public bool KeyRepeat {
			get {return true;}
		}
	}
}
