/*
 * Declares the texture lookup contract that game code draws from. It extends the base
 * ITextureManager with named backgrounds, menu and bar pieces, and textures fetched by integer id
 * for numbers, images and levels. It also defines an enum that selects a point-sprite shape.
 */
using Libs.Core.WindowManager;
using Libs.UI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace PictureCollection.EngineBridge {
    public interface IGameTextureManager : ITextureManager {
        Texture2D BlackBackground { get; }
        Texture2D Enabled { get; }
        Texture2D Disabled { get; }
        Texture2D DisabledTrial { get; }
        Texture2D MenuBar { get; }
        Texture2D MenuWallpaper { get; }
        Texture2D Number( int id );
        Texture2D Image( int id );
        Texture2D Level( int id );
        int GetNofImages { get; }

        Texture2D Negative { get; }
        Texture2D Polaroid { get; }
        Texture2D BarLeft { get; }
        Texture2D BarRight { get; }
        Texture2D BarHelp { get; }
        Texture2D BarLogo { get; }
        Texture2D BarGlow { get; }
        Texture2D ExitDialog { get; }
        /// <summary>
        /// Returns the texture for the point-sprite shape named by one of the three TexPointSprite
        /// values.
        /// </summary>
        Texture2D GetPointSprite( TexPointSprite sprite );

        Texture2D BackgroundOptions { get; }
    }

    public enum TexPointSprite {
        Star2,
        Star4,
        Circle
    }
}
