/*
 * An effect reports its own rectangle, is updated with its window's rectangle, and draws from a
 * supplied texture at an offset.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Libs.Core.WindowManager
{
    public interface IWindowEffect : IDisposable
    {
        Rectangle Rect { get; }
        void Update(Rectangle winRect);
        void Draw(ref Point winOffset, Texture2D texWin);
    }
}
