/*
 * Send flags; ReliableInOrder is the bitwise combination Reliable | InOrder (1 | 2 = 3).
 */
namespace Libs.Services.Net
{
	public enum VirtualSendDataOptions
	{
		None = 0,
		Reliable = 1,
		InOrder = 2,
		ReliableInOrder = 3,
	}
}
