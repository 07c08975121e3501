/*
 * Base class for windows that keeps each window's position and size as two TransitionVector2
 * values, along with disposed, resident, fatal-error and render-mode state. The public entry
 * points EventReceiver, Update, Draw and ResidentUpdate do nothing once the window is disposed;
 * otherwise they forward to protected virtual On* hooks that subclasses override. Update first
 * advances the position and size. Rect reads and writes the Value of those transitions, RectActual
 * reads and writes their ActualValue, and every read rounds to whole pixels. Dispose runs
 * OnDispose at most once, whether it is called directly or from the finalizer.
 */
using System;
using Microsoft.Xna.Framework;
using BeltaRo.Transition;

namespace BeltaRo.UI
{
    /// <summary>
    /// ウィンドウの基底クラス
    /// </summary>
    public class WindowBase : IWindow, IDisposable
    {
        //==========================================
        //
        // データーメンバー
        //
        //==========================================

        private WindowBaseServices  m_baseServices = null;
        /// <summary>
        /// Set only through SetFatalErrorState. The methods of this class check IsDisposed alone,
        /// so acting on this flag is left to readers of FatalErrorOccured.
        /// </summary>
        private bool                m_bFatalErrorOccured = false;
        private bool                m_bDisposed = false;
        /// <summary>
        /// Read through IsResident, which reports false after disposal whatever this field holds.
        /// </summary>
        private bool                m_bIsResident = false;
        private WindowRenderMode    m_renderMode;

        private TransitionVector2  m_position;
        private TransitionVector2  m_dimensions;

        //==========================================
        //
        // コンストラクション・デストラクション
        //
        //==========================================

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="baseServices"></param>
        /// <param name="transitionSteps"></param>
        public WindowBase(WindowBaseServices baseServices,
                      int transitionSteps)
        {
            m_baseServices = baseServices;

            // Position and size share the step count given to the constructor.
            m_position = new TransitionVector2(transitionSteps);
            m_dimensions = new TransitionVector2(transitionSteps);
        }

        /// <summary>
        /// デストラクタ
        /// </summary>
        ~WindowBase()
        {
            // Dispose does nothing when the window is already disposed, so a window disposed
            // earlier does not run OnDispose again here. When OnDispose does run from this
            // finalizer, it executes on the finalizer thread.
            Dispose();
        }

        /// <summary>
        /// ファーストエラー発生状態でのみ呼ぶ
        /// </summary>
        protected void SetFatalErrorState()
        {
            // Nothing in this class clears the flag once it is set.
            m_bFatalErrorOccured = true;
        }
        
        /// <summary>
        /// 基本サーヴィス
        /// </summary>
        protected WindowBaseServices BaseServices
        {
            get
            {
                return m_baseServices;
            }
        }

        /// <summary>
        /// 座標（位置）
        /// </summary>
        protected Point Position
        {
            get
            {
                var pos = m_position.Value;
                // Math.Round by default rounds halves to even, so 2.5 gives 2 and 3.5 gives 4.
                return new Point((int)Math.Round(pos.X), (int)Math.Round(pos.Y));
            }
        }

        /// <summary>
        /// 幅
        /// </summary>
        protected int Width
        {
            get
            {
                return (int)Math.Round(m_dimensions.Value.X);
            }
        }

        /// <summary>
        /// 高さ
        /// </summary>
        protected int Height
        {
            get
            {
                return (int)Math.Round(m_dimensions.Value.Y);
            }
        }

        /// <summary>
        /// 幅と高さ
        /// </summary>
        protected Point Dimensions
        {
            get
            {
                var dim = m_dimensions.Value;
                return new Point((int)Math.Round(dim.X), (int)Math.Round(dim.Y));
            }
        }

        /// <summary>
        /// 破棄前処理
        /// </summary>
        protected virtual void OnDispose()
        {
        }

        /// <summary>
        /// イベントハンドラ
        /// </summary>
        /// <param name="winEvent"></param>
        /// <param name="param"></param>
        protected virtual void OnEventReceived(WindowEvent winEvent, bool param)
        {
        }

        /// <summary>
        /// 更新メソッド
        /// </summary>
        protected virtual void OnUpdate(IWindowMgr winMgr)
        {
        }

        /// <summary>
        /// 常駐時の更新メソッド
        /// </summary>
        protected virtual void OnResidentUpdate(IWindowMgr winMgr)
        {
        }

        /// <summary>
        /// 描画メソッド
        /// </summary>
        protected virtual void OnDraw()
        {
        }

        //==============================
        // 
        // インターフェイスメソッド
        //
        //==============================

        /// <summary>
        /// 致命的なエラーの発生の有無。true なら更新しない。
        /// </summary>
        public bool FatalErrorOccured
        {
            get
            {
                return m_bFatalErrorOccured;
            }
        }

        /// <summary>
        /// 破棄済み
        /// </summary>
        public bool IsDisposed
        {
            get
            {
                return m_bDisposed;
            }
        }

        /// <summary>
        /// 常駐
        /// </summary>
        public bool IsResident
        {
            get
            {
                // Disposal overrides the stored flag, so a disposed window never reports itself as
                // resident.
                return !IsDisposed && m_bIsResident;
            }
            set
            {
                m_bIsResident = value;
            }
        }
        
        /// <summary>
        /// ビューのレンダリングレベル
        /// </summary>
        public WindowRenderMode RenderMode
        {
            get
            {
                return m_renderMode;
            }
            set
            {
                m_renderMode = value;
            }
        }

        /// <summary>
        /// イベント受信処理
        /// </summary>
        /// <param name="winEvent"></param>
        /// <param name="param"></param>
        public void EventReceiver(WindowEvent winEvent, bool param)
        {
            // Events, updates and drawing after Dispose are silently dropped.
            if (IsDisposed) return;
            OnEventReceived(winEvent, param);
        }

        /// <summary>
        /// 更新処理
        /// </summary>
        public void Update(IWindowMgr winMgr)
        {
            if (IsDisposed) return;
            
            // The transitions advance before OnUpdate, so the hook sees this frame's position and
            // size.
            m_position.Update();
            m_dimensions.Update();
            OnUpdate(winMgr);
        }

        /// <summary>
        /// 描画処理
        /// </summary>
        public void Draw()
        {
            if (IsDisposed) return;
            OnDraw();
        }

        /// <summary>
        /// 常駐時の更新処理
        /// </summary>
        /// <param name="viewMgr"></param>
        public void ResidentUpdate(IWindowMgr viewMgr)
        {
            if (IsDisposed) return;
            OnResidentUpdate(viewMgr);
        }

        /// <summary>
        /// 境界枠
        /// </summary>
        public Rectangle Rect
        {
            get
            {
                // Reads the Value of each transition, rounded the same way as Position.
                return new Rectangle((int)Math.Round(m_position.Value.X),
                                     (int)Math.Round(m_position.Value.Y),
                                     (int)Math.Round(m_dimensions.Value.X),
                                     (int)Math.Round(m_dimensions.Value.Y));
            }
            set
            {
                // Sets Value on both transitions, whereas the RectActual setter sets ActualValue.
                m_position.Value = new Vector2(value.X, value.Y);
                m_dimensions.Value = new Vector2(value.Width, value.Height);
            }
        }
        
        /// <summary>
        /// 境界枠（実体）
        /// </summary>
        public Rectangle RectActual
        {
            get
            {
                return new Rectangle((int)Math.Round(m_position.ActualValue.X),
                                     (int)Math.Round(m_position.ActualValue.Y),
                                     (int)Math.Round(m_dimensions.ActualValue.X),
                                     (int)Math.Round(m_dimensions.ActualValue.Y));
            }
            set
            {
                m_position.ActualValue = new Vector2(value.X, value.Y);
                m_dimensions.ActualValue = new Vector2(value.Width, value.Height);
            }
        }

        /// <summary>
        /// 破棄処理
        /// </summary>
        public void Dispose()
        {
            if (m_bDisposed == false)
            {
                // The flag is set before OnDispose runs, so any second Dispose, including one from
                // the finalizer, returns at once.
                m_bDisposed = true;
                OnDispose();
            }
        }
    }
}
