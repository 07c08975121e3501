/*
 * Indexed list of background service factories, read by count and position.
 */
namespace Libs.Services.Framework
{
	public interface IBackgroundServiceRegistry
	{
		int Count { get; }

		IBackgroundServiceFactory this[int index] { get; }
	}
}
