using System;
using System.Collections.Generic;
using Libs.Services.Net;
using Libs.Services.Net.Concepts.Client;
using Libs.Services.Net.Concepts.Facade;
using Libs.Services.Net.Concepts.Server;
using Libs.Services.Net.Concepts.Shared;
using Libs.Services.Net.Shadow;
using Libs.Services.Net.Shadow.Server;
using Libs.Services.Net.Util;
using Libs.Services.Net.Util.Commands;
using Libs.Services.Net.Util.P2P;
using Libs.UI.Stack;
using Libs.UI.Stack.DialogsEx;
using Libs.UI.Stack.Game;
using Libs.Util.Container;
using Libs.Util.Threading.ActiveObjects;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using Xunit;

namespace PictureCollection.Tests
{
    /// <summary>
    /// The shadow model a game on Libs.Services.Net gives: its lobby class, after the shared classes
    /// </summary>
    public static class NetTestModel
    {
        public const int LobbyClassId = (int)GenericSharedClassId.SYS_FIRST_FREE_ID;

        public static readonly NetTestServerRegistry ServerRegistry = new NetTestServerRegistry();
        public static readonly NetTestClientRegistry ClientRegistry = new NetTestClientRegistry();
    }

    /// <summary>
    /// The game's lobby on the server
    /// </summary>
    public class NetTestLobby : GenericLobbyEx<GenericGame>
    {
        public NetTestLobby(ShadowConstructorOnly v) : base(v, new Libs.Services.Net.Concepts.Server.GenericConfig()) { }
        public NetTestLobby() : base(4, 0, new Libs.Services.Net.Concepts.Server.GenericConfig(1, NetTestModel.ServerRegistry)) { }

        protected override void UpdateNow(IVirtualConnection server) { }
        public override void EnableShadowEventSystem(IShadowEventSystem system) { }
        protected override void DoStartGame() { }
        protected override void DoContinueGame() { }
        protected override void DoContinueToLobby() { }
    }

    public class NetTestServerRegistry : GenericServerShadowClassRegistry
    {
        private readonly GenericLobbyExProxy<GenericGame> m_lobbyProxy = new GenericLobbyExProxy<GenericGame>();

        protected override ShadowRegistryEntry[] GetClassesEx()
        {
            return new[] { new ShadowRegistryEntry(new NetTestLobby(ShadowConstructorOnly.DUMMY), NetTestModel.LobbyClassId) };
        }

        protected override IShadowProxyServerObject GetProxyClassObjectEx(int classId)
        {
            return classId == NetTestModel.LobbyClassId ? m_lobbyProxy : null;
        }

        public override int ModelVersion { get { return 1; } }
    }

    public class NetTestClientRegistry : GenericClientShadowClassRegistry
    {
        protected override ShadowRegistryEntry[] GetClassesEx()
        {
            return new[] { new ShadowRegistryEntry(new GenericLobbyShadow<GenericGame>(null), NetTestModel.LobbyClassId) };
        }

        protected override IShadowable NewInstanceEx(IShadowProxy proxy, int classId)
        {
            return classId == NetTestModel.LobbyClassId ? new GenericLobbyShadow<GenericGame>(proxy) : null;
        }

        protected override IShadowable NewArrayInstanceEx(IShadowProxy proxy, int contentClassId) { return null; }
        protected override IShadowProxyServerObject GetProxyClassObjectEx(int classId) { return null; }

        public override int ModelVersion { get { return 1; } }
        public override int ConnClassId { get { return NetTestModel.LobbyClassId; } }
    }

    /// <summary>
    /// A gamer's connection as the client code reports it
    /// </summary>
    internal class NetTestConnection : IVirtualNetClientCallback
    {
        public byte ConnId;
        public IGenericLobbyBase Lobby;

        public void OnConnectionReady(byte connId, object obj)
        {
            ConnId = connId;
            Lobby = obj as IGenericLobbyBase;
        }

        public void OnForceDisconnect(NetDisconnectReason reason)
        {
        }

        public IConnectionRecord Record
        {
            get { return Lobby.GetConnection(ConnId); }
        }
    }

    /// <summary>
    /// P2P data of one machine: one data set, which it has nothing of yet; counts the sync's asks
    /// </summary>
    internal class NetTestP2PData : IP2PDataRegistry, IP2PDataMgr
    {
        public int Asked;

        public int Count { get { return 1; } }
        public IP2PDataMgr this[int index] { get { return this; } }

        public IAsyncStatusDataGet BeginGet(int idx)
        {
            Asked++;
            return null;
        }
    }

    /// <summary>
    /// The host's game view: creates the session through its dialog, starts the server and connects the host
    /// </summary>
    internal class NetTestViewGame : ViewGameBase<ViewBaseServices>
    {
        public NetTestLobby Server;
        public readonly NetTestConnection Host = new NetTestConnection();

        public NetTestViewGame(ViewBaseServices baseServices, NetSessionConfig config) : base(baseServices, config) { }

        protected override IShadowRegistry ShadowRegistry { get { return NetTestModel.ClientRegistry; } }
        protected override IShadowClassFactory ShadowClassFactory { get { return NetTestModel.ClientRegistry; } }
        protected override IShadowProxyRegistry ShadowProxyRegistry { get { return NetTestModel.ClientRegistry; } }
        protected override NetworkSessionProperties SessionProperties { get { return new NetworkSessionProperties(); } }

        protected override IServer NewServerObject()
        {
            Server = new NetTestLobby();
            return Server;
        }

        protected override IView NewGameView()
        {
            NetClient.NewConnection(PlayerIdx, Host);
            return new ProbeView(m_baseServices, ViewRenderMode.Solid);
        }

        public VirtualNetClient Net { get { return NetClient; } }
    }

    /// <summary>
    /// A player's view of the game, inside the client's game view
    /// </summary>
    internal class NetTestPlayerView : IViewGame
    {
        public bool Disposed;

        public void Dispose() { Disposed = true; }
        public void OnButtonStatusChanged(IViewMgr viewMgr, BeltaRo.Input.VirtualButtons btn, bool bPressed) { }
        public void Update(IViewMgr viewMgr) { }
        public void Draw() { }
        public bool DEBUG_HasPendingCmd { get { return false; } }
        public bool CloseRequested { get { return false; } }
        public void SetFocus(bool bHasFocus) { }
    }

    /// <summary>
    /// A client's game view over its net connection: runs the net and closes when the session ends
    /// </summary>
    internal class NetTestVirtualViewGame : VirtualViewGameBase<ViewBaseServices, NetTestPlayerView>
    {
        public NetTestVirtualViewGame(ViewBaseServices baseServices, PlayerIndex playerIndex, IVirtualNet net)
            : base(baseServices, playerIndex, net, 1, 4, null) { }

        public NetTestPlayerView PlayerView { get { return m_games[0]; } }

        protected override NetTestPlayerView NewViewGame(PlayerIndex playerIndex, int idx, object tag) { return new NetTestPlayerView(); }
        protected override bool DevShowShadowStats { get { return false; } }
        protected override void DEBUG_SyncCheck() { }
    }

    /// <summary>
    /// Two gamers of this machine signed in (Host on controller One, Guest on Two), a view stack, and what
    /// the tests leave: sessions are disposed and the gamers signed out after each test
    /// </summary>
    internal sealed class NetRig : IDisposable
    {
        private readonly SignedInGamer m_host = SignedInGamer.SYS_Create(PlayerIndex.One, "Host");
        private readonly SignedInGamer m_guest = SignedInGamer.SYS_Create(PlayerIndex.Two, "Guest");
        private readonly List<Action> m_disposes = new List<Action>();

        public NetRig(GameServicesFixture fixture)
        {
            Services = fixture.Services;
            ViewMgr = new ViewMgr(Services);
            Gamer.SignedInGamers.SYS_SignIn(m_host);
            Gamer.SignedInGamers.SYS_SignIn(m_guest);
        }

        public ViewBaseServices Services { get; private set; }
        public ViewMgr ViewMgr { get; private set; }

        // disposed after the test, last first
        public void Keep(Action dispose)
        {
            m_disposes.Add(dispose);
        }

        // frames as EngineGame runs them: the base services (and their NetCmdArbiter), then the views; then the
        // given nets (as their game views do); until the condition holds (or maxFrames, when there is none)
        public void Frames(Func<bool> until, int maxFrames, params object[] nets)
        {
            for (int frame = 0; frame < maxFrames; frame++)
            {
                if (until != null && until())
                    return;
                Services.Update();
                ViewMgr.Update();
                foreach (object net in nets)
                    (net is NetTestViewGame ? ((NetTestViewGame)net).Net : (IVirtualNet)net).Update();
            }
            if (until != null)
                Assert.True(until(), "not reached in " + maxFrames + " frames");
        }

        public object RunDialog(Func<NetTestDialogResult, IView> dialog)
        {
            NetTestDialogResult holder = new NetTestDialogResult();
            ProbeView below = new ProbeView(Services, ViewRenderMode.Solid);
            below.PushOnUpdate = dialog(holder);
            ViewMgr.SecurePush(below);
            Frames(() => holder.Done, 400);
            return holder.Result;
        }

        // The host's game view through its session dialog: the server runs and the host is connected to it
        public NetTestViewGame StartHost()
        {
            NetTestViewGame game = new NetTestViewGame(Services, new NetSessionConfig(4, PlayerIndex.One, NetworkSessionType.SystemLink, true));
            ViewMgr.SecurePush(game);
            Keep(game.Dispose);
            Frames(() => game.Host.Lobby != null, 400, game);
            return game;
        }

        // The host's game view (StartHost); the guest finds and joins its session through the dialogs, and connects
        // to its server
        public (NetTestViewGame, NetTestConnection, VirtualNetClient) StartHostAndJoinGuest()
        {
            NetTestViewGame host = StartHost();
            NetTestConnection guest = new NetTestConnection();
            AvailableNetworkSessionCollection found = (AvailableNetworkSessionCollection)RunDialog(r => new DlgNetworkSessionFind(Services, "Find", "Wait",
                new NetSessionConfig(4, PlayerIndex.Two, NetworkSessionType.SystemLink, false), new NetworkSessionProperties(), r.OnResult));
            Assert.Single(found);
            Assert.Equal(3, found[0].OpenPublicGamerSlots);
            NetworkSession session = (NetworkSession)RunDialog(r => new DlgNetworkSessionJoin(Services, "Join", "Wait", found[0], r.OnResult));

            VirtualNetClient net = new VirtualNetClient();
            Keep(net.Dispose);
            net.Configure(NetTestModel.ClientRegistry, NetTestModel.ClientRegistry, NetTestModel.ClientRegistry);
            net.SetSession(session);
            net.NewConnection(PlayerIndex.Two, guest);
            Frames(() => guest.Lobby != null, 400, host.Net, net);
            return (host, guest, net);
        }

        public void Dispose()
        {
            for (int i = m_disposes.Count - 1; i >= 0; i--)
                m_disposes[i]();
            ViewMgr.CloseAll();
            Gamer.SignedInGamers.SYS_SignOut(m_host);
            Gamer.SignedInGamers.SYS_SignOut(m_guest);
        }
    }

    /// <summary>
    /// What a network dialog hands on when it closes
    /// </summary>
    internal class NetTestDialogResult
    {
        public bool Done;
        public object Result;

        public void OnResult(object result)
        {
            Done = true;
            Result = result;
        }
    }

    public class NetTests : IClassFixture<GameServicesFixture>
    {
        private readonly GameServicesFixture m_fixture;

        public NetTests(GameServicesFixture fixture)
        {
            m_fixture = fixture;
        }

        // the seats of a lobby held by a gamer
        private static int Humans(IConstArray<IConnectionRecord> connections)
        {
            int count = 0;
            for (int i = 0; i < connections.Count; i++)
                count += connections[i].IsAIControlled ? 0 : 1;
            return count;
        }

        // Both machines see both gamers of the session the guest joined; the lobby the host's server runs reaches the
        // guest as the shadow its connection hands over, and follows the server's changes: the guest's connection
        // record, then the game state
        [Fact]
        public void ShadowedLobbyAppearsOnTheClientAndFollowsTheServer()
        {
            using (NetRig rig = new NetRig(m_fixture))
            {
                var (host, guest, guestNet) = rig.StartHostAndJoinGuest();
                NetworkSession session = guestNet.Session;
                Assert.False(session.IsHost);
                Assert.Equal("Guest", session.LocalGamers[0].Gamertag);
                Assert.Equal("Host", session.Host.Gamertag);
                Assert.Equal("Guest", host.Net.Session.FindGamerById(session.LocalGamers[0].Id).Gamertag);

                Assert.IsType<GenericLobbyShadow<GenericGame>>(guest.Lobby);
                Assert.Equal(GameState.Lobby, guest.Lobby.State);
                Assert.False(guest.Record.IsAIControlled);
                Assert.Equal(host.Server.GetConnection(guest.ConnId).ConnId, guest.Record.ConnId);

                host.Server.StartGame();
                rig.Frames(() => guest.Lobby.State == GameState.Playing, 10, host, guestNet);
                Assert.Equal(host.Server.StateChangeId, guest.Lobby.StateChangeId);

                // 40 s after its gamer came a seat counts as fully connected; a seat without a gamer never does
                System.Threading.Thread.Sleep(TimeSpan.FromSeconds(41));
                rig.Frames(() => guest.Record.IsFullyConnected, 10, host, guestNet);
                IConstArray<IConnectionRecord> connections = host.Server.Connections;
                for (int i = 0; i < connections.Count; i++)
                    Assert.Equal(!connections[i].IsAIControlled, connections[i].IsFullyConnected);
            }
        }

        // The guest's command (ConnectionRecordShadow.SYS_SetAFK) goes through its shadow proxy to the server's
        // ConnectionRecordExProxy, which sets the guest's record; the answer comes back in the record's shadow
        [Fact]
        public void ClientCommandReachesTheServerAndItsAnswerComesBack()
        {
            using (NetRig rig = new NetRig(m_fixture))
            {
                var (host, guest, guestNet) = rig.StartHostAndJoinGuest();

                guest.Record.SYS_SetAFK(true);
                rig.Frames(() => guest.Record.IsAFK, 10, host, guestNet);
                Assert.True(host.Server.GetConnection(guest.ConnId).IsAFK);
                Assert.False(host.Server.GetConnection(host.Host.ConnId).IsAFK);
            }
        }

        // A gamer leaving the session: the server frees its connection record (back to an AI seat) and the
        // other clients see the gamer's seat go
        [Fact]
        public void GamerLeavingEndsItsConnection()
        {
            using (NetRig rig = new NetRig(m_fixture))
            {
                var (host, guest, guestNet) = rig.StartHostAndJoinGuest();
                byte guestConnId = guest.ConnId;

                guestNet.Dispose();
                rig.Frames(() => host.Host.Lobby.GetConnection(guestConnId) == null, 10, host);
                Assert.Equal(1, Humans(host.Server.Connections));
            }
        }

        // The host kicks the guest (GenericLobbyShadow.KickPlayer to the server's lobby; the guest may not kick the
        // host): the server forces the guest's machine out of the session, the guest's session ends, and its game
        // view (VirtualViewGameBase) tells the guest so and closes
        [Fact]
        public void HostKickingAGamerEndsItsSessionAndItsGameView()
        {
            using (NetRig rig = new NetRig(m_fixture))
            {
                var (host, guest, guestNet) = rig.StartHostAndJoinGuest();
                NetTestVirtualViewGame guestView = new NetTestVirtualViewGame(rig.Services, PlayerIndex.Two, guestNet);
                rig.ViewMgr.SecurePush(guestView);
                rig.Frames(null, 4 * rig.Services.Config.MenuTransitionSteps, host);
                int views = rig.ViewMgr.Count;

                guest.Lobby.KickPlayer(host.Host.ConnId);
                host.Host.Lobby.KickPlayer(guest.ConnId);
                rig.Frames(() => guestView.PlayerView.Disposed, 8 * rig.Services.Config.MenuTransitionSteps, host);
                Assert.False(guestNet.IsConnected(guest.ConnId));
                Assert.Equal(NetworkSessionState.Ended, guestNet.Session.SessionState);
                Assert.False(rig.ViewMgr.Exists(guestView));
                Assert.Equal(views, rig.ViewMgr.Count);
                Assert.True(host.Net.IsConnected(host.Host.ConnId));
                Assert.Equal(1, Humans(host.Host.Lobby.Connections));
            }
        }

        // Two machines run the P2P update (as P2PMgr starts it for a LIVE gamer): the first finds no session and
        // serves one (NetCmdServeP2P), the second finds that one, joins it and connects to its server, whose lobby
        // starts the data sync (NetCmdSyncP2P, NetCmdSyncP2PData): the second machine is asked for its data
        [Fact]
        public void P2PUpdateSyncsWithTheSessionAnotherMachineServes()
        {
            using (NetRig rig = new NetRig(m_fixture))
            {
                NetTestP2PData hostData = new NetTestP2PData();
                NetTestP2PData guestData = new NetTestP2PData();
                HostNetConfig hostNetConfig = new HostNetConfig(new NetworkSessionProperties(), NetTestModel.ClientRegistry, new ServerFactory<NetTestLobby>());
                NetCmdArbiter hostArbiter = new NetCmdArbiter(true);
                NetCmdArbiter guestArbiter = new NetCmdArbiter(true);
                rig.Keep(hostArbiter.Dispose);
                rig.Keep(guestArbiter.Dispose);

                Assert.True(((INetCmdArbiter)hostArbiter).RequestRun(new NetCmdUpdateP2P(new ServiceConfigP2P(hostData), hostNetConfig, PlayerIndex.One), AOPriority.Low, null));
                for (int i = 0; i < 10; i++)
                    hostArbiter.Update();
                Assert.Equal(1, FindSessions(NetworkSessionType.PlayerMatch));

                Assert.True(((INetCmdArbiter)guestArbiter).RequestRun(new NetCmdUpdateP2P(new ServiceConfigP2P(guestData), hostNetConfig, PlayerIndex.Two), AOPriority.Low, null));
                for (int i = 0; i < 20 && guestData.Asked == 0; i++)
                {
                    hostArbiter.Update();
                    guestArbiter.Update();
                }
                Assert.Equal(1, guestData.Asked);
                Assert.Equal(0, hostData.Asked);
            }
        }

        // Without XNA networking (Net.Config.UseXNANetworking off) the game view starts its server with no session:
        // the players of this machine connect to it through the simulated connections (VirtualConnectionServer)
        [Fact]
        public void WithoutXnaNetworkingLocalPlayersConnectThroughTheSimulation()
        {
            Libs.Services.Net.Config.SYS_Init(new ConfigData { UseXNANetworking = false });
            try
            {
                using (NetRig rig = new NetRig(m_fixture))
                {
                    NetTestViewGame host = rig.StartHost();
                    Assert.True(host.Net.IsSimulation);
                    NetTestConnection second = new NetTestConnection();
                    host.Net.NewConnection(PlayerIndex.Two, second);
                    rig.Frames(() => second.Lobby != null, 10, host);

                    Assert.Equal(0, host.Host.ConnId);
                    Assert.Equal(1, second.ConnId);
                    Assert.Equal(2, Humans(second.Lobby.Connections));
                }
            }
            finally
            {
                Libs.Services.Net.Config.SYS_Init(null);
            }
        }

        private static int FindSessions(NetworkSessionType type)
        {
            List<SignedInGamer> gamers = new List<SignedInGamer>();
            return NetworkSession.EndFind(NetworkSession.BeginFind(type, gamers, null, null, null)).Count;
        }
    }
}
