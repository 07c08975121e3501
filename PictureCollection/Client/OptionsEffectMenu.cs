/*
 * Builds a three-entry options submenu with a blue colored selection bar. Selecting the back entry
 * closes this view through the view manager.
 */
using PictureCollection.EngineBridge;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using BeltaRo.UI;
using BeltaRo.UI.Widgets;

using Libs.Core.WindowManager;
using Libs.UI.Stack;

using PictureCollection.Properties;

namespace PictureCollection.Client
{
    class OptionsEffectMenu : GameViewMenu
    {
        IListBoxItem m_itemPictures;
        IListBoxItem m_itemEffects;
        IListBoxItem m_itemExit;
      
        public OptionsEffectMenu(GameBaseServices baseServices) : base(baseServices) 
        {
            ListBox listBox = ListBox;

            // The items are kept so that OnWidgetEvent can compare ListBox.Selected against them
            // by reference.
            m_itemPictures = listBox.Add(Strings.Options_Pictures);
            m_itemEffects = listBox.Add(Strings.Options_Effects);
            m_itemExit = listBox.Add(Strings.Back);
            

            MenuSelectionEffect = SelectionEffect.ColoredBar;
            MenuBarTexture = GameServices.TexMgr.MenuBar;
            // The components are red, green, blue and alpha in the 0 to 1 range, so this is opaque
            // blue, the same bar color MainMenu uses.
            MenuBarColor = new Vector4(0, 0, 1, 1);


          
        }

        protected override bool OnWidgetEvent(IViewMgr viewMgr, object sender, WidgetEvent widgetEvent)
        {
            if (widgetEvent == WidgetEvent.Select)
            {
                // back
                if (ListBox.Selected == m_itemExit)
                {
                    viewMgr.Close(this);
                }
            }
            
            // This override returns false in every case, so it never reports an event as handled,
            // not even the back selection.
            return false;
        }
    }
}
