/*
 * Command that reads one player's entry and rank from a highscore table. It is built ready to run;
 * Execute fills Result and sets Completed, or sets Failed when the table id does not resolve to an
 * IHighscore.
 */
using Libs.Services.Framework;
using Libs.Services.Storage.DB;
using Libs.Services.Storage.Highscore.DB;


namespace Libs.Services.Highscore
{
	// HighscoreCmdGet
	// Used to get a specific score
	internal class HighscoreCmdGet : HighscoreCmd, IAsyncStatusGet
	{
		int					m_tableId = 0;
		string				m_strPlayerName = null;
		HighscoreEntry		m_result;

		public HighscoreCmdGet(int tableId, string strPlayerName)
			: base(null)
		{
			m_tableId = tableId;
			m_strPlayerName = strPlayerName;
			// Called after both fields are set, so the command is complete before it is marked
			// ready.
			CmdReady();
		}

		public override void Execute(LargeDBTableMgr tableMgr)
		{
			base.Execute(tableMgr);

			IHighscore highscore = tableMgr.Get(m_tableId) as IHighscore;
			if (highscore != null)
			{
				HighscoreDBEntry dbe = highscore.Get(m_strPlayerName);
				int pos = highscore.Position(m_strPlayerName);
				m_result = new HighscoreEntry(dbe.Timestamp, dbe.Name, dbe.Score, pos);
				Status = AsyncStatus.Completed;
			}
			else
			{
				Status = AsyncStatus.Failed;
			}
		}

		public int TableId
		{
			get { return m_tableId; }
		}

		public string Name
		{
			get { return m_strPlayerName; }
		}

		public HighscoreEntry Result
		{
			get { return m_result; }
		}
	}
}
