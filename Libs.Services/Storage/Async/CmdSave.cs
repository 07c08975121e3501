/*
 * Writes a byte buffer to a file in the configured storage container. Secure saves keep the
 * previous .sav as .old, write to .tmp and rename it to .sav, restoring .old if any step throws;
 * plain saves write .sav directly. Errors opening the container give Retrying, and errors during
 * the write give Failing.
 */
using System;
using System.IO;

using Microsoft.Xna.Framework.Storage;

using Libs.Services.Framework;
using Libs.Util.DebugEx;


namespace Libs.Services.Storage.Async
{
	internal class CmdSave : Cmd, IAsyncStatusSave
	{
		byte[]	m_content;
		int		m_cbContent;
		bool	m_bSecure;

		public CmdSave(string strFileName, byte[] content, int cbContent, bool bSecure, object tag)
			: base(strFileName, tag)
		{
			m_sharedStrFileName = strFileName;
			m_content = content;
			m_cbContent = cbContent;
			m_bSecure = bSecure;

			CmdReady();
		}

		public override void Execute(StorageDevice device)
		{
			base.Execute(device);
			Status = AsyncStatus.Working;

			try
			{
				using (StorageContainer container = device.OpenContainer(m_strContainer))
				{
					// For file name slot1 the three paths are slot1.sav, slot1.old and slot1.tmp
					// in the container folder.
					string	strFileNameSav = Path.Combine(container.Path, m_sharedStrFileName + ".sav");
					string	strFileNameOld = Path.Combine(container.Path, m_sharedStrFileName + ".old");
					string	strFileNameTmp = Path.Combine(container.Path, m_sharedStrFileName + ".tmp");

					try
					{
						if (m_bSecure)
						{
							if (File.Exists(strFileNameOld))
							{
								File.Delete(strFileNameOld);
							}

							if (File.Exists(strFileNameSav))
							{
								// Moving .sav aside is what lets the later rename of .tmp succeed,
								// since File.Move throws when the target exists.
								File.Move(strFileNameSav, strFileNameOld);
							}
						}
						else
						{
							strFileNameTmp = strFileNameSav;
						}

						// using is needed to dispose the file so it gets written
						using (FileStream stream = File.Open(strFileNameTmp, FileMode.Create, FileAccess.Write))
						{
							// Write the data to the file
							((Stream)stream).Write(m_content, 0, m_cbContent);
						}

						if (m_bSecure)
						{
						    // change ".tmp" to ".sav"
							File.Move(strFileNameTmp, strFileNameSav);
							File.Delete(strFileNameOld);
						}

						Status = AsyncStatus.Completed;

					}
					catch (Exception e)
					{
						ExceptionLog.Add(LogEntryType.Error, e);
						Status = AsyncStatus.Failing;
						if (m_bSecure)
						{
							// A partial .sav is deleted and the backup moved back only when a
							// backup exists.
							if (File.Exists(strFileNameOld))
							{
								if (File.Exists(strFileNameSav))
								{
									File.Delete(strFileNameSav);
								}

								File.Move(strFileNameOld, strFileNameSav);
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				ExceptionLog.Add(LogEntryType.Error, e);
				Status = AsyncStatus.Retrying;
			}
		}
	}
}
