/*
 * Creates a network session hosted by one signed-in gamer, run as a state machine on an
 * active-object stack, optionally pushing a profile-selection command first. It starts in
 * WaitForProfile. With a chooser callback it pushes NetCmdWaitForProfile and waits for the result;
 * without one it goes straight to CreateBegin. ScheduleCreate starts the asynchronous create, the
 * completion callback stores the session, and the next Update hands that session to the stack as
 * the result. Privilege errors return to profile selection when a chooser exists, and other errors
 * close the command as failed.
 */
using Libs.Util.Threading.ActiveObjects;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using Libs.Util.DebugEx;

using System;
using System.Collections.Generic;


namespace Libs.Services.Net.Util.Commands
{
	/// <summary>
	/// Create a network session and optionally allow the user to select the gamer profile for the host,
	/// if necessary, to do so.
	/// </summary>
	public class NetCmdCreateSession : ActiveStackObject
	{
		/// <summary>
		/// State
		/// </summary>
		private enum State
		{
			CreateBegin,
			/// <summary>
			/// CreateInProgress is waited out across updates while the asynchronous create runs;
			/// Done and Failed are reached only after the stack has been closed.
			/// </summary>
			CreateInProgress,
			CreateCompleted,
			Done,

			WaitForProfile,
			WaitForProfileInProgress,

			BeginFail,
			Failed
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public NetCmdCreateSession(NetSessionConfig config, NetworkSessionProperties sessionProperties, DOnAOResultObjEx chooseProfile)
		{
			this.m_config = config;
			this.m_sessionProperties = sessionProperties;
			this.m_chooseProfile = chooseProfile;
			// Begins at profile selection; ShowProfileSignIn skips straight to CreateBegin when no
			// chooser callback was given.
			this.m_state = State.WaitForProfile;
		}

		/// <summary>
		/// Dispose IAsyncResult object
		/// </summary>
		public override void Dispose()
		{
			base.Dispose();

			// A session still held here was never handed to the stack, so this command owns it and
			// disposes it.
			if (m_session != null)
			{
				try
				{
					m_session.Dispose();
				}
				catch (System.Exception e)
				{
					ExceptionLog.Add(LogEntryType.Nothing, e);
				}
				m_session = null;
			}

			// If disposal happens while the create is still pending, the create is ended here and
			// any session it produced is disposed, because CreateCompleted returns early once
			// disposed and would not store it.
			if (m_createResult != null && m_state == State.CreateInProgress)
			{
				try
				{
					NetworkSession pendingSession = NetworkSession.EndCreate(m_createResult);
					if (pendingSession != null)
					{
						pendingSession.Dispose();
					}
				}
				catch (System.Exception e)
				{
					ExceptionLog.Add(LogEntryType.Nothing, e);
				}

				m_createResult = null;
			}
		}

		/// <summary>
		/// Update the state machinery
		/// </summary>
		protected override void Update(IActiveObjectStack stack)
		{
			// The switch runs repeatedly within one update so immediate transitions chain. For
			// example, WaitForProfile with no chooser reaches CreateBegin and then
			// CreateInProgress in a single call. The post-decrement allows at most seven passes,
			// and the loop also stops at Done, Failed or CreateInProgress.
			int maxRounds = 6;
			do
			{
				try
				{
					switch (this.m_state)
					{
						case State.CreateBegin:
							this.ScheduleCreate();
							break;
						case State.CreateCompleted:
							// The session is passed to the stack as the result and then dropped
							// here, so Dispose does not dispose a session the caller now owns.
							stack.Close(this, true, this.m_session);
							this.m_session = null;
							this.m_state = State.Done;
							break;
						case State.WaitForProfile:
							this.ShowProfileSignIn(stack);
							break;
						case State.BeginFail:
							// Failed is set before closing, and the switch has no case for it, so
							// later passes and updates do nothing.
							this.m_state = State.Failed;
							stack.Close(this, false, null);
							break;

					}
				}
				catch (GamerPrivilegeException e)
				{
					ExceptionLog.Add(LogEntryType.UnhandledWarning, e, "Profile issue, showing signin.");
					// A privilege problem retries through profile selection only when a chooser
					// exists; otherwise the command fails.
					this.m_state = this.m_chooseProfile != null ? State.WaitForProfile : State.BeginFail;
				}
				catch (System.Exception ex)
				{
					ExceptionLog.Add(LogEntryType.Nothing, ex);
					this.m_state = State.BeginFail;
				}
			}
			while (maxRounds-- > 0 && !(this.m_state == State.Done || this.m_state == State.Failed || this.m_state == State.CreateInProgress));
		}

		void ScheduleCreate()
		{
			// Set before BeginCreate so the loop in Update stops and waits; if BeginCreate throws,
			// the catch in Update replaces this with a failure or profile state.
			this.m_state = State.CreateInProgress;

			List<SignedInGamer> signedInGamers = new List<SignedInGamer>();

			// Only the gamer at the configured player index is passed, so the session is created
			// with this one local host.
			SignedInGamer host = Microsoft.Xna.Framework.GamerServices.Gamer.SignedInGamers[m_config.PlayerIdx];
			signedInGamers.Add(host);

			this.m_createResult = NetworkSession.BeginCreate(this.m_config.Type,
					signedInGamers,
					this.m_config.MaximumGamers,
					this.m_config.PrivateGamerSlots,
					this.m_sessionProperties,
					this.CreateCompleted,
					null);
		}

		private void ShowProfileSignIn(IActiveObjectStack stack)
		{
			if (this.m_chooseProfile != null)
			{
				this.m_state = State.WaitForProfileInProgress;
				stack.Push(new NetCmdWaitForProfile(m_config.PlayerIdx, this.m_config.Type, this.m_chooseProfile), this.OnWaitForProfileCompleted);
			}
			else
			{
				this.m_state = State.CreateBegin;
			}
		}

		/// <summary>
		/// Runs as the BeginCreate callback, so it only records the outcome in m_state; the next
		/// Update acts on it.
		/// </summary>
		private void CreateCompleted(IAsyncResult result)
		{
			if (IsDisposed)
			{
				return;
			}

			try
			{
				if (result.IsCompleted)
				{
					// Cleared before EndCreate so Dispose does not try to end this same result a
					// second time.
					this.m_createResult = null;
					this.m_session = NetworkSession.EndCreate(result);

					m_session.AllowHostMigration = false;
					m_session.AllowJoinInProgress = true;

					this.m_state = State.CreateCompleted;
				}
			}
			catch (GamerPrivilegeException ex)
			{
				ExceptionLog.Add(LogEntryType.UnhandledWarning, ex, "Profile issue, showing signin");
				this.m_state = this.m_chooseProfile != null ? State.WaitForProfile : State.BeginFail;
			}
			catch (System.Exception ex)
			{
				ExceptionLog.Add(LogEntryType.Nothing, ex);
				this.m_state = State.BeginFail;
			}
		}

		private void OnWaitForProfileCompleted(AOResult result)
		{
			// Results arriving after the state has moved on are ignored.
			if (this.m_state == State.WaitForProfileInProgress)
			{
				if (result.Status == AOCompletionStatus.OK)
				{
					this.m_state = State.CreateBegin;
				}
				else
				{
					this.m_state = State.BeginFail;
				}
			}
		}

		// Config
		NetworkSessionProperties m_sessionProperties;

		// Sign-in callback
		DOnAOResultObjEx m_chooseProfile;

		State m_state;
		NetworkSession m_session;
		IAsyncResult m_createResult;
		readonly NetSessionConfig m_config;
	}
}
