/*
 * Class ids for shared types: Null to SyncLeaderboard are 0 to 6, SYS_FIRST_FREE_ID is 7, and
 * IGenericPlayer is the bit value 128.
 */
namespace Libs.Services.Net.Concepts.Shared
{
    public enum GenericSharedClassId
    {
        Null,

        DynamicIntArray,
        DynamicIntArray2,
        AwardInfoMgr,
        AwardInfo,
        ConnectionRecord,
        SyncLeaderboard,

        SYS_FIRST_FREE_ID,

        IGenericPlayer = 1 << 7,
    }
}
