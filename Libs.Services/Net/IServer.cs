/*
 * Server-side game model. It exposes the shadow registries and root with a model version, receives
 * connect and disconnect calls and a per-tick Update, and moves the session between starting,
 * continuing and returning to lobby.
 */
using Libs.Services.Net.Shadow;
using Libs.Services.Net.Shadow.Server;


namespace Libs.Services.Net
{
	public interface IServer
	{
		// Shadow model
		IShadowRegistry GetShadowRegistry();
		IShadowProxyRegistry GetShadowProxyRegistry();
		IShadowable GetShadowRoot();
		int GetModelVersion();
		void EnableShadowEventSystem(IShadowEventSystem system);

		// Connections
		void OnConnect(IVirtualGamer gamer);
		void OnDisconnect(IVirtualGamer gamer);

		void Update(IVirtualConnection server);

		// Game session states
		void StartGame();
		void ContinueGame();
		void ContinueToLobby();
	}
}
