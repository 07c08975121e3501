using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using BeltaRo.components;
using Libs.Core;
using Libs.Core.WindowManager;
using Libs.Services.Audio;
using Libs.Services.Storage;
using Libs.Services.Storage.Profile.DB;
using Libs.Services.Rumble;
using Libs.Services.Net.Util;
using Libs.Util.Xna;
using BeltaRo.Math2;

namespace Libs.UI.Stack
{
    /// <summary>
    /// This class contains all of our global, read-only services, such as the
    /// graphics device & console. The base services of the game engine.
    /// </summary>
    public class ViewBaseServices : IBaseServices, ICoreServices
    {
        // Graphics Device
        private GraphicsDevice m_device;

        // Content Manager object.
        private ContentManager m_contentMgr;

        // Our console object.
        private UConsole m_console;

        // Handles all storage-related needs.
        private IStorageMgr m_storageMgr;

        // Service Provider
        private IServiceProvider m_service;

        // Handles.. Textures..
        private ITextureManager m_texMgr;

        // Shared SpriteBatch
        private SpriteBatch m_spriteBatch;

        // Shared SpriteBatchEx
        private SpriteBatchEx m_spriteBatchEx;

        // Rumble Mgr
        private Rumble m_rumble;

        // Sound Mgr
        private ISoundManager m_soundMgr;

        // We shouldn't use a config class outside of game project.
        // We will pass around an interface.
        private IMenuConfig m_menuConfig;

        // Shared random number generator, seeded at construction.
        private MersenneTwister m_randomizer = new MersenneTwister();

        // NetCmdArbiter
        private NetCmdArbiter m_netCmdArbiter;

        /// <summary>
        /// Copied once from the core services when constructed.
        /// </summary>
        private Vector2 m_resScale;

        // Virtual Screen
        private Rectangle m_virtualScreen;
        /// <summary>
        /// Value types copied at construction; later changes on the core services are not reflected
        /// here.
        /// </summary>
        private Point m_virtualScreenDim;
        private VirtualScreenType m_virtualScreenType;
        private bool m_bIsWideScreen;

        /// <summary>
        /// Initializes the base services. All services passed as parameters are read-only
        /// and should not be re-instantiated after makeing this call.
        /// </summary>
        /// <param name="coreServices"></param>
        /// <param name="console"></param>
        public ViewBaseServices(ICoreServices coreServices,
            UConsole console,
            IStorageMgr storageMgr,
            ITextureManager texMgr,
            ISoundManager soundMgr,
            IMenuConfig menuConfig)
        {
            // Device and content manager are shared references taken from the core services.
            m_device = coreServices.Device;
            m_contentMgr = coreServices.ContentMgr;
            m_console = console;
            m_storageMgr = storageMgr;
            m_service = coreServices.Services;
            m_texMgr = texMgr;
            m_soundMgr = soundMgr;
            m_menuConfig = menuConfig;
            m_virtualScreenType = coreServices.VirtualScreenType;
            m_bIsWideScreen = coreServices.IsWideScreen;
            m_netCmdArbiter = new NetCmdArbiter(true);
            // The storage manager passed in must also implement IPlayerProfileMgr, or this cast
            // throws InvalidCastException.
            m_rumble = new Rumble((IPlayerProfileMgr)storageMgr);

            // These must be assigned before the SpriteBatchEx below, which reads them through the
            // properties.
            m_virtualScreenDim = coreServices.VirtualScreenDim;
            m_resScale = coreServices.ResolutionScale;
            m_virtualScreen = coreServices.Screen;
            // Only the low 32 bits of the tick count reach the seed.
            m_randomizer.Seed((uint)DateTime.UtcNow.Ticks);
            // Created after the device is assigned; SpriteBatchEx wraps this batch, so the order
            // of these two lines matters.
            m_spriteBatch = new SpriteBatch(m_device);
            m_spriteBatchEx = new SpriteBatchEx(SpriteBatch, ResolutionScale, Screen, VirtualScreenDim);
        }

        /// <summary>
        /// Advances the per-frame services in a fixed order: rumble, audio, then the net command
        /// arbiter, each skipped when null.
        /// </summary>
        public virtual void Update()
        {
            if (Rumble != null)
                Rumble.Update();
            if (AudioMgr != null)
                AudioMgr.Update();
            if (m_netCmdArbiter != null)
                m_netCmdArbiter.Update();
        }

        /// <summary>
        /// Accessor for the GraphicsDevice.
        /// </summary>
        public GraphicsDevice Device
        {
            get { return m_device; }
        }

        /// <summary>
        /// Accessor for the ContentManager.
        /// </summary>
        public ContentManager ContentMgr
        {
            get { return m_contentMgr; }
        }

        /// <summary>
        /// Accessor for our Console object.
        /// </summary>
        public UConsole Console
        {
            get { return m_console; }
        }

        /// <summary>
        /// Read through the sound manager on every access rather than cached.
        /// </summary>
        public AudioMgr AudioMgr { get { return m_soundMgr.AudioMgr; } }

        /// <summary>
        /// One generator shared by all views; it is seeded by the constructor.
        /// </summary>
        public MersenneTwister Randomizer { get { return m_randomizer; } }

        /// <summary>
        /// Accssor for our storage manager.
        /// </summary>
        public IStorageMgr StorageMgr
        {
            get { return m_storageMgr; }
        }

        public ISoundManager SoundMgr
        {
            get { return m_soundMgr; }
        }

        public Rumble Rumble
        {
            get { return m_rumble; }
        }

        public IMenuConfig Config
        {
            get { return m_menuConfig; }
        }

        public INetCmdArbiter NetCmdArbiter
        {
            get { return m_netCmdArbiter; }
        }

        /// <summary>
        /// Accessor for our Service Provider
        /// </summary>
        public IServiceProvider Services
        {
            get { return m_service; }
        }

        /// <summary>
        /// Accessor for our shared SpriteBatch object.
        /// </summary>
        public SpriteBatch SpriteBatch
        {
            get { return m_spriteBatch; }
        }

        public SpriteBatchEx SpriteBatchEx
        {
            get { return m_spriteBatchEx; }
        }

        /// <summary>
        /// Accessor for our UITexMgr
        /// </summary>
        public ITextureManager UITexMgr
        {
            get { return m_texMgr; }
        }

        public Vector2 ResolutionScale
        {
            get { return m_resScale; }
        }

        public Rectangle Screen
        {
            get { return m_virtualScreen; }
        }

        public Point VirtualScreenDim
        {
            get { return m_virtualScreenDim; }
        }

        public VirtualScreenType VirtualScreenType
        {
            get { return m_virtualScreenType; }
        }

        public bool IsWideScreen
        {
            get { return m_bIsWideScreen; }
        }
    }
}
