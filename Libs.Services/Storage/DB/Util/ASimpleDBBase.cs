/*
 * Persistent table holding an int-to-int dictionary, written as a count followed by key and value
 * pairs under version 17 and read back only when the stored version matches.
 */
using System.Collections.Generic;

namespace Libs.Services.Storage.DB.Util
{
	public class ASimpleDBBase : DBTableBase
	{
		private Dictionary<int, int> m_dbDict = new Dictionary<int, int>();

		public ASimpleDBBase(int dataId)
		: base(dataId)
		{
		}

		protected bool DBContainsEntry(int dbEntryId)
		{
			return m_dbDict.ContainsKey(dbEntryId);
		}

		protected int DBGetEntry(int dbEntryId)
		{
			// Throws KeyNotFoundException when the id is absent, so check with DBContainsEntry
			// first.
			return m_dbDict[dbEntryId];
		}

		protected void DBAddEntry(int dbEntryId, int value)
		{
			// Overwrites any existing value for the id.
			m_dbDict[dbEntryId] = value;
		}

		protected override void OnSetToDefault()
		{
			m_dbDict.Clear();
		}

		protected override void OnSerialize(IWriter writer, out int rVersion)
		{
			rVersion = (int)Version.V1;

			writer.Write(m_dbDict.Count);
			foreach (KeyValuePair<int, int> item in m_dbDict)
			{
				writer.Write(item.Key);
				writer.Write(item.Value);
			}
		}

		protected override void OnDeserialize(IReader reader, int version)
		{
			switch ((Version)version)
			{
			case Version.V1:
				{
					m_dbDict.Clear();

					int count;
					int entryId;
					int value;
					reader.Read(out count);

					for (int i = 0; i < count; i++)
					{
						reader.Read(out entryId);
						reader.Read(out value);

						// If the stream repeats an id, the last value read wins.
						m_dbDict[entryId] = value;
					}
				}

				break;

			default:
				// An unknown version discards the stored data and resets the table to empty
				// through DBTableBase.SetToDefault.
				SetToDefault();
				break;
			}
		}

		//-------------------------------------------//
		//
		// SERIALIZATION
		//
		enum Version
		{
			V1 = 17,
		}
	}
}
