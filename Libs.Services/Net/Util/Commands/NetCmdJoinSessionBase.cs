/*
 * Joins a network session as a stack-driven active object. The first Update starts the
 * asynchronous join, and the completion callback stores the session and advances the state. A
 * later Update then closes the command on the stack, either with the session or as a failure.
 * Subclasses supply the Begin/End pair; NetCmdJoinSession forwards them to NetworkSession for an
 * available session. Dispose cleans up a session that was never handed over, or a join that is
 * still pending.
 */
using System;
using Microsoft.Xna.Framework.Net;

using Libs.Util.DebugEx;
using Libs.Util.Threading.ActiveObjects;

namespace Libs.Services.Net.Util.Commands
{
	/// <summary>
	/// Simple command to joins a network session
	/// </summary>
	public abstract class NetCmdJoinSessionBase : ActiveStackObject
	{
		protected abstract IAsyncResult BeginJoin(AsyncCallback asyncCallback);
		protected abstract NetworkSession EndJoin(IAsyncResult result);

		private NetworkSession m_session;

		private State m_state;
		private IAsyncResult m_joinResult;


		public NetCmdJoinSessionBase()
		{
			m_state = State.Join;
		}

		public override void Dispose()
		{
			base.Dispose();

			// A session still held here was never passed on, because handing it to the stack
			// clears this field.
			if (m_session != null)
			{
				try
				{
					m_session.Dispose();
				}
				catch (System.Exception e)
				{
					ExceptionLog.Add(LogEntryType.Error, e, "Failed to dispose");
				}
				m_session = null;
			}

			// A join that started but never completed is ended here, so any session it produced is
			// disposed as well.
			if (m_joinResult != null && m_state == State.JoinInProgress)
			{
				try
				{
					NetworkSession session = EndJoin(m_joinResult);
					if (session != null)
						session.Dispose();
				}
				catch (System.Exception e)
				{
					ExceptionLog.Add(LogEntryType.Error, e, "Failed to end join");
				}
				m_joinResult = null;
			}
		}

		protected override void Update(IActiveObjectStack stack)
		{
			try
			{
				switch (m_state)
				{
					case State.Join:
						{
							// The state is set before BeginJoin, so a callback that completes
							// synchronously and sets JoinCompleted is not overwritten afterwards.
							m_state = State.JoinInProgress;
							m_joinResult = BeginJoin(JoinCompleted);
							break;
						}
					case State.JoinCompleted:
						{
							m_state = State.Done;

							// Ownership of the session passes to the stack. Clearing the field
							// keeps Dispose from disposing a session the stack now holds.
							stack.Close(this, true, m_session);
							m_session = null;
							break;
						}
					case State.BeginFail:
						{
							m_state = State.Failed;
							stack.Close(this, false, null);
							break;
						}
				}
			}
			catch (System.Exception e)
			{
				ExceptionLog.Add(LogEntryType.Error, e);
				// An exception in any step moves to BeginFail, so the next Update closes the
				// command as failed.
				m_state = State.BeginFail;
			}
		}

		private void JoinCompleted(IAsyncResult result)
		{
			// After disposal the callback does nothing.
			if (IsDisposed)
				return;

			try
			{
				if (result.IsCompleted)
				{
					// Cleared before EndJoin so Dispose does not try to end the same join a second
					// time.
					m_joinResult = null;
					m_session = EndJoin(result);

					m_state = State.JoinCompleted;
				}
			}
			catch (System.Exception e)
			{
				ExceptionLog.Add(LogEntryType.Error, e, "Join caused an exception");
				m_state = State.BeginFail;
			}
		}

		private enum State
		{
			Join,
			JoinInProgress,
			JoinCompleted,

			Done,

			BeginFail,
			Failed
		}
	}

	public class NetCmdJoinSession : NetCmdJoinSessionBase
	{
		private AvailableNetworkSession m_session;

		public NetCmdJoinSession(AvailableNetworkSession session)
		{
			m_session = session;
		}

		protected override IAsyncResult BeginJoin(AsyncCallback asyncCallback)
		{
			return NetworkSession.BeginJoin(m_session, asyncCallback, null);
		}

		protected override NetworkSession EndJoin(IAsyncResult result)
		{
			return NetworkSession.EndJoin(result);
		}
	}
}
