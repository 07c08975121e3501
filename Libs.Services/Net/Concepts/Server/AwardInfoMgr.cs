/*
 * Server-side keeper of per-connection award records. Update keeps the records in step with the
 * current connection ids, and the connId overloads add award ids to a record, capped and without
 * duplicates. Records live both in m_dict, keyed by connection id, and in m_awardInfo, and every
 * change updates both.
 */
using System;
using System.Collections.Generic;
using Libs.Services.Net.Concepts.Facade;
using Libs.Services.Net.Concepts.Shared;
using Libs.Services.Net.Shadow;
using Libs.Util.Container;

namespace Libs.Services.Net.Concepts.Server
{
    public class AwardInfoMgr : AwardInfoMgrBase
    {
        /// <summary>
        /// Per-connection cap; further awards are ignored once a record holds 200.
        /// </summary>
        private const int MAX_AWARDS = 200;

        /// <summary>
        /// Scratch list reused by Update for ids whose records should be removed.
        /// </summary>
        private List<byte> m_gcList = new List<byte>();
        
        public AwardInfoMgr(ShadowConstructorOnly v)
            : base(v) { }
        public AwardInfoMgr()
            : base() { }

        /// <summary>
        /// Marks every existing id for removal, then adds records for new ids and unmarks known
        /// ones, and finally removes whatever is still marked. Example: records {1, 2} and list {2,
        /// 3} give marks {1, 2}; 3 is added, 2 is unmarked and 1 is removed, leaving {2, 3}.
        /// </summary>
        public void Update(IConstArray<byte> connIdList)
        {
            m_gcList.Clear();

            // Prepare to remove non-existant entries
            int i;
            for (i = 0; i < m_awardInfo.Count; i++)
            {
                m_gcList.Add(m_awardInfo[i].ConnId);
            }

            // Add new entries
            for (int j = 0; j < connIdList.Count; j++)
            {
                byte connId = connIdList[j];
                if (!m_dict.ContainsKey(connId))
                {
                    AwardInfo info = new AwardInfo(connId);
                    m_dict[connId] = info;
                    m_awardInfo.Add(info);
                }
                else
                {
                    // valid entry, keep it
                    m_gcList.Remove(connId);
                }
            }

            // Remove non-existant entries
            for (int j = 0; j < m_gcList.Count; j++)
            {
                byte connId = m_gcList[j];
                AwardInfo info = (AwardInfo)m_dict[connId];
                m_dict.Remove(connId);
                m_awardInfo.Remove(info);
            }
        }

        /// <summary>
        /// Ignores unknown connections; adds the award and sends the unlock notice only if the
        /// award is new and the record is under the cap.
        /// </summary>
        public void SYS_UnlockAward(byte connId, int awardId)
        {
            if (m_dict.ContainsKey(connId))
            {
                AwardInfo info = (AwardInfo)m_dict[connId];
                if ((info.Awards.Count < MAX_AWARDS) &&
                    !info.HasUnlockedAward(awardId))
                {
                    info.Add(awardId);
                    SendOnAwardUnlocked(awardId, connId);
                }
            }
        }

        /// <summary>
        /// Same checks as SYS_UnlockAward, but records the award without sending a notice.
        /// </summary>
        public void SYS_UploadAward(byte connId, int awardId)
        {
            if (m_dict.ContainsKey(connId))
            {
                AwardInfo info = (AwardInfo)m_dict[connId];
                if ((info.Awards.Count < MAX_AWARDS) &&
                    !info.HasUnlockedAward(awardId))
                {
                    info.Add(awardId);               
                }
            }
        }

        public void SYS_UploadCompleted(byte connId)
        {
            if (m_dict.ContainsKey(connId))
            {
                AwardInfo info = (AwardInfo)m_dict[connId];
                info.UploadCompleted();
            }
        }

        /// <summary>
        /// The overloads without a connection id do nothing on the server.
        /// </summary>
        public override void SYS_UnlockAward(int awardId) { }
        public override void SYS_UploadAward(int awardId) { }
        public override void SYS_UploadCompleted() { }

    }
}
