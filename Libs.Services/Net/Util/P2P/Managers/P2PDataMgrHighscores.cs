/*
 * Exposes the highscore tables of a registry as an indexed list of asynchronous fetches. The
 * constructor allocates each registry entry once only to read its table id and keeps the ids in
 * registry order; BeginGet then starts an AsyncHighscoreGet for the id at the given index.
 */
using System;
using System.Collections.Generic;
using Libs.Services.Highscore;
using Libs.Services.Net.Concepts.Shared;
using Libs.Services.Net.Util;
using Libs.Services.Storage.DB;
using Libs.Services.Storage.Highscore.DB;

namespace Libs.Services.Net.Util.P2P.Managers
{
    public class P2PDataMgrHighscores : IP2PDataMgr
    {
        private List<int> m_highscoreTableIdList = new List<int>();

        /// <param name="highscoreRegistry">This must contain our ordered header list.</param>
        public P2PDataMgrHighscores(IDBTableRegistry highscoreRegistry)
        {
            for (int i = 0; i < highscoreRegistry.Count; ++i)
            {
                // The allocated table is used only for its Id and is not kept.
                DBTableBase tmpTable = highscoreRegistry[i].Alloc();

                m_highscoreTableIdList.Add(tmpTable.Id);
            }
        }

        public int Count
        {
            get { return m_highscoreTableIdList.Count; }
        }

        public IAsyncStatusDataGet BeginGet(int idx)
        {
            IAsyncStatusDataGet retVal = null;
            // A negative or out-of-range index returns null instead of throwing.
            if (m_highscoreTableIdList != null && idx >= 0 && idx < m_highscoreTableIdList.Count)
            {
                return new AsyncHighscoreGet(m_highscoreTableIdList[idx]);
            }

            return retVal;
        }

    }
}
