/*
 * Shows every picture the texture manager holds as a checkable grid cell and lets the player
 * switch each picture on or off in the game options of the last controlling player's profile. The
 * constructor lays out the grid, fills it in picture-index order and subscribes to the options'
 * change event. OnChanged copies the stored flags into the checks, and a Select on the grid flips
 * one check and writes it back under the same index. If the profile has no options object, the
 * menu starts Closed and ignores every widget event.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Libs.Core.WindowManager;
using Libs.Services.Storage.DB;
using Libs.Services.Storage.Profile.DB;
using Libs.UI.Stack;
using Libs.Util;
using PictureCollection.EngineBridge;
using PictureCollection.Client.Profile.DB;
using PictureCollection.Client.View.Game;
using PictureCollection.Properties;
using BeltaRo;
using BeltaRo.Render;
using BeltaRo.UI;
using BeltaRo.UI.Widgets;

namespace PictureCollection.Client {
	class OptionsPicMenu : GameViewMenu {
		enum State {Ready, BeginClose, Closed}
		private State m_state;
		private IGameOptions m_options;
		private Rectangle m_rect;
		private int m_fontHeight;
		
		public OptionsPicMenu(GameBaseServices baseServices) : base(baseServices, false, false) {
			const int menuItemFontSize	= 20;
			WindowBaseServices baseServices2	= new WindowBaseServices(baseServices.Device, baseServices.UITexMgr.Font, baseServices.ContentMgr, menuItemFontSize);
			Viewport viewport					= baseServices.Device.Viewport;
			float aspectRatio					= viewport.AspectRatio;
			
			SpriteFont f = base.BaseServices.UITexMgr.Font;
			// Height of one text line, used to keep a strip free below the grid for the button
			// hints.
			m_fontHeight = (int) f.MeasureString("ABCDERGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz").Y;
			
			// Layout example for a 1280×720 viewport: xBorder 128, yBorder 72, h 158, so m_rect is
			// 1024×490 at (128,158), and the grid rect is one font line shorter.
			int xBorder				= (int) (viewport.Width * 0.1f);
			int yBorder				= (int) (viewport.Height * 0.1f);
			int w				   	= xBorder;
			int h					= (int) (viewport.Height * 0.22f);
			int gridWidth			= viewport.Width - 2 * w;
			int gridHeight			= viewport.Height - h - yBorder;
			m_rect 					= new Rectangle(w, h, gridWidth, gridHeight);
			Rectangle gridRect		= m_rect; gridRect.Height -= m_fontHeight;
			
			Grid menuGrid	= base.Grid;
			menuGrid.SelectionEffect 		= SelectionEffect.Frame;
			menuGrid.ActualScreenSpaceRect	= gridRect;
			// Three columns with 64 px to spare, and a height that keeps the screen aspect:
			// (1024-64)/3 = 320 wide and 320/1.78 ≈ 180 high.
			menuGrid.CellWidth				= (gridWidth - 64) / 3;
			menuGrid.CellHeight				= (int) (menuGrid.CellWidth / aspectRatio);
			
			Checkable c;
			Image img;
			IGameTextureManager texMgr	= baseServices.TexMgr;
			// Cells are added in image order, so grid index i is picture i. SetPicEnabled and
			// IsPicEnabled both depend on that match.
			for(int i = 0; i < texMgr.GetNofImages; ++i) {
				c					= new Checkable(baseServices2, menuItemFontSize);
				c.TextureChecked	= GameServices.TexMgr.Enabled;
				c.TextureNotChecked	= GameServices.TexMgr.Disabled;
				img 				= new Image(baseServices2, menuItemFontSize);
				img.Content			= baseServices.TexMgr.Image(i);
				c.Widget			= img;
				menuGrid.Add(c);
			}

			m_options	= baseServices.StorageMgr.GetPlayerProfile(InputConfig.LastControllingPlayer).Get<IGameOptions>();
			if(m_options != null) {
				m_options.OnChanged += OnChanged;
				// Called once here so the checks show the stored state before any change event
				// fires.
				OnChanged();
			}

			m_state	= (m_options != null) ? State.Ready : State.Closed;
		}

		public override void Dispose() {
			base.Dispose();

			// Unsubscribing keeps the options object from calling OnChanged on a disposed menu.
			if(m_options != null) {
				m_options.OnChanged -= OnChanged;
				m_options	= null;
			}
		}

		protected override bool OnWidgetEvent(IViewMgr viewMgr, object sender, WidgetEvent widgetEvent) {
			if(m_state != State.Ready) {
				return false;
			}

			if(sender is Grid) {
				Grid menuGrid	= base.Grid;
				if(menuGrid != null && widgetEvent == WidgetEvent.Select) {
					IGridItem gridItem	= menuGrid.Selected;
					if(gridItem != null) {
						// The check is flipped first, and that new value is then stored for the
						// selected picture index.
						Checkable c	= ((Checkable) gridItem.Content);
						c.Checked	= !c.Checked;
						m_options.SetPicEnabled(menuGrid.SelectedIdx, c.Checked);
					}
				}
			}
			// Returns false on every path.
			return false;
		}

		public override void Update(IViewMgr viewMgr) {
			// Closing takes one Update: BeginClose becomes Closed here, and the view is removed.
			if(m_state == State.BeginClose) {
				m_state	= State.Closed;
				viewMgr.Close(this);
			}
			base.Update(viewMgr);
		}

		public override void Draw() {
			SpriteBatch spriteBatch	= m_baseServices.SpriteBatch;
			Grid grid				= base.Grid;

			// A full-width black band covering the same vertical span as m_rect, faded by
			// ViewAlpha.
			Rectangle fadeRect		= m_rect; fadeRect.X = 0; fadeRect.Width = m_baseServices.Device.Viewport.Width;
			

			spriteBatch.Begin(SpriteBlendMode.AlphaBlend);
			spriteBatch.Draw(GameServices.TexMgr.BlackBackground, fadeRect, new Color(1f, 1f, 1f, ViewAlpha));
			spriteBatch.End();

			IGameTextureManager texMgr = GameServices.TexMgr;
			SpriteFont font	= base.BaseServices.UITexMgr.Font;
			Rectangle rect	= m_rect;
			Texture2D back	= texMgr.ControllerButton(ButtonTexture.A);
			Texture2D done	= texMgr.ControllerButton(ButtonTexture.B);
			rect.X			+= 16;
			rect.Width		-= 32;
			// The hint row sits one font line plus 35 px above the bottom of m_rect and is inset
			// 16 px on each side. A is labelled as the toggle and B as back.
			rect.Y			= rect.Bottom - m_fontHeight - 35;
			rect.Height		= m_fontHeight;
			TextHelper.Draw2BtnStrings(spriteBatch, font, rect, rect.Height - 8,
				back, Strings.Options_Toggle, done, Strings.Back, Color.White, 0, 0);							

			// The grid is drawn last so it lies over the band.
			base.Draw();
		}

		/// <summary>
		/// Resyncs every check from the options. It assumes each cell's content is a Checkable, as
		/// the constructor builds them.
		/// </summary>
		private void OnChanged() {
			Grid grid = base.Grid;
			for(int i = 0; i < grid.Count; ++i) {
				((Checkable) grid.At(i).Content).Checked = m_options.IsPicEnabled(i);
			}
		}
	}
}
