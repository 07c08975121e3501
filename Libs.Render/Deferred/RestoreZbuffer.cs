/*
 * Declares an empty internal class with no fields or methods.
 */
using Microsoft.Xna.Framework.Graphics;

namespace Libs.Render.Deferred
{
    class RestoreZbuffer
    {
        
    }
}
