/*
 * Wraps one active object for a list or stack, tracking its lifecycle status and holding its
 * completion callback. With the firewall flag on, an exception thrown by the wrapped Update or
 * ResidentUpdate is caught, reported as a Crashed result, and turns the status to CrashClosed.
 * With the flag off, the exception propagates to the caller. The callback is invoked at most once,
 * by whichever of SetResult or Dispose runs first.
 */
using System;

namespace Libs.Util.Threading.ActiveObjects
{
	internal class ActiveObjectFirewall : IActiveObjectFirewall
	{
		public AOStatus Status { get; set; }

		bool m_bFirewallActive;
		IActiveObject m_ao;
		public bool IsDisposed
		{
			get
			{
				if (m_bFirewallActive)
				{
					// With the firewall on, disposal is judged by this wrapper's status rather
					// than by the wrapped object.
					return (Status == AOStatus.Disposed);
				}
				return m_ao.IsDisposed;
			}
		}

		public bool IsResident
		{
			get
			{
				return m_ao.IsResident;
			}
		}

		public bool IsValidState
		{
			get
			{
				// Only Running and Suspended count as valid; the containers skip updates for any
				// other status.
				switch (Status)
				{
					case AOStatus.Closed:
					case AOStatus.CrashClosed:
					case AOStatus.Disposed:
						return false;

					default:
						return true;
				}
			}
		}

		public ActiveObjectFirewall(bool bLockIsActive, IActiveObject obj, DOnAOResult onResult)
		{
			m_ao = obj;
			Status = AOStatus.Running;
			m_bFirewallActive = bLockIsActive;
			m_onResult = onResult;
		}

		public void Update(object control)
		{
			if (m_bFirewallActive)
			{
				try
				{
					m_ao.Update(control);
				}
				catch (Exception)
				{
					SetResult(false);
					Status = AOStatus.CrashClosed;
				}
			}
			else
			{
				m_ao.Update(control
					);
			}
		}

		public void ResidentUpdate(object control)
		{
			if (m_bFirewallActive)
			{
				try
				{
					m_ao.ResidentUpdate(control);
				}
				catch (Exception)
				{
					SetResult(false);
					Status = AOStatus.CrashClosed;
				}
			}
			else
			{
				m_ao.ResidentUpdate(control);
			}
		}

		public void SetResult(bool bResult)
		{
			SetResult(bResult, null);
		}

		public void SetResult(bool bResult, object result)
		{
			if (m_onResult != null)
			{
				m_onResult(new AOResult(bResult ? AOCompletionStatus.OK : AOCompletionStatus.Crashed, result));
			}
			// Cleared after the first call, so a later SetResult or Dispose cannot report a second
			// result.
			m_onResult = null;
		}

		public void Dispose()
		{
			// An object that was closed without a result gets an OK result here; a crash has
			// already reported Crashed.
			if ((Status != AOStatus.Disposed) && (Status != AOStatus.CrashClosed))
			{
				SetResult(true);
			}

			if(!m_ao.IsDisposed)
			{
				IDisposable disposable = m_ao as IDisposable;
				if (disposable != null)
				{
					disposable.Dispose();
				}
			}
			Status = AOStatus.Disposed;
			m_onResult = null;
		}

		public bool IsObject(IActiveObject obj)
		{
			return m_ao == obj;
		}

		/*! The result delegate that is called after this Active Object has been closed. **/
		DOnAOResult m_onResult;
	}
}
