using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;


namespace Libs.Services.Net
{
	public enum VirtualSessionState
	{
		Lobby,
		Playing,
		Ended,
	}

	public delegate void DVirtualGamerJoined(IVirtualGamer gamer);
	public delegate void DVirtualGamerLeft(IVirtualGamer gamer);
	/// <summary>
	/// Takes no arguments; the whole session ended, not one gamer.
	/// </summary>
	public delegate void DVirtualGamerOnSessionEnded();

	/// <summary>
	/// Shown implementations return null from FindGamer when no gamer matches.
	/// </summary>
	public interface IVirtualSessionNotificationMgr
	{
		// Configuration changed =============================
		// A user has joined the session.
		event DVirtualGamerJoined GamerJoined;
		// A user has left the session.
		event DVirtualGamerLeft GamerLeft;
		// The session has ended.
		event DVirtualGamerOnSessionEnded SessionEnded;

		// Queries ============================
		// Am I the new host? (decentralized server)
		bool IsServer { get; }

		// Enumeration of gamers
		int GamerCount { get; }
		/// <summary>
		/// Valid indices run from 0 to GamerCount - 1.
		/// </summary>
		IVirtualGamer GetGamer(int idx);

		// Getting gamer by id
		IVirtualGamer FindGamer(byte connId);
	}
}
