using System.Collections.Generic;

namespace Libs.UI.Stack.Dialogs
{
    /// <summary>
    /// In this delegate the user is notified of user dialogue interaction
    /// <param name="result">Possible result that the user wants to transfer</param>
    /// </summary>
    public delegate void DOnDialogResultReceiver(object result);

    /// <summary>
    /// Variants of DOnDialogResultReceiver for dialogs returning nothing, an int or a bool.
    /// </summary>
    public delegate void DOnDialogResultReceiver0();

    public delegate void DOnDialogResultReceiver1(int result);

    public delegate void DOnDialogResultReceiverBool(bool bResult);

}
