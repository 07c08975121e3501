/*
 * Lists directional, select, dev-select and back menu events, and the handler signature that
 * receives the menu, the affected item and the event.
 */
namespace Libs.UI.Stack.OldWidgets
{
    public enum MenuEvent
    {
        EMenuEventUp,
        EMenuEventDown,
        EMenuEventLeft,
        EMenuEventRight,
        EMenuEventSelect,
        EMenuEventSelect2,
        EMenuEventSelectDev,
        EMenuEventBack
    }

    public delegate void MenuEventHandler(MenuList menu, MenuItem item, MenuEvent menuEvent);
}
