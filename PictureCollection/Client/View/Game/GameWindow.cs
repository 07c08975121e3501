/*
 * Runs one tile-puzzle round as a window. Update moves the round from Shuffle to Playing to Solved
 * by watching the TileMgr's state. When play starts it also starts the game music and the clock,
 * and when the tiles report solved it records the end time. Draw renders the background, the
 * elapsed time and the tiles, and button presses move tiles only while playing. The Texture setter
 * must run before Update or Draw, since both use m_tileMgr.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using PictureCollection.EngineBridge;
using Libs.Core;
using Libs.Core.WindowManager;
using Libs.Services.Audio;
using Libs.UI.Stack;
using BeltaRo;
using BeltaRo.Input;
using BeltaRo.Math2;

namespace PictureCollection.Client.View.Game
{
	public class GameWindow : WindowBase
	{
		public enum State {
			Shuffle,
			Playing,
			Solved
		};
		
		private Texture2D m_texture;
		private Texture2D m_bgTexture;
		private TileMgr m_tileMgr;
		private bool m_bDoClose;
		private GameBaseServices m_baseServices;
		
		private MersenneTwister m_randomizer;
		
		private AudioMgr m_audioMgr;
		private GameSoundMgr m_gameSoundMgr;
		
		private State m_state;
		
		private int m_level;
		
		private int m_updateCount;
		
		private DateTime m_pauseStartTime;
		private DateTime m_startTime;
		private DateTime m_endTime;
		
		private bool m_bPause;
	
		public GameWindow(GameBaseServices baseServices, int level) : base(baseServices)
		{
			m_baseServices = baseServices;
			m_level = level;

			m_audioMgr = m_baseServices.AudioMgr;
			m_gameSoundMgr = baseServices.SoundEffects;
			
			m_randomizer = baseServices.Randomizer;
			m_bgTexture = baseServices.TexMgr.Polaroid;
			
			m_state = State.Shuffle;
		}
		
		public Texture2D Texture {
			set {
				m_texture = value;
				// Setting a texture builds a new TileMgr, so any tile progress is discarded. The
				// level and services come from the constructor.
				m_tileMgr = new TileMgr(m_baseServices, m_audioMgr, m_gameSoundMgr, m_randomizer, m_texture, m_level);
			}
		}
		
		public Texture2D PolaroidTexture {
			set {
				m_bgTexture = value;
			}
		}
		
		public State GameState {
			get {
				return m_state;
			}
		}
		
		public bool Pause {
			get {
				return m_bPause;
			}
			set {
				if (value == m_bPause) {
					return;
				}
				// Resuming shifts m_startTime forward by the paused span, so GameTime leaves it
				// out. For example, with a start of 10:00:00 and a pause from 10:00:30 to
				// 10:00:50, the start becomes 10:00:20.
				if (m_bPause) {
					// Resuming
					TimeSpan pauseTime = DateTime.Now - m_pauseStartTime;
					m_startTime += pauseTime;
				} else {
					// Pausing
					m_pauseStartTime = DateTime.Now;
				}
				m_bPause = value;
			}
		}
		
		public TimeSpan GameTime {
			get {
				// Outside Playing the clock is frozen at m_endTime. In Shuffle both times still
				// hold their defaults, so the result is zero.
				DateTime lastTime = m_state == State.Playing ? DateTime.Now : m_endTime;
				if (m_bPause) {
					// While the game is paused, the current pause has not yet been folded into
					// m_startTime, so it is subtracted here.
					return lastTime - m_startTime - (DateTime.Now - m_pauseStartTime);
				} else {
					return lastTime - m_startTime;
				}
			}
		}
		
		public void CloseRequest()
		{
			m_audioMgr.Stop(m_gameSoundMgr.MusicGameId);
			m_bDoClose = true;
		}
	
		public override void Update(IWindowMgr winMgr)
		{
			base.Update(winMgr);
			
			// The end time is taken on the first Update that sees the tiles solved, which freezes
			// GameTime.
			if (m_state == State.Playing && m_tileMgr.TileState == TileMgr.State.Solved) {
				m_endTime = DateTime.Now;
				m_state = State.Solved;
			}
			
			if (m_bDoClose) {
				winMgr.Close(this);
				m_bDoClose = false;
			}

			// An idle TileMgr is shuffled on each update while it stays idle. Once the tiles
			// report Playing, the block below starts the music and the clock.
			if (m_tileMgr.TileState == TileMgr.State.Idle) {
				m_tileMgr.Shuffle();
			}
			if (m_state == State.Shuffle && m_tileMgr.TileState == TileMgr.State.Playing) {
				// Start play.
				m_audioMgr.Play(m_gameSoundMgr.MusicGameId);
				m_state = State.Playing;
				m_startTime = DateTime.Now;
			}
			if (m_state == State.Playing) {
				m_updateCount ++;
			}
			m_tileMgr.Update(winMgr);
		}
		
		public override void Draw(Point winOffset)
		{
			// Time
			TimeSpan playTime = GameTime;
			// Only minutes and seconds are shown, so 75 seconds reads "Time: 01.15" and whole
			// hours drop out.
			var strTime = String.Format("Time: {0:00}.{1:00}", playTime.Minutes, playTime.Seconds);
	
			base.Draw(winOffset);
			var sp = BaseServices.SpriteBatch;
			sp.Begin(SpriteBlendMode.AlphaBlend);
			sp.Draw(m_bgTexture,
				new Rectangle(winOffset.X, winOffset.Y, m_bgTexture.Width, m_bgTexture.Height), Color.White);
			
			if (m_state == State.Playing || m_state == State.Solved) {
				sp.DrawString(BaseServices.UITexMgr.Font, strTime, new Vector2(winOffset.X + 28, winOffset.Y + 835), Color.Black);
			}
			
			sp.End();
			// The tiles are drawn after the sprite batch ends, placed at 25,22 inside the
			// background.
			m_tileMgr.Offset = new Vector2(winOffset.X + 25, winOffset.Y + 22);
			m_tileMgr.Draw();
		}

		public void OnButtonStatusChanged(IViewMgr viewMgr,
			VirtualButtons btn, bool bPressed)
		{
			if (bPressed) {
				if (m_state == State.Playing) {
					// Each direction responds to either of two button constants, and unlisted
					// buttons are ignored.
					switch ((uint)btn) {
					case GamePadConstant.PADu:
					case GamePadConstant.PADku:
						m_tileMgr.MoveTile(TileMgr.Move.Up, true);
						break;
					case GamePadConstant.PADd:
					case GamePadConstant.PADkd:
						m_tileMgr.MoveTile(TileMgr.Move.Down, true);
						break;
					case GamePadConstant.PADl:
					case GamePadConstant.PADkl:
						m_tileMgr.MoveTile(TileMgr.Move.Left, true);
						break;
					case GamePadConstant.PADr:
					case GamePadConstant.PADkr:
						m_tileMgr.MoveTile(TileMgr.Move.Right, true);
						break;
					default:
						break;
					}
				} else if (m_state == State.Shuffle) {
					// During Shuffle, pressing OK asks the TileMgr to randomize at once.
					if (btn == VirtualButtons.OK) {
						m_tileMgr.InstantRandomize();
					}
				}
			}
		}
	
	}
}
