using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using BeltaRo;
using Libs.Core;
using Libs.Core.WindowManager;
using PictureCollection.EngineBridge;

namespace PictureCollection
{
    /// <summary>
    /// Hosts the engine inside the XNA game loop. Update, Draw and content calls are forwarded to
    /// the loader, and Game members are exposed to it through IExternalEngine.
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game, IExternalEngine
    {
        GraphicsDeviceManager graphics;

        private EngineLoader m_engineLoader;

        public Game1()
        {
            graphics = new GraphicsDeviceManager(this);

            // The loader gets the graphics manager before the device exists. The device is only
            // handed over in LoadContent.
            m_engineLoader = new EngineLoader(this, graphics, new EngineGameFactory());
            
            Content.RootDirectory = "Content";

            // Create the gamer services component.  It must be added to the Components first,
            // before anything that depends upon it such as the savedevice
            Components.Add(new GamerServicesComponent(this));

        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            // The loader is null after UnloadContent, so this check skips a reload that follows an
            // unload.
            if (m_engineLoader != null)
            {
                m_engineLoader.LoadContent(Services, GraphicsDevice, Content);
            }
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {
            if (m_engineLoader != null)
            {
                // Unload comes before Dispose. Clearing the field makes a second unload and later
                // Update or Draw calls skip the loader.
                m_engineLoader.UnloadContent();
                m_engineLoader.Dispose();
                m_engineLoader = null;
            }

        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            // The game exits once the loader is gone or reports it is finished. base.Update still
            // runs for this frame.
            if (m_engineLoader == null || !m_engineLoader.Update(gameTime))
            {
                Exit();
            }

            base.Update(gameTime);
        }


        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            // No drawing happens once the loader has been released.
            if (m_engineLoader != null)
            {
                m_engineLoader.Draw(gameTime);
            }

            base.Draw(gameTime);
        }

        #region IExternalEngine Members


        /// <summary>
        /// These explicit members forward to the protected or base Game members. The engine can
        /// then control timing, drawing and the mouse without referencing Game1.
        /// </summary>
        void IExternalEngine.ResetElapsedTime()
        {
            base.ResetElapsedTime();
        }

        void IExternalEngine.SuppressDraw()
        {
            base.SuppressDraw();
        }

        TimeSpan IExternalEngine.InactiveSleepTime
        {
            get
            {
                return base.InactiveSleepTime;
            }
            set
            {
                base.InactiveSleepTime = value;
            }
        }

        bool IExternalEngine.IsActive
        {
            get
            {
                return base.IsActive;
            }
        }

        bool IExternalEngine.IsFixedTimeStep
        {
            get
            {
                return base.IsFixedTimeStep;
            }
            set
            {
                base.IsFixedTimeStep = value;
            }
        }

        bool IExternalEngine.IsMouseVisible
        {
            get
            {
                return base.IsMouseVisible;
            }
            set
            {
                base.IsMouseVisible = value;
            }
        }

        GameServiceContainer IExternalEngine.Services
        {
            get
            {
                return base.Services;
            }
        }

        TimeSpan IExternalEngine.TargetElapsedTime
        {
            get
            {
                return base.TargetElapsedTime;
            }
            set
            {
                base.TargetElapsedTime = value;
            }
        }


        #endregion
    }
}
