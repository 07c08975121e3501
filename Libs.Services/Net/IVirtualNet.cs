using BeltaRo.Container;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;


namespace Libs.Services.Net
{
	/// <summary>
	/// Plain counters; a default instance has every field at 0.
	/// </summary>
	public struct VirtualNetStats
	{
		public int			ShadowObjectCount;
		public int			ShadowObjectMemUsed;
		public int			ShadowClassCount;
		public int			ShadowClassMemUsed;
		public int			ShadowObjectLastPacketCreated;
		public int			ShadowObjectLastPacketUpdated;
		public int			ShadowObjectLastPacketDeleted;
		
		public int			ShadowPacketNumber;
		public int			PacketSize;
	}

	/// <summary>
	/// Idle is 0, the default profile.
	/// </summary>
	public enum TransferProfile
	{
		Idle,
		Fast,
	}

	public interface IVirtualNet
	{
		// Connections ========================
		// This is used to Physically connect clients
		// For Client-Server, only admin controls this
		// For P2P, Join(null) connects us
		void NewConnection(PlayerIndex playerIdx, IVirtualNetClientCallback onConnectionReady);
		/// <summary>
		/// Unlike NewConnection this returns a bool, so callers must check whether the join
		/// succeeded.
		/// </summary>
		bool JoinConnection(PlayerIndex playerIdx, IVirtualNetClientCallback onConnectionReady);
		bool HasLocalConnection(PlayerIndex playerIdx);
		// Session ============================
		// Don't do the processing if I'm a client, to avoid packet conflict
		// Also does shared player/baby (game host?) Controller processing, when VSC is
		// active
		void Update();

		bool IsSimulation { get; }

		bool IsServer { get; }

		NetworkSessionType SessionType { get; }
		
		/// <summary>
		/// Source of the GamerJoined, GamerLeft and SessionEnded events for this net.
		/// </summary>
		IVirtualSessionNotificationMgr NotificationMgr { get; }

		// Server controlling game session states
		// Starts the timer
		// Save Started To State
		void ServerStartGame(); // <- Server May Use

		// Ends the timer for all players, displays score board, but doesnt disconnects
		void ServerContinueGame();

		// Restarts the game (returns to lobby)
		void ServerContinueToLobby();

		// Connections ========================
		// Whenever a fast stream is to be sent (such as ShadowNet Update)
		// Only one concurrent BeginSendData */* is allowed. It blocks your writing indefinitely
		bool IsConnected(byte connId);
		/// <summary>
		/// cbContent gives the number of bytes to send from content.
		/// </summary>
		void BeginSendData(byte connId, byte[] content, int cbContent, TransferProfile profile);

		// Gives true balanse of network traffic
		VirtualNetStats Stats { get; }
	}
}
