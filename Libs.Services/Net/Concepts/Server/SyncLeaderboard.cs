/*
 * Server-side leaderboard object whose only addition is an Update, called each tick by the lobby,
 * that does nothing.
 */
namespace Libs.Services.Net.Concepts.Server
{
    using Libs.Services.Net.Concepts.Shared;
    using Libs.Services.Net.Shadow;

    public class SyncLeaderboardEx : SyncLeaderboardBase
    {
        public SyncLeaderboardEx(ShadowConstructorOnly v) : base(v)
        {
        }

        public SyncLeaderboardEx()
        {
        }

        public void Update()
        {
        }
    }
}
