namespace Libs.Services.Framework
{
	/// <summary>
	/// Queued is 0, so a zero-initialized status reads as Queued.
	/// </summary>
	public enum AsyncStatus
	{
		// Enqueued to Service
		Queued,
		// Currently being processed
		Working,
		// Completed
		Completed,

		// A shipementail error occured, so the we need to retry sometime later
		Retrying,
		// A serious error occured, the service couldnt complete the operation so it's going to stop trying
		Failing,
		// Service failed the execution
		Failed,
	}
}
