namespace Libs.Services.Framework
{
	public interface IBackgroundServiceFactory
	{
		// Which service this factory creates
		ServiceId ServiceId { get; }

		// Passed to IBackgroundService.Init
		object Config { get; }

		/// <summary>
		/// Allocated services still need Init with Config before their first Update.
		/// </summary>
		IBackgroundService Alloc();
	}
}
