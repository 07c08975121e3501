/*
 * Runs a rocket effect in a transparent window: Start creates a RocketMgr, and while the window is
 * active Update and Draw pass each frame to it. Stop only pauses it, and CloseRequest makes the
 * next Update close the window.
 */
using Libs.Core.WindowManager;
using Microsoft.Xna.Framework;
using PictureCollection.EngineBridge;


namespace PictureCollection.Client.View.Game
{
    public class RocketWindow : WindowBase
    {
        GameBaseServices m_baseServices;

        RocketMgr m_rocketMgr;
        bool m_bDoClose;

        bool m_bActive;

        public RocketWindow(GameBaseServices baseServices)
            : base(baseServices)
        {
            m_baseServices = baseServices;
            IsTransparent = true;
        }

        public void Start()
        {
            // Calling Start while already active does nothing, so the running manager is kept.
            if (!m_bActive)
            {
                m_bActive = true;

                // A new manager is built on every restart after Stop, so the earlier rocket state
                // is dropped.
                m_rocketMgr = new RocketMgr(this.m_baseServices, 5);
            }
        }
        public void Stop()
        {
            if (m_bActive)
            {
                // The manager is kept but no longer updated or drawn until Start replaces it.
                m_bActive = false;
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
            if (m_bActive)
            {
                m_rocketMgr.Update();
            }
        }

        public override void Draw(Point winOffset)
        {
            base.Draw(winOffset);

            if (m_bActive)
            {
                m_rocketMgr.Draw();
            }
        }
    }
}
