namespace BeltaRo.UI.Widgets
{
    public enum WidgetEvent
    {
        // handles console part as well
        Up,
        Down,
        Left,
        Right,
        Select,             // usually console A button
        SelectContext,      // usually console X button
        SelectDev,          // usually console Y button
        Back,               // usually console B button
    }

    /// <summary>
    /// Handler type that receives the raising object and which WidgetEvent occurred.
    /// </summary>
    public delegate void DOnWidgetEvent(object sender, WidgetEvent widgetEvent);
}
