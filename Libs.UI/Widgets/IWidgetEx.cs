/*
 * Exposes a read-only scroll offset as a Point.
 */
using Microsoft.Xna.Framework;

namespace Libs.UI.Widgets
{
    public interface IScrollInfo
    {
        Point ScrollOffset
        {
            get;
        }
    }    
}
