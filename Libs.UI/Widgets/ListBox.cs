/*
 * A widget that stacks its child widgets vertically. Children are kept in a list, and each add or
 * remove is also handed to an internal queue, which is processed in Update before the layout.
 * Layout gives each child the box width minus the border and a fixed row height, offset by
 * ItemBorder and ScrollOffset.
 */
using System;
using System.Collections.Generic;
using Libs.Core.WindowManager;
using Microsoft.Xna.Framework;

namespace Libs.UI.Widgets
{
	public class ListBox : Widget, IScrollInfo
	{
		private class WidgetQueue
		{
			private struct Cmd
			{
				public Cmd(OperationType type, IWidget widget)
				{
					Type = type;
					Widget = widget;
				}
				public OperationType Type;
				public IWidget Widget;
			}
			private enum OperationType
			{
				Add,
				Remove,
			}
			/// <summary>
			/// Holds only operation types, so IsEmpty reports whether any operation is recorded.
			/// </summary>
			private List<OperationType> m_list = new List<OperationType>();
			public bool IsEmpty { get { return (m_list.Count == 0); } }
		}
		public ListBox(IBaseServices baseServices) : base(baseServices)
		{
			m_queue = new InternalQueue(this);
		}
		
		#region Variable
		
		private List<IWidget> m_list = new List<IWidget>();
		private InternalQueue m_queue;
		private ItemAlignment m_itemAlignment;
		private Point m_itemBorder;
		private Point m_scrollOffset;
		#endregion
		
		#region IScrollable
		
		public Point ScrollOffset
		{
			get { return m_scrollOffset; }
			set { m_scrollOffset = value; }
		}
		#endregion
		
		#region IList<IWidget>

		public ItemAlignment DefaultAlignment
		{
			get { return m_itemAlignment; }
			set { m_itemAlignment = value; }
		}

		public int Count
		{
			get { return m_list.Count; }
		}

		public virtual void Add(IWidget item)
		{
			// Null items are ignored, and duplicates are allowed and take two rows.
			if (item != null)
			{
				m_list.Add(item);
				m_queue.Add(item);
			}
		}

		public virtual void Remove(IWidget item)
		{
			if (item != null)
			{
				// List.Remove drops only the first occurrence of a duplicate.
				m_list.Remove(item);
				m_queue.Remove(item);
			}
		}

		public virtual void RemoveAt(int index)
		{
			// Out-of-range indices are ignored rather than throwing.
			if (0 <= index && index < m_list.Count)
			{
				IWidget widget = m_list[index];
				m_list.RemoveAt(index);
				m_queue.Remove(widget);
			}
		}
		#endregion
		
		#region IListBased<IWidget>
		
		public IWidget Selected
		{
			get { return null; }
		}

		public virtual int SelectedIndex
		{
			get
			{
				return 0;
			}
			set
			{
			}
		}

		public Point ItemBorder
		{
			get { return m_itemBorder; }
			set { m_itemBorder = value; }
		}
		#endregion
		
		#region Public Method

		public IWidget At(int index)
		{
			if (0 <= index && index < m_list.Count)
			{
				return m_list[index];
			}
			return null;
		}

		/// <summary>
		/// Compares by reference and returns -1 when absent.
		/// </summary>
		public int IndexOf(IWidget item)
		{
			for (int i = 0; i < m_list.Count; i++)
			{
				if (m_list[i] == item)
				{
					return i;
				}
			}
			return -1;
		}
		
		public override void Update(IWindowMgr winMgr)
		{
			// The queue is processed before the layout, so the layout in the same update sees the
			// queued changes already handled.
			m_queue.Update(winMgr);
			UpdateLayout();
			base.Update(winMgr);
		}

		private void UpdateLayout()
		{
			Rectangle rect = this.Rect;
			
			// With ItemBorder (4,6), ScrollOffset (0,-100) and a 300-wide box, items start at
			// (4,-94), are 292 wide and 449 tall, and each row begins 461 pixels below the
			// previous one.
			int itemOfsX = m_itemBorder.X + m_scrollOffset.X;
			int itemOfsY = m_itemBorder.Y + m_scrollOffset.Y;
			int itemWidth = rect.Width - m_itemBorder.X * 2;
			// The row height comes from the fixed 461, not from the box height, so the advance per
			// item is always 461 whatever the border.
			int itemHeight = 461 - m_itemBorder.Y * 2;
			int itemAdvY = m_itemBorder.Y * 2 + itemHeight;

			for (int i = 0; i < m_list.Count; i++)
			{
				IWidget widget = m_list[i];
				widget.Rect = new Rectangle(
					itemOfsX, itemOfsY,
					itemWidth, itemHeight);
				itemOfsY += itemAdvY;
			}
		}
		#endregion
	}
}
