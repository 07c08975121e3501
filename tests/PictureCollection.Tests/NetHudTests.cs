using Libs.Services.Net.Concepts.Facade;
using Libs.Services.Net.Concepts.Shared;
using Libs.Services.Net.Shadow;
using Libs.UI.Stack.Render;
using Microsoft.Xna.Framework;
using Xunit;

namespace PictureCollection.Tests
{
    /// <summary>
    /// A player of the game, seated on a connection of the lobby (or on none: an AI seat)
    /// </summary>
    internal class NetTestPlayer : GenericPlayer
    {
        public NetTestPlayer(int id, IConnectionRecord rec) : base(id)
        {
            SYS_SetConnectionRecord(rec);
        }

        protected override void SerializeEx(IShadowWriter writer, bool bIsClassFieldScan) { }
        protected override void DeserializeEx(IShadowReader reader) { }
    }

    public class NetHudTests : IClassFixture<GameServicesFixture>
    {
        /// <summary>
        /// The frame colour of a ready gamer's icon.
        /// </summary>
        private static readonly Vector4 ReadyFrame = new Vector4(.9f, .9f, 0, 1);

        private readonly GameServicesFixture m_fixture;

        public NetHudTests(GameServicesFixture fixture)
        {
            m_fixture = fixture;
        }

        // HUD frames until their colour transitions are through
        private static void Update(params NetGenericPlayerHUD[] huds)
        {
            // Four rounds per HUD are taken as enough for any colour transition to end.
            for (int i = 0; i < 4; i++)
                foreach (NetGenericPlayerHUD hud in huds)
                    hud.Update();
        }

        // The host's HUDs of the lobby (NetGenericPlayerHUD): the guest's shows its gamertag and lights up when the
        // guest is ready; an AI seat shows the unknown-player overlay while the lobby is open, not in the game
        [Fact]
        public void PlayerHudShowsTheGamerReadyInTheLobbyAndOpenSeatsUntilTheGame()
        {
            using (NetRig rig = new NetRig(m_fixture))
            {
                var (host, guest, guestNet) = rig.StartHostAndJoinGuest();
                IGenericLobbyBase lobby = host.Host.Lobby;
                NetGenericPlayerHUD guestHud = new NetGenericPlayerHUD(rig.Services, host.Net.NotificationMgr, lobby,
                    new NetTestPlayer(1, lobby.GetConnection(guest.ConnId)), rig.Services.UITexMgr.MenuBackground, 1, 0);
                NetGenericPlayerHUD aiHud = new NetGenericPlayerHUD(rig.Services, host.Net.NotificationMgr, lobby,
                    new NetTestPlayer(2, null), rig.Services.UITexMgr.MenuBackground, 1, 0);

                Update(guestHud, aiHud);
                Assert.Equal("Guest", guestHud.Field1Text);
                Assert.NotEqual(ReadyFrame, guestHud.ColorIconFrame);
                // Overlay fully shown while the lobby is open.
                Assert.Equal(Vector4.One, aiHud.ColorIconOverlay3);

                // Set on the guest machine's own notifications; the host's HUD shows it after its
                // next updates.
                guestNet.NotificationMgr.FindGamer(guest.ConnId).IsReady = true;
                Update(guestHud);
                Assert.Equal(ReadyFrame, guestHud.ColorIconFrame);

                host.Server.StartGame();
                rig.Frames(() => lobby.State == GameState.Playing, 10, host, guestNet);
                Update(aiHud);
                // Cleared once the game is playing.
                Assert.Equal(Vector4.Zero, aiHud.ColorIconOverlay3);
            }
        }
    }
}
