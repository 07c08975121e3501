using System;


namespace Libs.Services.Framework
{
	// This service must be independent to any other service existing
	// Use for Crossplatform Channels / Directory based stuff that guarantees that 2 instances can
	// cooperate. IE: Code that allows Background and Foreground thread at the same time, even in same .exe
	// or in same console (Windows Console)
	// Foundation Code used for Sys_Ini and similar
	public enum BackgroundServiceState
	{
		/// <summary>
		/// Running is 0, the default value of a state field.
		/// </summary>
		Running,// must be executed ASAP
		Sleeping,// user-commited sleep, may be woken up at any time
		Suspended,// suspended, cannot be woken up
		Crashed,// Crashed, cannot be woken up
		Disposed,// Disposed by owner, cannot be woken up
	}

	/// <summary>
	/// Wait and ContinueRunning are only hints; neither call blocks the caller.
	/// </summary>
	public interface IBackgroundServiceControl
	{
		// This is the state-code the service is in
		BackgroundServiceState State { get;}

		// This function doesnt block, but informs the service that it's allowed to sleep this amount (must be ignored if
		// service notices network, directories, or such...
		void Wait(int miliseconds);

		// This function doesnt block, but informs the service that it's next cycle should be immediate (unless the service notices
		// network, directories, or such...
		void ContinueRunning();
	}

	/// <summary>
	/// Owners must Dispose it; Update is called once per tick with a control object that collects
	/// the sleep hint.
	/// </summary>
	public interface IBackgroundService : IDisposable
	{
		void Init(object config);
		// Crossplatform, ticking-based stuff. Must be very easy to integrate.
		void Update(IBackgroundServiceControl control);
	}
}
