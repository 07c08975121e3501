/*
 * Abstract base for a shadow-replicated configuration that carries a single-player flag and a
 * response time limit, both written and read through the IShadowable members; Tag is kept only on
 * the local instance and is not serialized.
 */
using Libs.Services.Net.Shadow;
using Libs.Services.Net.Concepts.Facade;
using Libs.Services.Net.Concepts.Server;

namespace Libs.Services.Net.Concepts.Shared
{
    [SYS_Class]
    public abstract class GenericConfig : IGenericConfig, IShadowable
    {
        private int m_responseTimeLimit;
        private bool m_bIsSinglePlayer;

        private object m_tag;
        private ShadowTag m_shadowTag;

        /// <summary>
        /// Neither constructor sets a field, so both values start as false and zero until assigned
        /// or deserialized.
        /// </summary>
        public GenericConfig(ShadowConstructorOnly v)
        {
        }

        public GenericConfig()
        {
        }

        #region IGenericConfig Members

        public bool IsSinglePlayer
        {
            get { return m_bIsSinglePlayer; }
            set { m_bIsSinglePlayer = value; }
        }

        public int ResponseTimeLimit
        {
            get { return m_responseTimeLimit; }
            set { m_responseTimeLimit = value; }
        }

        /// <summary>
        /// For external entities to set a tag, eg) Hide UI
        /// </summary>
        public object Tag
        {
            get
            {
                return m_tag;
            }
            set
            {
                m_tag = value;
            }
        }
        #endregion

        #region IShadowable Members

        public ShadowTag SYS_Tag
        {
            get { return m_shadowTag; }
            set { m_shadowTag = value; }
        }

        /// <summary>
        /// Deserialize reads the same two values in the same order, single-player flag first, so
        /// any new field must be added at the same position in both methods.
        /// </summary>
        public void Serialize(IShadowWriter writer, bool bIsClassFieldScan)
        {
            writer.Write(m_bIsSinglePlayer);
            writer.Write(m_responseTimeLimit);
        }

        public void Deserialize(IShadowReader reader)
        {
            reader.Read(out m_bIsSinglePlayer);
            reader.Read(out m_responseTimeLimit);
        }

        public void DeserializationComplete()
        {
        }

        #endregion

    }
}
