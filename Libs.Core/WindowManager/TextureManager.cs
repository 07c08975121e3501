/*
 * Loads every UI font and texture once, in the constructor, through the core services' content
 * manager, then hands them out through properties and a button lookup. Each asset is read from a
 * fixed content path, so a missing asset makes ContentManager.Load throw out of the constructor.
 * The properties also have setters, so callers can swap a texture or font after construction.
 */
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Libs.Core.WindowManager
{
    /// <summary>
    /// Selector for ControllerButton; each named value maps to one loaded texture.
    /// </summary>
    public enum ButtonTexture
    {
        Start,
        Back,
        A,
        B,
        X,
        Y,
    }

    public class TextureManager : ITextureManager
    {
        /// <summary>
        /// Only Dispose sets this flag. The loaded assets are owned by the content manager and are
        /// not unloaded here.
        /// </summary>
        private bool m_bIsDisposed;

        private SpriteFont m_font;
        private SpriteFont m_fontSmall;
        private SpriteFont m_fontBig;

        private Texture2D m_texMenuBackground;
        private Texture2D m_texMenuArrow;

        private Texture2D m_texBtnStart;
        private Texture2D m_texBtnBack;
        private Texture2D m_texBtnA;
        private Texture2D m_texBtnB;
        private Texture2D m_texBtnX;
        private Texture2D m_texBtnY;

        public TextureManager(ICoreServices coreServices)
        {
            ContentManager contentMgr = coreServices.ContentMgr;

            // Load fonts
            {
                m_fontSmall = contentMgr.Load<SpriteFont>(@"Fonts/SSerif");
                m_fontBig = contentMgr.Load<SpriteFont>(@"Fonts/SSerifBig");

                // Font starts as the big font, so Font and FontBig return the same object until
                // either one is set.
                m_font = m_fontBig;  // Default
            }

            // Load menu textures
            {
                m_texMenuArrow      = contentMgr.Load<Texture2D>(@"Textures/UI/Menu/Arrow");
                m_texMenuBackground = contentMgr.Load<Texture2D>(@"Textures/UI/Menu/Background");
            }

            // Load controller macro symbols
            {
                m_texBtnStart       = contentMgr.Load<Texture2D>(@"Textures/UI/Buttons/Start");
                m_texBtnBack        = contentMgr.Load<Texture2D>(@"Textures/UI/Buttons/Back");
                m_texBtnA           = contentMgr.Load<Texture2D>(@"Textures/UI/Buttons/ButtonA");
                m_texBtnB           = contentMgr.Load<Texture2D>(@"Textures/UI/Buttons/ButtonB");
                m_texBtnX           = contentMgr.Load<Texture2D>(@"Textures/UI/Buttons/ButtonX");
                m_texBtnY           = contentMgr.Load<Texture2D>(@"Textures/UI/Buttons/ButtonY");
            }
        }

        /// <summary>
        /// Repeated calls only leave the flag set.
        /// </summary>
        public virtual void Dispose()
        {
            if (!m_bIsDisposed)
            {
                m_bIsDisposed = true;
            }
        }
        /// <summary>
        /// The setter lets a caller replace the loaded texture; ITextureManager exposes only the
        /// getter.
        /// </summary>
        public Texture2D MenuBackground
        {
            get
            {
                return m_texMenuBackground;
            }
            set
            {
                m_texMenuBackground = value;
            }
        }
        public Texture2D MenuArrow
        {
            get
            {
                return m_texMenuArrow;
            }
            set
            {
                m_texMenuArrow = value;
            }
        }
        /// <summary>
        /// A value outside the six named buttons, such as (ButtonTexture)6, matches no case and
        /// falls through to return null.
        /// </summary>
        public Texture2D ControllerButton(ButtonTexture btn)
        {
            switch (btn)
            {
                case ButtonTexture.Start:   return m_texBtnStart;
                case ButtonTexture.Back:    return m_texBtnBack;
                case ButtonTexture.A:       return m_texBtnA;
                case ButtonTexture.B:       return m_texBtnB;
                case ButtonTexture.X:       return m_texBtnX;
                case ButtonTexture.Y:       return m_texBtnY;
            }

            return null;
        }
        /// <summary>
        /// Replacing Font does not change FontSmall or FontBig, and the reverse also holds.
        /// </summary>
        public SpriteFont Font
        {
            get
            {
                return m_font;
            }
            set
            {
                m_font = value;
            }
        }
        public SpriteFont FontSmall
        {
            get
            {
                return m_fontSmall;
            }
            set
            {
                m_fontSmall = value;
            }
        }
        public SpriteFont FontBig
        {
            get
            {
                return m_fontBig;
            }
            set
            {
                m_fontBig = value;
            }
        }
    }
}
