/*
 * Confirmation dialog that slides a texture into view, waits for a button press and reports Yes or
 * No through Result. Showing and hiding both go through the Active setter, which clears the answer
 * on show and gives the position transition its on-screen or off-screen point. Update advances the
 * transition each frame and copies it into the window Position. OnButtonStatusChanged must be fed
 * input by its owner and reacts only while the dialog is visible. Closing is deferred:
 * CloseRequest sets a flag that the next Update hands to the window manager.
 */
using PictureCollection.EngineBridge;

using Libs.Core.WindowManager;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Libs.UI.Stack;
using BeltaRo.Input;
using BeltaRo.Transition;

namespace PictureCollection.Client.View.Game
{
    // --------------------------------------------------------------------------------------------
    // Dialog window asking the user to confirm
    public class AreYouSureWindow : EngineWindow
    {
        // Response type
        public enum Response
        {
            Undefined,
            Yes,
            No
        }

        private TransitionVector2 m_position = new TransitionVector2(45, TransitionType.easeOut);
        private Texture2D m_texture;
        private bool m_bDoClose;
        private bool m_bVisible;
        private Response m_responese;
        private GameBaseServices m_baseServices;
        private SpriteBatch m_spriteBatchEx;

        public AreYouSureWindow(GameBaseServices baseServices, Texture2D dialogTexture)
            : base(baseServices)
        {
            m_baseServices = baseServices;
            m_spriteBatchEx = m_baseServices.SpriteBatch;
            m_texture = dialogTexture;
            // Starts at the same off-screen point the Active setter uses for hiding, so the first
            // show slides up from below.
            m_position.ActualValue = new Vector2(100, 1920);
            Rect = new Rectangle(0, 0, m_texture.Width, m_texture.Height);
            IsTransparent = true;
        }

        /// <summary>
        /// Stays Undefined from the moment Active is set true until A, B or Start answers, so
        /// callers can poll it once the dialog has hidden itself.
        /// </summary>
        public Response Result
        {
            get
            {
                return m_responese;
            }

            set
            {
                m_responese = value;
            }
        }

        public bool Active
        {
            get
            {
                return m_bVisible;
            }

            set
            {
                if (value)
                {
                    m_responese = Response.Undefined;
                }
                // The dialog is snapped below the screen and Position synced only on a
                // hidden-to-visible change, so re-showing a visible dialog does not restart the
                // slide.
                if (value && !m_bVisible)
                {
                    m_position.ActualValue = new Vector2(100, 1900);
                    Position = new Point((int)m_position.Value.X, (int)m_position.Value.Y);
                }
                m_bVisible = value;
                // Centres the texture horizontally on a 1920-wide layout in scaled units. With
                // scale 1 and an 800-wide texture, X is (1920-800)/2 = 560 and Y is 200; on a
                // non-widescreen display X becomes 410.
                var val = new Vector2((1920 - m_texture.Width / m_baseServices.ResolutionScale.X) / 2 * m_baseServices.ResolutionScale.X, 200 * m_baseServices.ResolutionScale.Y);
                if (!m_baseServices.IsWideScreen)
                {
                    val.X -= 150;
                }
                m_position.Value = m_bVisible ? val : new Vector2(100, 1920);
            }
        }

        public Texture2D Texture
        {
            set
            {
                m_texture = value;
            }
        }

        public void CloseRequest()
        {
            m_bDoClose = true;
        }

        /// <summary>
        /// The flag is cleared after Close, so one request closes the window only once.
        /// </summary>
        public override void Update(IWindowMgr winMgr)
        {
            base.Update(winMgr);
            if (m_bDoClose)
            {
                winMgr.Close(this);
                m_bDoClose = false;
            }
            m_position.Update();
            Position = new Point((int)m_position.Value.X, (int)m_position.Value.Y);
        }

        public override void Draw(Point winOffset)
        {
            base.Draw(winOffset);
            m_spriteBatchEx.Begin();
            m_spriteBatchEx.Draw(m_texture, new Rectangle(winOffset.X, winOffset.Y, m_texture.Width, m_texture.Height), Color.White);
            m_spriteBatchEx.End();
        }

        public void OnButtonStatusChanged(IViewMgr viewMgr, VirtualButtons btn, bool bPressed)
        {
            // Update when being active
            if (m_bVisible)
            {
                if (bPressed)
                {
                    switch (btn)
                    {
                        case VirtualButtons.A:
                            m_baseServices.AudioMgr.Play(m_baseServices.SoundEffects.GetMenuSound(MenuSound.Select));
                            m_responese = Response.Yes;
                            // Setting Active false keeps the answer, because the setter resets
                            // Result only when the value is true.
                            Active = false;
                            break;

                        case VirtualButtons.B:
                        case VirtualButtons.Start:
                            m_baseServices.AudioMgr.Play(m_baseServices.SoundEffects.GetMenuSound(MenuSound.Select));
                            m_responese = Response.No;
                            Active = false;
                            break;
                    }
                }
            }
        }
    }
}
