/*
 * A mutable value type pairing a screen position with its text.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Libs.UI.Stack.Render;

namespace Libs.UI.Stack.Render
{
    public struct TextCoords
    {
        public Vector2 pos;
        public string text;
    }
}
