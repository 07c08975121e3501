/*
 * An image widget that hosts one child widget sized to fill it. Changes to the child are deferred:
 * the setter only records a pending child or a clear request, and Update applies them through the
 * window manager. When AllowScroll is on and the child implements IScrollInfo, the image's tile
 * offset follows the child's scroll offset.
 */
using Microsoft.Xna.Framework;
using Libs.Core.WindowManager;

namespace Libs.UI.Widgets
{
    /// <summary>
    /// 背景に画像を配置するクラス
    /// </summary>
    public class BackgroundImage : Image
    {
        /// <summary>配置する子要素</summary>
        private IWidget m_widget;
        /// <summary>まだ処理していない子要素</summary>
        private IWidget m_pendingWidget;
        /// <summary>子要素を削除すべきかどうか</summary>
        private bool m_bClearWidget;
        /// <summary>親要素のスクロールについてこれるか</summary>
        private bool m_bAllowScroll;

        public BackgroundImage(IBaseServices baseServices) : base (baseServices)
        {
        }
      
        /// <summary>子要素プロパティ</summary>
        public IWidget Widget
        {
            get
            {
                // The pending child is returned first, so a read right after an assignment sees
                // the new value before Update applies it.
                if (m_pendingWidget != null)
                {
                    return m_pendingWidget;
                }
                return m_widget;
            }
            set
            {
                m_pendingWidget = value;
                // A clear is flagged only when a live child exists. Setting null while only a
                // pending child exists just drops the pending one, and any non-null assignment
                // cancels an earlier clear request.
                if (value == null && m_widget != null)
                {
                    m_bClearWidget = true;
                }
                else
                {
                    m_bClearWidget = false;
                }
            }
        }

        /// <summary>スクロールプロパティ</summary>
        public bool AllowScroll
        {
            get
            {
                return m_bAllowScroll;
            }
            set
            {
                m_bAllowScroll = value;
            }
        }

        /// <summary>
        /// 時系列処理
        /// </summary>
        public override void Update(IWindowMgr winMgr)
        {
            // 対象を削除
            if (m_bClearWidget)
            {
                winMgr.Close(m_widget);
                m_widget = null;
                m_bClearWidget = false; 
            }
            
            // 対象を更新
            if (m_pendingWidget != null)
            {
                // The old child is closed before the new one is added, so at most one child is
                // attached.
                if (m_widget != null)
                {
                    winMgr.Close(m_widget);
                    m_widget = null;
                }
                // Widget returns the pending child here, because that field is non-null at this
                // point.
                winMgr.AddChild(this, Widget);
                m_widget = m_pendingWidget;
                m_pendingWidget = null;
            }

            // 枠に合わせる
            if (m_widget != null)
            {
                // The child's rectangle is local, starting at the origin with the image's own
                // size.
                m_widget.Rect = new Rectangle(0, 0, Rect.Width, Rect.Height);
            }

            // スクロール
            if (m_bAllowScroll &&
                m_widget != null &&
                m_widget is IScrollInfo)
            {
                IScrollInfo si = (IScrollInfo)m_widget;
                TileOffset = si.ScrollOffset;
            }
            else
            {
                // Without scrolling, the offset is reset each update so no stale scroll position
                // remains.
                TileOffset = Point.Zero;
            }

            base.Update(winMgr);
        }
    }
}
