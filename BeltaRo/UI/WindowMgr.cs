/*
 * Keeps all windows in a tree of WindowRecord nodes rooted at a WindowNULL placeholder, with a
 * dictionary that maps each IWindow to its record. Add, AddChild, Close, CloseAllChildren and
 * Exists each throw InvalidOperationException unless m_bIsSecure is true. SecureAdd and
 * SecureAddChild set that flag for one call and clear it in a finally block. Update walks the tree
 * depth first advancing each record, then marks the root and its first child visible. Draw visits
 * only visible records and points the device viewport at each window's Rect while it draws. Each
 * window is drawn through a WindowFirewall wrapper, and its own handle serves as the dictionary
 * key.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BeltaRo.Transition;

namespace BeltaRo.UI
{
    /// <summary>
    /// ウィンドウマネージャー
    /// </summary>
    public class WindowMgr : IWindowMgr
    {
        public static bool FirewallEnabled = false;

        //==========================================
        //
        // データーメンバー
        //
        //==========================================

        WindowBaseServices      m_baseServices = null;
        /// <summary>
        /// Step count handed to every WindowRecord's world-position transition.
        /// </summary>
        int                     m_transitionSteps = 0;
        GraphicsDevice          m_device = null;
        /// <summary>
        /// Full-screen rectangle taken from the viewport at construction; every window added later
        /// starts with this as its Rect.
        /// </summary>
        Rectangle               m_screenRect;
        /// <summary>
        /// Stands in for a null parent, so top-level windows become children of the root record.
        /// </summary>
        WindowNULL              m_windowNULL = null;
        WindowRecord            m_root = null;
        /// <summary>
        /// Gate for the add, close and lookup methods. It is true only during SecureAdd,
        /// SecureAddChild and the end of Update.
        /// </summary>
        bool                    m_bIsSecure = false;

        /// <summary>
        /// Also holds the root placeholder, which is why Count subtracts one.
        /// </summary>
        Dictionary<IWindow, WindowRecord> m_winDict = new Dictionary<IWindow, WindowRecord>();

        //==========================================
        //
        // コンストラクション・デストラクション
        //
        //==========================================

        /// <summary>
        /// .ctor
        /// </summary>
        /// <param name="baseServices"></param>
        /// <param name="transitionSteps"></param>
        public WindowMgr(WindowBaseServices baseServices, int transitionSteps)
        {
            m_baseServices = baseServices;
            m_transitionSteps = transitionSteps;
            m_device = baseServices.Device;

            var vp = m_device.Viewport;
            m_screenRect = new Rectangle(0, 0, vp.Width, vp.Height);

            m_windowNULL = new WindowNULL(baseServices);
            m_root = new WindowRecord(transitionSteps, null, m_windowNULL);
            m_winDict[m_windowNULL] = m_root;
        }

        //==========================================
        //
        // パブリック・メソッド
        //
        //==========================================

        /// <summary>
        /// 更新処理
        /// </summary>
        public void Update()
        {
            // 木を再帰的にたどって、更新処理を実行する
            RecursiveUpdateWindowRecords(m_root);

            // Records start hidden, and this makes only the root and its first child visible. Draw
            // skips hidden records together with their subtrees, so it reaches the placeholder and
            // that one window.
            m_bIsSecure = true;
            m_root.IsVisible = true;
            if (m_root.Children.Count > 0) m_root.Children[0].IsVisible = true;
            m_bIsSecure = false;
        }

        /// <summary>
        /// 描画処理
        /// </summary>
        public void Draw()
        {
            // 木を再帰的にたどって、描画処理を実行する
            RecursiveDrawVisibleWindows(m_root);
        }

        /// <summary>
        /// カウンタ
        /// </summary>
        public int Count
        {
            get
            {
                // Leaves the root placeholder record out of the count.
                return m_winDict.Count - 1;
            }
        }

        //=================================================
        //
        // IWindowMgr インターフェイス
        //      firewallウィンドウからも呼んで良い。
        //
        //=================================================

        /// <summary>
        /// 追加（セキュア版）
        /// ルートオブジェクトにAddを置き換え
        /// </summary>
        /// <param name="win"></param>
        public void SecureAdd(IWindow win)
        {
            m_bIsSecure = true;
            try
            {
                // Add then runs in secure mode and attaches win under the root.
                Add(win);
            }
            finally
            {
                m_bIsSecure = false;
            }
        }

        /// <summary>
        /// 追加（セキュア版）
        /// 親ハンドル指定の場合はAddChildを置き換え
        /// </summary>
        /// <param name="parentWin"></param>
        /// <param name="win"></param>
        public void SecureAddChild(IWindow parentWin, IWindow win)
        {
            m_bIsSecure = true;
            try
            {
                AddChild(parentWin, win);
            }
            finally
            {
                m_bIsSecure = false;
            }
        }

        /// <summary>
        /// 追加
        /// </summary>
        /// <param name="win"></param>
        public void Add(IWindow win)
        {
            if (m_bIsSecure)
            {
                // A null parent stands for the root.
                AddChild(null, win);
            }
            else
            {
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// 追加（親ハンドル指定）
        /// </summary>
        /// <param name="parentWin"></param>
        /// <param name="win"></param>
        public void AddChild(IWindow parentWin, IWindow win)
        {
            if (m_bIsSecure)
            {
                // A null parent is replaced by the placeholder, so it resolves to the root record.
                parentWin = TranslateParentWin(parentWin);

                // Throws when win is null, when the parent is not registered, or when win is
                // already registered, so a window appears at most once in the tree.
                if (win != null)
                {
                    if (Exists(parentWin))
                    {
                        if (!Exists(win))
                        {
                            var pRec = m_winDict[parentWin];
                            WindowRecord rec = new WindowRecord(m_transitionSteps, pRec, win);
                            // The new window starts with the full-screen rectangle, set through
                            // its firewall wrapper.
                            rec.Window.Rect = m_screenRect;

                            pRec.Children.Add(rec);
                            m_winDict[win] = rec;
                        }
                        else
                        {
                            throw new InvalidOperationException();
                        }
                    }
                    else
                    {
                        throw new InvalidOperationException();
                    }
                }
                else
                {
                    throw new InvalidOperationException();
                }
            }
            else
            {
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// 閉じる
        /// </summary>
        /// <param name="win"></param>
        public void Close(IWindow win)
        {
            if (m_bIsSecure)
            {
                if (win != null &&
                    Exists(win))
                {
                    // Only marks the record as closed; the record stays in the tree and the
                    // dictionary, and null or unknown windows are ignored.
                    m_winDict[win].WindowState = WindowRecord.State.Close;
                }
            }
            else
            {
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// 子ウィンドウを全閉鎖
        /// </summary>
        /// <param name="parentWin"></param>
        public void CloseAllChildren(IWindow parentWin)
        {
            if (m_bIsSecure)
            {
                parentWin = TranslateParentWin(parentWin);
                if (Exists(parentWin))
                {
                    // Closes every descendant but not the parent itself.
                    RecursiveClose(m_winDict[parentWin].Children);
                }
            }
            else
            {
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// 存在判定
        /// </summary>
        /// <param name="win"></param>
        /// <returns></returns>
        public bool Exists(IWindow win)
        {
            if (m_bIsSecure)
            {
                // Exists is gated as well, so it can only be called from within a secure
                // operation.
                return m_winDict.ContainsKey(win);
            }
            else
            {
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// 再帰的な子ウィンドウ閉鎖
        /// </summary>
        /// <param name="recs"></param>
        private void RecursiveClose(List<WindowRecord> recs)
        {
            foreach (var rec in recs)
            {
                // Children are closed before their parent, depth first.
                RecursiveClose(rec.Children);
                Close(rec.Handle);
            }
        }

        /// <summary>
        /// 再帰的な更新メソッド
        /// </summary>
        /// <param name="rec"></param>
        private void RecursiveUpdateWindowRecords(WindowRecord rec)
        {
            // Each record is updated before its children, whatever its state.
            rec.Update();
            for (int i = 0; i < rec.Children.Count; i++)
            {
                RecursiveUpdateWindowRecords(rec.Children[i]);
            }
        }

        /// <summary>
        /// 再帰的に描画メソッド
        /// </summary>
        /// <param name="rec"></param>
        private void RecursiveDrawVisibleWindows(WindowRecord rec)
        {
            // A hidden record hides its whole subtree, because children are only visited from
            // inside this branch.
            if (rec.IsVisible == true)
            {
                Rectangle rect = rec.Window.Rect;

                // 元のビューポートは一時保存しておく
                var backupViewport = m_device.Viewport;
                var vp = backupViewport;
                // The viewport takes the window's Rect in screen pixels, so the window draws into
                // its own area.
                vp.Width = rect.Width;
                vp.Height = rect.Height;
                vp.X = rect.X;
                vp.Y = rect.Y;
                m_device.Viewport = vp;

                // The viewport is restored right after this draw, so a window's area never carries
                // over to its children or siblings.
                rec.Window.Draw();
                // ビューポートをもとに戻す
                m_device.Viewport = backupViewport;

                // 子ウィンドウを再帰的に描画
                for (int i = 0; i < rec.Children.Count; i++)
                {
                    // Children draw after their parent, so they appear over it.
                    RecursiveDrawVisibleWindows(rec.Children[i]);
                }
            }
        }

        /// <summary>
        /// 親オブジェクトの翻訳
        /// </summary>
        /// <param name="win"></param>
        /// <returns></returns>
        private IWindow TranslateParentWin(IWindow win)
        {
            if (win == null) win = m_windowNULL;
            return win;
        }


        /// <summary>
        /// ウィンドウレコード
        /// </summary>
        private class WindowRecord
        {
            /// <summary>
            /// Only Open and Close are assigned within this class.
            /// </summary>
            public State WindowState = State.Open;
            public bool IsVisible = false;
            public TransitionVector3 WorldPosition;
            public List<WindowRecord> Children = new List<WindowRecord>();
            public WindowRecord Parent = null;
            /// <summary>
            /// Rect and Draw go through this wrapper, while Handle keeps the raw window as the
            /// dictionary key and for Close.
            /// </summary>
            public WindowFirewall Window = null;
            public IWindow Handle = null;

            public WindowRecord(int transitionSteps, WindowRecord parent, IWindow win)
            {
                Parent = parent;
                Handle = win;
                Window = new WindowFirewall(win);
                WorldPosition = new TransitionVector3(transitionSteps);
            }

            public void Update()
            {
                WorldPosition.Update();
            }

            /// <summary>
            /// ウィンドウのステート
            /// </summary>
            public enum State
            {
                Open,
                Close,
                Remove,
                Disposed,
                CrashClosed,
            }
        }
    }
}
