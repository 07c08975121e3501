/*
 * Draws up to ten text lines right-aligned against a point near the right edge of the screen, each
 * in white over a black copy one pixel lower. The Text1 to Text10 setters write into fixed slots
 * of m_strs. LoadContent creates the batch, loads the font, computes each slot's anchor point and
 * empties every slot, so text set before LoadContent is lost. Draw skips null or empty slots and
 * measures each remaining string so its right end meets the anchor. UnloadContent releases what
 * this component's own ContentManager loaded.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace BeltaRo.components
{
    public class UConsole : DrawableGameComponent
    {
        private ContentManager m_content;
        private SpriteBatch m_spriteBatch;
        private SpriteFont m_spriteFont;

        private const int MAX_STRINGS = 10;
        private const int START_Y = 53;
        private const int YSPACE = 20;

        /// <summary>
        /// Not a constant despite its name: LoadContent replaces it with 95% of the viewport width.
        /// Example: width 1280 gives 1216.
        /// </summary>
        private int START_X = 33;

        /// <summary>
        /// Per-slot anchor points; X is where each line's right end lands.
        /// </summary>
        private Vector2[] m_coord = new Vector2[MAX_STRINGS];
        private string[] m_strs = new string[MAX_STRINGS];

        /// <summary>
        /// Text1 setter
        /// </summary>
        public String Text1
        {
            set
            {
                // Slot 0 is the top line; later setters fill lower slots.
                m_strs[0] = value;
            }
        }
        /// <summary>
        /// Text2 setter
        /// </summary>
        public String Text2
        {
            set
            {
                m_strs[1] = value;
            }
        }
        /// <summary>
        /// Text3 setter
        /// </summary>
        public String Text3
        {
            set
            {
                m_strs[2] = value;
            }
        }
        /// <summary>
        /// Text4 setter
        /// </summary>
        public String Text4
        {
            set
            {
                m_strs[3] = value;
            }
        }
        /// <summary>
        /// Text5 setter
        /// </summary>
        public String Text5
        {
            set
            {
                m_strs[4] = value;
            }
        }
        /// <summary>
        /// Text6 setter
        /// </summary>
        public String Text6
        {
            set
            {
                m_strs[5] = value;
            }
        }
        /// <summary>
        /// Text7 setter
        /// </summary>
        public String Text7
        {
            set
            {
                m_strs[6] = value;
            }
        }
        /// <summary>
        /// Text8 setter
        /// </summary>
        public String Text8
        {
            set
            {
                m_strs[7] = value;
            }
        }
        /// <summary>
        /// Text9 setter
        /// </summary>
        public String Text9
        {
            set
            {
                m_strs[8] = value;
            }
        }
        /// <summary>
        /// Text10 setter
        /// </summary>
        public String Text10
        {
            set
            {
                m_strs[9] = value;
            }
        }
        /// <summary>
        /// Console constructor.
        /// Console logs can be submitted using Text1 to Text10 setters.
        /// </summary>
        /// <param name="game">the game instance</param>
        public UConsole(Game game)
            : base(game)
        {
            // A private ContentManager, so unloading it affects only the console's font.
            m_content = new ContentManager(game.Services);
            m_content.RootDirectory = "Content";
        }
        /// <summary>
        /// Game LoadContent callback
        /// </summary>
        protected override void LoadContent()
        {
            base.LoadContent();

            m_spriteBatch = new SpriteBatch(GraphicsDevice);
            m_spriteFont = m_content.Load<SpriteFont>("FontConsole");

            START_X = (int)(GraphicsDevice.Viewport.Width * 0.95f);
            float yCur = START_Y;
            // Rows start at y 53 and step by 20. Example: slot 0 at 53, slot 1 at 73, slot 9 at
            // 233.
            for (int i = 0; i < m_strs.Length; i++)
            {
                m_strs[i] = string.Empty;
                m_coord[i].X = START_X;
                m_coord[i].Y = yCur;
                yCur += YSPACE;
            }
        }
        /// <summary>
        /// Game UnloadContent callback
        /// </summary>
        protected override void UnloadContent()
        {
            m_content.Unload();
            base.UnloadContent();
        }

        /// <summary>
        /// Game Draw callback.
        /// </summary>
        /// <param name="gameTime">game time descriptor</param>
        public override void Draw(GameTime gameTime)
        {
            m_spriteBatch.Begin(SpriteBlendMode.AlphaBlend);
            {
                string str;
                for (int i = 0; i < m_strs.Length; i++)
                {
                    str = m_strs[i];

                    // Empty slots draw nothing, so clearing a line means assigning an empty string
                    // or null.
                    if (!string.IsNullOrEmpty(str))
                    {
                        Vector2 sz = m_spriteFont.MeasureString(str);
                        Vector2 pos = m_coord[i];
                        // Subtracting the measured width right-aligns the line against its anchor.
                        pos.X -= sz.X;

                        m_spriteBatch.DrawString(m_spriteFont, str, pos, Color.Black);
                        // The white copy is drawn one pixel above the black one, which shows as a
                        // shadow underneath.
                        pos.Y -= 1;
                        m_spriteBatch.DrawString(m_spriteFont, str, pos, Color.White);
                    }
                }
            }
            m_spriteBatch.End();
        }
    }
}
