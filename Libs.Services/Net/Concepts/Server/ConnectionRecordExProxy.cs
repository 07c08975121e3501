/*
 * Server-side receiver for connection record proxy calls: it maps each incoming method id onto the
 * matching setter of ConnectionRecordEx, and passes unknown ids to the base proxy.
 */
namespace Libs.Services.Net.Concepts.Server
{
    #region Using Directives

    using Libs.Services.Net.Concepts.Client;
    using Libs.Services.Net.Concepts.Shared;
    using Libs.Services.Net.Exception;
    using Libs.Services.Net.Shadow;
    using BeltaRo.Container;
    using Libs.Services.Highscore;

    #endregion

    /// <summary>
    /// Class to latch over connection record.
    /// </summary>
    public class ConnectionRecordExProxy  : ProxyBase
    {
        #region Proxied Methods

        public override void CallMethod(byte connId, IShadowable targetObj, int methodId, int param1)
        {
            // The direct cast throws InvalidCastException if the target is not a
            // ConnectionRecordEx.
            ConnectionRecordEx proxyTarget = (ConnectionRecordEx)targetObj;

            switch ((ConnectionRecordProxyMethodId)methodId)
            {
                case ConnectionRecordProxyMethodId.SendSYS_SetAFK:
                // Only the record's own connection may change it; calls from any other connection
                // id are silently dropped. Any nonzero parameter means true.
                if (connId == proxyTarget.ConnId )
                    proxyTarget.SYS_SetAFK(param1 != 0);
                break;

                case ConnectionRecordProxyMethodId.SendSYS_SetInvisible:
                if (connId == proxyTarget.ConnId)
                    proxyTarget.SYS_SetInvisible(param1 != 0);
                break;

                default:
                // Ids not handled here are left to ProxyBase.
                base.CallMethod(connId, targetObj, methodId, param1);
                break;
            }
        }
        #endregion
    }
}
