/*
 * Default view whose hooks are all empty, plus a Running, Closed, Disposed lifecycle. OnClose
 * calls DoOnClose only on the first close of a running view, and Dispose marks the view disposed
 * for IsDisposed.
 */
using Microsoft.Xna.Framework;
using BeltaRo.Input;

namespace Libs.UI.Stack
{
	public class ViewBase : IView
	{
		private enum State
		{
			Running,
			Closed,
			Disposed,
		}

		private State m_state;

		/// <summary>
		/// Optional player the view is bound to. It is stored as given, with no logic here.
		/// </summary>
		private PlayerIndex? m_controllerLock;

		public bool IsDisposed
		{
			get
			{
				return (m_state == State.Disposed);
			}
		}

		public PlayerIndex? ControllerLock
		{
			get
			{
				return m_controllerLock;
			}
			set
			{
				m_controllerLock = value;
			}
		}

		public virtual void OnEvent(ViewEvent viewEvent, bool b)
		{
		}

		public virtual void OnButtonStatusChanged(IViewMgr viewMgr, VirtualButtons btn, bool bPressed)
		{
		}

		public void OnClose(IViewMgr viewMgr)
		{
			if(m_state == State.Running)
			{
				m_state = State.Closed;

				DoOnClose(viewMgr);
			}
		}

		public virtual void Update(IViewMgr viewMgr)
		{
		}

		public virtual void Draw()
		{
		}

		public virtual void Dispose()
		{
			m_state = State.Disposed;
		}

		protected virtual void DoOnClose(IViewMgr viewMgr)
		{
		}
	}
}
