/*
 * Tracks asynchronous commands together with the senders waiting on them. Execute stamps a new
 * command version, stores the pair and, if the command is also an ICommand, sends it to its
 * player. Completed stamps a version again, drops the record, withdraws the sent command and then
 * notifies the original sender.
 */
using System.Collections.Generic;
using Libs.Services.Net.Exception;
using Libs.Services.Net.Concepts.Facade;
using Libs.Services.Net.Concepts.Shared;

namespace Libs.Services.Net.Concepts.Server.ASync
{
	public class AsyncManager : IAyncManager
	{
		/// <summary>
		/// Idle means no command is still waiting for Completed.
		/// </summary>
		public bool IsIdle { get { return m_list.Count == 0; } }

		public AsyncManager(ISendCommand send)
		{
			m_send = send;
		}
		#region begin member vars

		class CommandRecord
		{
			public IAsyncCommand cmd;
			public IAsyncCommandSender sender;
			public CommandRecord(IAsyncCommand cmd, IAsyncCommandSender sender)
			{
				this.cmd = cmd;
				this.sender = sender;
			}
		}
		List<CommandRecord> m_list = new List<CommandRecord>();
		ISendCommand m_send;

		ChangeIdValue m_commandVersion;

		#endregion

		int NewCommandVersion()
		{
			m_commandVersion.Change();
			return (int)m_commandVersion;
		}

		public void Execute(IAsyncCommand cmd, IAsyncCommandSender sender)
		{
			// The command is stamped before it is stored and sent, so the sent command already
			// carries its version.
			cmd.CommandVersion = NewCommandVersion();
			m_list.Add(new CommandRecord(cmd, sender));
			ICommand sync = cmd as ICommand;
			if (sync != null)
			{
				m_send.SendCommand(sync.PlayerId, sync);
			}
		}

		public void Completed(IAsyncCommand cmd)
		{
			cmd.CommandVersion = NewCommandVersion();
			int idx;
			var record = LocateRecord(cmd, out idx);
			m_list.RemoveAt(idx);
			ICommand sync = record.cmd as ICommand;
			if (sync != null)
			{
				m_send.RemoveCommand(sync.PlayerId, sync);
			}
			// The sender is told last, after the record is gone. A handler that checks IsIdle or
			// executes the same command again sees a list without the old entry.
			record.sender.OnCommandCompleted(cmd);
		}

		private CommandRecord LocateRecord(IAsyncCommand cmd, out int rIdx)
		{
			for (int i = 0; i < m_list.Count; ++i)
			{
				var record = m_list[i];
				// Matching is by reference, so only the very instance passed to Execute is found.
				if (record.cmd == cmd)
				{
					rIdx = i;
					return record;
				}
			}
			rIdx = -1;
			return null;
		}
	}
}
