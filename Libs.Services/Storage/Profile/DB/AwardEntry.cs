/*
 * Holds a read-only award definition made of an id, a name, a description and a secret flag.
 * Overloads that take a value format it into the description once, at construction.
 */
namespace Libs.Services.Storage.Profile.DB
{
    using System;
    using Libs.Util;

    public class AwardEntry
    {
        private int m_awardId;
        private String m_strName;
        private String m_strDesc;
        private bool m_bIsSecret;

        public AwardEntry(int awardId, String strName, String strDesc)
        {
            m_awardId = awardId;
            m_strName = strName;
            m_strDesc = strDesc;
            m_bIsSecret = false;
        }

        public AwardEntry(int awardId, String strName, String strDesc, bool bIsSecret)
        {
            m_awardId = awardId;
            m_strName = strName;
            m_strDesc = strDesc;
            m_bIsSecret = bIsSecret;
        }

        public AwardEntry(int awardId, String strName, String strDesc, int value)
        {
            m_awardId = awardId;
            m_strName = strName;
            // The value fills placeholder {0}, so the description "Reach {0} points" with value
            // 500 becomes "Reach 500 points".
            m_strDesc = String.Format(strDesc, value);
            m_bIsSecret = false;
        }

        public AwardEntry(int awardId, String strName, String strDesc, int value, bool bIsSecret)
        {
            m_awardId = awardId;
            m_strName = strName;
            m_strDesc = String.Format(strDesc, value);
            m_bIsSecret = bIsSecret;
        }

        public int AwardId
        {
            get { return m_awardId; }
        }

        public String Name
        {
            get { return m_strName; }
        }

        public String Desc
        {
            get { return m_strDesc; }
        }

        public bool IsSecret
        {
            // IsSecret is false while Config.IsDevMode is on, whatever the stored flag says.
            get { return m_bIsSecret && !Util.Config.IsDevMode; }
        }
    }
}
