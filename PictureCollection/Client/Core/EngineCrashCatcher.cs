/*
 * The exception is kept from construction, and LoadContent builds the sprite batch and font once
 * the graphics device exists. Each frame, Update exits on player one's Back button or the Escape
 * key, while Draw clears to dark blue and writes the exception's full text at a fixed corner.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace PictureCollection.Client.Core
{
    /// <summary>
    /// The crash screen: a game of its own, run when Game1 ends with an exception.
    /// It shows the exception until Back (or Escape) is pressed.
    /// </summary>
    class EngineCrashCatcher : Game
    {
        private Exception m_exception;
        private SpriteBatch m_spriteBatch;
        private SpriteFont m_font;

        public EngineCrashCatcher(Exception exception)
        {
            m_exception = exception;
            // Creating the manager registers it with this game, which is why the reference is not
            // stored.
            new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
        }

        protected override void LoadContent()
        {
            m_spriteBatch = new SpriteBatch(GraphicsDevice);
            m_font = Content.Load<SpriteFont>("Fonts/CoreFont");
        }

        protected override void Update(GameTime gameTime)
        {
            // Only controller one is read, and either input alone ends the game.
            if (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed || Keyboard.GetState().IsKeyDown(Keys.Escape))
            {
                Exit();
            }

            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.DarkBlue);

            m_spriteBatch.Begin(SpriteBlendMode.AlphaBlend);
            m_spriteBatch.DrawString(m_font, m_exception.ToString(), new Vector2(32, 32), Color.White);
            m_spriteBatch.End();

            base.Draw(gameTime);
        }
    }
}
