/*
 * Gives read access to UI menu textures, per-button controller textures and three fonts: default,
 * small and big.
 */
using Microsoft.Xna.Framework.Graphics;

namespace Libs.Core.WindowManager
{
    public interface ITextureManager
    {
        Texture2D MenuBackground { get; }
        Texture2D MenuArrow { get; }
        Texture2D ControllerButton(ButtonTexture btn);
        SpriteFont Font { get; }
        SpriteFont FontSmall { get; }
        SpriteFont FontBig { get; }
    }
}
