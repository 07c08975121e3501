/*
 * Counts Draw calls over roughly one-second windows and draws the rounded rate as text such as "60
 * FPS" near the left edge at mid-screen. The text is white over a black copy offset by one pixel.
 * Its own ContentManager loads the FontFPS font in LoadContent and unloads it in UnloadContent.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace BeltaRo.components
{
    public class FrameRateCounter : DrawableGameComponent
    {
        private ContentManager m_content;
        private SpriteBatch m_spriteBatch;
        private SpriteFont m_spriteFont;

        private Vector2 m_coord1;
        private Vector2 m_coord2;

        int m_lastFPS = -1;
        string m_strFPS = string.Empty;

        float m_fps;
        float m_updateInterval = 1.0f;
        float m_timeSinceLastUpdate;
        float m_framecount;

        public FrameRateCounter(Game game)
            : base(game)
        {
            m_content = new ContentManager(game.Services);
            m_content.RootDirectory = "Content";
        }

        protected override void LoadContent()
        {
            base.LoadContent();

            m_spriteBatch = new SpriteBatch(this.GraphicsDevice);
            m_spriteFont = m_content.Load<SpriteFont>("FontFPS");

            // The text position is fixed from the viewport height when content loads.
            float coordY = (float)this.GraphicsDevice.Viewport.Height / 2;
            // The black copy sits one pixel right of and below the white one, acting as a shadow.
            m_coord1 = new Vector2(33, coordY);
            m_coord2 = new Vector2(32, coordY - 1);
        }

        protected override void UnloadContent()
        {
            m_content.Unload();
            base.UnloadContent();
        }

        public override void Draw(GameTime gameTime)
        {
            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds; ;

            ++m_framecount;
            m_timeSinceLastUpdate += elapsed;

            // Only the overshoot past one second carries over. For example, 61 frames in 1.02
            // seconds gives about 59.8, shown as 60, and 0.02 seconds start the next window.
            if (m_timeSinceLastUpdate > m_updateInterval)
            {
                m_fps = m_framecount / m_timeSinceLastUpdate;
                m_framecount = 0;
                m_timeSinceLastUpdate -= m_updateInterval;
            }

            // m_lastFPS starts at -1, so the first Draw builds "0 FPS" before any rate has been
            // measured.
            if (m_fps != m_lastFPS)
            {
                int fpsInt = (int)Math.Round(m_fps);
                m_strFPS = String.Format("{0} FPS", fpsInt);
                m_lastFPS = fpsInt;
            }

            // Black is drawn first so the white text ends up on top.
            m_spriteBatch.Begin(SpriteBlendMode.AlphaBlend);
            m_spriteBatch.DrawString(m_spriteFont, m_strFPS, m_coord1, Color.Black);
            m_spriteBatch.DrawString(m_spriteFont, m_strFPS, m_coord2, Color.White);
            m_spriteBatch.End();
        }
    }
}
