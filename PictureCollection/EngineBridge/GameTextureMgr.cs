/*
 * Loads every texture the game uses once, in the constructor, through the shared content manager,
 * and hands them out through read-only properties. It also loads the base manager's menu arrow,
 * background and font. Numbered images, number digits and level pictures are kept in fixed-size
 * arrays whose accessors clamp the index into range instead of throwing. The help bar asset is
 * chosen by whether the display is widescreen. A missing asset makes ContentManager.Load throw, so
 * construction fails rather than leaving a null texture.
 */
using System;
using Libs.Core.WindowManager;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Libs.Core;

namespace PictureCollection.EngineBridge
{
    /// <summary>
    /// Class to manage the texture loading and bookkeeping
    /// </summary>
    public class GameTextureMgr : TextureManager, IGameTextureManager
    {
        // Nr of images
        const int m_nofImages = 28;

        // Nr of numbers
        const int m_nofNumbers = 24;

        // Nr of levels
        const int m_nofLevels = 5;
    
        // Some textures    
        private Texture2D m_texMenuBackground;
        private Texture2D m_texMenuBar;
        private Texture2D m_texBlackBackground;
        private Texture2D m_texEnabled;
        private Texture2D m_texDisabled;
        private Texture2D m_texDisabledTrial;
        private Texture2D m_texNegative;
        private Texture2D m_texPolaroid;
        private Texture2D m_texBarHelp;
        private Texture2D m_texBarLogo;
        private Texture2D m_texBarLeft;
        private Texture2D m_texBarRight;
        private Texture2D m_texBarGlow;
        private Texture2D m_texPSpriteStar2;
        private Texture2D m_texPSpriteCircle;
        private Texture2D m_texPSpriteStar4;
        private Texture2D m_texBackgroundOptions;
        private Texture2D m_exitDialog;

        // These textures are organized as an array
        Texture2D[] m_imageArray = new Texture2D[m_nofImages];
        /// <summary>
        /// Like the image array, these arrays are sized by the count constants, so raising a count
        /// makes the constructor load more files.
        /// </summary>
        Texture2D[] m_numberArray = new Texture2D[m_nofNumbers];
        Texture2D[] m_levelArray = new Texture2D[m_nofLevels];

        public GameTextureMgr(ICoreServices coreServices)
            : base(coreServices)
        {
            ContentManager cm = coreServices.ContentMgr;

            // Read once here; only the help bar choice below depends on it.
            bool bIsWideScreen = coreServices.IsWideScreen;

            // Read textures
            m_texMenuBackground = cm.Load<Texture2D>(@"Textures/MenuBackground");

            // Read numbered textures into an array
            for (int ii = 0; ii < m_nofImages; ii++)
            {
                // Pads to two digits: ii = 3 gives "Textures/Images/03", so the files run from 00
                // to 27.
                string name = String.Format("Textures/Images/{0:00}", ii);
                m_imageArray[ii] = cm.Load<Texture2D>(name);
            }

            // Read numbered textures into an array
            for (int ii = 0; ii < m_nofNumbers; ii++)
            {
                // Number files start at 01, so slot 0 holds file 01 and slot 23 holds file 24.
                string name = String.Format("Textures/Number/{0:00}", ii + 1);
                m_numberArray[ii] = cm.Load<Texture2D>(name);
            }

            // Read level textures into an array
            m_levelArray[0] = cm.Load<Texture2D>(@"Textures/GameMenu/3puzzle");
            // Slot order follows the puzzle sizes, with the expert picture last at index 4, the
            // order Level(i) uses.
            m_levelArray[1] = cm.Load<Texture2D>(@"Textures/GameMenu/8puzzle");
            m_levelArray[2] = cm.Load<Texture2D>(@"Textures/GameMenu/15puzzle");
            m_levelArray[3] = cm.Load<Texture2D>(@"Textures/GameMenu/24puzzle");
            m_levelArray[4] = cm.Load<Texture2D>(@"Textures/GameMenu/Expert");

            // Read textures
            m_texMenuBar = cm.Load<Texture2D>(@"Textures/MenuBar");
            m_texBlackBackground = cm.Load<Texture2D>(@"Textures/BlackBackground");
            m_texBackgroundOptions = cm.Load<Texture2D>(@"Textures/BackgroundOptions");
            m_texEnabled = cm.Load<Texture2D>(@"Textures/Enabled");
            m_texDisabled = cm.Load<Texture2D>(@"Textures/Disabled");
            m_texDisabledTrial = cm.Load<Texture2D>(@"Textures/DisabledTrial");

            // Polaroid image
            m_texPolaroid = cm.Load<Texture2D>(@"Textures/Polaroid");
            m_texNegative = cm.Load<Texture2D>(@"Textures/Negative");

            // Bar textures
            m_texBarLeft = cm.Load<Texture2D>(@"Textures/BarLeft");
            m_texBarRight = cm.Load<Texture2D>(@"Textures/BarRight");
            // Only the chosen asset is loaded. Non-widescreen displays get the 4:3 help bar, which
            // BarWindow positions from its own height.
            m_texBarHelp = bIsWideScreen ? cm.Load<Texture2D>(@"Textures/PuzzleBar") : cm.Load<Texture2D>(@"Textures/PuzzleBar43");
            m_texBarLogo = cm.Load<Texture2D>(@"Textures/PuzzleLogo");
            m_texBarGlow = cm.Load<Texture2D>(@"Textures/GameMenu/BarGlow");

            // Point sprites
            m_texPSpriteStar2 = cm.Load<Texture2D>(@"Textures/Particles/Star2");
            m_texPSpriteCircle = cm.Load<Texture2D>(@"Textures/Particles/TexPS_WhiteCircle");
            m_texPSpriteStar4 = cm.Load<Texture2D>(@"Textures/Particles/TexPS_WhiteStar4");

            // Dialog
            m_exitDialog = cm.Load<Texture2D>(@"Textures/ExitDialog");

            // Setup base textures
            MenuArrow = cm.Load<Texture2D>(@"Textures\Arrow");
            // These three are assigned to members inherited from TextureManager, not to fields of
            // this class.
            MenuBackground = cm.Load<Texture2D>(@"Textures\Background2");
            Font = cm.Load<SpriteFont>(@"Fonts\Menu");
        }

        public Texture2D BlackBackground
        {
            get
            {
                return m_texBlackBackground;
            }
        }

        public Texture2D Enabled
        {
            get
            {
                return m_texEnabled;
            }
        }

        public Texture2D Disabled
        {
            get
            {
                return m_texDisabled;
            }
        }

        public Texture2D DisabledTrial
        {
            get
            {
                return m_texDisabledTrial;
            }
        }

        public Texture2D MenuBar
        {
            get
            {
                return m_texMenuBar;
            }
        }

        public Texture2D MenuWallpaper
        {
            get
            {
                return m_texMenuBackground;
            }
        }

        /// <summary>
        /// Clamps into 0..27 instead of throwing: Image(30) returns image 27 and Image(-2) returns
        /// image 0.
        /// </summary>
        public Texture2D Image(int i)
        {
            i = Math.Min(m_nofImages - 1, i);
            i = Math.Max(0, i);
            return m_imageArray[i];
        }

        /// <summary>
        /// Clamps the same way over 0..23, so Number(0) gives the texture loaded from file 01.
        /// </summary>
        public Texture2D Number(int i)
        {
            i = Math.Min(m_nofNumbers - 1, i);
            i = Math.Max(0, i);
            return m_numberArray[i];
        }

        /// <summary>
        /// Clamped to 0..4.
        /// </summary>
        public Texture2D Level(int i)
        {
            i = Math.Min(m_nofLevels - 1, i);
            i = Math.Max(0, i);
            return m_levelArray[i];
        }

        // These textures are addressed by name
        public Texture2D GetPointSprite(TexPointSprite sprite)
        {
            // Star2 is also the fallback for any value not listed.
            switch (sprite)
            {
                case TexPointSprite.Star4:
                    return m_texPSpriteStar4;
                case TexPointSprite.Circle:
                    return m_texPSpriteCircle;
                case TexPointSprite.Star2:
                default:
                    return m_texPSpriteStar2;
            }
        }

        /// <summary>
        /// Returns the constant 28, the size of the image array.
        /// </summary>
        public int GetNofImages
        {
            get { return m_nofImages; }
        }

        public Texture2D Negative
        {
            get { return m_texNegative; }
        }

        public Texture2D Polaroid
        {
            get { return m_texPolaroid; }
        }

        public Texture2D BarLeft
        {
            get { return m_texBarLeft; }
        }

        public Texture2D BarRight
        {
            get { return m_texBarRight; }
        }

        public Texture2D BarHelp
        {
            get { return m_texBarHelp; }
        }

        public Texture2D BarLogo
        {
            get { return m_texBarLogo; }
        }

        public Texture2D BarGlow
        {
            get { return m_texBarGlow; }
        }

        public Texture2D BackgroundOptions
        {
            get
            {
                return m_texBackgroundOptions;
            }
        }

        public Texture2D ExitDialog
        {
            get
            {
                return m_exitDialog;
            }
        }
    }
}
