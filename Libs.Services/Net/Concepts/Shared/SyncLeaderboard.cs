/*
 * Base for the synchronized leaderboard. Its only shadowed content is the version, written and
 * read as an int, which defaults to LeaderboardVersion.V1 on a new instance; Tag is kept locally
 * and not serialized.
 */
namespace Libs.Services.Net.Concepts.Shared
{
    using Libs.Services.Net.Concepts.Facade;
    using Libs.Services.Net.Shadow;

    public abstract class SyncLeaderboardBase : ISyncLeaderboard, IShadowable
    {
        private object m_tag;
        private ShadowTag m_shadowTag;
        /// <summary>
        /// Value for new instances; Deserialize overwrites it.
        /// </summary>
        private LeaderboardVersion m_version = LeaderboardVersion.V1;

        public SyncLeaderboardBase(ShadowConstructorOnly v)
        {
        }

        public SyncLeaderboardBase()
        {
        }

        public void Serialize(IShadowWriter writer, bool bIsClassFieldScan)
        {
            writer.Write((int) this.m_version);
        }

        /// <summary>
        /// The int is cast straight to LeaderboardVersion, so a value outside the defined members
        /// is stored unchanged.
        /// </summary>
        public void Deserialize(IShadowReader reader)
        {
            int num;
            reader.Read(out num);
            this.m_version = (LeaderboardVersion) num;
        }

        public void DeserializationComplete()
        {
        }

        public LeaderboardVersion VersionId
        {
            get
            {
                return this.m_version;
            }
        }

        public object Tag
        {
            get
            {
                return this.m_tag;
            }
            set
            {
                this.m_tag = value;
            }
        }

        public ShadowTag SYS_Tag
        {
            get
            {
                return this.m_shadowTag;
            }
            set
            {
                this.m_shadowTag = value;
            }
        }
    }
}
