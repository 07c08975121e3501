/*
 * Sets the dialog's Text from the FailMsg passed in, choosing either the multiplayer string or the
 * exit-game string, and sets UIAlpha to 0.9.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace Libs.UI.Stack.Dialogs
{
    internal class DlgProfileNotAllowedToPurchase : InfoDialogEx
    {
        public enum FailMsg { ExitGame, Multiplayer, };

        public DlgProfileNotAllowedToPurchase(ViewBaseServices baseServices, FailMsg msg)
            : base(baseServices, String.Empty)
        {
            UIAlpha = 0.9f;

            // A value outside both cases assigns no Text, so the dialog keeps whatever the base
            // constructor set from String.Empty.
            switch (msg)
            {
                case FailMsg.Multiplayer:
                    Text = Properties.Strings.TEXT_MP_MSG;
                    break;
                case FailMsg.ExitGame:
                    Text = Properties.Strings.TEXT_EXIT_MSG;
                    break;
            }

        }
    }
}
