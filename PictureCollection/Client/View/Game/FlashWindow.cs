/*
 * Flashes the whole screen white and fades it out: a white texture is drawn over the full screen
 * with additive blending, using the alpha held by a 15-frame linear transition. The window closes
 * itself when that alpha reaches 0 or when CloseRequest was called.
 */
using Libs.Core.WindowManager;
using BeltaRo.Transition;
using Microsoft.Xna.Framework.Graphics;
using PictureCollection.EngineBridge;
using Microsoft.Xna.Framework;
using BeltaRo;

namespace PictureCollection.Client.View.Game
{
    public class FlashWindow : WindowBase
    {
        Texture2D m_texture;
        bool m_bDoClose;
        TransitionValue m_alpha = new TransitionValue(15, TransitionType.Linear);

        public FlashWindow(GameBaseServices baseServices)
            : base(baseServices)
        {
            m_texture = baseServices.ContentMgr.Load<Texture2D>("Textures/white");
            // The flash starts at full alpha 1 with a target of 0, and Update advances the
            // transition by one step per frame.
            m_alpha.ActualValue = 1;
            m_alpha.Value = 0;
            IsTransparent = true;
        }

        public void CloseRequest()
        {
            m_bDoClose = true;
        }

        public override void Update(IWindowMgr winMgr)
        {
            base.Update(winMgr);
            if (m_bDoClose || m_alpha.Value == 0)
            {
                winMgr.Close(this);
                // Clearing the flag stops one request from closing the window again on a later
                // frame.
                m_bDoClose = false;
            }

            m_alpha.Update();
        }

        public override void Draw(Point winOffset)
        {
            base.Draw(winOffset);

            var sb = BaseServices.SpriteBatchEx;

            sb.Begin(SpriteBlendMode.Additive);
            // The rectangle is a fixed 1920x1080 and ignores winOffset.
            sb.Draw(m_texture, new Rectangle(0, 0, 1920, 1080), new Color(Color.White, m_alpha.Value));
            sb.End();
        }
    }
}
