/*
 * View that owns a private window manager holding one MainWin and runs the slideshow through it.
 * Update drives the manager, then watches the main window for a close or shutdown request. It
 * closes this view once and records a shutdown, so its owner can read ShutdownRequested
 * afterwards. Button input goes straight to the main window.
 */
using Libs.UI.Stack;

using Libs.Core.WindowManager;

using Libs.Util;

using PictureCollection.EngineBridge;
using Libs.Util.Xna;
using Config = Libs.Util.Config;
using BeltaRo.Input;

namespace PictureCollection.Client.View.Game
{
    // ----------------------------------------------------------------------------------------------------------------
    // View that hosts the slideshow main window
    public class ImageShow : ViewBase
    {
        private WindowMgr m_windowMgr;
        private MainWin m_mainWin;
        private bool m_bClosed;
        private bool m_bShutdown;

        public bool ShutdownRequested { get { return m_bShutdown; } }

        public override void Dispose()
        {
            // The null check and reset make a second Dispose call do nothing to the manager.
            if(m_windowMgr != null)
            {
                m_windowMgr.Dispose();
                m_windowMgr = null;
            }
            base.Dispose();
        }

        public ImageShow(GameBaseServices baseServices)
        {
            m_mainWin = new MainWin(baseServices);
            m_windowMgr = new WindowMgr(baseServices, Config.DebugEnabled == false);
            m_windowMgr.SecureAdd(m_mainWin);
        }

        public override void Update(IViewMgr viewMgr)
        {
            base.Update(viewMgr);
            m_windowMgr.Update();
            // Both flags stop viewMgr.Close from being called again on later frames after the
            // first request.
            if(!m_bClosed && !m_bShutdown)
            {
                // Close is checked first, so if both requests are set the view closes without
                // ShutdownRequested becoming true.
                if(m_mainWin.CloseRequested)
                {
                    m_bClosed = true;
                    viewMgr.Close(this);
                }
                else if (m_mainWin.ShutdownRequested)
                {
                    m_bShutdown = true;
                    viewMgr.Close(this);
                }
            }
        }

        public override void Draw()
        {
            m_windowMgr.Draw();
        }

        public override void OnButtonStatusChanged(IViewMgr viewMgr, VirtualButtons btn, bool bPressed)
        {
            m_mainWin.HackOnButtonStatusChanged(viewMgr, btn, bPressed);
        }
    }
}
