/*
 * Identifies which background service a factory creates, see IBackgroundServiceFactory.
 */
namespace Libs.Services.Framework
{
	public enum ServiceId
	{
		AsyncIO,
		Highscore,
	}
}
