/*
 * Method ids for award-manager proxy calls, numbered from 0 in declaration order.
 */
namespace Libs.Services.Net.Concepts.Shared
{
    public enum AwardInfoMgrProxyMethodId
    {
        SendOnAwardUnlocked,

        SYS_UnlockAward,
        SYS_UploadAward,
        SYS_UploadCompleted
    }
}
