namespace BeltaRo.UI.Widgets
{
    // UI item for IceGrid    
    public interface IGridItem
    {
        // user object
        object Tag { get; set; }
        // the widget
        AWidget Content { get; set; }
    }
}
