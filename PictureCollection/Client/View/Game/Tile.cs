/*
 * One sliding-puzzle tile. It draws its source rectangle of a shared image at a grid cell and
 * animates position and size through transitions. Position maps a cell index to pixels through
 * GetPos, Update advances both transitions, and Draw renders at their current values plus Offset.
 * Home reports whether the tile sits on the cell it was created for.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using BeltaRo;
using BeltaRo.Transition;
using BeltaRo.Render;
using PictureCollection.EngineBridge;
using Libs.Core.WindowManager;
using Libs.Util;

namespace PictureCollection.Client.View.Game {
	class Tile {
		private GraphicsDevice					m_device;
		private SpriteBatch						m_spriteBatch;
		private Texture2D						m_image;
		private Texture2D						m_numberTex;
		private Rectangle						m_srcRect;
		private Rectangle						m_dstRect;
		private int								m_homePos;
		private int								m_actualPos;
		private int								m_gridWidth;
		private int								m_gridSize;
		
		private TransitionVector2				m_tileSize	= new TransitionVector2(10, TransitionType.Smooth);
		private TransitionVector2				m_tilePos 	= new TransitionVector2(5, TransitionType.Linear);
		private Vector2							m_offset 	= new Vector2();


		public Tile(GameBaseServices baseServices, Texture2D image, Rectangle srcRect, int tileSize, int gridWidth, int homePos) {
			m_image		= image;
			m_srcRect	= srcRect;

			m_device	= baseServices.Device;
			m_spriteBatch = baseServices.SpriteBatch;
			m_gridWidth	= gridWidth;
			// The highest valid cell index; for example, gridWidth 4 gives 15.
			m_gridSize	= gridWidth * gridWidth - 1;
			m_homePos	= homePos;

			m_tileSize.ActualValue	= new Vector2();
			m_tilePos.ActualValue	= new Vector2();

			m_tileSize.Value 		= new Vector2(tileSize, tileSize);
			m_tilePos.Value 		= GetPos(homePos);
			// The number overlay is picked by the tile's home cell, not its current one.
			m_numberTex 			= baseServices.TexMgr.Number(homePos);

			m_actualPos 			= homePos;
		}

		public int Position {
			get {return m_actualPos;}
			set { 
				// Out-of-range indices are ignored, so the tile stays where it was.
				if (value < 0 || value > m_gridSize){
					return;
				}
				m_actualPos = value;
				m_tilePos.Value = GetPos(m_actualPos);
			}
		}

		public Vector2 Offset {
			set {m_offset = value;}
		}

		public int MoveSpeed{
			set {
				// Sets how many transition steps later position changes take.
				m_tilePos.ActualValue = m_tilePos.ActualValue; m_tilePos.SetTransitionSteps(value);
			}
		}

		public bool Home {
			get { return (m_actualPos == m_homePos); }
		}

		public void Update(IWindowMgr winMgr) {
			m_tilePos.Update(); m_tileSize.Update();
		}

		public void Draw() {
			m_spriteBatch.Begin(SpriteBlendMode.AlphaBlend);
			// Shrinks the tile by 2 px in each dimension so neighbouring tiles show a gap.
			m_dstRect = new Rectangle((int)(m_tilePos.Value.X + m_offset.X), (int)(m_tilePos.Value.Y + m_offset.Y), (int)m_tileSize.Value.X - 2, (int)m_tileSize.Value.Y - 2);

			m_spriteBatch.Draw(m_image, m_dstRect, m_srcRect, Color.White);
			// Numbers are only overlaid on grids narrower than 6 cells.
			if (m_gridWidth < 6) {
				m_spriteBatch.Draw(m_numberTex, new Vector2(m_dstRect.X, m_dstRect.Y), Color.White);
			}

			m_spriteBatch.End();
		}

		private Vector2 GetPos(int pos) {
			// Row-major: with width 4 and a tile size of 100, cell 6 is column 2, row 1, which
			// gives (200, 100). The size is taken from m_tileSize.ActualValue.
			Vector2 tmp = new Vector2((int)((int)(pos % m_gridWidth) * m_tileSize.ActualValue.X), 
				(int)(pos / m_gridWidth) * m_tileSize.ActualValue.Y);
			return tmp;
		}
	}
}
