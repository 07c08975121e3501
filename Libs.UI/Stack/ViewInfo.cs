/*
 * Provides the base view that the dialogs derive from: empty virtual hooks for input, update and
 * drawing, plus a small lifecycle state. A view starts Running, moves to Closed on its first
 * OnClose and to Disposed on Dispose. ViewAlpha defaults to 1 and is the fade value that
 * subclasses multiply into their own drawing.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Libs.Services.Framework;
using BeltaRo.Input;
using Libs.Util.Xna;

namespace Libs.UI.Stack
{
	public class ViewBaseEx : IViewEx
	{
		private enum State {
			Running,
			Closed,
			Disposed,
		}
		/// <summary>
		/// Starts as Running, the enum's first value.
		/// </summary>
		private State m_state;
		private bool m_bIsResident;
		private ViewBaseServices m_baseServices;
		private PlayerIndex? m_controllerLock;

		public ViewBaseEx(ViewBaseServices baseServices)
		{
			m_baseServices = baseServices;
		}

		public ViewBaseServices BaseServices
		{
			get
			{
				return m_baseServices;
			}
		}

		public bool IsDisposed
		{
			get
			{
				return (m_state == State.Disposed);
			}
		}

		public PlayerIndex? ControllerLock
		{
			get { return m_controllerLock; }
			set { m_controllerLock = value; }
		}

		#region IView Members

		public virtual void OnEvent(ViewEvent viewEvent, bool b)
		{
		}

		public virtual void OnButtonStatusChanged(IViewMgr viewMgr, VirtualButtons btn, bool bPressed)
		{
		}

		/// <summary>
		/// Only the first close from Running calls DoOnClose; repeated calls, and calls after
		/// Dispose, do nothing.
		/// </summary>
		public void OnClose(IViewMgr viewMgr)
		{
			if (m_state == State.Running)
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

		/// <summary>
		/// Sets Disposed from any state without calling DoOnClose.
		/// </summary>
		public virtual void Dispose()
		{
			m_state = State.Disposed;
		}

		/// <summary>
		/// Solid unless overridden; the dialogs return Transparent.
		/// </summary>
		public virtual ViewRenderMode RenderMode
		{
			get { return ViewRenderMode.Solid; }
		}

		#endregion

		#region IViewEx Members

		public float ViewAlpha
		{
			get { return m_viewAlpha; }
			set { m_viewAlpha = value; }
		}

		public bool IsResident
		{
			get { return m_bIsResident; }
			set { m_bIsResident = value; }
		}

		public virtual void ResidentUpdate(IViewMgr viewMgr)
		{
			;
		}

		#endregion

		private float m_viewAlpha = 1.0f;

		protected virtual void DoOnClose(IViewMgr viewMgr)
		{
		}
	}
}
