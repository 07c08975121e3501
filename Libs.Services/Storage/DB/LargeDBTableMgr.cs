/*
 * Keeps a fixed set of registered database tables and finds them by id, by index or by type. It
 * also turns one table at a time into a compressed byte blob with a header, and back again. The
 * constructor allocates and defaults every table from the registry and sizes a shared scratch
 * array. Serialize and Deserialize both pass the table's own Serialize or Deserialize through that
 * scratch array via one ArrayWrapper, with gzip compression in between. A blob is a 16-byte header
 * (magic, version, table count) followed by records. Each record holds four ints (id, version,
 * uncompressed size, compressed size) and then the compressed bytes. A failed or mismatched load
 * resets the table to its defaults.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Collections.Generic;
using System.Linq;

using Container = BeltaRo.Container;


namespace Libs.Services.Storage.DB
{
    using Libs.Util.DebugEx;

    /// <summary>
    /// Class: LargeDBTableMgr
    /// 
    ///     The table/record mgr which allows sub tables (tables who uses old RecordMgr design) to work 
    /// with updated tables who uses this table mgr design
    /// </summary>
    public sealed class LargeDBTableMgr : IDBTableMgr
    {
        /// <summary>
        /// Used for any table that reports no positive MaxCapacity.
        /// </summary>
        const int m_cDefaultTableCapacity = 4096;
        ArrayWrapper m_arrayWrapper = new ArrayWrapper();
        /// <summary>
        /// A scratch buffer shared by IsCorrectHeader, SerializeObject and DeserializeObject. Each
        /// of them clears it first, so these calls must not overlap.
        /// </summary>
        Container.FixedSerializedArray  m_tableArray;

        /// <summary>
        /// Starts at the header size. The constructor adds only the largest single table's size,
        /// since each blob holds just one table.
        /// </summary>
        int m_cbMaxCapacity = HEADER_LENGTH;

        Dictionary<int, DBTableBase> m_idToObjDict = new Dictionary<int, DBTableBase>();
        List<DBTableBase> m_tableList = new List<DBTableBase>();


        /// <summary>
        /// The header is the magic (8 bytes) plus the version and table count (4 bytes each),
        /// matching the first three writes in Serialize.
        /// </summary>
        public const int HEADER_LENGTH      = 16;
        /// <summary>
        /// Each record header is four ints: id, version, uncompressed size and compressed size.
        /// </summary>
        public const int TABLE_OVERHEAD     = 16;
        public const UInt64 HEADER_MAGIC    = 0x544D6772544D6772UL;
        const int HEADER_VERSION            = 1;

        #region Interfaces with IDBTableMgr
        /// <summary>
        /// Constructor: LargeDBTableMgr
        /// </summary>
        public LargeDBTableMgr(IDBTableRegistry registry)
        {
            m_idToObjDict.Clear();
         
            if (registry != null)
            {
                int tableMaxCapacity = 0;
                // Example: two tables with MaxCapacity 100 and 0 need 116 and 4112 bytes. The
                // largest is 4112, so the buffer becomes 16 + 4112 = 4128 bytes.
                for (int i = 0; i < registry.Count; ++i)
                {
                    DBTableBase table = registry[i].Alloc();                    
                    table.SetToDefault();
                    
                    // A repeated id stops construction with an exception, so one table never
                    // shadows another.
                    if (!m_idToObjDict.ContainsKey(table.Id))
                    {
                        m_idToObjDict[table.Id] = table;
                        m_tableList.Add(table);

                        int maxCapacity = table.MaxCapacity;
                        maxCapacity = TABLE_OVERHEAD + (maxCapacity > 0 ? maxCapacity : m_cDefaultTableCapacity); // 4096 to account extra dummy fields, and allow some spacing.

                        if (maxCapacity > tableMaxCapacity)
                        {
                            tableMaxCapacity = maxCapacity;
                        }
                    }
                    else
                    {
                        // Duplicated table ids detected
                        throw new Exception();
                    }
                }

                m_cbMaxCapacity += tableMaxCapacity;

                // Tables are linked only after all of them are registered, so a table's Link can
                // reach any other table through this manager.
                for (int i = 0; i < m_tableList.Count; ++i)
                {
                    m_tableList[i].Link(this);
                }
            }

            m_tableArray = new Container.FixedSerializedArray(m_cbMaxCapacity);
        }

        /// <summary>
        /// Method: IsCorrectHeader
        /// </summary>
        public bool IsCorrectHeader(byte[] data, int cbData)
        {
            bool isOk = false;

            try
            {
                // Extract the UInt64
                if (cbData >= sizeof(UInt64))
                {                    
                    // Only the first eight bytes are copied and compared, and the scratch array is
                    // cleared again afterwards. Data shorter than eight bytes returns false.
                    m_tableArray.Clear();
                    m_tableArray.Write(data, 0, sizeof(UInt64));
                    m_tableArray.Position = 0;
                    UInt64 magicHeader = m_tableArray.ReadUInt64();

                    // Header Restored!!
                    isOk = (magicHeader == HEADER_MAGIC);
                    m_tableArray.Clear();
                }
            }
            catch (Exception ex)
            {
                Libs.Util.DebugEx.ExceptionLog.Add(Libs.Util.DebugEx.LogEntryType.Error, ex);
            }

            return isOk;
        }

        /// <summary>
        /// Method: SetToDefault
        /// Note: Some table uses virtual functions, the SetToDefault can't be called within the constructor. Therefore, outside this class must call this
        /// </summary>
        public void SetToDefault()
        {
            for (int i = 0; i < m_tableList.Count; ++i)
            {
                m_tableList[i].SetToDefault();
            }
        }

        /// <summary>
        /// Method: GetTableCount
        /// </summary>
        public int GetTableCount()
        {
            return m_tableList.Count;
        }

        /// <summary>
        /// Method: IndexToId
        /// </summary>
        public int IndexToId(int idx)
        {
            // An out-of-range index returns -1 rather than throwing.
            if (idx >= 0 && idx < m_tableList.Count)
            {
                return m_tableList[idx].Id;
            }

            return -1;
        }

        /// <summary>
        /// Method: Get
        /// </summary>
        public DBTableBase Get(int id)
        {
            if (!m_idToObjDict.ContainsKey(id))
            {
                return null;
            }
            
            return m_idToObjDict[id];
        }

        /// <summary>
        /// Method: IsDirty
        /// </summary>
        public bool IsDirty()
        {
            for (int i = 0; i < m_tableList.Count; ++i)
            {
                if (m_tableList[i].IsDirty)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Method: IsDirty
        /// </summary>
        public bool IsDirty(int tableId)
        {
            var obj = this.Get(tableId);

            if (obj != null)
            {
                try
                {
                    // If reading the flag throws, the table is reported dirty so callers still
                    // save it. An unknown id reports clean.
                    bool isDirty = obj.IsDirty;
                    return isDirty;
                }
                catch (Exception ex)
                {
                    ExceptionLog.Add(LogEntryType.Error, ex);
                }

                // Update
                return true;
            }

            return false;
        }

        /// <summary>
        /// Method: Serialize
        /// </summary>
        public Container.FixedSerializedArray Serialize(int tableId, bool bUpdateHistory)
        {
            try
            {
                // A fresh array is made on each call, so the returned blob stays valid after later
                // calls reuse the scratch buffer.
                Container.FixedSerializedArray writer = new Container.FixedSerializedArray(m_cbMaxCapacity);

                writer.Write(HEADER_MAGIC);
                writer.Write(HEADER_VERSION);
                // The table count is written as 1 because each blob carries a single table.
                writer.Write(1);

                int cbData, cbUncompressed;
                int tableIdx;


                {
                    DBTableBase table = this.Get(tableId);
                    // An unregistered id gives a blob holding only the header.
                    if (table != null)
                    {
                        tableIdx = writer.Position;
                        try
                        {                           
                            // cbData receives the version from SerializeObject, which is -1 on
                            // failure. Only a non-negative value writes a record, in the order
                            // Deserialize reads it back.
                            SerializeObject(table, out cbData, out cbUncompressed);
                            if (cbData >= 0)
                            {
                                writer.Write(table.Id);
                                writer.Write(cbData);
                                writer.Write(cbUncompressed);
                                writer.Write(m_tableArray.Length);
                                writer.Write(m_tableArray.AsBytes, 0, m_tableArray.Length);

                                // This makes IsDirty report the table as clean until it changes
                                // again.
                                if (bUpdateHistory)
                                {
                                    table.IsDirty = false;
                                }
                            }
                        }
                        catch (Exception ex)
                        {                    
                            Libs.Util.DebugEx.ExceptionLog.Add(Libs.Util.DebugEx.LogEntryType.Error, ex);
                            // Rewinds to the start of the record, so a half-written record is
                            // dropped from the blob.
                            writer.Position = tableIdx;
                        }
                    }
                }

                return writer;
            }
            catch (Exception ex)
            {
                Libs.Util.DebugEx.ExceptionLog.Add(Libs.Util.DebugEx.LogEntryType.Error, ex);
                return null;
            }
        }

        /// <summary>
        /// Method: Deserialize
        /// </summary>
        public void Deserialize(int tableId, byte[] data, int cbData)
        {
            bool setToDefault = true;

            try
            {
                // The reader is sized to cbData, so data must hold at least cbData bytes.
                Container.FixedSerializedArray reader = new Container.FixedSerializedArray(cbData);
                        
                // Setup reader
                reader.Write(data, 0, cbData);
                reader.Position = 0;

                if (reader.Length >= HEADER_LENGTH)
                {
                    UInt64 magicHeader = reader.ReadUInt64();
                    int headerVersion = reader.ReadInt32();
                    int numOfTables = reader.ReadInt32();
                    // A mismatch in either the magic or the version leaves setToDefault true, so
                    // the table is reset instead of loaded.
                    if (magicHeader == HEADER_MAGIC && headerVersion == HEADER_VERSION)
                    {
                        int tableStartIdx;
                        int curTableId;
                        int curVersion;
                        int curCapacity;
                        int curUncompressedSize;


                        for (int i = 0; i < numOfTables; ++i)
                        {
                            // Extract table header
                            curTableId = reader.ReadInt32();
                            curVersion = reader.ReadInt32();
                            curUncompressedSize = reader.ReadInt32();
                            curCapacity = reader.ReadInt32();

                            // Every record must belong to the requested table. Any other id, or a
                            // negative size, throws and ends in the default reset.
                            if (curCapacity >= 0 && curUncompressedSize >= 0 && tableId == curTableId)
                            {
                                // Find starting point
                                tableStartIdx = reader.Position;

                                // Afterwards the reader is moved past the compressed bytes using
                                // the recorded size, however far DeserializeObject actually read.
                                int idx = this.IndexOf(tableId);
                                if (idx >= 0)
                                {
                                    DeserializeObject(m_tableList[idx], reader, curCapacity, curUncompressedSize, tableId, curVersion);
                                }

                                // Seek to next chunk of data
                                reader.Position = tableStartIdx + curCapacity;
                            }
                            else
                            {
                                // Corrupted data - Unable to handle the case
                                throw new Exception();
                            }
                        }

                        // Restore successfully
                        setToDefault = false;
                    }
                }
            }
            catch (Exception ex)
            {
                Libs.Util.DebugEx.ExceptionLog.Add(Libs.Util.DebugEx.LogEntryType.Error, ex);
            }

            // Default the data
            DBTableBase table = this.Get(tableId);
            // This runs after the catch, so corrupt data, a bad header or input shorter than the
            // header all leave the table at its defaults.
            if (setToDefault && table != null)
            {
                table.SetToDefault();
            }
        }

        int IndexOf(int tableId)
        {
            for (int i = 0; i < m_tableList.Count; ++i)
            {
                if (m_tableList[i].Id == tableId)
                {
                    return i;
                }
            }
            return -1;
        }
        #endregion

        #region Serialization Members
        /// <summary>
        /// Fills the scratch array with the table's compressed bytes and reports the table's
        /// version and its size before compression. On any failure the version is -1 and the
        /// scratch array is emptied.
        /// </summary>
        void SerializeObject(DBTableBase srcData, out int rVersion, out int rcbUncompressed)
        {
            try
            {
                // Setup the serialization wrapper array
                m_arrayWrapper.Array = m_tableArray;

                // Serialize
                m_tableArray.Clear();
                {
                    srcData.Serialize(m_arrayWrapper, out rVersion);
                    // The size is measured before Compress replaces the contents, because
                    // Decompress needs the exact original size.
                    rcbUncompressed = m_tableArray.Length;
                    Compress(m_tableArray);
                }

            }
            catch (Exception ex)
            {
                Libs.Util.DebugEx.ExceptionLog.Add(Libs.Util.DebugEx.LogEntryType.Error, ex);
                // cleanup writer
                m_arrayWrapper.Array = null;
                m_tableArray.Clear();

                rVersion = -1;
                rcbUncompressed = 0;
            }
        }

        /// <summary>
        /// The catch never rethrows, so BeginUpdate and EndUpdate bracket the load on both paths. A
        /// failed load leaves the table at its defaults.
        /// </summary>
        void DeserializeObject(DBTableBase dstData, Container.FixedSerializedArray reader, int cbData, int cbUncompressed, int tableId, int version)
        {
            // Safety
            dstData.BeginUpdate();
            
            try
            {
                // Setup the serialization wrapper array
                m_arrayWrapper.Array = m_tableArray;

                m_tableArray.Clear();                
                // Copies the record's compressed bytes from the reader into the scratch array. The
                // array is rewound before decompression and again before the table reads from it.
                m_tableArray.Write(reader, cbData);
                m_tableArray.Position = 0;

                {
                    Decompress(m_tableArray, cbUncompressed);
                    m_tableArray.Position = 0;

                    dstData.Deserialize(m_arrayWrapper, version);
                }
            }
            catch (Exception ex)
            {
                Libs.Util.DebugEx.ExceptionLog.Add(Libs.Util.DebugEx.LogEntryType.Error, ex, String.Format("ERROR: Exception occured while deserializing table {0}", tableId));
                // cleanup writer
                m_arrayWrapper.Array = null;
                m_tableArray.Clear();

                dstData.SetToDefault();
            }

            dstData.EndUpdate();
        }

        void Compress(Container.FixedSerializedArray tableArray)
        {
            int cbNew;
            byte[] byteArray = null;

            using (MemoryStream stream = new MemoryStream(tableArray.Length))
            {
                // leaveOpen is true so the memory stream can still be read after Close flushes the
                // gzip data.
                using (GZipStream gzFile = new GZipStream(stream, CompressionMode.Compress, true))
                {
                    gzFile.Write(tableArray.AsBytes, 0, tableArray.Length);
                    gzFile.Close();

                    // Copy back data
                    tableArray.Clear();

                    // GetBuffer can be longer than the data, so only stream.Length bytes are
                    // copied back.
                    byteArray = stream.GetBuffer();
                    cbNew = (int)stream.Length;
                }
            }

            tableArray.Write(byteArray, 0, cbNew);
        }

        void Decompress(Container.FixedSerializedArray tableArray, int cbDecompressed)
        {
            byte[] decompressed = null;
            int cbNew = 0;

            using (MemoryStream stream = new MemoryStream())
            {
                // Dump the contents of the array to memory stream
                stream.Write(tableArray.AsBytes, 0, tableArray.Length);
                stream.Position = 0;

                // Clear the table array
                tableArray.Clear();

                using (GZipStream gzFile = new GZipStream(stream, CompressionMode.Decompress))
                {
                    decompressed = new byte[cbDecompressed];
                    int cbRead;
                    // Reads in a loop because one Read can return fewer bytes than asked for. It
                    // stops at the expected size or at the end of the data.
                    while (cbNew < cbDecompressed && (cbRead = gzFile.Read(decompressed, cbNew, cbDecompressed - cbNew)) > 0)
                    {
                        cbNew += cbRead;
                    }
                }
            }

            // Decompression successful, now restore back!
            if (cbNew == cbDecompressed)
            {
                // Any size other than the recorded one throws below. For example, 480 bytes
                // inflated where 500 were recorded makes the caller reset that table to defaults.
                tableArray.Write(decompressed, 0, cbNew);
            }
            else
            {
                throw new Exception("Invalid file encountered");
            }
        }
        #endregion

        #region Linq Access Members
        /// <summary>
        /// Returns the first table of type T, in registry order.
        /// </summary>
        public T Get<T>() where T : class
        {
            for (int i = 0; i < m_tableList.Count; ++i)
            {
                if (m_tableList[i] is T)
                {
                    return m_tableList[i] as T;
                }
            }
            return null;
        }

        public T Get<T>(int tableId) where T : class
        {
            if (m_idToObjDict.ContainsKey(tableId))
            {
                var obj = m_idToObjDict[tableId];
                return obj as T;
            }
            return null;
        }

        public int Count<T>() where T : class
        {
            int count = 0;

            for (int i = 0; i < m_tableList.Count; ++i)
            {
                count += m_tableList[i] is T ? 1 : 0;
            }
            return count;
        }

        /// <summary>
        /// idx counts only tables of type T. With tables A (T), B (not T) and C (T), GetByIdx(1)
        /// returns C. An idx past the last match returns null.
        /// </summary>
        public T GetByIdx<T>(int idx) where T : class
        {
            int count = 0;
            for (int i = 0; i < m_tableList.Count; ++i)
            {
                var obj = m_tableList[i];
                if (obj is T)
                {
                    if (idx == count)
                    {
                        return obj as T;
                    }
                    ++count;
                }
            }
            return null;
        }
        #endregion
    }
}
