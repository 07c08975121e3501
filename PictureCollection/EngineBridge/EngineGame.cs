/*
 * Root game window. Init builds a view stack with a background image under an empty main menu.
 * Each Update shows the background only while that menu is active, closes the window once the
 * stack is empty, and otherwise advances the views and the services. Draw clears to black, draws
 * the views, then lets the base class draw on top.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Libs.Core;
using Libs.Core.WindowManager;
using Libs.Render.Particles;
using Libs.Services;
using Libs.UI.Stack;
using Libs.UI.Stack.View;
using Libs.Util;
using PictureCollection.Client;
using PictureCollection.Client.View.Menu;

namespace PictureCollection.EngineBridge {
	public class EngineGame : EngineGameBase {
		/// <summary>
		/// Fifteen 431×246 cells read row by row from a 4-column sheet, with three cells in the
		/// fourth row. For example, index 5 is at (431, 246).
		/// </summary>
		private static readonly Rectangle[] m_HorseRectArray= new Rectangle[] {
			new Rectangle( 0* 431, 0, 431, 246), new Rectangle( 1* 431, 0, 431, 246), new Rectangle( 2* 431, 0, 431, 246), new Rectangle( 3* 431, 0, 431, 246), 
			new Rectangle( 0* 431, 246, 431, 246), new Rectangle( 1* 431, 246, 431, 246), new Rectangle( 2* 431, 246, 431, 246), new Rectangle( 3* 431, 246, 431, 246), 
			new Rectangle( 0* 431, 2*246, 431, 246), new Rectangle( 1* 431, 2*246, 431, 246), new Rectangle( 2* 431, 2*246, 431, 246), new Rectangle( 3* 431, 2*246, 431, 246), 
			new Rectangle( 0* 431, 3*246, 431, 246), new Rectangle( 1* 431, 3*246, 431, 246), new Rectangle( 2* 431, 3*246, 431, 246), };

		private GameBaseServices	m_baseServices;
		private ViewMgr				m_viewMgr;
		private MenuBackgroundImage	m_menuBackgroundImage;
		private MainMenuEmpty		m_mainMenuEmpty;

		public EngineGame(GameBaseServices gameServices) : base(gameServices) {
			m_baseServices = gameServices;
		}

		public override void Init(IWindowMgr winMgr) {
			base.Init(winMgr);
			IBaseServices baseServices = BaseServices;
			// Replaces the constructor's reference with the base services cast to
			// GameBaseServices. The result is null if they are another type.
			m_baseServices = baseServices as GameBaseServices;
			SpriteFont font = baseServices.UITexMgr.Font;

			m_viewMgr = new ViewMgr(m_baseServices);

			string path = "Textures\\MenuBackground";
			string modeInfo = "Textures\\Trialpromo";
			m_menuBackgroundImage = new MenuBackgroundImage(m_baseServices, path, "0.1", modeInfo, true);

			
			m_mainMenuEmpty 	= new MainMenuEmpty(m_baseServices);

			// The background is pushed first so the menu sits above it.
			m_viewMgr.SecurePush(m_menuBackgroundImage);
			m_viewMgr.SecurePush(m_mainMenuEmpty);
		}

		public override void Update(IWindowMgr winMgr) {
			base.Update(winMgr);

			m_menuBackgroundImage.IsVisible = m_mainMenuEmpty.IsActive;

			// Once every view has been removed, the window closes itself and skips the rest of the
			// update.
			if (m_viewMgr.Count == 0) {
				winMgr.Close(this);
				return;
			}

			// A false result from the view update sets ResetElapsedTime.
			if (!m_viewMgr.Update()) {
				ResetElapsedTime = true;
			}
			m_baseServices.Update();
		}

		public override void Draw(Point winOffset) {
			m_baseServices.Device.Clear(Color.Black);

			m_viewMgr.Draw();

			base.Draw(winOffset);
		}
	}
}
