using Libs.UI.Stack;
using Libs.Core.WindowManager;
using PictureCollection.Client.View.Game;
using PictureCollection.EngineBridge;
using Libs.UI.Stack.View;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Input;
using PictureCollection.Properties;

namespace PictureCollection.Client.View.Menu
{
    // --------------------------------------------------------------------------------------------
    /// <summary>
    /// Main menu view that shows the start screen and launches the slideshow.
    /// </summary>
    internal class MainMenuEmpty : ViewBaseEx
    {
        // Screen state enum for the main menu state machine.
        private enum State
        {
            Begin,      // The menu is start up
            Waiting,    // Waiting for press enter dialog
            InGame,     // The main stack is open and is **waiting** for its close request
            Launch,     // The main stack is launched
            CloseBegin, // Close of the main menu begins
            Closed      // The main menu is completely closed
        }

        // state enum of the main menu
        private State m_state = State.Begin;

        // The base service reference
        private GameBaseServices m_gameBaseServices;
        /// <summary>
        /// Holds the ImageShow view pushed in Launch. OnEvent reads its ShutdownRequested flag when
        /// focus returns.
        /// </summary>
        private ImageShow m_hack;
        private bool bCloseNow = false;

        // ------------------------------------------------------------------------------
        // Constructor
        public MainMenuEmpty(GameBaseServices baseServices)
            : base(baseServices)
        {
            m_gameBaseServices = baseServices;
        }

        // Render mode
        public override ViewRenderMode RenderMode
        {
            get { return ViewRenderMode.TransparentSingleton; }
        }

        // active flag
        public bool IsActive
        {
            // The menu reports itself inactive as soon as the ImageShow requests shutdown, before
            // the state machine reaches Closed.
            get { return m_state != State.CloseBegin && m_state != State.Closed && !bCloseNow; }
        }

        // ------------------------------------------------------------------------------
        // OnEvent
        public override void OnEvent(ViewEvent viewEvent, bool b)
        {
            if (viewEvent == ViewEvent.Focus)
            {
                if (b)
                {
                    // Focus returns here when the PressStartView closes. That is the signal to
                    // launch the slideshow.
                    if(m_state == State.Waiting)
                    {
                        m_state = State.Launch;
                    }
                    else if (m_state == State.InGame)
                    {
                        // The ImageShow has closed. If it asked for shutdown, the menu closes.
                        // Otherwise the menu goes back to Begin and shows the start screen again.
                        // m_hack is always set in InGame, because Launch creates it first.
                        m_state = m_hack.ShutdownRequested ? State.CloseBegin : State.Begin;

                    }

                }
                
            }
            base.OnEvent(viewEvent, b);
        }

        // Update
        public override void Update(IViewMgr viewMgr)
        {

            // This flag is never cleared once set.
            if(m_hack != null && m_hack.ShutdownRequested)
            {
                bCloseNow = true;
            }

            // Each case moves one step per Update. Waiting and InGame have no case, because only
            // focus events in OnEvent move them on.
            switch (m_state)
            {
                case State.Begin: // The menu is starting up
                    m_state = State.Waiting;
                    viewMgr.Push(new PressStartView(m_gameBaseServices, false, Strings.Credits_text, Strings.Credits_title, false, m_gameBaseServices.SoundEffects.MusicLoopId));
                    break;

                case State.Launch:
                    m_state = State.InGame;
                    m_hack = new ImageShow(m_gameBaseServices);
                    viewMgr.Push(m_hack);
                    break;

                case State.CloseBegin: // Close of the main menu begins
                    m_state = State.Closed;
                    viewMgr.Close(this);
                    break;
            }
            base.Update(viewMgr);
        }
    }
}
