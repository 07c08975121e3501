/*
 * Starts the engine for a host engine and drives it each frame. The constructor registers the
 * factory's configuration with the static Config classes, picks the back-buffer resolution,
 * creates storage and starts the background service thread. LoadContent must run before Update or
 * Draw, because it builds the base services, the window manager, the storage window and the game
 * window. Update advances storage, windows and the load/save indicators and reports whether the
 * game is still alive. Draw renders the windows and then overlays debug markers, safe-area frames,
 * I/O icons and the console; Dispose releases windows, storage and the background thread.
 */
using System;
using System.Runtime;    
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Libs.Core.WindowManager;
using Libs.Core.Windows;
using Libs.Util;
using Libs.Util.Xna;
using Libs.Services.Framework;
using Libs.Services.Storage;
using Libs.Services.Storage.Async;
using Libs.Services.Highscore;
using BeltaRo.Transition;
using LibsNet = Libs.Services.Net;

namespace Libs.Core
{
    public class EngineLoader : IDisposable
    {
        private IExternalEngine m_extEngine;
        private IEngineGameFactory m_gameFactory;
        private EngineConfig m_config;
        private StorageMgr m_storageMgr;
        private IEngineGame m_game;
        private EngineBaseServices m_baseServices;
        private bool m_bIsDisposed;
        private WindowMgr m_windowMgr;
        private EngineConsole m_console = new EngineConsole();
        private Texture2D m_texLoad;
        private Texture2D m_texSave;
        private SpriteFont m_coreFont;
        private Rectangle[] m_rects1 = new Rectangle[1];
        private Rectangle[] m_rects4 = new Rectangle[4];
        private const string g_strDebug = "Debug";
        /// <summary>
        /// Update sets these to 1 while storage is loading or saving and to 0 otherwise, and Draw
        /// shows the matching icon when the value is at least 0.01.
        /// </summary>
        private TransitionValue m_ioLoadColor = new TransitionValue(20, TransitionType.Linear);
        private TransitionValue m_ioSaveColor = new TransitionValue(20, TransitionType.Linear);
        
        private BackgroundServiceRegistry m_backgroundServiceRegistry = new BackgroundServiceRegistry();
        private bool m_bIsWidescreen;

        public EngineLoader(IExternalEngine extEngine, GraphicsDeviceManager deviceMgr, IEngineGameFactory gameFactory)
        {
            m_config = gameFactory.Config;

            // The static configuration is set up first because SetResolution and the trial-mode
            // check below read Config settings.
            Config.SYS_Init(m_config);
            LibsNet.Config.SYS_Init(m_config.Net);

            m_extEngine = extEngine;
            m_gameFactory = gameFactory;

            SetResolution(deviceMgr, m_config.Allow1080p, out m_bIsWidescreen);

            m_storageMgr = new StorageMgr(m_config.GameId, m_config.ProfileTableRegistry);

            if (Config.DebugSimulateTrialMode == true)
            {
                GuideEx.SimulateTrialMode = true;
            }

            m_backgroundServiceRegistry.Add(new GenericBackgroundServiceFactory<AsyncIOBackgroundService>(ServiceId.AsyncIO));
            m_backgroundServiceRegistry.Add(new GenericBackgroundServiceFactory<HighscoreBackgroundService>(ServiceId.Highscore, m_config.HighscoreTableRegistry));
            // Both services are added before ThreadInit is called, so the thread starts with the
            // complete registry.
            BackgroundServiceThread.ThreadInit(m_backgroundServiceRegistry, 3);
        }

        public void Dispose()
        {
            // The flag makes repeated calls harmless. The window manager, which holds the storage
            // window built on the storage manager, is disposed before that manager, and the
            // background thread is shut down last.
            if (m_bIsDisposed == false)
            {
                if (m_windowMgr != null)
                {
                    m_windowMgr.Dispose();
                    m_windowMgr = null;
                }

                if (m_storageMgr != null)
                {
                    m_storageMgr.Dispose();
                    m_storageMgr = null;
                }

                BackgroundServiceThread.ThreadShutdown();
            }

            m_bIsDisposed = true;
        }

        public void LoadContent(IServiceProvider provider, GraphicsDevice device, ContentManager contentMgr)
        {
            m_texLoad = contentMgr.Load<Texture2D>("CoreTextures/Load");
            m_texSave = contentMgr.Load<Texture2D>("CoreTextures/Save");
            m_coreFont = contentMgr.Load<Microsoft.Xna.Framework.Graphics.SpriteFont>("Fonts/CoreFont");

            // Base services need the graphics device, so they are created here rather than in the
            // constructor; the console, window manager and game all use them.
            m_baseServices = new EngineBaseServices(provider, device, m_config.VirtualScreenType, m_bIsWidescreen);
            m_console.Setup(m_baseServices.Device, m_baseServices.SpriteBatch, m_coreFont);

            m_windowMgr = new WindowMgr(m_baseServices, Config.DebugEnabled == false);
            m_windowMgr.SecureAdd(new WinStorage(m_baseServices, m_storageMgr), true);

            m_game = m_gameFactory.Alloc(m_baseServices, m_storageMgr);
            m_game.Rect = new Rectangle(0, 0, device.Viewport.Width, device.Viewport.Height);

            // The game window covers the full viewport and is added after the storage window; the
            // manager then runs one update straight away, before the host's first frame.
            m_windowMgr.SecureAdd(m_game, true);
            m_windowMgr.Update();
            
            // Asks the host to reset its elapsed time so the time spent in this loading work does
            // not count toward the next frame.
            m_extEngine.ResetElapsedTime();
        }

        public void UnloadContent()
        {
        }

        public bool Update(GameTime gameTime)
        {
            m_storageMgr.Update();

            // The game's reset request is cleared before the windows update, so a request the game
            // raises during this frame is forwarded to the host just below.
            m_game.ResetElapsedTime      = false;
            m_game.GameTime              = gameTime;
            
            m_windowMgr.Update();
            
            if (m_game.ResetElapsedTime == true)
            {
                m_extEngine.ResetElapsedTime();
            }

            // True while the game window is not disposed; Update returns it, so the caller sees
            // false once the game window has been disposed.
            bool isDisposed = m_game.IsDisposed == false;

            // While the game is alive, the host's fixed time step is kept opposite to
            // FastPlayEnabled, so fast play runs with a variable step and normal play with a fixed
            // one. The property is written only when it differs.
            if (isDisposed == true && Config.FastPlayEnabled == m_extEngine.IsFixedTimeStep)
            {
                m_extEngine.IsFixedTimeStep = Config.FastPlayEnabled == false;
            }

            m_ioLoadColor.Value = m_storageMgr.IsPending(StorageState.Loading) ? 1.0f : 0.0f;
            m_ioSaveColor.Value = m_storageMgr.IsPending(StorageState.Saving) ? 1.0f : 0.0f;

            m_ioLoadColor.Update();
            m_ioSaveColor.Update();

            if (m_console != null)
            {
                m_console.Update();
            }

            return isDisposed;
        }

        public void Draw(GameTime gameTime)
        {
            m_game.GameTime = gameTime;

            m_windowMgr.Draw();

            Viewport safeViewPort = m_baseServices.Device.Viewport;
            
            // Whenever the net config does not use XNA networking, a rectangle clear paints a
            // 10x10 cyan square near the top-left corner.
            if (LibsNet.Config.UseXNANetworking == false)
            {
                m_rects1[0] = new Rectangle(5, 5, 10, 10);
                m_baseServices.Device.Clear(ClearOptions.Target, Color.Cyan, 0.0f, 0, m_rects1);
            }

            GraphicsDevice device = m_baseServices.Device;

            if (Config.DebugIndicateTrialMode == true && GuideEx.IsTrialMode == true)
            {
                m_rects1[0] = new Rectangle(0, 0, 20, 20);
                device.Clear(ClearOptions.Target, Color.Purple, 0.0f, 0, m_rects1);
            }

            if (Config.DebugEnabled == true)
            {
                Color color = new Color(1.0f, 1.0f, 1.0f, 0.2f);
                SpriteBatch batch = m_baseServices.SpriteBatch;
                SpriteFont font = m_coreFont;
                if (font != null)
                {
                    // The "Debug" label sits at the bottom-left: its measured height is subtracted
                    // from the viewport height, and it is drawn with 20% alpha.
                    Vector2 stringSize = font.MeasureString(EngineLoader.g_strDebug);
                    batch.Begin(SpriteBlendMode.AlphaBlend);                    
                    batch.DrawString(font, EngineLoader.g_strDebug, new Vector2(0.0f, safeViewPort.Height - stringSize.Y), color);
                    batch.End();
                }
            }

            // Draws three one-pixel frames, each with Device.Clear on four thin rectangles: red
            // inset 5%, yellow 7.5% and green 10% of the viewport size from each edge. At 1280x720
            // the insets are 64/36, 96/54 and 128/72 pixels.
            if (Config.ShowSafeArea == true)
            {
                int xlen = (int)(safeViewPort.Width * 0.05f);
                int ylen = (int)(safeViewPort.Height * 0.05f);

                m_rects4[0] = new Rectangle(0, ylen, safeViewPort.Width, 1);
                m_rects4[1] = new Rectangle(0, safeViewPort.Height - ylen, safeViewPort.Width, 1);
                m_rects4[2] = new Rectangle(xlen, 0, 1, safeViewPort.Height);
                m_rects4[3] = new Rectangle(safeViewPort.Width - xlen, 0, 1, safeViewPort.Height);

                device.Clear(ClearOptions.Target, Color.Red, 0.0f, 0, m_rects4);

                xlen = (int)(safeViewPort.Width * 0.075f);
                ylen = (int)(safeViewPort.Height * 0.075f);

                m_rects4[0] = new Rectangle(0, ylen, safeViewPort.Width, 1);
                m_rects4[1] = new Rectangle(0, safeViewPort.Height - ylen, safeViewPort.Width, 1);
                m_rects4[2] = new Rectangle(xlen, 0, 1, safeViewPort.Height);
                m_rects4[3] = new Rectangle(safeViewPort.Width - xlen, 0, 1, safeViewPort.Height);

                device.Clear(ClearOptions.Target, Color.Yellow, 0.0f, 0, m_rects4);

                xlen = (int)(safeViewPort.Width * 0.1f);
                ylen = (int)(safeViewPort.Height * 0.1f);

                m_rects4[0] = new Rectangle(0, ylen, safeViewPort.Width, 1);
                m_rects4[1] = new Rectangle(0, safeViewPort.Height - ylen, safeViewPort.Width, 1);
                m_rects4[2] = new Rectangle(xlen, 0, 1, safeViewPort.Height);
                m_rects4[3] = new Rectangle(safeViewPort.Width - xlen, 0, 1, safeViewPort.Height);

                device.Clear(ClearOptions.Target, Color.Green, 0.0f, 0, m_rects4);
            }

            SpriteBatch spriteBatch = m_baseServices.SpriteBatch;
            // The icons are anchored at 90% of the viewport width and height, which is (1152, 648)
            // at 1280x720. The save icon's bottom-right corner sits on that point, and the load
            // icon sits immediately to its left, offset by both textures' widths.
            Vector2 vBasePos = new Vector2(safeViewPort.Width * 0.9f, safeViewPort.Height * 0.9f);
            float loadAlpha = m_ioLoadColor.Value;
            float saveAlpha = m_ioSaveColor.Value;

            if (loadAlpha >= 0.01f)
            {
                spriteBatch.Begin(SpriteBlendMode.AlphaBlend);
                spriteBatch.Draw(m_texLoad, new Vector2(vBasePos.X - m_texSave.Width - m_texLoad.Width, vBasePos.Y - m_texLoad.Height), Color.White);
                spriteBatch.End();
            }

            if (saveAlpha >= 0.01f)
            {
                spriteBatch.Begin(SpriteBlendMode.AlphaBlend);
                spriteBatch.Draw(m_texSave, new Vector2(vBasePos.X - m_texSave.Width, vBasePos.Y - m_texSave.Height), Color.White);
                spriteBatch.End();
            }

            if (m_console != null)
            {
                m_console.Draw();
            }
        }

        /// <summary>
        /// Widescreen applies when the forced resolution is Auto and the adapter reports
        /// widescreen, or when HD720 or HD1080 is forced and the current display mode's aspect
        /// ratio is at least 1.3. It then uses 1280x720, raised to 1920x1080 only when 1080p is
        /// allowed and HD720 is not forced. Any other case gets 960x720, and rbIsWideScreen stays
        /// false.
        /// </summary>
        private static void SetResolution(GraphicsDeviceManager graphics, bool bAllow1080p, out bool rbIsWideScreen)
        {
            rbIsWideScreen = false;

            GraphicsAdapter adapter = GraphicsAdapter.DefaultAdapter;

            if ((Config.DebugForcedResolution == ConfigData.Resolution.Auto && adapter.IsWideScreen == true) ||
                ((Config.DebugForcedResolution == ConfigData.Resolution.HD720 || Config.DebugForcedResolution == ConfigData.Resolution.HD1080) &&
                adapter.CurrentDisplayMode.AspectRatio >= 1.3f))
            {
                rbIsWideScreen = true;

                int width = 1280;
                int height = 720;

                if (bAllow1080p == true && Config.DebugForcedResolution != ConfigData.Resolution.HD720)
                {
                    DisplayModeCollection displayModes = adapter.SupportedDisplayModes;
                    foreach (DisplayMode dm in displayModes)
                    {
                        if (dm.Width == 1920 && dm.Height == 1080)
                        {
                            width = 1920;
                            height = 1080;
                            break;
                        }
                    }

                    // Reached with 1280x720 when the mode scan found no 1920x1080 entry; the debug
                    // flag then forces 1080p anyway.
                    if ((width != 1920 && height != 1080) && Config.DebugAllowForce1080p == true)
                    {
                        width = 1920;
                        height = 1080;
                    }
                }

                graphics.PreferredBackBufferWidth = width;
                graphics.PreferredBackBufferHeight = height;
            }
            else
            {
                graphics.PreferredBackBufferWidth = 960;
                graphics.PreferredBackBufferHeight = 720;
            }
        }
    }

    /// <summary>
    /// Base services handed to windows and the game, adding a texture manager to the core services.
    /// Only the full constructor creates it; the constructor taking just the widescreen flag leaves
    /// m_texMgr null, so UITexMgr returns null for such instances.
    /// </summary>
    internal class EngineBaseServices : EngineCoreServices, IBaseServices
    {
        public TextureManager m_texMgr;

        public EngineBaseServices(bool bIsWideScreen)
            : base(bIsWideScreen)
        {
        }

        public EngineBaseServices(IServiceProvider services, GraphicsDevice device, VirtualScreenType virtualScreenType, bool bIsWideScreen) : base(services, device, virtualScreenType, bIsWideScreen)
        {
            m_texMgr = new TextureManager(this);
        }

        public ITextureManager UITexMgr
        {
            get { return m_texMgr; }
        }
    }
}
