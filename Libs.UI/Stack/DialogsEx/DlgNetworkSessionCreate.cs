/*
 * Supplies the active object for the shared network dialog base: a NetCmdCreateSession built from
 * the given session config, properties and profile callback. The constructor only forwards its
 * arguments to the base.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;

using BeltaRo.Render;
using BeltaRo.Input;

using Libs.UI.Stack.Dialogs;
using Libs.Util.Threading.ActiveObjects;

using Libs.Services.Net;
using Libs.Services.Net.Util.Commands;

namespace Libs.UI.Stack.DialogsEx
{
    public class DlgNetworkSessionCreate : DlgNetworkBase
    {
        public DlgNetworkSessionCreate(ViewBaseServices baseServices, string strCaption, string strFooter, NetSessionConfig netConfig, NetworkSessionProperties netProperties, DOnAOResultObj res)
            : base(baseServices, strCaption, strFooter, netConfig, netProperties, res)
        {
        }
        #region Method Overloads
          /// <summary>
          /// Builds a new command object on every call.
          /// </summary>
          public override IActiveObject GetCommand(NetSessionConfig netConfig, NetworkSessionProperties netProperties, DOnAOResultObjEx OnChooseProfile)
        {
            return new NetCmdCreateSession(netConfig, netProperties, OnChooseProfile);
        }
      #endregion
    }
}
