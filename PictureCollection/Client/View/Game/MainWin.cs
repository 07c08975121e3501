/*
 * Coordinates three child windows: an image window, a trial window and a picture selector, using a
 * small state machine. In Idle, button events go first to the trial window and then to the image
 * window; pressing Tab during a slideshow starts a hand-over. Update then waits until the image
 * window reports external control, opens the selector on the current image, and keeps copying the
 * chosen picture back. When the selector hides, control returns to the image window. Init must run
 * before any button event or property read, because the children are only created there.
 */
using Libs.Core.WindowManager;
using Libs.Core.WindowManager.Effects;
using Libs.UI;
using Libs.UI.Stack;
using Libs.UI.Widgets;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using PictureCollection.Client.Profile.DB;
using PictureCollection.EngineBridge;
using BeltaRo.Input;

namespace PictureCollection.Client.View.Game
{
    class MainWin : WindowBase
    {
        GameBaseServices m_baseServices;

        ImageWin m_winImage;
        TrialWin m_winTrial;
        WinOptionsPics m_winImageSelect;

        State m_state;
        /// <summary>
        /// Closed is never assigned in this class; the other states move Idle → WaitingForMenu →
        /// ImageBegin → Image → Idle.
        /// </summary>
        enum State
        {
            Idle,
            WaitingForMenu,
            ImageBegin,
            Image,
            Closed,
        }

        public MainWin(GameBaseServices baseServices)
            : base(baseServices)
        {
            m_baseServices = baseServices;
            m_state = State.Idle;

            m_baseServices.UpdateConfig();
        }

        /// <summary>
        /// Both properties pass the request flags through from the image window, so they throw if
        /// read before Init has created it.
        /// </summary>
        public bool CloseRequested
        {
            get { return m_winImage.CloseRequested; }
        }
        public bool ShutdownRequested
        {
            get { return m_winImage.ShutdownRequested; }
        }

        public void HackOnButtonStatusChanged(IViewMgr viewMgr, VirtualButtons btn, bool bPressed)
        {
            if (m_state == State.Idle)
            {
                // The trial window gets the event first, and returning true consumes it so the
                // image window never sees it.
                if (m_winTrial.HackOnButtonStatusChanged(viewMgr, btn, bPressed))
                {
                    return;
                }
                if (m_winImage != null)
                {
                    m_winImage.HackOnButtonStatusChanged(viewMgr, btn, bPressed);
                    if (m_winImage.IsInSlideshow)
                    {
                        // Only a Tab press during a slideshow hands over control; the state change
                        // waits for Update to confirm the image window is under external control.
                        if (bPressed && btn == VirtualButtons.Tab)
                        {
                            m_winImage.TakeControl(true);
                            m_state = State.WaitingForMenu;
                            return;
                        }
                    }
                }
            }
            else if (m_state == State.Image)
            {
                // While the selector is open, every button event goes to it and none reach the
                // trial or image windows.
                m_winImageSelect.HackOnButtonStatusChanged(btn, bPressed);                
            }
        }

        public override void Init(IWindowMgr winMgr)
        {
            base.Init(winMgr);

            // Children are added in this order: image, selector, then trial.
            m_winTrial = new TrialWin(m_baseServices);
            m_winImageSelect = new WinOptionsPics(m_baseServices);
            m_winImage = new ImageWin(m_baseServices);
            winMgr.AddChild(this, m_winImage);
            winMgr.AddChild(this, m_winImageSelect);
            winMgr.AddChild(this, m_winTrial);
        }

        public override void Update(IWindowMgr winMgr)
        {
            base.Update(winMgr);

            switch (m_state)
            {
                default:
                    break;
                // The hand-over takes at least two frames: this frame sees external control, and
                // the next frame, in ImageBegin, opens the selector.
                case State.WaitingForMenu:
                    if (m_winImage.IsInExternalControl)
                    {
                        m_state = State.ImageBegin;
                    }
                    break;
                case State.ImageBegin:
                    // The selector is seeded with the image currently shown, so it opens on that
                    // picture.
                    m_winImageSelect.PicId = m_winImage.CurrentImageId;
                    m_winImageSelect.Visible = true;
                    m_state = State.Image;
                    break;

                case State.Image:
                    // The picture id is copied on every frame that the selector reports a
                    // selection, not only once.
                    if (m_winImageSelect.SelectedPic)
                    {
                        m_winImage.CurrentImageId = m_winImageSelect.PicId;
                    }
                    // The selector hides itself after fading out, and that ends the menu and gives
                    // control back to the image window.
                    if (!m_winImageSelect.Visible)
                    {
                        m_state = State.Idle;
                        m_winImage.TakeControl(false);
                    }
                    break;
            }
        }

        public override void Draw(Point winOffset)
        {
            base.Draw(winOffset);
        }

    }
}
