/*
 * An interface adding no members to IAsyncStatus; its members apply unchanged.
 */
using Libs.Services.Framework;


namespace Libs.Services.Highscore
{
	public interface IAsyncStatusAdd : IAsyncStatus
	{
	}
}
