/*
 * Shows the finished picture in a transparent window: a polaroid background, a cropped and scaled
 * copy of the picture texture, and the solve time, plus the gamertag when a gamer is signed in for
 * the last controlling player. Texture must be set before the first Draw, which reads its size,
 * and GameTime should be set so the time is shown. CloseRequest stops the game music at once but
 * leaves the actual close to the next Update.
 */
using System;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Libs.Core.WindowManager;
using Libs.Render;
using Libs.Render.Particles;
using Libs.Services.Audio;
using Libs.UI.Stack;
using Libs.Util;
using BeltaRo.Input;
using PictureCollection.EngineBridge;
using Libs.Services.Storage.Profile;
using PictureCollection.Client.Profile.DB;


namespace PictureCollection.Client.View.Game {
	public class HighscoreWindow : WindowBase {

		#region private members
		
        Texture2D m_texture, m_bgTexture;
        bool m_bDoClose = false;
        GameBaseServices m_baseServices;
		AudioMgr m_audioMgr;
		GameSoundMgr m_gameSoundMgr;
		TimeSpan m_gameTime;
		string m_gamerTag;
		#endregion

		#region ctor
		
        public HighscoreWindow(
            GameBaseServices baseServices )
            : base(baseServices) {

            m_baseServices = baseServices;
			m_bgTexture = baseServices.TexMgr.Polaroid;
			m_audioMgr = m_baseServices.AudioMgr;
			m_gameSoundMgr = m_baseServices.SoundEffects;

			// SignedInGamers returns null for a player index with no signed-in gamer, so
			// m_gamerTag stays null and no tag is drawn.
			Gamer gamer = SignedInGamer.SignedInGamers[InputConfig.LastControllingPlayer];
            if ( gamer != null ) {
				m_gamerTag = gamer.Gamertag;
			}


            IsTransparent = true;
        }
        #endregion
        
        #region properties
        
        public Texture2D Texture {
            set { m_texture = value; }
        }
		
		public TimeSpan GameTime {
			set { m_gameTime = value; }
		}

		#endregion


		#region methods
		
        public void CloseRequest() {
			m_audioMgr.Stop( m_gameSoundMgr.MusicGameId );
			m_bDoClose = true;
        }

        public override void Update(IWindowMgr winMgr) {
            base.Update(winMgr);
            if (m_bDoClose) {
                winMgr.Close(this);
                m_bDoClose = false;
            }
        }

        public override void Draw(Point winOffset) {
            base.Draw(winOffset);

			SpriteBatch spriteBatch = BaseServices.SpriteBatch;

			// Crops the same margin from both sides of the picture: 270 * 0.8 = 216 pixels on wide
			// screens, 180 * 0.8 = 144 otherwise; a 1280-wide widescreen texture gives a
			// 848-pixel-wide source strip.
			int xOffset = (int)((m_baseServices.IsWideScreen ? 270 : 180) * 0.8F);
			int texWidth = m_texture.Width - xOffset * 2;
			int texHeight = m_texture.Height;

			Rectangle srcRc = new Rectangle( xOffset, 0, texWidth, texHeight );
			// The cropped strip is stretched into a fixed 800 by 800 area inside the frame,
			// whatever its own size.
			Rectangle dstRc = new Rectangle( winOffset.X + 25, winOffset.Y + 22, 800, 800 );


			string strTime = null;
			if ( m_gamerTag != null ) {
				// Uses only the minutes and seconds parts of the TimeSpan, so 3 min 7 s shows
				// 03.07, and hours are dropped: 1 h 2 min shows 02.
				strTime = string.Format( "Solved it in: {0:00}.{1:00}", m_gameTime.Minutes, m_gameTime.Seconds );
			} else {
				strTime = string.Format( "Solved in: {0:00}.{1:00}", m_gameTime.Minutes, m_gameTime.Seconds );
			}

            spriteBatch.Begin(SpriteBlendMode.AlphaBlend);
            spriteBatch.Draw(m_bgTexture, 
				new Rectangle(winOffset.X, winOffset.Y, m_bgTexture.Width, m_bgTexture.Height), 
				Color.White);
            spriteBatch.Draw(m_texture, 
				dstRc, srcRc, Color.White);

			// gamertag
			if ( m_gamerTag != null ) {

				// The tag is drawn twice in white at offsets around the black copy, which is drawn
				// last so it sits on top with a light edge.
				spriteBatch.DrawString( BaseServices.UITexMgr.Font, m_gamerTag,
						new Vector2( winOffset.X + 27, winOffset.Y + 792 ), Color.White );
				spriteBatch.DrawString( BaseServices.UITexMgr.Font, m_gamerTag,
						new Vector2( winOffset.X + 30, winOffset.Y + 795 ), Color.White );
				spriteBatch.DrawString( BaseServices.UITexMgr.Font, m_gamerTag,
						new Vector2( winOffset.X + 28, winOffset.Y + 793 ), Color.Black );
			}

			spriteBatch.DrawString( BaseServices.UITexMgr.Font, strTime,
					new Vector2( winOffset.X + 28, winOffset.Y + 838 ), Color.Black );

			spriteBatch.End();
        }
        
        public void OnButtonStatusChanged(
            IViewMgr viewMgr,
            VirtualButtons btn,
            bool bPressed)
        {
        }
        #endregion

    }
}
