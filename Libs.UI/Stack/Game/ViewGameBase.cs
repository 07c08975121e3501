/*
 * A resident, transparent view that runs a networked game through a small state machine. Built
 * from an existing session, it goes straight to pushing the game view. Built from a waiting-list
 * config, it first creates a session through a dialog when XNA networking is on, then starts the
 * server, then pushes the game view. Subclasses supply the shadow registries, session properties,
 * server object and game view. Regaining focus during play or during setup ends the game: this
 * view closes and a save dialog is pushed. A disconnect notice from the server is stored and
 * turned into a dialog by ResidentUpdate.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Libs.Services.Net;
using Libs.Services.Net.Shadow;
using Libs.Services.Net.Util.Commands;
using Libs.Util;
using Libs.Util.Threading.ActiveObjects;
using Libs.UI.Stack.Dialogs;
using Libs.UI.Stack.DialogsEx;
using Libs.UI.Properties;

namespace Libs.UI.Stack.Game
{
    /// <summary>
    /// ゲームビューの抽象。
    /// おおざっぱには
    /// 「ゲームビュー - ゲームサーバー」-「ネットワーク通信」-「ゲームクライアント - ゲームビュー」のようになる
    /// </summary>
    public abstract class ViewGameBase<T> : ViewBaseEx, IVirtualServerNotifications
          where T : ViewBaseServices
    {
        /// <summary>
        /// ゲームの状態遷移
        /// </summary>
        enum State
        {
            /// <summary> ゲームクライアントのセットアップ </summary>
            PrepareNetwork,
            /// <summary> ゲームクライアント・セットアップ中 </summary>
            PrepareNetworkInProgress,
            /// <summary> ゲームサーバー開始 </summary>
            StartServer,
            /// <summary> ゲーム本体 </summary>
            StartGame,
            /// <summary> ゲーム中 </summary>
            InGame,
            /// <summary> ゲーム中断 </summary>
            GameTerminated,
            /// <summary> 中断処理後 </summary>
            Terminated
        }

        /// <summary> ベースサービス </summary>
        protected T m_baseServices;
        /// <summary> ネットワーク・クライアント </summary>
        private VirtualNetClient m_netClient = new VirtualNetClient();
        /// <summary>XNAのプレイヤーインデックス </summary>
        private PlayerIndex m_playerIdx;
        /// <summary> 状態遷移 </summary>
        private State m_state;
        /// <summary> 待機しているクライアントの接続設定 </summary>
        private NetSessionConfig m_config;
        /// <summary> 古いクライアントを示すゲームID </summary>
        private string m_legacyPlayerDisconnected;

        /// <summary>
        /// 現在のゲームに反映しようとしているシャドウクラス群
        /// </summary>
        protected abstract IShadowRegistry ShadowRegistry { get; }

        /// <summary>
        /// 現在のゲームに反映しようとしているシャドウファクトリ
        /// </summary>
        protected abstract IShadowClassFactory ShadowClassFactory { get; }

        /// <summary>
        /// 現在のゲームに反映しようとしているシャドウプロキシ・レジストリ
        /// </summary>
        protected abstract IShadowProxyRegistry ShadowProxyRegistry { get; }

        /// <summary>ネットワーク作成タイプ プロパティ</summary>
        protected abstract NetworkSessionProperties SessionProperties { get; }

        /// <summary>
        /// ゲームサーバー作成処理
        /// </summary>
        protected abstract IServer NewServerObject();

        /// <summary>
        /// ゲームビュー作成処理
        /// </summary>
        protected abstract IView NewGameView();

        /// <summary>
        /// コンストラクタ。新規作成ならこちらを呼ぶ。
        /// </summary>
        public ViewGameBase(T baseServices, PlayerIndex playerIdx, NetworkSession session)
            : base(baseServices)
        {
            m_baseServices = baseServices;
            m_playerIdx = playerIdx;
            m_netClient.SetSession(session);
            // Configure reads abstract properties from inside the base constructor. Subclass
            // overrides therefore run before the subclass constructor body and must not depend on
            // fields it sets.
            m_netClient.Configure(ShadowRegistry, ShadowClassFactory, ShadowProxyRegistry);
            // The session already exists, so network preparation and server start are skipped.
            m_state = State.StartGame;
            IsResident = true;
        }

        /// <summary>
        /// コンストラクタ。待機リストから作成するならこちらを呼ぶ。
        /// </summary>
        public ViewGameBase(T baseServices, NetSessionConfig config)
            : base(baseServices)
        {
            m_baseServices = baseServices;
            m_playerIdx = config.PlayerIdx;
            m_config = config;
            m_netClient.Configure(ShadowRegistry, ShadowClassFactory, ShadowProxyRegistry);
            m_state = State.PrepareNetwork;
            IsResident = true;
        }

        /// <summary>
        /// デストラクタ
        /// </summary>
        ~ViewGameBase()
        {
            // Dispose disposes the net client and then nulls it, so a call from here after an
            // explicit Dispose does not dispose the client again.
            Dispose();
        }

        /// <summary> プレイヤーインデックス </summary>
        protected PlayerIndex PlayerIdx { get { return m_playerIdx; } }
        /// <summary> ネットクライアント </summary>
        protected VirtualNetClient NetClient { get { return m_netClient; } }

        /// <summary>
        /// 開放処理
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            if (m_netClient != null)
            {
                m_netClient.Dispose();
                m_netClient = null;
            }
        }

        /// <summary>
        /// オンイベント処理
        /// </summary>
        public override void OnEvent(ViewEvent viewEvent, bool b)
        {
            switch (viewEvent)
            {
                case ViewEvent.Focus:
                    if (b == true)
                    {
                        // Regaining focus while in the game or while waiting on the session dialog
                        // moves to GameTerminated. That state is handled on the next Update.
                        if (m_state == State.InGame ||
                            m_state == State.PrepareNetworkInProgress)
                        {
                            m_state = State.GameTerminated;
                        }
                    }
                    break;
            }
            base.OnEvent(viewEvent, b);
        }

        /// <summary>
        /// 時系列処理
        /// </summary>
        public override void Update(IViewMgr viewMgr)
        {
            if (IsDisposed)
            {
                return;
            }

            // The state machine runs Config.FastPlayUpdates times per frame, so several
            // transitions can happen in one frame, for example StartServer then StartGame then
            // InGame. InGame, PrepareNetworkInProgress and Terminated have no case and simply
            // idle.
            for (int i = 0; i < Libs.Util.Config.FastPlayUpdates; ++i)
            {
                switch (m_state)
                {
                    case State.PrepareNetwork:
                        PrepareNetwork(viewMgr);
                        break;

                    case State.StartServer:
                        StartServer();
                        break;

                    case State.StartGame:
                        viewMgr.Push(NewGameView());
                        m_state = State.InGame;
                        break;

                    case State.GameTerminated:
                        // This view is closed before the save dialog is pushed. Terminated has no
                        // case, so this branch runs only once.
                        viewMgr.Close(this);
                        m_state = State.Terminated;
                        viewMgr.Push(new SaveAllDialog(m_baseServices));
                        break;
                }
            }
        }

        /// <summary>
        /// 共通管理。常駐処理 
        /// </summary>
        public override void ResidentUpdate(IViewMgr viewMgr)
        {
            if (IsDisposed)
            {
                return;
            }

            base.ResidentUpdate(viewMgr);

            // The callback only records the id. The dialog is pushed here, where the view manager
            // is available, and the field is cleared so the dialog appears once.
            if (m_legacyPlayerDisconnected != null)
            {
                viewMgr.Push(new DlgOldVersion(m_baseServices, m_legacyPlayerDisconnected));
                m_legacyPlayerDisconnected = null;
            }
        }

        /// <summary>
        /// 描画
        /// </summary>
        public override void Draw()
        {
            // Nothing is drawn here; the view only keeps the network running while the game view
            // above it renders.
            if (IsDisposed)
            {
                return;
            }
        }

        /// <summary>
        /// レンダリング・モード。
        /// ネットワークは止まらないことが重用なので、ビューを裏で走らせる
        /// </summary>
        public override ViewRenderMode RenderMode { get { return ViewRenderMode.TransparentSingleton; } }

        /// <summary>
        /// 準備
        /// </summary>
        private void PrepareNetwork(IViewMgr viewMgr)
        {
            // With XNA networking on, the session is created inside a dialog that reports back
            // through OnCreateResult. Until then the state waits in PrepareNetworkInProgress,
            // which Update ignores.
            if (Libs.Services.Net.Config.UseXNANetworking)
            {
                viewMgr.Push(new DlgNetworkSessionCreate(
                        m_baseServices,
                        Strings.CreatingGame,
                        Strings.PleaseWait,
                        m_config,
                        SessionProperties,
                        new DOnAOResultObj(OnCreateResult)));
                m_state = State.PrepareNetworkInProgress;
            }
            else
            {
                m_state = State.StartServer;
            }
        }

        /// <summary>
        /// サーバー開始
        /// </summary>
        private void StartServer()
        {
            // This view, which implements the server notification interface, is passed along with
            // a fresh server object from the subclass.
            m_netClient.StartServer(this, NewServerObject());
            m_state = State.StartGame;
        }

        private void OnCreateResult(object result)
        {
            // A non-null result is the created session and moves on to starting the server. Null
            // means creation failed or was cancelled, and the game ends through GameTerminated.
            if (result != null)
            {
                m_netClient.SetSession((NetworkSession)result);
                m_state = State.StartServer;
            }
            else
            {
                m_state = State.GameTerminated;
            }
        }

        /// <summary>古いバージョンが切断されたとき</summary>
        public void OnVersion1ClientDisconnect(string strGamerId)
        {
            m_legacyPlayerDisconnected = strGamerId;
        }
    }
}
