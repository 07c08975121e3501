/*
 * Shows a modal loading panel with a busy icon, loads the controlling player's profile once the
 * dialog has focus, and closes itself when the storage manager stops reporting a pending load. A
 * small state machine drives it: a focus event or the first Update moves it out of Init, the next
 * Update starts the load, and later Updates poll until loading ends.
 */
using Libs.UI.Properties;
using Libs.Util;
using Libs.Util.Xna;
using Libs.Services.Storage;
using BeltaRo.Input;

namespace Libs.UI.Stack.Dialogs
{
	public class LoadDialog : InfoDialog
	{
		/// <summary>
		/// Init lasts until the first Update or focus event. Every branch ignores Closed, so it is
		/// the final state.
		/// </summary>
		private enum State
		{
			Init,
			WaitReady,
			LoadNow,
			Waiting,
			Closed,
		}

		private State m_dialogState;

		public LoadDialog(ViewBaseServices baseServices) : base(baseServices, string.Empty, string.Empty, string.Empty)
		{
			if(GuideEx.IsTrialMode)
			{
				return;
			}

			this.UIAlpha = 0.9f;

			this.Caption = Strings.TEXT_LOADING;
			this.Content = string.Empty;

			this.Footer = Strings.TEXT_PLEASE_DO_NOT_TURNOFF_YOUR_XBOX;

			this.ShowBusyIcon = true;
		}

		/// <summary>
		/// The empty override ignores every button, so the player cannot dismiss the dialog while
		/// the profile loads.
		/// </summary>
		public override void OnButtonStatusChanged(IViewMgr viewMgr, VirtualButtons btn, bool bPressed)
		{
		}

		public override void OnEvent(ViewEvent viewEvent, bool b)
		{
			if(viewEvent == ViewEvent.Focus)
			{
				if(b)
				{
					if(m_dialogState == State.WaitReady || m_dialogState == State.Init)
					{
						m_dialogState = State.LoadNow;
					}
				}
			}

			base.OnEvent(viewEvent, b);
		}

		public override void Update(IViewMgr viewMgr)
		{
			base.Update(viewMgr);

			if(m_dialogState == State.Init)
			{
				m_dialogState = State.WaitReady;
			}

			if(m_dialogState == State.LoadNow)
			{
				m_baseServices.StorageMgr.BeginLoadProfile(InputConfig.ControllingPlayer);
				m_dialogState = State.Waiting;
			}

			// This check runs in the same call as the LoadNow branch, so a load that has already
			// finished closes the dialog in the frame it started.
			if(m_dialogState == State.Waiting)
			{
				if(!m_baseServices.StorageMgr.IsPending(StorageState.Loading))
				{
					viewMgr.Close(this);
					m_dialogState = State.Closed;
				}
			}
		}

		public override void Draw()
		{
			if(GuideEx.IsTrialMode)
			{
				return;
			}

			base.Draw();
		}
	}
}
