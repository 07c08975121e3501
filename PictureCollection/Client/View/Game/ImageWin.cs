/*
 * Runs a full-screen picture slideshow and the puzzle game opened from it, all steered by one
 * State value. The input handler mostly records requests in flags and state. Update then acts on
 * them with the window manager, attaches and positions child windows, advances the picture timer
 * and runs the transition effects. Draw renders the outgoing and incoming pictures at their
 * current alphas. The slideshow cycles through FadingIn, Idle and Active, while OK leads through
 * MenuRunning, GameRunning, ShowHighScore and GameClosing back to FadingIn. Which pictures appear,
 * and how long each stays, comes from the player's IGameOptions.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Libs.UI.Stack;
using Libs.Core.WindowManager;
using Libs.Util;
using Libs.Util.Xna;
using Libs.Core.WindowManager.Effects;
using Libs.Services.Storage.Profile.DB;
using Libs.Services.Storage.DB;

using BeltaRo.Input;
using BeltaRo.Transition;

using PictureCollection.EngineBridge;
using PictureCollection.Client.Profile.DB;
using Microsoft.Xna.Framework.GamerServices;


namespace PictureCollection.Client.View.Game
{


    #region ImageWindow
    //****************************************************************************
    //
    // ImageWindow 
    //
    //****************************************************************************
    class ImageWin : WindowBase
    {
        /// <summary>
        /// Idle, FadingIn and Active form the slideshow, and the Menu, Game and ShowHighScore
        /// states cover the puzzle. The next Update turns BeginClose and BeginShutdown into Closed
        /// and Shutdown, which the owner polls.
        /// </summary>
        private enum State
        {
            Idle = 0,
            Active = 1,
            FadingIn = 2,
            MenuStarting = 3,
            MenuRunning = 4,
            GameStarting = 5,
            GameRunning = 6,
            ShowHighScore = 7,
            GameClosing = 8,
            ExternalControlBegin = 9,
            ExternalControl = 10,

            BeginClose = 11,
            Closed = 12,
            BeginShutdown = 13,
            Shutdown = 14,
        }

        /// <summary>
        /// One effect is picked at random each time the slideshow delay runs out. LastEntry is
        /// passed to the randomizer as the bound, so the real effects must stay below it.
        /// </summary>
        private enum Effect
        {
            FadingOut = 0,
            FadePartial = 1,
            SlideUp = 2,
            SlideDown = 3,

            LastEntry = 4   // Counts the enumeration items
        }

        private GameBaseServices m_baseServices = null;
        /// <summary>
        /// Options of the profile picked in the constructor; they decide which pictures are visited
        /// and how long each stays.
        /// </summary>
        IGameOptions m_options = null;
        private GraphicsDevice m_device = null;

        /// <summary>
        /// Outgoing picture during a crossfade or slide. Being non-null also marks the current
        /// effect as already set up, and it is cleared when the effect ends.
        /// </summary>
        private Texture2D m_textureOld = null;
        private Texture2D m_texture = null;
        private Texture2D m_textureBlank = null;
        private Texture2D m_blackBackground = null;
        private SpriteBatch m_spriteBatch = null;
        private SpriteBatchEx m_spriteBatchEx = null;
        /// <summary>
        /// Destination rectangles of the incoming and outgoing pictures; SetImage makes the current
        /// one cover the viewport, and the slide effects move its Y.
        /// </summary>
        private Rectangle m_imageRect;
        private Rectangle m_imageOldRect;

        /// <summary>
        /// Counts Idle updates since the last picture change; the slideshow advances once it
        /// exceeds PictureDelay * 60.
        /// </summary>
        private int m_updateCounter = 0;
        private int m_currentImageId = 0;
        /// <summary>
        /// Last valid picture index, the image count minus one, e.g. 4 for five images.
        /// </summary>
        private int m_maxImageId = 0;

        // Windows
        private WindowEffectRotate m_effectRotate = null;
        /// <summary>
        /// Applied to the confirmation dialog during a game; Update keeps its angle the negative of
        /// the game window's.
        /// </summary>
        private WindowEffectRotate m_effectRotateExit = null;
        private BaseWindow m_baseWindow = null;
        private MenuWindow m_menuWindow = null;
        private GameWindow m_gameWindow = null;
        private SideBarWindow m_sideBarWindow = null;
        private RocketWindow m_rocketWindow = null;
        private BarWindow m_barWindow = null;
        private AreYouSureWindow m_areYouSureWindow = null;
        private TrialWin m_trialWindow = null;
        private HighscoreWindow m_highscoreWindow = null;

        /// <summary>
        /// Set on the first Update, once the bar, base and side bar windows are attached to this
        /// window.
        /// </summary>
        private bool m_bBarHelpLoaded = false;
        /// <summary>
        /// Set by the input handler so that the next Update, which has the window manager, attaches
        /// the exit dialog to the base window.
        /// </summary>
        private bool m_bCreateAreYouSureWindow = false;
        /// <summary>
        /// True while a confirmation dialog is open; Update reads its Result once the dialog is no
        /// longer active.
        /// </summary>
        private bool m_bWaitingForConfirm = false;
        /// <summary>
        /// Set by TakeControl(true) until Update finds the slideshow Idle with the bar hidden and
        /// enters ExternalControlBegin.
        /// </summary>
        private bool m_bWaitingIdle = false;


        State m_state = State.FadingIn;
        Effect m_effect = Effect.FadingOut;
        /// <summary>
        /// Set by OK. The menu starts on the first Update that finds the slideshow Idle, so a
        /// running transition finishes first.
        /// </summary>
        bool m_bGamePending = false;
        /// <summary>
        /// Animated values advanced once per Update; their values are read back every frame to move
        /// the pictures and child windows.
        /// </summary>
        TransitionValue m_textureAlpha = new TransitionValue(20, TransitionType.Smooth);
        TransitionValue m_textureOldAlpha = new TransitionValue(25, TransitionType.Smooth);
        TransitionValue m_yPosition = new TransitionValue(20, TransitionType.Smooth);
        TransitionValue m_textureWhiteAlpha = new TransitionValue(70, TransitionType.easeIn);
        TransitionVector2 m_menuPosition = new TransitionVector2(50, TransitionType.easeIn);
        TransitionVector2 m_gamePosition = new TransitionVector2(50, TransitionType.easeIn);
        TransitionVector2 m_highscorePosition = new TransitionVector2(50, TransitionType.easeIn);
        TransitionValue m_gameWindowAngle = new TransitionValue(15, TransitionType.Smooth);
        /// <summary>
        /// Trial window coordinates: placed at 0.5 when the menu starts and eased to 0.35 and 0.81
        /// when a game begins.
        /// </summary>
        TransitionValue m_trialWinXPos = new TransitionValue(420, TransitionType.Smooth);
        TransitionValue m_trialWinYPos = new TransitionValue(350, TransitionType.Smooth);


        public ImageWin(GameBaseServices baseServices)
            : base(baseServices)
        {
            // Options come from the profile of the last controlling player, so picture enabling
            // and the delay are per player.
            IDBTableMgr localProfile =
                baseServices.StorageMgr.GetPlayerProfile(InputConfig.LastControllingPlayer);
            m_options = localProfile.Get<IGameOptions>();
            m_baseServices = baseServices;
            m_device = m_baseServices.Device;
            m_spriteBatch = m_baseServices.SpriteBatch;
            m_spriteBatchEx = m_baseServices.SpriteBatchEx;

            m_maxImageId = m_baseServices.TexMgr.GetNofImages - 1;
            m_updateCounter = 0;

            baseServices.AudioMgr.Play(baseServices.SoundEffects.MusicMenuId);

            // The first picture fades in from transparent, and FadingIn lasts until its alpha
            // reaches 1.
            m_textureAlpha.ActualValue = 0.0f;
            m_textureOldAlpha.ActualValue = 0.0f;
            m_textureAlpha.Value = 1.0f;
            m_textureWhiteAlpha.ActualValue = 0.0f;

            // Degrees times pi/180 gives radians. The game window waits turned -90 degrees, and
            // StartGame swings it to 2 degrees.
            m_gameWindowAngle.ActualValue = -90 * 0.0174532925f;

            // Child window positions start at y 1200, below the 1080-high base window, so they
            // slide into view when their targets change.
            m_menuPosition.ActualValue = new Vector2(900, 1200);
            m_gamePosition.ActualValue = new Vector2(300, 1200);
            m_highscorePosition.ActualValue = new Vector2(600, 1200);

            m_state = State.FadingIn;

            // ResetImage searches enabled pictures up to m_maxImageId through m_options, and
            // SetImage sizes to m_device's viewport, so both must follow the assignments above.
            ResetImage();
            SetImage();

            m_blackBackground = baseServices.TexMgr.BlackBackground;
            m_textureBlank = baseServices.ContentMgr.Load<Texture2D>("Textures/white");

            m_barWindow = new BarWindow(baseServices);

            m_baseWindow = new BaseWindow(m_baseServices,
                m_baseServices.ContentMgr.Load<Texture2D>("Textures/15puzzleGame"));
            m_baseWindow.Rect = new Rectangle(0, 0, 1920, 1080);
            // The base and side bar windows stay inactive until StartMenu; they are attached as
            // children on the first Update.
            m_baseWindow.Active = false;

            m_sideBarWindow = new SideBarWindow(m_baseServices); 
            m_sideBarWindow.Active = false;

        }


        // ButtonStatusChanged
        public void HackOnButtonStatusChanged(IViewMgr viewMgr, VirtualButtons btn, bool bPressed)
        {
            // Only presses are handled; releases are ignored. An active dialog takes the press
            // alone, and otherwise the current state decides what the button does.
            if (bPressed)
            {
                // An open confirmation dialog swallows every press, so the game and slideshow get
                // no input until it closes.
                if (m_areYouSureWindow != null && m_areYouSureWindow.Active)
                {
                    m_areYouSureWindow.OnButtonStatusChanged(viewMgr, btn, bPressed);
                    return;
                }

                if (m_state == State.MenuRunning)
                {
                    m_menuWindow.OnButtonStatusChanged(viewMgr, btn, bPressed);
                }

                // Cancel or Back during a game opens the dialog created in StartMenu. Because
                // m_bWaitingForConfirm is set first, the switch below does not pass the same press
                // on to the game window.
                if (m_state == State.GameRunning)
                {
                    switch (btn)
                    {
                        case VirtualButtons.Cancel:
                        case VirtualButtons.Back:
                            {
                                m_areYouSureWindow.Active = true;
                                m_bWaitingForConfirm = true;
                            }
                            break;
                    }
                }

                switch (m_state)
                {
                    // On the high score screen, any of the three dismiss buttons ends the game and
                    // returns to the slideshow.
                    case State.ShowHighScore:
                        {
                            switch (btn)
                            {
                                case VirtualButtons.Back:
                                case VirtualButtons.OK:
                                case VirtualButtons.Cancel:
                                    {
                                        CloseGame();
                                    }
                                    break;
                            }
                        }
                        break;

                    case State.GameRunning:
                        {
                            if (!m_bWaitingForConfirm)
                            {
                                if (m_gameWindow != null)
                                {
                                    m_gameWindow.OnButtonStatusChanged(viewMgr, btn, bPressed);
                                }
                            }
                        }
                        break;

                    // In the menu, Cancel and Back close the game; other buttons reached the menu
                    // window through the call above.
                    case State.MenuRunning:
                        {
                            switch (btn)
                            {
                                case VirtualButtons.Cancel:
                                case VirtualButtons.Back:
                                    {
                                        CloseGame();
                                    }
                                    break;
                            }

                            if (m_gameWindow != null)
                            {
                                m_gameWindow.OnButtonStatusChanged(viewMgr, btn, bPressed);
                            }
                        }
                        break;

                    // Slideshow states. Cancel and Back act only when Idle, while the stepping and
                    // bar buttons also work mid-transition. The external control states have no
                    // case, so buttons are ignored during them.
                    case State.Active:
                    case State.FadingIn:
                    case State.Idle:
                        {
                            if (IsIdle)
                            {
                                if (bPressed)
                                {
                                    switch (btn)
                                    {
                                        // Stop
                                        case VirtualButtons.Cancel:
                                            {
                                                m_baseServices.AudioMgr.Play(m_baseServices.SoundEffects.GetMenuSound(MenuSound.Select));
                                                // Update turns this into Closed, which the owner
                                                // reads through CloseRequested.
                                                m_state = State.BeginClose;
                                            }
                                            break;

                                        case VirtualButtons.Back: // exit
                                            {
                                                // The exit dialog is created here but attached in
                                                // the next Update, where the window manager is
                                                // available; a Yes there leads to shutdown.
                                                m_areYouSureWindow = new AreYouSureWindow(m_baseServices, m_baseServices.TexMgr.ExitDialog);
                                                m_bCreateAreYouSureWindow = true;

                                                m_areYouSureWindow.Active = true;
                                                m_bWaitingForConfirm = true;
                                            }
                                            break;
                                    }
                                }
                            }


                            switch (btn)
                            {
                                // Left steps back one picture. With a delay set, the index moves
                                // back twice and the forced transition's NextImage moves it
                                // forward once: from 5 with all pictures enabled, 5 -> 4 -> 3,
                                // then the effect shows 4. Without a delay, the picture changes at
                                // once.
                                case VirtualButtons.Left:   // Previous image
                                case VirtualButtons.DPadLeft:
                                case VirtualButtons.ThumbstickLeft:
                                    {
                                        m_barWindow.Active = true;
                                        PreviousImage();
                                        if (m_options.PictureDelay > 0) PreviousImage(); else SetImage();
                                        // MaxValue - 1 means the next Idle increment reaches
                                        // Int32.MaxValue, which exceeds any delay, so a transition
                                        // starts immediately; starting at MaxValue would wrap
                                        // negative on increment.
                                        m_updateCounter = Int32.MaxValue - 1;
                                        m_baseServices.AudioMgr.Play(m_baseServices.SoundEffects.GetMenuSound(MenuSound.Move));
                                    }
                                    break;

                                // With a delay set, Right only forces the timed transition, whose
                                // effect calls NextImage. Without a delay, the next picture is
                                // shown at once.
                                case VirtualButtons.Right:  // Next image
                                case VirtualButtons.DPadRight:
                                case VirtualButtons.ThumbstickRight:
                                    {
                                        m_barWindow.Active = true;
                                        m_updateCounter = Int32.MaxValue - 1;
                                        if (m_options.PictureDelay <= 0) { NextImage(); SetImage(); }
                                        m_baseServices.AudioMgr.Play(m_baseServices.SoundEffects.GetMenuSound(MenuSound.Move));
                                    }
                                    break;

                                case VirtualButtons.Up:   // Show bar
                                case VirtualButtons.DPadUp:
                                case VirtualButtons.ThumbstickUp:
                                    {
                                        // The slide sound plays only when the bar was hidden, so
                                        // repeated Up presses stay silent.
                                        if (!m_barWindow.Active)
                                        {
                                            m_baseServices.AudioMgr.Play(m_baseServices.SoundEffects.SlideSoundId);
                                        }

                                        m_barWindow.Active = true;
                                    }
                                    break;

                                case VirtualButtons.Down:  // Hide bar
                                case VirtualButtons.DPadDown:
                                case VirtualButtons.ThumbstickDown:
                                    {
                                        m_barWindow.Active = false;
                                    }
                                    break;

                                case VirtualButtons.OK:  // Start game
                                    {
                                        // OK is ignored while a game window exists. Otherwise the
                                        // request waits in m_bGamePending for Update, and the menu
                                        // music stops now.
                                        if (m_gameWindow == null)
                                        {
                                            m_bGamePending = true;

                                            m_baseServices.AudioMgr.Stop(m_baseServices.SoundEffects.MusicMenuId);
                                        }
                                    }
                                    break;

                                case VirtualButtons.Menu:  // Enable sound
                                    {
                                        m_baseServices.AudioMgr.Play(m_baseServices.SoundEffects.GetMenuSound(MenuSound.Select));

                                        // Toggles music: volumes below 128 become 200, and
                                        // anything else becomes 0.
                                        if (m_baseServices.Options.MusicVolume < 128)
                                        {
                                            m_baseServices.Options.MusicVolume = 200;
                                        }
                                        else
                                        {
                                            m_baseServices.Options.MusicVolume = 0;
                                        }

                                    }
                                    break;
                            }
                        }
                        break;
                }
            }
        }

        public bool IsInSlideshow
        {
            get
            {
                // True for every slideshow state, including the external control states through
                // IsIdle.
                return m_state == State.Active || m_state == State.FadingIn || IsIdle; 
            }
        }

        public bool IsIdle
        {
            get
            {
                // External control counts as idle here, though the picture timer in Update runs
                // only in State.Idle itself.
                return m_state == State.Idle || m_state == State.ExternalControlBegin || m_state == State.ExternalControl;
            }
        }

        public bool IsInExternalControl
        {
            get
            {
                return m_state == State.ExternalControlBegin || m_state == State.ExternalControl;
            }
        }

        public int CurrentImageId
        {
            get
            {
                return m_currentImageId;
            }
            // Uses the id as given, whether or not that picture is enabled, and swaps the texture
            // at once without a transition.
            set
            {
                m_currentImageId = value;
                SetImage();
            }
        }

        public bool CloseRequested
        {
            get
            {
                // True one Update after Cancel in the Idle slideshow, since Update converts
                // BeginClose to Closed.
                return m_state == State.Closed;
            }
        }

        public bool ShutdownRequested
        {
            get
            {
                // True one Update after the exit dialog is answered Yes: Update first sets
                // BeginShutdown, and the next Update converts it to Shutdown.
                return m_state == State.Shutdown;
            }
        }

        /// <summary>
        /// TakeControl(false) leaves external control for Idle, with the timer reset and the bar
        /// shown. TakeControl(true) only hides the bar and raises m_bWaitingIdle. Update enters
        /// ExternalControlBegin once the state is Idle and the bar reports hidden, so a running
        /// transition or game is not cut short.
        /// </summary>
        public void TakeControl(bool bNow)
        {
            if (!bNow)
            {
                if (m_state == State.ExternalControl || m_state == State.ExternalControlBegin)
                {
                    m_updateCounter = 0;
                    m_state = State.Idle;
                    m_barWindow.Active = true;
                }
            }
            else
            {
                m_bWaitingIdle = true;
                m_barWindow.Active = false;
            }
        }

        /// <summary>
        /// Runs once per frame, and the order matters. Deferred window attachment and close
        /// requests come first. Transitions are then advanced and copied to child windows. The game
        /// branches return early, so the slideshow timer and effects at the end run only outside a
        /// game.
        /// </summary>
        public override void Update(IWindowMgr winMgr)
        {
            base.Update(winMgr);

            if (m_bWaitingIdle)
            {
                // Waits for both Idle and a fully hidden bar; until then the request stays pending
                // across updates.
                if (m_state == State.Idle)
                {
                    if (m_barWindow.Hidden)
                    {
                        m_state = State.ExternalControlBegin;
                        m_bWaitingIdle = false;
                    } 
                }
            }


            if (m_bCreateAreYouSureWindow)
            {
                m_bCreateAreYouSureWindow = false;
                winMgr.AddChild(m_baseWindow, m_areYouSureWindow);
            }

            // Close and shutdown stop the menu music and reach their final state in this same
            // Update.
            if (m_state == State.BeginShutdown || m_state == State.BeginClose)
            {
                m_baseServices.AudioMgr.Stop(m_baseServices.SoundEffects.MusicMenuId);
                m_state = (m_state == State.BeginShutdown ? State.Shutdown : State.Closed);
            }

            // Every transition advances exactly once per Update, before the reads below use the
            // new values.
            m_textureAlpha.Update();
            m_textureOldAlpha.Update();
            m_textureWhiteAlpha.Update();
            m_yPosition.Update();
            m_gameWindowAngle.Update();
            m_gamePosition.Update();
            m_highscorePosition.Update();
            m_menuPosition.Update();


            // Child windows need the window manager, which the constructor lacks, so they are
            // attached on the first Update.
            if (!m_bBarHelpLoaded)
            {
                m_bBarHelpLoaded = true;
                winMgr.AddChild(this, m_barWindow);

                winMgr.AddChild(this, m_baseWindow);
                winMgr.AddChild(this, m_sideBarWindow);
            }



            // A game window exists only after StartGame, which also created both rotate effects
            // and the high score window used here.
            if (m_gameWindow != null)
            {
                m_gameWindow.Position = new Point((int)m_gamePosition.Value.X, (int)m_gamePosition.Value.Y);

                m_effectRotate.Angle = m_gameWindowAngle.Value;
                m_effectRotateExit.Angle = -m_gameWindowAngle.Value;

                m_highscoreWindow.Position = new Point((int)m_highscorePosition.Value.X, (int)m_highscorePosition.Value.Y);
            }

            if (m_menuWindow != null)
            {
                m_menuWindow.Position = new Point((int)m_menuPosition.Value.X, (int)m_menuPosition.Value.Y);
            }

            // The pending game waits for Idle, so an OK during a transition opens the menu once
            // that transition ends; the menu slides from (900, 1200) toward (435, 28).
            if (m_state == State.Idle && m_bGamePending)
            {
                m_menuPosition.Value = new Vector2(435, 28);
                StartMenu(winMgr);
                m_state = State.MenuRunning;
            }

            if (m_state == State.GameRunning || m_state == State.ShowHighScore)
            {
                // The game pauses while the Guide overlay is visible.
                m_gameWindow.Pause = Guide.IsVisible;

                m_trialWinXPos.Update();
                m_trialWinYPos.Update();

                m_trialWindow.XPosition = m_trialWinXPos.Value;
                m_trialWindow.YPosition = m_trialWinYPos.Value;

                // Once the dialog is answered, Yes closes the game; either way the rest of this
                // Update is skipped.
                if (m_bWaitingForConfirm && !m_areYouSureWindow.Active)
                {
                    m_bWaitingForConfirm = false;

                    if (m_areYouSureWindow.Result == AreYouSureWindow.Response.Yes)
                    {
                        CloseGame();
                    }
                    return;
                }
            }

            // A positive menu result is the chosen level. StartGame switches the state to
            // GameRunning, so this fires once.
            if (m_state == State.MenuRunning && m_menuWindow.Result > 0)
            {
                m_bGamePending = false;

                m_gamePosition.Value = new Vector2(435, 78);
                StartGame(winMgr, m_menuWindow.Result);
            }

            if (m_state == State.GameRunning)
            {
                // On a solve, the rocket starts, the high score window slides in carrying the game
                // time and a flash is added. Moving to ShowHighScore makes this run once.
                if (m_gameWindow.GameState == GameWindow.State.Solved)
                {
                    m_rocketWindow.Start();

                    m_highscorePosition.Value = new Vector2(370, 68);
                    m_highscoreWindow.GameTime = m_gameWindow.GameTime;
                    winMgr.AddChild(m_baseWindow, new FlashWindow(m_baseServices));

                    m_state = State.ShowHighScore;
                }
                // While a game runs, none of the slideshow logic below executes.
                return;
            }
            // GameClosing, set by CloseGame, lasts one Update. The base window's children are
            // closed, the references are dropped so the next game creates fresh windows, and the
            // picture fades back in.
            if (m_state == State.GameClosing)
            {
                if (m_baseWindow != null)
                {
                    winMgr.CloseAllChildren(m_baseWindow);

                    m_menuWindow = null;
                    m_gameWindow = null;
                    m_rocketWindow = null;
                    m_areYouSureWindow = null;
                    m_highscoreWindow = null;
                }

                m_yPosition.ActualValue = 1;
                m_textureAlpha.Value = 1.0f;
                m_textureOldAlpha.Value = 0.0f;
                m_gamePosition.Value = new Vector2(300, 1200);
                m_highscorePosition.Value = new Vector2(600, 1200);

                m_bGamePending = false;

                m_state = State.FadingIn;
                return;
            }

            // Delay in updates: PictureDelay 5 gives 300, which is five seconds if Update runs 60
            // times a second; 0 or less disables the timed advance.
            int delay = m_options.PictureDelay * 60;
            if (m_state == State.Idle)
            {
                // When the exit dialog is answered in the slideshow, Yes begins shutdown, and the
                // dialog is closed either way.
                if (m_bWaitingForConfirm && !m_areYouSureWindow.Active)
                {
                    m_bWaitingForConfirm = false;

                    if (m_areYouSureWindow.Result == AreYouSureWindow.Response.Yes)
                    {
                        m_state = State.BeginShutdown;
                    }
                    winMgr.Close(m_areYouSureWindow);
                    return;
                }
                if (delay > 0)
                {
                    m_updateCounter++;
                    // When the delay is over, the counter restarts and an effect is chosen.
                    // Setting Active lets the effect code below start in this same Update.
                    if (m_updateCounter > delay)
                    {
                        m_updateCounter = 0;
                        // Target alpha 0 fades the current picture out for FadingOut; the other
                        // effects reset the alpha during their setup.
                        m_textureAlpha.Value = 0.0f;
                        m_state = State.Active;
                        m_effect = (Effect)m_baseServices.Randomizer.Random((uint)Effect.LastEntry);
                    }
                }
            }

            if (m_state == State.FadingIn)
            {
                // FadingIn ends when the picture alpha has reached 1.
                if (m_textureAlpha.Value >= 1.0f)
                {
                    m_state = State.Idle;
                }
            }

            if (m_state == State.Active)
            {
                switch (m_effect)
                {
                    // Waits until the picture is transparent, then switches to the next enabled
                    // picture and fades it in through FadingIn.
                    case Effect.FadingOut:
                        {
                            if (m_textureAlpha.Value <= 0.0f)
                            {
                                NextImage();
                                SetImage();
                                m_textureAlpha.Value = 1.0f;
                                m_state = State.FadingIn;
                            }
                            break;
                        }

                    case Effect.FadePartial:
                        {
                            // First Active update of a crossfade: the current picture becomes the
                            // old one, fading out from its present alpha over 25 steps while the
                            // next picture fades in from 0.
                            if (m_textureOld == null)
                            {
                                m_textureOldAlpha.SetTransitionSteps(25);
                                m_textureOld = m_texture;
                                m_imageOldRect = m_imageRect;

                                m_textureOldAlpha.ActualValue = m_textureAlpha.Value;
                                m_textureOldAlpha.Value = 0.0f;
                                m_textureAlpha.ActualValue = 0.0f;
                                m_textureAlpha.Value = 1.0f;

                                NextImage();
                                SetImage();
                            }
                            else
                            {
                                // Done once the new picture is opaque; the old one is dropped, and
                                // the timer restarts from Idle.
                                if (m_textureAlpha.Value >= 1.0f)
                                {
                                    m_textureOld = null;
                                    m_state = State.Idle;
                                }
                            }
                        }
                        break;

                    // Like FadePartial, but the new picture also moves up from one viewport height
                    // below to y 0, and the old picture fades over 30 steps.
                    case Effect.SlideUp:
                        {
                            if (m_textureOld == null)
                            {
                                m_textureOldAlpha.SetTransitionSteps(30);
                                m_textureOld = m_texture;
                                m_imageOldRect = m_imageRect;

                                m_textureOldAlpha.ActualValue = m_textureAlpha.Value;
                                m_textureOldAlpha.Value = 0.0f;
                                m_textureAlpha.ActualValue = 0.0f;
                                m_textureAlpha.Value = 1.0f;

                                NextImage();
                                SetImage();

                                m_yPosition.ActualValue = m_device.Viewport.Height;
                                m_yPosition.Value = 0;
                            }
                            else
                            {
                                // Follows the slide each update; the next SetImage puts Y back to
                                // 0.
                                m_imageRect.Y = (int)m_yPosition.Value;

                                if (m_textureAlpha.Value >= 1.0f)
                                {
                                    m_textureOld = null;
                                    m_state = State.Idle;
                                }
                            }
                        }
                        break;

                    // The same slide, entering from one viewport height above, with a 100-step
                    // fade of the old picture.
                    case Effect.SlideDown:
                        {
                            if (m_textureOld == null)
                            {
                                m_textureOldAlpha.SetTransitionSteps(100);
                                m_textureOld = m_texture;
                                m_imageOldRect = m_imageRect;

                                m_textureOldAlpha.ActualValue = m_textureAlpha.Value;
                                m_textureOldAlpha.Value = 0.0f;
                                m_textureAlpha.ActualValue = 0.0f;
                                m_textureAlpha.Value = 1.0f;

                                NextImage();
                                SetImage();

                                m_yPosition.ActualValue = -m_device.Viewport.Height;
                                m_yPosition.Value = 0;
                            }
                            else
                            {
                                m_imageRect.Y = (int)m_yPosition.Value;

                                if (m_textureAlpha.Value >= 1.0f)
                                {
                                    m_textureOld = null;
                                    m_state = State.Idle;
                                }
                            }
                        }
                        break;

                }
            }
        }

        public override void Draw(Point winOffset)
        {
            // Saves the device's alpha-blend flag, enables blending for these draws and restores
            // the flag afterwards, so the render state is the same after Draw as before it.
            base.Draw(winOffset);

            bool bBlend = m_device.RenderState.AlphaBlendEnable;
            m_device.RenderState.AlphaBlendEnable = true;

            // Clearing to black makes a transparent picture appear as black.
            m_device.Clear(Color.Black);

            m_spriteBatch.Begin(SpriteBlendMode.AlphaBlend);

            // The old picture is drawn first, so the incoming one lies on top. Color(White, alpha)
            // keeps the image's colors and sets only its opacity.
            if (m_textureOld != null)
            {
                m_spriteBatch.Draw(m_textureOld, m_imageOldRect, new Color(Color.White, m_textureOldAlpha.Value));
            }

            if (m_texture != null)
            {
                m_spriteBatch.Draw(m_texture, m_imageRect, new Color(Color.White, m_textureAlpha.Value));
            }
            

            m_spriteBatch.End();

            m_device.RenderState.AlphaBlendEnable = bBlend;

        }




        /// <summary>
        /// Shows the menu over the slideshow: the picture fades out, the base and side bar windows
        /// turn on, the help bar hides and the menu is attached with a -5 degree tilt. It also
        /// creates the rocket, exit dialog and trial windows that StartGame attaches and CloseGame
        /// closes, so it must run before either.
        /// </summary>
        private void StartMenu(IWindowMgr winMgr)
        {
            m_state = State.MenuRunning;
            SetImage();
            m_textureAlpha.Value = 0.0f;
            m_textureWhiteAlpha.ActualValue = 1.0f;
            m_textureWhiteAlpha.Value = 0.0f;

            m_baseServices.AudioMgr.Play(m_baseServices.SoundEffects.SnapSoundId);

            m_menuWindow = new MenuWindow(m_baseServices,
             m_baseServices.ContentMgr.Load<Texture2D>("Textures/PolaroidMenu"));
            // Sets the size to 850 x 1024; the position is overwritten every Update from
            // m_menuPosition.
            m_menuWindow.Rect = new Rectangle(300, 1200, 850, 1024);

            m_barWindow.Active = false;

            m_baseWindow.Active = true;
            m_sideBarWindow.Active = true;

            winMgr.AddChild(m_baseWindow, m_menuWindow);

            WindowEffectRotate windowEffect = new WindowEffectRotate(m_baseServices);
            windowEffect.HackUseSpriteBatchEx = true;
            windowEffect.Angle = -5 * 0.017453293f;
            winMgr.SetEffect(m_menuWindow, windowEffect);

            winMgr.AddChild(m_baseWindow, new FlashWindow(m_baseServices));
            m_rocketWindow = new RocketWindow(m_baseServices);


            // Stays inactive until Cancel or Back is pressed during a game.
            m_areYouSureWindow = new AreYouSureWindow(m_baseServices, m_baseServices.TexMgr.ExitDialog);
       
            m_areYouSureWindow.Active = false;


            m_trialWindow = new TrialWin(m_baseServices);

            m_trialWindow.YPosition = 0.8f;

            m_trialWinXPos.ActualValue = 0.5f;
            m_trialWinYPos.ActualValue = 0.5f;
        }

        /// <summary>
        /// Starts the puzzle at the menu's chosen level. The game window swings from -90 degrees to
        /// 2 degrees, while the high score window waits below the screen until a solve moves it in.
        /// </summary>
        private void StartGame(IWindowMgr winMgr, int level)
        {
            m_state = State.GameRunning;

            m_gameWindow = new GameWindow(m_baseServices, level);
            // The picture shown in the slideshow becomes the image of both the game and the high
            // score window.
            m_gameWindow.Texture = m_texture;
            m_gameWindow.Rect = new Rectangle(300, 1200, 850, 1024);
            m_gameWindowAngle.Value = 2 * 0.017453293f;
            winMgr.AddChild(m_baseWindow, m_gameWindow);

            m_effectRotate = new WindowEffectRotate(m_baseServices);
            m_effectRotate.HackUseSpriteBatchEx = true;
            m_effectRotate.Angle = m_gameWindowAngle.Value * 0.017453293f;
            m_effectRotateExit = new WindowEffectRotate(m_baseServices);
            winMgr.SetEffect(m_gameWindow, m_effectRotate);


            m_highscoreWindow = new HighscoreWindow(m_baseServices);
            m_highscoreWindow.Texture = m_texture;
            m_highscoreWindow.Rect = new Rectangle(300, 1200, 850, 1024);

            winMgr.AddChild(m_baseWindow, m_highscoreWindow);
            WindowEffectRotate windowEffect = new WindowEffectRotate(m_baseServices);
            windowEffect.HackUseSpriteBatchEx = true;
            windowEffect.Angle = -2 * 0.017453293f;
            winMgr.SetEffect(m_highscoreWindow, windowEffect);

            // The rocket, dialog and trial windows were created in StartMenu and are attached only
            // now.
            winMgr.AddChild(m_baseWindow, m_rocketWindow);

            winMgr.AddChild(m_baseWindow, m_areYouSureWindow);
            winMgr.SetEffect(m_areYouSureWindow, m_effectRotateExit);

            winMgr.AddChild(m_baseWindow, m_trialWindow);

            // The trial window eases from 0.5, 0.5 to these coordinates.
            m_trialWinXPos.Value = 0.35f;
            m_trialWinYPos.Value = 0.81f;

            m_trialWindow.TrialText = "   Make this text go away";
            m_trialWindow.Size = new Point(320, 85);
        }

        private void SetImage()
        {
            // Stretches the texture over the whole viewport, whatever its own size, and sets Y
            // back to 0, ending any slide offset.
            m_texture = m_baseServices.TexMgr.Image(m_currentImageId);
            int width = m_texture.Width;
            int height = m_texture.Height;

            m_imageRect.X = 0;
            m_imageRect.Y = 0;
            m_imageRect.Width = m_device.Viewport.Width;
            m_imageRect.Height = m_device.Viewport.Height;
        }

        private void ResetImage()
        {
            m_currentImageId = IndexOfEnabledImage(0);
        }

        private void NextImage()
        {
            m_currentImageId = IndexOfEnabledImage(m_currentImageId + 1);
        }

        private void PreviousImage()
        {
            m_currentImageId = LastIndexOfEnabledImage(m_currentImageId);
        }

        /// <summary>
        /// Finds the first enabled picture at or after startIdx, wrapping to the start if needed,
        /// and returns 0 when none is found. With m_maxImageId 9 and only 2 and 7 enabled, startIdx
        /// 8 checks 8 and 9, then wraps from 0, returning 2.
        /// </summary>
        private int IndexOfEnabledImage(int startIdx)
        {
            int i = Math.Max(startIdx, 0);

            for (; i <= m_maxImageId; i++)
            {
                if (m_options.IsPicEnabled(i))
                    return i;
            }
            // Wraps only when the scan did not start at 0, since a start at 0 has already covered
            // every index.
            if (startIdx > 0)
            {
                startIdx = Math.Min(startIdx, m_maxImageId);

                for (i = 0; i <= startIdx; i++)
                {
                    if (m_options.IsPicEnabled(i))
                        return i;
                }
            }
            return 0;
        }

        /// <summary>
        /// Finds the nearest enabled picture before startIdx, wrapping to the end, and returns 0
        /// when none is found. With m_maxImageId 9 and only 2 and 7 enabled, startIdx 2 checks 1
        /// and 0, then 9, 8 and 7, returning 7.
        /// </summary>
        private int LastIndexOfEnabledImage(int startIdx)
        {
            int i = Math.Min(startIdx, m_maxImageId);

            i--;
            for (; i >= 0; i--)
            {
                if (m_options.IsPicEnabled(i))
                    return i;
            }

            // The wrap covers the indices above startIdx; when startIdx is already the last index,
            // the backward scan has checked every other one.
            if (startIdx >= 0 && startIdx < m_maxImageId)
            {
                for (i = m_maxImageId; i > startIdx; i--)
                {
                    if (m_options.IsPicEnabled(i))
                        return i;
                }
            }
            return 0;
        }

        /// <summary>
        /// Leaves the menu, game or high score screen for the slideshow. It requests closes of the
        /// child windows, returns the transitions to their waiting values and sets GameClosing,
        /// which the next Update finishes. It uses the menu, rocket and trial windows that
        /// StartMenu creates, so it may only run after StartMenu.
        /// </summary>
        private void CloseGame()
        {
            m_rocketWindow.Stop();

            m_baseWindow.Active = false;
            m_sideBarWindow.Active = false;
            m_barWindow.Active = true;

            m_menuWindow.CloseRequest();
            m_rocketWindow.CloseRequest();

            m_trialWindow.CloseRequest();

            if (m_gameWindow != null)
            {
                m_gameWindow.CloseRequest();
            }

            m_textureAlpha.Value = 1.0f;
            m_yPosition.Value = 0;
            // Returns to -90 degrees, so the next game swings in again.
            m_gameWindowAngle.Value = -90 * 0.0174532925f;
            // Dropping the old texture cancels any crossfade or slide that was in progress.
            m_textureOld = null;
            m_menuPosition.Value = new Vector2(900, 1200);

            m_state = State.GameClosing;

            m_baseServices.AudioMgr.Play(m_baseServices.SoundEffects.GetMenuSound(MenuSound.Out));
            m_baseServices.AudioMgr.Play(m_baseServices.SoundEffects.MusicMenuId);

            m_trialWinXPos.ActualValue = 0.5f;
            m_trialWinYPos.ActualValue = 0.5f;
        }

    }
    #endregion
}
