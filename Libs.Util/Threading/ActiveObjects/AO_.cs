/*
 * Defines the shared types of the active-object system: the result value delivered to completion
 * callbacks, its callback delegates, the IActiveObject contract that lists and stacks update, and
 * an abstract base that tracks the disposal and resident flags.
 */
using System;

namespace Libs.Util.Threading.ActiveObjects
{
	public enum AOPriority
	{
		Low,
		Normal,
		High
	}

	public enum AOCompletionStatus
	{
		Crashed,
		OK,
		Failed
	}

	public struct AOResult
	{
		public AOCompletionStatus Status
		{
			get
			{
				return m_status;
			}
			set
			{
				m_status = value;
				// Keeps the current object only while the status is OK; for example, setting
				// Failed clears it, and setting OK again afterwards leaves it null.
				m_object = value == AOCompletionStatus.OK ? Result : null;
			}
		}
		
		public object Result
		{
			get
			{
				return m_object;
			}
		}

		AOCompletionStatus m_status;
		object m_object;

		public AOResult(AOCompletionStatus status, object obj)
		{
			m_status = status;
			// A result object passed with Crashed or Failed is dropped, so Result is null unless
			// the status is OK.
			m_object = (status == AOCompletionStatus.OK) ? obj : null;
		}
	}

	public delegate void DOnAOResult(AOResult result);
	public delegate void DOnAOResultInt(int result);
	public delegate void DOnAOResultBool(bool bResult);
	public delegate void DOnAOResultObj(object result);

	public interface IActiveObject
	{
		bool IsDisposed {get;}

		void Update(object control);

		void ResidentUpdate(object control);

		bool IsResident { get; }
	}

	internal interface IActiveObjectFirewall : IActiveObject
	{
	}

	internal enum AOStatus
	{
		Running, Suspended, Closed, CrashClosed, Disposed
	}

	public abstract class ActiveObject : IActiveObject, IDisposable
	{

		#region IActiveObject Members

		public bool IsDisposed
		{
			get { return m_bIsDisposed; }
		}

		public bool IsResident
		{
			get
			{
				return m_bIsResident;
			}

			set
			{
				m_bIsResident = value;
			}
		}

		public abstract void Update(object control);

		public virtual void ResidentUpdate(object control)
		{
		}


		#endregion

		#region IDisposable Members


		public virtual void Dispose()
		{
			m_bIsDisposed = true;
		}

		#endregion
		
		~ActiveObject()
		{
			// The finalizer calls the virtual Dispose, so subclass overrides also run when an
			// undisposed instance is collected.
			Dispose();
		}

		bool m_bIsDisposed;
		bool m_bIsResident;
	}
}
