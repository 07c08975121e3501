/*
 * Per-award queries: whether an award id is unlocked, and its status text.
 */
namespace Libs.Services.Storage.Profile.DB
{
    public interface IAwardsInfo
    {
        bool IsUnlocked(int awardId);
        string GetStatusDesc(int awardId);
    }
}
