/*
 * Holds the shared resources windows draw and load with: the graphics device, a default font, a
 * content manager, a SpriteBatch built from that device, and a default transition step count. All
 * of these are fixed at construction and read-only afterwards; only the free-form Tag can be
 * changed later.
 */
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace BeltaRo.UI
{
    public class WindowBaseServices
    {
        #region Fields
        private GraphicsDevice m_device;
        private SpriteFont m_defaultFont;
        private ContentManager m_contentMgr;
        private SpriteBatch m_spriteBatch;
        /// <summary>
        /// Passed through as given, without a range check.
        /// </summary>
        private int m_defaultTransitionSteps;
        private object m_tag;
        #endregion
        #region Props
        public GraphicsDevice Device { get { return m_device; } }
        public ContentManager ContentMgr { get { return m_contentMgr; } }
        public SpriteFont DefaultFont { get { return m_defaultFont; } }
        public SpriteBatch SpriteBatch { get { return m_spriteBatch; } }
        public int DefaultTransitionSteps { get { return m_defaultTransitionSteps; } }

        // optional user defined object to store any arbitrary information
        public object Tag { get { return m_tag; } set { m_tag = value; } }
        #endregion

        #region Methods
        public WindowBaseServices(GraphicsDevice device, SpriteFont defaultFont, ContentManager contentMgr, int defaultTransitionSteps)
        {
            m_device = device;
            m_defaultFont = defaultFont;
            m_contentMgr = contentMgr;
            // Created once here, so every user of these services shares one SpriteBatch.
            m_spriteBatch = new SpriteBatch(device);
            m_defaultTransitionSteps = defaultTransitionSteps;
        }
        #endregion
    }
}
