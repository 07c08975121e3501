/*
 * Command that serializes a whole highscore table to bytes. Execute stores the buffer with its
 * length and sets Completed, or sets Failed when Serialize returns null.
 */
using Libs.Services.Framework;
using Libs.Services.Storage.DB;
using Libs.Services.Storage.Highscore.DB;
using BeltaRo.Container;


namespace Libs.Services.Highscore
{
	// HighscoreCmdGetTable
	// Used to retrieve the entire highscore table
	internal class HighscoreCmdGetTable : HighscoreCmd, IAsyncStatusGetTable
	{
		int		m_tableId = 0;

		/// <summary>
		/// Count of valid bytes in m_content, always set together with it in SetContent.
		/// </summary>
		int		m_cbContent = 0;
		byte[]	m_content = null;

		public HighscoreCmdGetTable(int tableId)
			: base(null)
		{
			m_tableId = tableId;
			CmdReady();
		}

		public override void Execute(LargeDBTableMgr tableMgr)
		{
			base.Execute(tableMgr);

			FixedSerializedArray entryArray = tableMgr.Serialize(m_tableId, false);
			if (entryArray != null)
			{
				SetContent(entryArray.AsBytes, entryArray.Length);
				Status = AsyncStatus.Completed;
				return;
			}

			// error
			Status = AsyncStatus.Failed;
		}

		public int TableId
		{
			get { return m_tableId; }
		}

		/// <summary>
		/// Length and array are read together under m_lock, pairing with SetContent. Before a
		/// successful Execute this yields null and 0.
		/// </summary>
		public byte[] GetContent(out int cbContent)
		{
			byte[] content;
			lock (m_lock)
			{
				cbContent = m_cbContent;
				content = m_content;
			}

			return content;
		}

		private void SetContent(byte[] content, int cbContent)
		{
			lock (m_lock)
			{
				m_cbContent = cbContent;
				m_content = content;
			}
		}
	}
}
