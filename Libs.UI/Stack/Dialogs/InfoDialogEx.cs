/*
 * A dialog that shows a fixed text and asks the view manager to close it on the first press of A.
 * A subclass picks its message either from a version-mismatch reason or by formatting a user name
 * into a message. A flag makes sure the close request is issued only once.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using BeltaRo.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Libs.Render;
using Libs.UI.Properties;

namespace Libs.UI.Stack.Dialogs
{
    /// <summary>
    /// ダイアログ
    /// </summary>
    public class InfoDialogEx : ViewDialogEx
    {
        /// <summary>
        /// Set once the dialog has asked to be closed. After that, every button event returns at
        /// once without reaching the base handler, so a repeated A press cannot request a second
        /// close.
        /// </summary>
        bool m_bIsClosed;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public InfoDialogEx(ViewBaseServices baseServices, string strText)
            : base(baseServices)
        {
            Text = strText;
        }

        /// <summary>
        /// VB状態変化処理
        /// </summary>
        public override void OnButtonStatusChanged(IViewMgr viewMgr, VirtualButtons btn, bool bPressed)
        {
            if (m_bIsClosed)
            {
                return;
            }
            switch (btn)
            {
                case VirtualButtons.A:
                    if (bPressed)
                    {
                        // The close is requested before the flag is set, and the base handler
                        // still receives this same press.
                        viewMgr.Close(this);
                        m_bIsClosed = true;
                    }
                    break;
            }
            base.OnButtonStatusChanged(viewMgr, btn, bPressed);
        }

        /// <summary>
        /// 時系列
        /// </summary>
        public override void Update(IViewMgr viewMgr)
        {
            base.Update(viewMgr);
        }

        /// <summary>
        /// 描画
        /// </summary>
        public override void Draw()
        {
            base.Draw();
        }
    }    

    /// <summary>
    /// on:「古いバージョンのゲームソフトのため接続できません\nゲームを再起動してください"
    /// </summary>
    public class DlgOldVersion : InfoDialogEx
    {
        /// <summary>
        /// Selects which of the two exit messages the constructor puts in Text.
        /// </summary>
        public enum Reason
        {
            /// <summary>古いクライアント</summary>
            OldClient,
            /// <summary>古いサーバー</summary>
            OldServer
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public DlgOldVersion(ViewBaseServices baseServices, Reason reason)
            : base(baseServices, string.Empty)
        {
            UIAlpha = 0.9f;
            // Any other value of the enum leaves Text as the empty string passed to the base
            // constructor.
            switch (reason)
            {
                case Reason.OldClient:
                    Text = Strings.TEXT_EXIT1_MSG;
                    break;
                case Reason.OldServer:
                    Text = Strings.TEXT_EXIT2_MSG;
                    break;
            }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public DlgOldVersion(ViewBaseServices baseServices, string strUserName)
            : base(baseServices, string.Empty)
        {
            UIAlpha = 0.9f;

            // A null name becomes "?", so the format call still has an argument to place in the
            // message.
            if (strUserName == null)
            {
                strUserName = "?";
            }
            Text = string.Format(Strings.TEXT_FIRST_MSG, strUserName);
        }
    }
}
