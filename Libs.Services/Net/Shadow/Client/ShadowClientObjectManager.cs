/*
 * Keeps client-side copies of shadow objects, holding each object's serialized bytes in one of two
 * 81,920-byte buffers and turning them into fields of live IShadowable instances. A batch is
 * framed by BeginUpdate and EndUpdate: in between, NewObject, UpdateObject and RemoveObject only
 * write bytes or queue objects, and EndUpdate's Refresh deserializes the queued objects, drops
 * removed ones and compacts the buffer into the other one. During deserialization this manager is
 * the IShadowReader, reading from each object's byte range and resolving references through the id
 * dictionary. Malformed or inconsistent records throw ShadowObjectStateUpdate.
 */
using System;
using System.Collections.Generic;
using Libs.Services.Net.Exception;
using Microsoft.Xna.Framework.Net;
using BeltaRo.Container;

namespace Libs.Services.Net.Shadow.Client
{
    /// <summary>
    /// This class manages a list of serializable objects.
    /// Objects passed into manager must have a IShadowable.Tag set or there will be problems.
    /// 
    /// At this point, Only IShadowable's should be read from this manager or there will be troubles.
    /// 
    /// Serilized data types are:
    ///   direct types ~ bool, 8,16,32 int signed and unsigned, float, double
    ///   reference types ~ any IShadowable, object ref is 32 bits
    /// </summary>
    public class ShadowClientObjectManager : IShadowReader, IShadowObjectManager
    {
        /// <summary>
        /// An object id of 0 in a reference field reads back as null instead of being looked up.
        /// </summary>
        private const int NullId = 0;
        private IShadowProxy m_proxy;
        /// <summary>
        /// The active buffer, always one of the two buffers below; Defrag swaps it after
        /// compacting.
        /// </summary>
        private FixedSerializedArray m_objectContent;
        private int m_updatedObjectCount;
        private int m_deletedObjectCount;
        /// <summary>
        /// Statistics: created resets on BeginUpdate and counts up in NewObject, updated and
        /// deleted are copied from the pending counts in Refresh, and the packet number rises once
        /// per EndUpdate.
        /// </summary>
        private int m_statCreatedObjectCount;
        private int m_statUpdatedObjectCount;
        private int m_statDeletedObjectCount;
        private int m_statPacketNumber;

        /// <summary>
        /// Key   = Object Key, 
        /// Value = IShadowable Object with serilized data memory chunck
        /// </summary>
        private Dictionary<int, IShadowable> m_objDict = new Dictionary<int, IShadowable>(256);

        /// <summary>
        /// Double-buffered arrays holding the serialized object content.
        /// </summary>
        private FixedSerializedArray m_objectContent1 = new FixedSerializedArray(1024 * 80);
        private FixedSerializedArray m_objectContent2 = new FixedSerializedArray(1024 * 80);

        /// <summary>
        /// Decides which class ids are valid and whether a class is static or an array type whose
        /// element class id must be looked up.
        /// </summary>
        private ShadowClientClassManager m_classMgr;
        private IShadowClassFactory m_factory;

        /// <summary>
        /// This is a reference for convenenince so that multiple properties must not be passed
        /// around in the reader function calls.
        /// 
        /// - When the Read begins, this variable gets set
        /// - When the read completes, this should be reset back to null
        /// </summary>
        private ShadowTag m_readerObjectTag;

        /// <summary>
        /// Objects passed in for update
        /// </summary>
        private IShadowable[] m_updatedObjects = new IShadowable[256];

        /// <summary>
        /// Deleted objects
        /// </summary>
        private IShadowable[] m_deletedObjects = new IShadowable[256];

        private bool m_bInUpdate;

        /// <summary>
        /// ClassId == 0 is un-used
        /// </summary>
        public ShadowClientObjectManager(ShadowClientClassManager classMgr, IShadowClassFactory factory, IShadowProxy proxy)
        {
            m_classMgr = classMgr;
            m_factory = factory;
            m_proxy = proxy;
            m_objectContent = m_objectContent1;
        }

        public int Count
        {
            get
            {
                return m_objDict.Count;
            }
        }

        public int MemUsed
        {
            get
            {
                return m_objectContent.Length;
            }
        }

        public int ObjectCreated
        {
            get
            {
                return m_statCreatedObjectCount;
            }
        }

        public int ObjectUpdated
        {
            get
            {
                return m_statUpdatedObjectCount;
            }
        }

        public int ObjectsDeleted
        {
            get
            {
                return m_statDeletedObjectCount;
            }
        }

        public int PacketNumber
        {
            get
            {
                return m_statPacketNumber;
            }
        }

        /// <summary>
        /// Be careful, This loops through all objects until an object of specified classId is found
        /// </summary>
        public object GetFirstObjectOfClass(int classId)
        {
            // Dictionary enumeration order is not defined, so with several objects of one class it
            // is not defined which one is returned.
            foreach (IShadowable shadow in this.m_objDict.Values)
            {
                if (shadow.SYS_Tag.ClassId == classId)
                {
                    return shadow;
                }
            }
            return null;
        }

        public void BeginUpdate()
        {
            m_bInUpdate = true;
            // Only the created count is reset here; the updated and deleted counts are overwritten
            // in Refresh.
            m_statCreatedObjectCount = 0;
        }

        public void EndUpdate()
        {
            m_bInUpdate = false;
            Refresh();
            m_statPacketNumber++;
        }

        /// <summary>
        /// Updates are deserialized before deletes are processed, so each object is read at the
        /// offset it had before Defrag moves it. bDefragRequired is set only by updates, so
        /// DeserializationComplete runs only when at least one object was updated; a batch with
        /// deletes alone compacts the buffer but notifies nobody.
        /// </summary>
        private void Refresh()
        {
            bool bDefragRequired = false;

            // 
            // Update
            // 
            this.m_statUpdatedObjectCount = m_updatedObjectCount;
            if (this.m_updatedObjectCount > 0)
            {
                IShadowable obj;
                for (int i = 0; i < m_updatedObjectCount; i++)
                {
                    obj = m_updatedObjects[i];
                    // Setting the reader tag, resetting FieldIdx and moving the buffer to
                    // StartOffset make the Read calls below consume this object's own bytes and
                    // count its fields from 0.
                    m_readerObjectTag = obj.SYS_Tag;    // start reading
                    m_readerObjectTag.FieldIdx = 0;
                    m_objectContent.Position = obj.SYS_Tag.StartOffset;
                    obj.Deserialize(this);
                    // The Read methods dereference this tag, so they only work while an object is
                    // being deserialized here.
                    m_readerObjectTag = null;   // clean up reading, it should be over
                    m_updatedObjects[i] = null;
                }
                bDefragRequired = true;
                m_updatedObjectCount = 0;
            }

            // 
            // Delete
            // 
            this.m_statDeletedObjectCount = m_deletedObjectCount;
            if (m_deletedObjectCount > 0)
            {
                IShadowable obj;
                ShadowTag tag;
                for (int i = 0; i < m_deletedObjectCount; i++)
                {
                    obj = m_deletedObjects[i];
                    tag = obj.SYS_Tag;
                    // The object's bytes stay in the buffer until Defrag, which copies only
                    // objects still in the dictionary.
                    m_objDict.Remove(tag.ObjectId);
                    m_deletedObjects[i] = null;
                }
                m_deletedObjectCount = 0;
                this.Defrag();
            }

            if (bDefragRequired)
            {
                // Notify all objects that deserialization is complete
                foreach (IShadowable obj in this.m_objDict.Values)
                {
                    ShadowTag tag = obj.SYS_Tag;
                    if (tag != null)
                    {
                        tag.Obj.DeserializationComplete();
                    }
                }
            }
        }

        /// <summary>
        /// Copies each remaining object's byte range from the active buffer into the other one,
        /// back to back, and points its tag at the new offset. Example: A at 0 with length 10, B at
        /// 10 with length 6, C at 16 with length 4; after B is deleted and the copies run in the
        /// order A, C, A stays at 0 and C moves to 10, leaving 14 bytes in use.
        /// </summary>
        private void Defrag()
        {
            FixedSerializedArray oldArray = m_objectContent;
            FixedSerializedArray newArray = (m_objectContent == m_objectContent1)
                    ? m_objectContent2
                    : m_objectContent1;

            newArray.Clear();

            // Loop through objects to defragment
            foreach (IShadowable obj in this.m_objDict.Values)
            {
                ShadowTag tag = obj.SYS_Tag;
                int offsetNew = newArray.Position;
                oldArray.Position = tag.StartOffset;
                newArray.Write(oldArray, tag.Length);
                tag.StartOffset = offsetNew;
            }
            m_objectContent = newArray;
            // The old buffer is emptied so it is ready as the target of the next Defrag.
            oldArray.Clear();
        }

        /// <summary>
        /// Adds an object to the list of objects to deserialize, growing the list when it is full
        /// </summary>
        private void AddUpdatedObject(IShadowable obj)
        {
            // Doubling keeps the queue unbounded: the 257th update in one batch grows the array
            // from 256 to 512 slots. An object updated twice in one batch is queued and
            // deserialized twice.
            if (m_updatedObjectCount >= m_updatedObjects.Length)
            {
                Array.Resize(ref m_updatedObjects, m_updatedObjects.Length * 2);
            }
            m_updatedObjects[m_updatedObjectCount++] = obj;
        }

        /// <summary>
        /// This should be called between Update Begin and End
        /// </summary>
        public void NewObject(FixedSerializedArray array, int length)
        {
            // A record is a 1-byte type, a 4-byte class id and a 4-byte object id followed by the
            // object data, so fewer than 9 bytes is rejected; a length of 25 leaves 16 data bytes.
            if (array != null && length >= 1 + 4 + 4)
            {
                NetSerializedDataTypes type = (NetSerializedDataTypes)array.ReadByte();
                int clsId = array.ReadInt32();
                int objId = array.ReadInt32();

                int dataLen = length - 1 - 4 - 4;   // Exclude type, classId, objectId prefix
                // Anything but an Object record, an object id that already exists, or an unknown
                // class id throws, so a duplicate create for the same id fails.
                if (type == NetSerializedDataTypes.Object
                    && !m_objDict.ContainsKey(objId)
                    && m_classMgr.IsValidId(clsId))
                {
                    m_statCreatedObjectCount++;

                    // memory manage
                    int offset = m_objectContent.Add(array, dataLen);

                    IShadowable obj;
                    // Non-static classes become array instances of their content class, while the
                    // tag keeps the original class id.
                    if (m_classMgr.IsStatic(clsId))
                    {
                        obj = m_factory.NewInstance(m_proxy, clsId);
                    }
                    else
                    {
                        // Find the content type
                        int contClsId = m_classMgr.GetContentClassId(clsId);
                        obj = m_factory.NewArrayInstance(m_proxy, contClsId);
                    }
                    // The new object is queued for deserialization, so its fields are filled only
                    // when EndUpdate runs Refresh.
                    obj.SYS_Tag = new ShadowTag(obj, clsId, objId, offset, dataLen);
                    m_objDict[objId] = obj;
                    AddUpdatedObject(obj);
                }
                else
                {
                    throw new ShadowObjectStateUpdate();
                }
            }
            else
            {
                throw new ShadowObjectStateUpdate();
            }
        }

        /// <summary>
        /// Updates work
        /// 
        /// This should be called between Update Begin and End
        /// </summary>
        public void UpdateObject(FixedSerializedArray array, int length)
        {
            // Overwrites an existing object's bytes in place at its StartOffset, so the data
            // length must equal the stored length: an object stored with 16 bytes accepts a record
            // of length 25 and throws on 27. The object must exist and the class id be valid; the
            // class id is not compared with the one in the tag.
            if (array != null && length >= 1 + 4 + 4)
            {
                NetSerializedDataTypes type = (NetSerializedDataTypes)array.ReadByte();
                int clsId = array.ReadInt32();
                int objId = array.ReadInt32();

                int dataLen = length - 1 - 4 - 4;   // Exclude type, classId, objectId prefix
                if (type == NetSerializedDataTypes.Object
                    && m_objDict.ContainsKey(objId)
                    && m_classMgr.IsValidId(clsId))
                {
                    IShadowable obj = m_objDict[objId];
                    ShadowTag tag = obj.SYS_Tag;
                    if (tag != null && dataLen == tag.Length)
                    {
                        int offset = obj.SYS_Tag.StartOffset;
                        this.m_objectContent.Write(offset, array, dataLen);
                        AddUpdatedObject(obj);
                    }
                    else
                    {
                        throw new ShadowObjectStateUpdate();
                    }
                }
                else
                {
                    throw new ShadowObjectStateUpdate();
                }
            }
            else
            {
                throw new ShadowObjectStateUpdate();
            }
        }

        /// <summary>
        /// Removal is only queued; the object stays in the dictionary and can still be referenced
        /// until Refresh runs. Removing one id twice in a batch queues it twice, and the second
        /// dictionary removal finds nothing.
        /// </summary>
        public void RemoveObject(int objectId)
        {
            if (m_objDict.ContainsKey(objectId))
            {
                IShadowable obj = m_objDict[objectId];
                if (m_deletedObjectCount >= m_deletedObjects.Length)
                {
                    Array.Resize(ref m_deletedObjects, m_deletedObjects.Length * 2);
                }
                m_deletedObjects[m_deletedObjectCount++] = obj;
            }
            else
            {
                throw new ShadowObjectStateUpdate();
            }
        }

        #region IShadowReader Members

        /// <summary>
        /// Every primitive read advances the active buffer and the current object's FieldIdx, and
        /// is meant to be called from Deserialize during Refresh.
        /// </summary>
        public void Read(out bool rValue)
        {
            rValue = m_objectContent.ReadBoolean();
            this.m_readerObjectTag.FieldIdx++;
        }

        public void Read(out byte rValue)
        {
            rValue = m_objectContent.ReadByte();
            this.m_readerObjectTag.FieldIdx++;
        }
        public void Read(out ushort rValue)
        {
            rValue = m_objectContent.ReadUInt16();
            this.m_readerObjectTag.FieldIdx++;
        }
        public void Read(out uint rValue)
        {
            rValue = m_objectContent.ReadUInt32();
            this.m_readerObjectTag.FieldIdx++;
        }

        public void Read(out ulong rValue)
        {
            rValue = m_objectContent.ReadUInt64();
            this.m_readerObjectTag.FieldIdx++;
        }

        public void Read(out sbyte rValue)
        { 
            rValue = m_objectContent.ReadSByte();
            this.m_readerObjectTag.FieldIdx++;
        }
        public void Read(out short rValue)
        {
            rValue = m_objectContent.ReadInt16();
            this.m_readerObjectTag.FieldIdx++;
        }
        public void Read(out int rValue)
        {
            rValue = m_objectContent.ReadInt32();
            this.m_readerObjectTag.FieldIdx++;
        }
        public void Read(out long rValue)
        {
            rValue = m_objectContent.ReadInt64();
            this.m_readerObjectTag.FieldIdx++;
        }

        public void Read(out float rValue)
        {
            rValue = m_objectContent.ReadSingle();
            this.m_readerObjectTag.FieldIdx++;
        }
        public void Read(out double rValue)
        {
            rValue = m_objectContent.ReadDouble();
            this.m_readerObjectTag.FieldIdx++;
        }

        /// <summary>
        /// Reference fields are stored as a 32-bit object id resolved through the dictionary, so
        /// objects created earlier in the same batch resolve; an unknown non-zero id throws
        /// ShadowException, and a stored object of the wrong type makes the cast throw.
        /// </summary>
        public void Read<T>(out T rValue) where T : class
        {
            int objId = m_objectContent.ReadInt32();
            if (objId != NullId)
            {
                if (m_objDict.ContainsKey(objId))
                {
                    IShadowable shadow = m_objDict[objId];
                    rValue = (T)shadow;
                }
                else
                {
                    throw new ShadowException();
                }
            }
            else
            {
                rValue = null;
            }
            this.m_readerObjectTag.FieldIdx++;
        }
        #endregion

        /// <summary>
        /// Returns null if not found
        /// </summary>
        public IShadowable GetObject(int objectId)
        {
            if (m_objDict.ContainsKey(objectId))
            {
                return m_objDict[objectId];
            }
            return null;
        }

        /// <summary>
        /// Returns null and classId = 0 if not found
        /// </summary>
        public IShadowable GetObject(int objectId, out int rClassId)
        {
            if (m_objDict.ContainsKey(objectId))
            {
                IShadowable obj = m_objDict[objectId];
                rClassId = obj.SYS_Tag.ClassId;
                return obj;
            }
            rClassId = 0;
            return null;
        }
    }
}
