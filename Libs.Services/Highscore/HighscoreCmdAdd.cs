using Libs.Services.Framework;
using Libs.Services.Storage.DB;
using Libs.Services.Storage.Highscore.DB;

namespace Libs.Services.Highscore
{
	class HighscoreCmdAdd : HighscoreCmd, IAsyncStatusAdd
	{
		/// <summary>
		/// Id (index) of the table in the LargeDBTableMgr
		/// </summary>
		private int m_tableId;

		private string m_strPlayerName;
		private int m_score;
		private long m_timestamp;

		/// <summary>
		/// Id (index) of the table in the LargeDBTableMgr
		/// </summary>
		public int TableId { get { return m_tableId; } }
		public string Name { get { return m_strPlayerName; } }
		public int Score { get { return m_score; } }

		/// <summary>
		/// Add a new entry, all other fields will be filled automatically
		/// </summary>
		/// <param name="strPlayerName"></param>
		/// <param name="score"></param>
		public HighscoreCmdAdd(int tableId, string strPlayerName, int score)
			: base(null)
		{
			m_tableId = tableId;
			m_strPlayerName = strPlayerName;
			m_score = score;
			// -1 means no timestamp was given, so Execute uses the two-argument Add and the table
			// fills the time in itself.
			m_timestamp = -1;

			// Marks the command ready once all fields are set.
			CmdReady();
		}

		/// <summary>
		/// Add a new entry with overridden fields
		/// </summary>
		/// <param name="strPlayerName"></param>
		/// <param name="score"></param>
		public HighscoreCmdAdd(int tableId, string strPlayerName, int score, long timestamp)
			: base(null)
		{
			m_tableId = tableId;
			m_strPlayerName = strPlayerName;
			m_score = score;
			m_timestamp = timestamp;
		}

		public override void Execute(LargeDBTableMgr tableMgr)
		{
			base.Execute(tableMgr);

			// An unknown id, or a table that is not an IHighscore, ends as Failed instead of
			// throwing.
			IHighscore table = tableMgr.Get(m_tableId) as IHighscore;
			if (table != null)
			{
				// Any negative value takes the automatic path, not only -1.
				if (m_timestamp < 0)
				{
					table.Add(m_strPlayerName, m_score);
				}
				else
				{
					table.Add(m_strPlayerName, m_score, m_timestamp);
				}
				Status = AsyncStatus.Completed;
			}
			else
			{
				Status = AsyncStatus.Failed;
			}

		}
	}
}
