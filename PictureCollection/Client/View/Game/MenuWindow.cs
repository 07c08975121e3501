using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Libs.Core;
using Libs.Core.WindowManager;
using Libs.Render;
using Libs.Services.Audio;
using Libs.UI.Stack;
using Libs.Util;
using BeltaRo.Input;
using BeltaRo.Transition;
using PictureCollection.EngineBridge;


namespace PictureCollection.Client.View.Game {
	/// <summary>
	/// Renders a vertical menu of five level images over a background texture, with the selected
	/// image enlarged and backed by an additive glow. Each item's position and size come from a
	/// TransitionVector4 whose target Value is recomputed every Update from the current selection.
	/// Left and right buttons move the selection with wrap-around, and the down button turns the
	/// selection into a Result code that the caller reads; Result stays -1 until then. CloseRequest
	/// only sets a flag, and the window is closed on the next Update.
	/// </summary>
	public class MenuWindow : EngineWindow {

		#region private members
		
		const int NOFITEMS = 5;
        Texture2D m_texture, m_glowTex;
        /// <summary>
        /// Each vector holds the item centre in X and Y and its width and height in Z and W; the
        /// draw code turns these into top-left rectangles.
        /// </summary>
        TransitionVector4[] m_itemRect = new TransitionVector4[NOFITEMS];
        bool m_bDoClose = false;
		GameBaseServices m_baseServices;
		SpriteBatch m_spriteBatchEx;
        int m_responese = -1;
        /// <summary>
        /// Index 2 is the middle of the five items; the setter does not range-check, and an
        /// out-of-range value highlights nothing and picks no result until a button press wraps it
        /// back into 0 to 4.
        /// </summary>
        int m_selected = 2;
		#endregion

		#region ctor

        public MenuWindow(
            GameBaseServices baseServices,
            Texture2D backgroundImage
            )
            : base(baseServices) {
			m_baseServices = baseServices;
			m_spriteBatchEx = m_baseServices.SpriteBatch;
            m_texture = backgroundImage;
			m_glowTex = m_baseServices.TexMgr.BarGlow;
            InitItemRects();
        }
		#endregion

		#region properties
		
		public int Result {
            get { return m_responese; }
        }
        
        public int Selected {
            set { m_selected = value; }
        }
        
        public Texture2D Texture {
            set { m_texture = value; }
        }

        #endregion
        
        #region methods

        public void CloseRequest() {
            m_bDoClose = true;
        }

        public override void Update(IWindowMgr winMgr) {
            base.Update(winMgr);
            if (m_bDoClose) {
                winMgr.Close(this);
                m_bDoClose = false;
            }
	        UpdateItemRects();
        }

        public override void Draw(Point winOffset) {
            base.Draw(winOffset);
            m_spriteBatchEx.Begin();
            m_spriteBatchEx.Draw(m_texture, new Rectangle(winOffset.X, winOffset.Y, m_texture.Width, m_texture.Height), Color.White);
            m_spriteBatchEx.End();
            DrawMenuBars(winOffset);
        }

        public void OnButtonStatusChanged(IViewMgr viewMgr,
                    VirtualButtons btn, bool bPressed) {
            // Only presses act; releases are ignored.
            if (!bPressed)
                return;

            switch (btn) {

            case VirtualButtons.MenuLeft:
            case VirtualButtons.Joy1Left:
            case VirtualButtons.Joy2Left:
                m_selected--;
				m_baseServices.AudioMgr.Play( m_baseServices.SoundEffects.GetMenuSound( MenuSound.Move ) );
                break;
            case VirtualButtons.MenuRight:
            case VirtualButtons.Joy1Right:
            case VirtualButtons.Joy2Right:
				m_baseServices.AudioMgr.Play( m_baseServices.SoundEffects.GetMenuSound( MenuSound.Move ) );
                m_selected++;
                break;
			case VirtualButtons.MenuDown:
				m_baseServices.AudioMgr.Play( m_baseServices.SoundEffects.SnapSoundId );
				SetResponse();
				break;
            }
            // Wraps the selection after any change: 5 becomes 0 and -1 becomes 4.
            if ( m_selected >= NOFITEMS )
                m_selected = 0;
            if ( m_selected < 0 )
                m_selected = NOFITEMS - 1;
        }

        public void DrawMenuBars(Point winOffset) {
            // First pass draws only the glow with additive blending, so the bars drawn in the
            // second pass sit on top of it.
            m_spriteBatchEx.Begin(SpriteBlendMode.Additive);
            int xOffset = (m_texture.Width - m_baseServices.TexMgr.Level(0).Width) / 2;;

            for ( int i = 0; i < NOFITEMS; i++ ) {
				Texture2D tex = m_baseServices.TexMgr.Level(i);
                int x = (int)(m_itemRect[i].Value.X - m_itemRect[i].Value.Z / 2) + winOffset.X;
                int y = (int)(m_itemRect[i].Value.Y - m_itemRect[i].Value.W / 2) + winOffset.Y;
                int w = (int)m_itemRect[i].Value.Z;
                int h = (int)m_itemRect[i].Value.W;

				if ( i == m_selected ) {
					// The glow is enlarged by half the glow texture's height and shifted back by
					// half that amount so it stays centred; a 64-pixel-high glow texture grows the
					// rectangle by 32 and moves it by 16.
					int glowOffset = ( i == m_selected ) ? ( m_glowTex.Height / 2 ) : 0;
					Rectangle dstRc = new Rectangle( x - glowOffset/2, y - glowOffset/2, w + glowOffset, h + glowOffset );
					m_spriteBatchEx.Draw( m_glowTex, dstRc, Color.White );
				}
            }
		    m_spriteBatchEx.End();


            m_spriteBatchEx.Begin();
            xOffset = (m_texture.Width - m_baseServices.TexMgr.Level(0).Width) / 2;;

            for ( int i = 0; i < NOFITEMS; i++ ) {
				Texture2D tex = m_baseServices.TexMgr.Level(i);
                // Converts centre and size to a top-left corner, for example centre 400 with width
                // 150 gives x = 325 before the window offset.
                int x = (int)(m_itemRect[i].Value.X - m_itemRect[i].Value.Z / 2) + winOffset.X;
                int y = (int)(m_itemRect[i].Value.Y - m_itemRect[i].Value.W / 2) + winOffset.Y;
                int w = (int)m_itemRect[i].Value.Z;
                int h = (int)m_itemRect[i].Value.W;
                Rectangle rc = new Rectangle(x, y, w, h);
                m_spriteBatchEx.Draw(tex, rc, Color.White);
 
           }

            m_spriteBatchEx.End();
        }

        /// <summary>
        /// Every item starts as a zero-sized rectangle at height 320 in the middle of the
        /// background, then UpdateItemRects gives each its laid-out target.
        /// </summary>
        private void InitItemRects() {
            int xOffset = (m_texture.Width) / 2;
            int yOffset = m_baseServices.TexMgr.Level(0).Height;
            for ( int i = 0; i < NOFITEMS; i++ ) {
                m_itemRect[i] = new TransitionVector4(30, TransitionType.Linear);
				Texture2D tex = m_baseServices.TexMgr.Level(i);
                m_itemRect[i].ActualValue = new Vector4((float)xOffset, 320, 0, 0);
            }
            UpdateItemRects();
        }

        /// <summary>
        /// Stacks items downwards from the height of the first level image. An unselected item is
        /// placed and then moves the cursor down by 1.4 times its height; the selected one first
        /// adds a 0.1-height gap, is sized 1.5 times, then adds 1.5 times its height. With heights
        /// of 100 and item 2 selected, the centres are 100, 240, 390 (150 by 150), 540 and 680.
        /// </summary>
        private void UpdateItemRects() {
            int xOffset = (m_texture.Width) / 2;
            int yOffset = m_baseServices.TexMgr.Level(0).Height;
            for ( int i = 0; i < NOFITEMS; i++ ) {
				Texture2D tex = m_baseServices.TexMgr.Level(i);

                if ( i != m_selected ) {
                    m_itemRect[i].Value = new Vector4((float)xOffset, (float)yOffset, (float)tex.Width, (float)tex.Height);
                    yOffset += (int)(tex.Height * 1.4F);
                } else {
                    yOffset += (int)(tex.Height * 0.1F);
                    m_itemRect[i].Value = new Vector4((float)xOffset, (float)yOffset, tex.Width * 1.5F, tex.Height * 1.5F);
                    yOffset += (int)(tex.Height * 1.5F);
                }
                m_itemRect[i].Update();
            }
        }
        
        private void SetResponse() {
            // Maps the five positions to result codes 2, 3, 4, 5 and 7; any other selection leaves
            // the previous result in place.
            switch ( m_selected ) {
                case 0:
                    m_responese = 2;
                    break;
                case 1:
                    m_responese = 3;
                    break;
                case 2:
                    m_responese = 4;
                    break;
                case 3:
                    m_responese = 5;
                    break;
                case 4:
                    m_responese = 7;
                    break;
            }
        }
        #endregion
    }

}
