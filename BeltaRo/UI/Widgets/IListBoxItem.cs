namespace BeltaRo.UI.Widgets
{
    // UI item for IceGridListItem    
    public interface IListBoxItem
    {
        // user object
        object Tag { get; set; }
        // item description
        string Caption { get; set; }
    }
}
