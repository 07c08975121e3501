/*
 * An overlay widget that draws one of two textures depending on Checked, which starts as true. The
 * texture is centered in the widget's screen rectangle and scaled by the scale policy, which
 * starts as FitKeepAR. The base overlay is drawn first, so the texture appears on top of it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Libs.Core.WindowManager;

namespace Libs.UI.Widgets
{
    /// <summary>
    /// チェック可能な状態。
    /// 余白作りに使う
    /// </summary>
    public class Checkable : WidgetOverlay
    {
        private Texture2D m_texChecked = null;
        private Texture2D m_texNotChecked = null;
        private bool m_bChecked = true;
        private ItemScalePolicy m_aspectRatio = ItemScalePolicy.FitKeepAR;

        public Checkable(IBaseServices baseServices)
            : base(baseServices)
        {
        }

        /// <summary>チェック状態プロパティ</summary>
        public bool Checked
        {
            set { m_bChecked = value; }
            get { return m_bChecked; }
        }

        /// <summary>画像表示倍比率プロパティ</summary>
        public ItemScalePolicy AspectRatio
        {
            set { m_aspectRatio = value; }
            get { return m_aspectRatio; }
        }

        /// <summary>チェック時画像プロパティ</summary>
        public Texture2D TextureChecked
        {
            set { m_texChecked = value; }
            get { return m_texChecked; }
        }

        /// <summary>未チェック時画像プロパティ</summary>
        public Texture2D TextureNotChecked
        {
            set { m_texNotChecked = value; }
            get { return m_texNotChecked; }
        }

        /// <summary>
        /// 時系列
        /// </summary>
        public override void Update(IWindowMgr winMgr)
        {
            base.Update(winMgr);
        }

        /// <summary>
        /// 描画
        /// </summary>
        public override void Draw(Point winOffset)
        {
            base.Draw(winOffset);

            // If the texture for the current state is null, nothing is drawn beyond the base
            // overlay.
            Texture2D tex = m_bChecked ? m_texChecked : m_texNotChecked;
            if (tex != null)
            {
                GraphicsDevice device = BaseServices.Device;
                SpriteBatch spriteBatch = BaseServices.SpriteBatch;

                Rectangle screenRect;
                FillScreenRect(ref winOffset, out screenRect);

                int texWidth = tex.Width;
                int texHeight = tex.Height;

                // The origin is the texture's center, with integer halves, so a texture 33 wide
                // gives 16.
                Vector2 texCenter = new Vector2(texWidth / 2, texHeight / 2);

                // Placing the texture's center at the rectangle's center keeps it centered at any
                // scale.
                Vector2 pos = new Vector2(screenRect.X + screenRect.Width / 2, screenRect.Y + screenRect.Height / 2);
                Vector2 scale = WindowScale;

                // The scale starts from the window scale and is handed by reference to CalcScale
                // along with the target size, the texture size and the policy.
                CalcScale(screenRect.Width, screenRect.Height, texWidth, texHeight, m_aspectRatio, ref scale);

                // The texture is tinted with the window color.
                Color color = new Color(WindowColor);

                spriteBatch.Begin(SpriteBlendMode.AlphaBlend);
                spriteBatch.Draw(tex, pos, null, color, 0f, texCenter, scale, SpriteEffects.None, 0);
                spriteBatch.End();
            }
        }
    }
}
