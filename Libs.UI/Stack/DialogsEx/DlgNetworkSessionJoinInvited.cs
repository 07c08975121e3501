using System.Collections.Generic;

using Libs.Util.Threading.ActiveObjects;
using Libs.Services.Net.Util.Commands;

namespace Libs.UI.Stack.DialogsEx
{
    /// <summary>
    /// Joins the network session the user has been invited to.
    /// </summary>
    public class DlgNetworkSessionJoinInvited : DlgNetworkBase
    {
        public DlgNetworkSessionJoinInvited(ViewBaseServices baseServices, string strCaption, string strFooter, DOnAOResultObj res) : base(baseServices, strCaption, strFooter, res) { }

        /// <summary>
        /// Creates a new NetCmdJoinInvitedSession on every call, so separate join attempts never
        /// share one command instance.
        /// </summary>
        public override IActiveObject GetJoinInvitedCommand() { return new NetCmdJoinInvitedSession(); }
    }
}
