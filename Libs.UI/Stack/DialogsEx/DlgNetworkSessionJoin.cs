/*
 * Join variant of the network dialog. For a session chosen earlier it supplies a join-session
 * command; the base dialog runs it and hands the outcome to the caller.
 */
using Microsoft.Xna.Framework.Net;
using Libs.Services.Net.Util.Commands;
using Libs.Util.Threading.ActiveObjects;

namespace Libs.UI.Stack.DialogsEx
{
	public class DlgNetworkSessionJoin : DlgNetworkBase
	{
		public DlgNetworkSessionJoin(ViewBaseServices baseServices, string strCaption, string strFooter, AvailableNetworkSession session,
			DOnAOResultObj res) :
			base(baseServices, strCaption, strFooter, session, res)
		{
		}

		public override IActiveObject GetJoinCommand(AvailableNetworkSession session)
		{
			return new NetCmdJoinSession(session);
		}
	}
}
