/*
 * Client-side leaderboard shadow, built only through the dummy shadow constructor; it keeps the
 * proxy it receives.
 */
using Libs.Services.Net.Concepts.Shared;
using Libs.Services.Net.Shadow;

namespace Libs.Services.Net.Concepts.Client
{
    public class SyncLeaderboardShadow : SyncLeaderboardBase
    {
        private IShadowProxy m_proxy;

        public SyncLeaderboardShadow(IShadowProxy proxy) 
            : base(ShadowConstructorOnly.DUMMY)
        {
            m_proxy = proxy;
        }
    }
}
