/*
 * Keeps an ordered list of MenuItem entries and a selected index. Menu events move the index up or
 * down, and at the ends it either wraps around or stays put. Clear and FirstItem reset the index
 * to 0, and RemoveMenuItem clamps it. The accessors that return the selected item index the list
 * directly, so they throw on an empty list.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;

namespace Libs.UI.Stack.OldWidgets
{
    public class MenuList
    {
        #region Field declarations
        private List<MenuItem> m_menuItems = new List<MenuItem>();
        private int m_currentItem;
        private string m_caption = string.Empty;
        private bool m_bWrapAround;
        #endregion

        #region Initialization methods
        public MenuList(string caption, bool bWrapAround)
        {
            m_caption = caption;
            m_bWrapAround = bWrapAround;
        }
        #endregion

        #region Operations
        public MenuItem AddMenuItem()
        {
            MenuItem menuItem = new MenuItem();
            m_menuItems.Add(menuItem);
            return menuItem;
        }

        public MenuItem AddMenuItem(string caption)
        {
            MenuItem menuItem = new MenuItem(caption);
            m_menuItems.Add(menuItem);

            return menuItem;
        }

        public void Clear()
        {
            m_menuItems.Clear();
            m_currentItem = 0;
        }

        public int IndexOf(MenuItem menuItem)
        {
            return m_menuItems.IndexOf(menuItem);
        }

        public bool RemoveMenuItem(MenuItem menuItem)
        {
            bool removed = m_menuItems.Remove(menuItem);
            // Clamps to the new last item: removing from three items while the third is selected
            // moves the selection to index 1, and an emptied list leaves 0. Removing an item
            // before the selection does not move the index, so the selection lands on the next
            // item.
            if (m_currentItem >= m_menuItems.Count)
            {
                m_currentItem = System.Math.Max(0, m_menuItems.Count - 1);
            }
            return removed;
        }

        public int Count()
        {
            return m_menuItems.Count;
        }

        public MenuItem CurrentItem(out int index)
        {
            index = m_currentItem;
            return m_menuItems[m_currentItem];
        }
        /// <summary>
        /// Same lookup as CurrentItem, without the out index.
        /// </summary>
        public MenuItem SelectedItem { get { return m_menuItems[m_currentItem]; } }
        public int SelectedIndex { get { return m_currentItem; } }

        public MenuItem ItemAt(int index)
        {
            return m_menuItems[index];
        }

        public void Caption(string caption)
        {
            m_caption = caption;
        }

        public string Caption()
        {
            return m_caption;
        }
  
        #endregion

        #region Utilities
        public void SendMenuEvent(MenuEvent menuEvent)
        {

            // Only Up and Down change the selection; all other events are ignored here.
            switch (menuEvent)
            {
                case MenuEvent.EMenuEventUp:
                    PreviousItem();
                    break;
                case MenuEvent.EMenuEventDown:
                    NextItem();
                    break;
                case MenuEvent.EMenuEventLeft:
                case MenuEvent.EMenuEventRight:
                case MenuEvent.EMenuEventSelect:
                case MenuEvent.EMenuEventSelect2:
                case MenuEvent.EMenuEventSelectDev:
                case MenuEvent.EMenuEventBack:
                    break;

                default :
                    break;
                
            };
        }

        public void FirstItem()
        {
            m_currentItem = 0;
        }


        /// <summary>
        /// With three items and index 2, wrap-around gives 0 and no wrap keeps 2. On an empty list
        /// the final indexer throws either way.
        /// </summary>
        private MenuItem NextItem()
        {
            m_currentItem++;
            if (m_currentItem >= m_menuItems.Count)
            {
                if (m_bWrapAround)
                {
                    m_currentItem = 0;
                }
                else
                {
                    m_currentItem = m_menuItems.Count - 1;
                }
            }
            return m_menuItems[m_currentItem];
        }

        /// <summary>
        /// From index 0, wrap-around goes to Count-1 and no wrap stays at 0.
        /// </summary>
        private MenuItem PreviousItem()
        {
            m_currentItem--;
            if (m_currentItem < 0)
            {
                if (m_bWrapAround)
                {
                    m_currentItem = m_menuItems.Count - 1;
                }
                else
                {
                    m_currentItem = 0;
                }
            }
            return m_menuItems[m_currentItem];
        }
        #endregion
    }
}
