/*
 * Base for busy dialogs that run one network command through the shared command arbiter and report
 * the outcome to a callback supplied by the caller. The constructor picks the mode: create or
 * search, join a known session, or join by invitation. Update then drives a state machine: wait
 * three frames, ask the subclass hook for a command, and react either to the arbiter's result or
 * to a profile-selection request from the command. Closing and Dispose both route through
 * SendFinalResult, which delivers the result at most once.
 */
using System;
using Microsoft.Xna.Framework.Net;
using Libs.Services.Net.Util.Commands;
using Libs.UI.Stack.Dialogs;
using Libs.Util.Threading.ActiveObjects;
using BeltaRo.Input;

namespace Libs.UI.Stack.DialogsEx
{
	public abstract class DlgNetworkBase : ViewDialog
	{
		private enum Mode
		{
			CreateOrSearch,
			Join,
			JoinInvited,
		}

		private enum State
		{
			CreateDelay,

			Create,
			Waiting,
			
			ChooseProfileBegin,
			ChooseProfileWait,
			
			CloseBegin,

			Closed,
			Failed,
			Disposed,
		}

		private Mode m_mode;
		private State m_state;

		private NetSessionConfig m_netConfig;
		private NetworkSessionProperties m_netProperties;
		private AvailableNetworkSession m_session;

		private int m_delay;

		/// <summary>
		/// The command handed to the arbiter. Dispose cancels it if it is still set.
		/// </summary>
		private IActiveObject m_cmd;
		/// <summary>
		/// This dialog owns the result object until SendFinalResult hands it to the callback.
		/// Anything still held at Dispose is disposed here.
		/// </summary>
		private IDisposable m_finalResult;

		private DOnAOResultObj m_onFinalResult;

		/// <summary>
		/// Continuation from the command's profile request. It is called with the sign-in outcome
		/// and then dropped.
		/// </summary>
		private DOnAOResultBool m_choseProfileRes;
		
		public DlgNetworkBase(ViewBaseServices baseServices, string strCaption, string strFooter, NetSessionConfig netConfig, NetworkSessionProperties netProperties,
			DOnAOResultObj res) :
			base(baseServices)
		{
			m_netConfig = netConfig;
			m_netProperties = netProperties;
			m_onFinalResult = res;

			this.Caption = strCaption;
			this.Footer = strFooter;
			ShowBusyIcon = true;

			m_mode = Mode.CreateOrSearch;
		}

		public DlgNetworkBase(ViewBaseServices baseServices, string strCaption, string strFooter, AvailableNetworkSession session,
			DOnAOResultObj res) :
			base(baseServices)
		{
			m_session = session;
			m_onFinalResult = res;

			this.Caption = strCaption;
			this.Footer = strFooter;
			ShowBusyIcon = true;

			m_mode = Mode.Join;
		}

		public DlgNetworkBase(ViewBaseServices baseServices, string strCaption, string strFooter, DOnAOResultObj res) :
			base(baseServices)
		{
			m_onFinalResult = res;

			this.Caption = strCaption;
			this.Footer = strFooter;
			ShowBusyIcon = true;

			m_mode = Mode.JoinInvited;
		}

		public override void Dispose()
		{
			m_state = State.Disposed;

			if(m_cmd != null)
			{
				BaseServices.NetCmdArbiter.Cancel(m_cmd);
				m_cmd = null;
			}

			// Sends before disposing so the callback still gets a result that was never delivered.
			// If the callback threw, m_finalResult is still set and is disposed below.
			SendFinalResult();

			if(m_finalResult != null)
			{
				m_finalResult.Dispose();
				m_finalResult = null;
			}

			base.Dispose();
		}

		public override void Update(IViewMgr viewMgr)
		{
			base.Update(viewMgr);

			switch(m_state)
			{
				// m_state starts here because it is the enum's first value. Frames one and two
				// return early, frame three switches to Create, and Create runs on the following
				// Update.
				case State.CreateDelay:
					{
						m_delay++;

						if(m_delay < 3)
						{
							return;
						}

						m_state = State.Create;
						break;
					}

				case State.Create:
					{
						m_state = State.Waiting;

						m_cmd = GetCommand();
						// A null command (what the default hooks return) or a refused request
						// skips waiting and closes with a null result.
						if(m_cmd != null && BaseServices.NetCmdArbiter.RequestRun(m_cmd, AOPriority.Normal, OnResult))
						{
							break;
						}

						m_state = State.CloseBegin;
						return;
					}

				case State.ChooseProfileBegin:
					{
						m_state = State.ChooseProfileWait;

						// Only CreateOrSearch passes OnChooseProfile to its command, so
						// m_netConfig is always set when this runs.
						viewMgr.Push(new DlgProfileSignIn(m_baseServices, m_netConfig.PlayerIdx, m_netConfig.Type, OnSigninComplete));

						break;
					}

				case State.Failed:
					{
						m_state = State.Closed;
						// Clears the result so the callback receives null on failure.
						m_finalResult = null;
						viewMgr.Close(this);

						SendFinalResult();
						break;
					}

				case State.CloseBegin:
					{
						m_state = State.Closed;
						viewMgr.Close(this);

						SendFinalResult();
						break;
					}
			}
		}

		/// <summary>
		/// Callback from the command. It is ignored unless a command is in flight, so a profile
		/// request that arrives after closing does nothing.
		/// </summary>
		private void OnChooseProfile(object result, DOnAOResultBool res)
		{
			if(m_state == State.Waiting)
			{
				m_state = State.ChooseProfileBegin;
				m_choseProfileRes = res;
			}
		}

		private void OnResult(AOResult result)
		{
			if(result.Status == AOCompletionStatus.OK)
			{	// OK
				m_state = State.CloseBegin;
				m_finalResult = result.Result as IDisposable;
			}
			else
			{
				m_state = State.Failed;
				m_finalResult = null;
			}
		}

		private void OnSigninComplete(bool bResult)
		{
			if(m_state == State.ChooseProfileWait)
			{
				m_state = State.Waiting;

				if(m_choseProfileRes != null)
				{
					try
					{
						m_choseProfileRes(bResult);
					}
					catch(Exception x)
					{
						// If the continuation throws, the dialog closes instead of going back to
						// waiting.
						m_state = State.CloseBegin;
						
						Util.DebugEx.ExceptionLog.Add(Util.DebugEx.LogEntryType.Error, x);
					}
					m_choseProfileRes = null;
				}
			}
		}

		private void SendFinalResult()
		{
			if(m_onFinalResult != null)
			{
				try
				{
					m_onFinalResult(m_finalResult);
					// Ownership has passed to the callback, so Dispose must not dispose this
					// object.
					m_finalResult = null;
				}
				catch(Exception x)
				{
					Util.DebugEx.ExceptionLog.Add(Util.DebugEx.LogEntryType.Error, x);
				}

				m_onFinalResult = null;
			}
		}

		private IActiveObject GetCommand()
		{
			switch(m_mode)
			{
				case Mode.CreateOrSearch:
					return GetCommand(m_netConfig, m_netProperties, OnChooseProfile);

				case Mode.Join:
					return GetJoinCommand(m_session);

				case Mode.JoinInvited:
					return GetJoinInvitedCommand();

				default:
					return null;
			}
		}

		public virtual IActiveObject GetCommand(NetSessionConfig netConfig, NetworkSessionProperties netProperties, DOnAOResultObjEx OnChooseProfile)
		{
			return null;
		}

		public virtual IActiveObject GetJoinCommand(AvailableNetworkSession session)
		{
			return null;
		}

		public virtual IActiveObject GetJoinInvitedCommand()
		{
			return null;
		}
	}
}
