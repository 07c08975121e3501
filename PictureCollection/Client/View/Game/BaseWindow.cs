/*
 * Full-screen background window. While Active, Draw clears the device to black and stretches the
 * current texture over a 1920x1080 rectangle at the window offset; while inactive it draws nothing
 * of its own. CloseRequest only sets a flag, and the next Update asks the window manager to close
 * the window and clears the flag.
 */
using Libs.Core;
using Libs.Core.WindowManager;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PictureCollection.Client.View.Game
{
    // ----------------------------------------------------------------------------------------------------------------
    // Class used as base for the main windows
    public class BaseWindow : WindowBase
    {
        private Texture2D m_texture;

        private bool m_bDoClose;
        /// <summary>
        /// Starts false, so nothing is drawn until the owner sets Active.
        /// </summary>
        private bool m_bActive;

        public BaseWindow(IBaseServices baseServices, Texture2D texture)
            : base(baseServices)
        {
            m_texture = texture;
            IsTransparent = true;
        }

        public bool Active
        {
            get
            {
                return m_bActive;
            }

            set
            {
                m_bActive = value;
            }
        }

        public Texture2D Texture
        {
            set
            {
                m_texture = value;
            }
        }

        public void CloseRequest()
        {
            m_bDoClose = true;
        }

        public override void Update(IWindowMgr winMgr)
        {
            base.Update(winMgr);
            if (m_bDoClose)
            {
                winMgr.Close(this);
                m_bDoClose = false;
            }
        }

        public override void Draw(Point winOffset)
        {
            base.Draw(winOffset);
            if (m_bActive)
            {
                ((ICoreServices)BaseServices).Device.Clear(Color.Black);
                var spriteBatch = ((ICoreServices)BaseServices).SpriteBatchEx;
                spriteBatch.Begin();
                // The texture is scaled to 1920x1080 whatever its own size.
                spriteBatch.Draw(m_texture, new Rectangle(winOffset.X, winOffset.Y, 1920, 1080), Color.White);
                spriteBatch.End();
            }
        }
    }
}
