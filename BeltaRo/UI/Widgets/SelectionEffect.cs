/*
 * Lists the ways a selected widget can be highlighted, including None.
 */
namespace BeltaRo.UI.Widgets
{
    public enum SelectionEffect
    {
        Zoom,
        TextColor,
        ColoredBar,
        Popup,
        Frame,
        None,
    }
}
