using Microsoft.Xna.Framework.Net;
using BeltaRo.Container;


namespace Libs.Services.Net
{
	/// <summary>
	/// All send methods take a complete packet; targeted overloads address one connection by its
	/// byte id.
	/// </summary>
	public interface IVirtualConnection
	{
		// Connection =================================
		// My connection identifier
		byte ConnId { get; }

		// Host identifier
		byte HostConnId { get; }

		// If the game is in a non-blocking state, such as Loading, then it's not connected, but the server
		// cant wait that
		// ---------

		void ResetReady();

		// This also starts playing, when called with SessionState.Playing
		// Or Goes to end of match
		// Or Goes to lobby, with SessionState.Lobby
		// If I'm the client, this is ignored
		bool IsConnected { get; }

		VirtualSessionState SessionState { get; set; }

		/// <summary>
		/// Exposes the XNA session type directly.
		/// </summary>
		NetworkSessionType SessionType { get; }

		// Send to all
		// array must contain complete packet (as created by IShadowPacket)
		void SendData(FixedSerializedArray packetContent, VirtualSendDataOptions options);

		// Send to specific player
		// array must contain complete packet (as created by IShadowPacket)
		void SendData(FixedSerializedArray packetContent, VirtualSendDataOptions options, byte targetConnId);

		// Send to server including an array of targets, to see if it can be route some packets in reduced bandwidth
		// array must contain complete packet (as created by IShadowPacket)
		void SendDataEx(FixedSerializedArray packetContent, VirtualSendDataOptions options);
		/// <summary>
		/// Targeted form of SendDataEx; the packet rules are the same as for SendData.
		/// </summary>
		void SendDataEx(FixedSerializedArray packetContent, VirtualSendDataOptions options, byte targetConnId);

		// Disconnect, drop, learve the game and my connection will not be accepted anymore
		void Disconnect(byte connId);
	}
}
