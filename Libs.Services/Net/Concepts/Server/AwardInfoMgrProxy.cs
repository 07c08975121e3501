/*
 * Dispatches incoming calls, identified by a numeric method id, onto an AwardInfoMgr target and
 * passes along the calling connection id. The overloads divide the calls by parameter count: the
 * one without arguments handles upload completion, and the one with an int handles award upload
 * and unlock. Method ids unknown to an overload throw ShadowException, and a target of another
 * type fails at the cast.
 */
using System;
using Libs.Services.Net.Shadow;
using Libs.Services.Net.Concepts.Shared;
using Libs.Services.Net.Exception;

namespace Libs.Services.Net.Concepts.Server
{
    /*
     * Proxy classes
     * Do not contain any own fields!
     * */
    public class AwardInfoMgrProxy : ProxyBase
    {
        public override void CallMethod(byte connId, IShadowable targetObj, int methodId)
        {
            AwardInfoMgr tmpObj = (AwardInfoMgr)targetObj;
            AwardInfoMgrProxyMethodId tmpMethodId = (AwardInfoMgrProxyMethodId)methodId;
            switch (tmpMethodId)
            {
                case AwardInfoMgrProxyMethodId.SYS_UploadCompleted:
                    tmpObj.SYS_UploadCompleted(connId);
                    break;
                default:
                    throw new ShadowException();
            }
        }

        /// <summary>
        /// An id that belongs to the other overload still throws here, because matching is done
        /// separately for each parameter count.
        /// </summary>
        public override void CallMethod(byte connId, IShadowable targetObj, int methodId, int param1)
        {
            AwardInfoMgr tmpObj = (AwardInfoMgr)targetObj;
            AwardInfoMgrProxyMethodId tmpMethodId = (AwardInfoMgrProxyMethodId)methodId;
            switch (tmpMethodId)
            {
            case AwardInfoMgrProxyMethodId.SYS_UploadAward:
                    tmpObj.SYS_UploadAward(connId, (System.Int32)(param1));
                    break;
            case AwardInfoMgrProxyMethodId.SYS_UnlockAward:
                    tmpObj.SYS_UnlockAward(connId, (System.Int32)(param1));
                    break;
                default:
                    throw new ShadowException();
            }
        }

    }
}
