using System;
using System.Collections.Generic;
using Libs.Util.Xna;
using Libs.Services.Storage.DB;
using Libs.Util.DebugEx;
using BeltaRo.Container;

namespace Libs.Services.Storage.DB
{
	public sealed class DBTableMgr : IDBTableMgr
	{
		private const int DEFAULT_TABLE_CAPACITY = 4096;		// in bytes. How much does a table need reserved to be able to be serialized to.

		public const int HEADER_LENGTH = 16;		// sizeof(ulong) + sizeof(int) + sizeof(uint);

		public const int TABLE_OVERHEAD = 12;		// 3 * sizeof(int) - Id, Version, Length

		public const ulong HEADER_MAGIC = 0x544D6772544D6772;

		private const int HEADER_VERSION = 1;

		//
		// Don't want to keep re-allocating these arrays all the time, so define them
		// as instance variables here once and for all time! 
		// They're not thread safe - careful!
		//
		private FixedSerializedArray m_tableArray;		// Used to serialize / deserialize invidual tables

		private ArrayWrapper m_arrayWrapper = new ArrayWrapper();

		private FixedSerializedArray m_history;			// Used to serialize / deserialize 

		private int m_cbMaxCapacity;					// Max bytes to needed to store the data

		// Private variables
		private Dictionary<int, DBTableBase> m_idToObjDict = new Dictionary<int, DBTableBase>();

		private List<DBTableBase> m_tableList = new List<DBTableBase>();

		private string m_strDBName = string.Empty;

		//
		// Constructor
		//
		public DBTableMgr(IDBTableRegistry registry)
		{
			// Allocate memory for the header
			m_cbMaxCapacity = HEADER_LENGTH;

			// Clear 
			m_idToObjDict.Clear();

			// Allocator
			if (registry != null)
			{
				// Iterate over the allocators and get one instance of each type
				for (int i = 0; i < registry.Count; i++)
				{
					// One instance per registry entry; table ids must be unique or the constructor
					// throws.
					DBTableBase data = registry[i].Alloc();
					data.SetToDefault();

					// Add to collection and advance
					if (!m_idToObjDict.ContainsKey(data.Id))
					{
						m_idToObjDict[data.Id] = data;
						m_tableList.Add(data);

						// Get size.
						int size = data.MaxCapacity;
						// Reserve per table 12 bytes of id/version/length plus its MaxCapacity, or
						// 4096 when it states none. Example: tables with MaxCapacity 100 and -1
						// give 16 + (12+100) + (12+4096) = 4236 bytes.
						m_cbMaxCapacity += TABLE_OVERHEAD + ((size > 0) ? size : DEFAULT_TABLE_CAPACITY);
					}
					else
					{
						throw new Exception();
					}
				}

				// Give tables a chance to link with each other
				for (int i = 0; i < m_tableList.Count; i++)
				{
					// Link runs only after all tables exist so each can look up the others through
					// this manager.
					m_tableList[i].Link(this);
				}
			}

			// Allocate memory
			m_tableArray = new FixedSerializedArray(m_cbMaxCapacity);
			// m_history holds the last saved or loaded image, compared byte-for-byte by IsDirty.
			m_history = new FixedSerializedArray(m_cbMaxCapacity);
		}

		//
		// Get db name that is being read from
		//
		public string DBName
		{
			get
			{
				return m_strDBName;
			}
		}

		//
		// Check if the header is correct
		//
		public bool IsCorrectHeader(byte[] data, int cbData)
		{
			bool b = false;

			try
			{
				// Only the first 8 bytes, the magic, are checked; shorter data returns false.
				if (cbData >= 8)
				{
					m_tableArray.Clear();
					m_tableArray.Write(data, 0, 8);
					m_tableArray.Position = 0;

					ulong u = m_tableArray.ReadUInt64();
					b = (u == HEADER_MAGIC);

					m_tableArray.Clear();
				}

			}
			catch (Exception e)
			{
				ExceptionLog.Add(LogEntryType.InterestingException, e);
			}

			return b;
		}

		//
		// Set all tables to default
		//
		public void SetToDefault(string strDBName)
		{
			m_strDBName = (strDBName != null) ? strDBName : string.Empty;

			for (int i = 0; i < m_tableList.Count; i++)
			{
				m_tableList[i].SetToDefault();
			}

			m_history.Clear();
		}

		//
		// Get object
		//
		public DBTableBase Get(int id)
		{
			if (!m_idToObjDict.ContainsKey(id))
			{
				return null;
			}

			return m_idToObjDict[id];
		}

		//
		// Check if the data is dirty
		//
		public bool IsDirty
		{
			get
			{
				try
				{
					FixedSerializedArray data = Serialize(false);
					// Serializes everything just to compare; any failure reports dirty.
					return (!m_history.IsEqual(0, data, 0, data.Length));
				}
				catch (Exception e)
				{
					ExceptionLog.Add(LogEntryType.InterestingException, e);
					return true;
				}
			}
		}

		//
		// Create a content stream
		//
		public FixedSerializedArray Serialize(bool bUpdateHistory)
		{
			try
			{
				FixedSerializedArray data = new FixedSerializedArray(m_cbMaxCapacity);

				// Write header
				data.Write(HEADER_MAGIC);
				data.Write(HEADER_VERSION);
				data.Write(m_tableList.Count);

				// Write tables
				for (int i = 0; i < m_tableList.Count; i++)
				{
					// A table that fails to write is rolled back to this position and left out of
					// the stream.
					int storedPosition = data.Position;
					try
					{
						int version;
						// The table goes into the scratch array first so its length is known
						// before the id/version/length prefix is written.
						SerializeObject(m_tableArray, m_tableList[i], out version);

						data.Write(m_tableList[i].Id);
						data.Write(version);
						data.Write(m_tableArray.Length);
						data.Write(m_tableArray.AsBytes, 0, m_tableArray.Length);

					}
					catch (Exception e)
					{
						ExceptionLog.Add(LogEntryType.InterestingException, e);
						data.Position = storedPosition;
					}
				}

				// Only an explicit save updates history; IsDirty passes false so checking does not
				// clear dirtiness.
				if (bUpdateHistory)
				{
					m_history.Copy(data);
				}

				return data;
			}
			catch (Exception e)
			{
				ExceptionLog.Add(LogEntryType.InterestingException, e);
				return null;
			}
		}

		//
		// Deserialize
		//
		public void Deserialize(byte[] data, int cbData, string strDBName)
		{
			m_history.Clear();

			m_strDBName = (strDBName != null) ? strDBName : string.Empty;

			// Any exception or a bad header leaves reset set, so every table falls back to
			// defaults.
			bool reset = true;

			try
			{
				FixedSerializedArray reader = new FixedSerializedArray(cbData);
				reader.Write(data, 0, cbData);
				reader.Position = 0;

				if (reader.Length >= HEADER_LENGTH)
				{
					ulong magic = reader.ReadUInt64();
					int version = reader.ReadInt32();
					int cntTables = reader.ReadInt32();

					if (magic == HEADER_MAGIC && version == HEADER_VERSION)
					{
						for (int i = 0; i < cntTables; i++)
						{
							int postRead;

							int id = reader.ReadInt32();
							int entryVersion = reader.ReadInt32();
							int entryRead = reader.ReadInt32();

							if (entryRead >= 0)
							{
								postRead = reader.Position;

								// Stored tables with unknown ids are skipped by their length;
								// registered tables absent from the stream keep their current
								// contents.
								int entryIdx = IndexOf(id);

								// Ignore data that is no longer
								// supported.
								if (entryIdx >= 0)
								{
									DeserializeObject(m_tableList[entryIdx],
										reader,
										entryRead,
										id,
										entryVersion);
								}

								// Position moves by the stored length however much the table read,
								// so one misreading table cannot shift the next.
								reader.Position = postRead + entryRead;
							}
							else
							{
								throw new Exception();
							}
						}

						reset = false;
						// The loaded image becomes the baseline IsDirty compares against.
						m_history.Copy(reader);
					}
				}
			}
			catch (Exception e)
			{
				ExceptionLog.Add(LogEntryType.InterestingException, e);
			}

			if (reset)
			{
				SetToDefault(strDBName);
			}
		}

		//
		// Search for item
		//
		private int IndexOf(int tableId)
		{
			for (int i = 0; i < m_tableList.Count; i++)
			{
				if (m_tableList[i].Id == tableId) return i;
			}

			return -1;
		}

		//
		// Serialize a single object
		//
		private void SerializeObject(FixedSerializedArray tableArray,
			DBTableBase srcData,
			out int rVersion)
		{
			try
			{
				m_arrayWrapper.Array = tableArray;

				m_tableArray.Clear();
				srcData.Serialize(m_arrayWrapper, out rVersion);
			}
			catch (Exception e)
			{
				ExceptionLog.Add(LogEntryType.InterestingException, e);
				m_arrayWrapper.Array = null;
				tableArray.Clear();

				rVersion = 0;
			}
		}

		//
		// Deserialize a single object
		//
		private void DeserializeObject(DBTableBase dstData,
			FixedSerializedArray reader,
			int cbData,
			int tableId,
			int version)
		{
			// Change events are held while the table is filled; EndUpdate sends one whether the
			// read succeeded or fell back to defaults.
			dstData.BeginUpdate();

			try
			{
				m_arrayWrapper.Array = m_tableArray;

				m_tableArray.Clear();
				m_tableArray.Write(reader, cbData);
				m_tableArray.Position = 0;

				dstData.Deserialize(m_arrayWrapper, version);
			}
			catch (Exception e)
			{
				ExceptionLog.Add(
					LogEntryType.InterestingException,
					e,
					String.Format("ERROR: Exception occured while deserializing table {0}", tableId)
				);

				m_arrayWrapper.Array = null;

				m_tableArray.Clear();
				// A table that fails to read falls back to its defaults rather than keeping
				// partial data.
				dstData.SetToDefault();
			}
			dstData.EndUpdate();
		}

		//
		// Get a table by its type, irrespective its table id. 
		//
		public T Get<T>() where T : class
		{
			for (int i = 0; i < m_tableList.Count; i++)
			{
				if (m_tableList[i] is T) return m_tableList[i] as T;
			}

			return default(T);
		}

		//
		// Get a table by its table id. 
		//
		public T Get<T>(int tableId) where T : class
		{
			if (m_idToObjDict.ContainsKey(tableId))
			{
				DBTableBase dbTable = m_idToObjDict[tableId];
				return dbTable as T;
			}

			return default(T);
		}

		//
		// Count number of tables of specific type
		//
		public int Count<T>() where T : class
		{
			int cnt = 0;
			for (int i = 0; i < m_tableList.Count; i++)
			{
				cnt += (m_tableList[i] is T) ? 1 : 0;
			}

			return cnt;
		}

		//
		// Get n-th item of specific type
		//
		public T GetByIdx<T>(int idx) where T : class
		{
			int cnt = 0;
			for (int i = 0; i < m_tableList.Count; i++)
			{
				DBTableBase b = m_tableList[i];

				if (b is T)
				{
					// idx counts only tables of type T, zero-based.
					if (idx == cnt)
					{
						return b as T;
					}
					else
					{
						cnt++;
					}
				}
			}

			return default(T);
		}
	}
}
