/*
 * Shows a modal message dialog, drawn solid at 0.9 alpha, that ignores every button press. It
 * closes itself once the given virtual gamepad reports it is connected again, then notifies the
 * optional result receiver.
 */
using System.Collections.Generic;
using Libs.UI.Stack.Dialogs;
using Libs.UI.Stack;
using Libs.Util;
using BeltaRo.Input;

namespace Libs.UI.Stack.Dialogs
{
    class DlgReconnectController : ViewDialog
    {
        private DOnDialogResultReceiver0 m_resultReceiver;
        private VirtualGamepad m_gamepad;
        /// <summary>
        /// Set on the first Update that sees the gamepad connected, so Close and the result
        /// receiver run only once even if Update is called again before the view is removed.
        /// </summary>
        private bool m_bIsClosing;

        public DlgReconnectController(ViewBaseServices baseServices, VirtualGamepad gamepad, DOnDialogResultReceiver0 resultReceiver)
            : base(baseServices)
        {
            m_resultReceiver = resultReceiver;
            UIAlpha = 0.9f;
            Content = Properties.Strings.TEXT_MSG;
            m_gamepad = gamepad;
        }

        public override ViewRenderMode RenderMode
        {
            get
            {
                return ViewRenderMode.Solid;
            }
        }

        public override void OnButtonStatusChanged(IViewMgr viewMgr, VirtualButtons btn, bool bPressed)
        {
            // do not allow buttons to press.. only allow the dialog to be closed (eventually) automatically.
        }

        public override void Update(IViewMgr viewMgr)
        {
            if (m_bIsClosing == false)
            {
                if (m_gamepad.IsConnected == true)
                {
                    viewMgr.Close(this);
                    m_bIsClosing = true;
                    if (m_resultReceiver != null)
                    {
                        m_resultReceiver();
                    }
                }
            }

            // base.Update still runs on every frame, including the one that closes the dialog.
            base.Update(viewMgr);
        }
    }
}
