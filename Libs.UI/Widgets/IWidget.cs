using System;
using Microsoft.Xna.Framework;
using BeltaRo.UI.Widgets;

namespace Libs.UI.Widgets
{
    /// <summary>
    /// Rudimentary widget interface (transparently derives from IWindow and IDispose)
    /// </summary>
    public interface IWidget : Libs.Core.WindowManager.IWindow, IDisposable
    {
        /// <summary>
        /// An optional color that overridable to work with sprites for example
        /// (this opens up the possibility while still maintaining the AWidget abstraction)
        /// </summary>
        Vector4 WindowColor { get; set; }

        /// <summary>
        /// Can store an user value (e.g. the address of some instance)
        /// </summary>
        object Tag { get; set; }
    }

    /// <summary>
    /// Policy on how to treat textures that do not fit into an area which is smaller.
    /// </summary>
    public enum ItemFillPolicy
    {
        /// <summary>
        /// Cut the center out
        /// </summary>
        Center,
        /// <summary>
        /// Tile the image
        /// </summary>
        Tile
    };

    /// <summary>
    /// Part of an area to snap to
    /// </summary>
    public enum ItemAlignment
    {
        /// <summary>
        /// Snap to the left side of the area
        /// </summary>
        Left,

        /// <summary>
        /// Snap to the center of the area
        /// </summary>
        Center,

        /// <summary>
        /// Snap to the right side of the area
        /// </summary>
        Right,

        /// <summary>
        /// Screen-space scale and position the item to cover the entire area
        /// (no aspect ratio preservation)
        /// </summary>
        Scale,

        /// <summary>
        /// Screen-space scale and position the item to cover the entire area - preserve aspect ratio if !AutoAspectFix
        /// (this will always garantuee wanting to completely cover the area,
        ///  but one axis may overlap the area in the process)
        /// </summary>
        ScaleKeepAspect
    };

    /// <summary>
    /// Policy on how to treat textures that are too big or otherwise non-fitting for the associated area.
    /// </summary>
    public enum ItemScalePolicy
    {
        /// <summary>
        /// Do nothing
        /// </summary>
        None,

        /// <summary>
        /// Fit the texture to the area (does not preserve the aspect ratio)
        /// </summary>
        Fit,

        /// <summary>
        /// Fit the texture to the area (preserves the aspect ratio)
        /// </summary>
        FitKeepAR,

        /// <summary>
        /// Like FitKeepAR but uses 16:9 aspect ratio if not in 4:3 mode.
        /// </summary>
        FitForce16_9,

        /// <summary>
        /// Like FitKeepAR but uses 4:3 aspect ratio if not in 16:9 mode.
        /// </summary>
        FitForce4_3,

        /// <summary>
        /// Fit the texture to the width of the area.
        /// </summary>
        FitWidth,

        /// <summary>
        /// Fit the texture to the height of the area.
        /// </summary>
        FitHeight,
    };

}
