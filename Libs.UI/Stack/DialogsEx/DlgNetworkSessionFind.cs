/*
 * Search variant of the network dialog. In create-or-search mode it supplies a find-session
 * command built from the session config and properties, and passes along the base dialog's
 * profile-selection callback so the command can ask for a sign-in.
 */
using Microsoft.Xna.Framework.Net;
using Libs.Services.Net.Util.Commands;
using Libs.Util.Threading.ActiveObjects;

namespace Libs.UI.Stack.DialogsEx
{
	public class DlgNetworkSessionFind : DlgNetworkBase
	{
		public DlgNetworkSessionFind(ViewBaseServices baseServices, string strCaption, string strFooter, NetSessionConfig netConfig, NetworkSessionProperties netProperties,
			DOnAOResultObj res) :
			base(baseServices, strCaption, strFooter, netConfig, netProperties, res)
		{
		}

		public override IActiveObject GetCommand(NetSessionConfig netConfig,  NetworkSessionProperties netProperties, DOnAOResultObjEx OnChooseProfile)
		{
			return new NetCmdFindSession(netConfig, netProperties, OnChooseProfile);
		}
	}
}
