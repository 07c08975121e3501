/*
 * Shows one texture on a black background, either centered at its own size or stretched to fill
 * the viewport. It closes through the view manager after a timeout or when A, B or C is pressed.
 * All three constructors go through Init, and a secondsVisible of zero or less means there is no
 * timeout. Update counts calls and treats 60 of them as one second.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using BeltaRo.Input;
using Libs.UI.Stack.Effects;

namespace Libs.UI.Stack.View {
    public class ImageView : ViewBase {
        private ViewBaseServices m_baseServices;

        private GraphicsDevice m_device;
        private Texture2D m_texture;
        private SpriteBatch m_spriteBatch;

        private Rectangle m_ImageRect;

        private int m_updateCounter = 0;
        private int m_secondsVisible = 0;

        public ImageView( ViewBaseServices baseServices, Texture2D inputImage ) {
            this.Init( baseServices, inputImage, -1, false );
        }

        public ImageView( ViewBaseServices baseServices, Texture2D inputImage, int secondsVisible ) {
            this.Init( baseServices, inputImage, secondsVisible, false );
        }

        public ImageView( ViewBaseServices baseServices, Texture2D inputImage, int secondsVisible, bool bStrech ) {
            this.Init( baseServices, inputImage, secondsVisible, bStrech );
        }

        private void Init( ViewBaseServices baseServices, Texture2D inputImage, int secondsVisible, bool bStretch ) {
            m_baseServices = baseServices;
            m_device = m_baseServices.Device;
            m_spriteBatch = m_baseServices.SpriteBatch;
            m_updateCounter = 0;
            m_secondsVisible = secondsVisible;

            m_texture = inputImage;
            int textureWidth = m_texture.Width;
            int textureHeight = m_texture.Height;

            if ( !bStretch ) {
                // Centering uses integer division: an 800x600 viewport and a 200x100 texture give
                // X = 400 - 100 = 300 and Y = 300 - 50 = 250. A texture larger than the viewport
                // gets negative coordinates.
                m_ImageRect.X = m_device.Viewport.Width / 2 - textureWidth / 2;
                m_ImageRect.Y = m_device.Viewport.Height / 2 - textureHeight / 2;
                m_ImageRect.Width = m_texture.Width;
                m_ImageRect.Height = m_texture.Height;
            }
            else {
                m_ImageRect.X = 0;
                m_ImageRect.Y = 0;
                m_ImageRect.Width = m_device.Viewport.Width;
                m_ImageRect.Height = m_device.Viewport.Height;
            }
        }

        public override void Update( IViewMgr viewMgr ) {
            if ( m_secondsVisible > 0 ) {
                m_updateCounter++;

                // Closes once the counter passes secondsVisible * 60, so with 3 seconds the close
                // is requested on update 181. The timing depends on how many updates run, not on
                // elapsed time.
                if ( m_updateCounter > ( m_secondsVisible * 60 ) ) {
                    viewMgr.Close( this );
                }
            }
        }

        public override void Draw() {
            // Clears the whole screen every frame, so areas outside a centered image stay black.
            m_device.Clear( Color.Black );
            if ( m_texture != null ) {
                m_spriteBatch.Begin(SpriteBlendMode.AlphaBlend);
                m_spriteBatch.Draw( m_texture, m_ImageRect, Color.White );
                m_spriteBatch.End();
            }
        }

        public override void OnButtonStatusChanged( IViewMgr viewMgr, VirtualButtons btn, bool bPressed ) {
            if ( bPressed ) {
                // Only presses of A, B or C close the view; releases and all other buttons are
                // ignored.
                bool bPress = ( btn == VirtualButtons.A || btn == VirtualButtons.B || btn == VirtualButtons.C );

                if ( bPress ) {
                    viewMgr.Close( this );
                }
            }
        }
    }
}
