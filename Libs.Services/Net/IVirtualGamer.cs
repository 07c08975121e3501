/*
 * One session participant with voice and ready flags, identified by a byte ConnId; implemented
 * over XNA gamers and in-process connections.
 */
using Microsoft.Xna.Framework.GamerServices;


namespace Libs.Services.Net
{
	public interface IVirtualGamer
	{
		bool IsHost { get; }
		bool IsLocal { get; }
		bool IsTalking { get; }
		bool HasVoice { get; }
		bool IsMutedByLocalUser { get; }
		bool IsReady { get; set; }

		string GamerName { get; }

		// Connection identifier
		byte ConnId { get; }

		GamerProfile GamerProfile { get; }
	}
}
