/*
 * Keeps a list of menus, one of which is active. The manager routes menu events to that menu and
 * then reports the outcome to the handler given at construction. Its renderer is built with a
 * reference back to this manager.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;

namespace Libs.UI.Stack.OldWidgets
{
    public class MenuManager
    {
		public MenuManager(MenuEventHandler eventHandler, GraphicsDevice graphicsDevice, SpriteBatch spriteBatch, ContentManager contentManager)
		{
			m_eventHandler = eventHandler;
			m_menuRenderer = new MenuRenderer(this, graphicsDevice, spriteBatch, contentManager);
		}
    	
    	private MenuEventHandler m_eventHandler;
		private List<MenuList> m_menus = new List<MenuList>();
		private MenuList m_currentMenu;
		private MenuRenderer m_menuRenderer;
		
		public MenuList AddMenu(string caption, bool wrapAround)
		{
			MenuList newMenu = new MenuList(caption, wrapAround);
			
			m_menus.Add(newMenu);
			
			return newMenu;
		}

		/// <summary>
		/// Returns false when the menu was not in the list; the active menu is left as it is even
		/// if it is the one removed.
		/// </summary>
		public bool RemoveMenu(MenuList menu)
		{
			return m_menus.Remove(menu);
		}
		
		public int Count()
		{
			return m_menus.Count;
		}
		
		public void ActiveMenu(MenuList menu)
		{
			m_currentMenu = menu;
		}

		/// <summary>
		/// Unlike ActiveMenu(menu), also moves the menu's cursor to its first item.
		/// </summary>
		public void ActiveMenuStart(MenuList menu)
		{
			m_currentMenu = menu;
			menu.FirstItem();
		}
		
		public MenuList ActiveMenu()
		{
			return m_currentMenu;
		}
		
		/// <summary>
		/// The menu handles the event first, so the handler receives the item that is current after
		/// the event; the item index is fetched but discarded. Does nothing when no menu is active.
		/// </summary>
		public void SendMenuEvent(MenuEvent menuEvent)
		{
			if (m_currentMenu != null)
			{
				m_currentMenu.SendMenuEvent(menuEvent);
				
				int activeItemIndex;
				
				m_eventHandler.Invoke(m_currentMenu, m_currentMenu.CurrentItem(out activeItemIndex), menuEvent);
			}
		}
		
		public MenuRenderer Renderer()
		{
			return m_menuRenderer;
		}
    }

}
