/*
 * Serializes a graph of shadowable objects, starting from one root, into a flat byte buffer held
 * by the inherited ShadowObjectManagerState. Update opens a buffer pass, tags the root and drains
 * a scan stack: each popped object is written as a header (type byte, class id, object id)
 * followed by its fields. Any object reference met while writing is stored as an object id and is
 * queued if its LastTouch differs from the manager's. Tags record where each object's record sits
 * in the buffer and are indexed by object id for lookup, and the DEBUG methods read the buffer
 * back to inspect fields.
 */
using System;
using System.Collections.Generic;
using Libs.Services.Net.Exception;

namespace Libs.Services.Net.Shadow.Server
{
    /*
     * An object manager for serializing objects to shadow fields.
     * This is used within a server to let all the clients have a copy of all the objects.
     * 
     * This is done by:
     * In a periodic rate, read all fields from a root object.
     *      Whenever we are asked for an object which is not known, create a tag for that object. (Tagging)
     *      Write fields into a buffer byte array. use the class manager for native object fields serialization. (Serialization)
     * At this point, we now have all objects cached in a flat buffer. Status can be queried.
     * Each object has start/end offset for their respective serialized data.
     *      (we need to mark end to ensure we dont overwrite it if it has grown bigger)
     *    
     * Next, enter once per client.
     *      The code now knows the length of all objects, so we have a reference on what offset the packet stream begins at for all objects,
     *      also this is only read-only. (Packetize)
     * */
    public class ShadowObjectManager : ShadowObjectManagerState, IShadowWriter, IShadowObjectManager
    {
        /// <summary>
        /// Marker byte written at the start of every object record; DEBUG_IsValidObject checks for
        /// it.
        /// </summary>
        private const byte TYPE_SERIALIZED_OBJECT = 3;

        private ShadowClassManager m_shadowClassMgr;
        private IShadowable m_rootObject;

        /// <summary>
        /// Stack of tags waiting to be serialized; it starts with 256 slots, doubles when full, and
        /// m_scanQueueIdx is its depth.
        /// </summary>
        private ShadowTag[] m_scanQueue = new ShadowTag[256];
        private int m_scanQueueIdx;
        /// <summary>
        /// Every registered tag keyed by object id; this class adds entries and never removes them.
        /// </summary>
        private Dictionary<int, ShadowTag> m_shadowDict = new Dictionary<int, ShadowTag>();

        private ShadowState m_state = new ShadowState();
        /// <summary>
        /// The tag whose fields are being written; the Write methods advance its FieldIdx, so it
        /// must be set before Serialize runs.
        /// </summary>
        private ShadowTag m_currentTag;

        public ShadowObjectManager(IShadowRegistry registry, IShadowable rootObject)
        {
            m_shadowClassMgr = new ShadowClassManager(registry);
            m_rootObject = rootObject;

            // The state gives its users both the class manager and this object manager.
            m_state.ClassState = m_shadowClassMgr;
            m_state.ObjectState = this;
        }

        public ShadowState State
        {
            get
            {
                return m_state;
            }
        }

        public void Update()
        {
            // Tag the root object        
            BufferUpdateBegin();

            // Resetting the depth discards any entries left over from an earlier pass.
            m_scanQueueIdx = 0;
            ShadowTag tag = GetShadowTag(m_rootObject);
            // The root is queued on every Update, whatever its LastTouch.
            AddToScanQueue(tag);

            // Serialize scan queue objects recursively
            tag = PopFromScanQueue();
            // Serializing an object can push more tags through Write(IShadowable), so the loop
            // runs until the stack is empty; because it is a stack, the most recently found object
            // is serialized next, giving depth-first order.
            while (tag != null)
            {
                DoSerialize(tag);
                tag = PopFromScanQueue();
            }

            BufferUpdateEnd();
        }

        public ShadowClassManager DEBUG_GetClassManager()
        {
            return m_shadowClassMgr;
        }

        public bool DEBUG_IsValidObject(IShadowable obj)
        {
            ShadowTag tag = obj.SYS_Tag;

            // The buffer position is saved and restored so a debug check does not move the
            // position an ongoing pass relies on.
            int oldState = m_objectContent.Position;
            m_objectContent.Position = tag.StartOffset;

            bool bIsValid = m_objectContent.ReadByte() == TYPE_SERIALIZED_OBJECT
                && m_objectContent.ReadInt32() == tag.ClassId
                && m_objectContent.ReadInt32() == tag.ObjectId;

            m_objectContent.Position = oldState;
            return bIsValid;
        }

        /// <summary>
        /// Positions the reader just past field fieldIdx, then reads the next Int32 as an object id
        /// and returns it boxed, or null for 0.
        /// </summary>
        public object DEBUG_GetArrayFieldValue(IShadowable obj, int fieldIdx, int arrayIdx)
        {
            ShadowTag tag = obj.SYS_Tag;

            int oldState = m_objectContent.Position;
            NetSerializedDataTypes type;
            DEBUG_ReadField(obj, fieldIdx, out type);
            int objectId = m_objectContent.ReadInt32();

            object retValue;
            if (objectId != 0)
            {
                retValue = objectId;
            }
            else
            {
                retValue = null;
            }

            m_objectContent.Position = oldState;
            return retValue;
        }

        /// <summary>
        /// Returns the value and type of field fieldIdx and leaves the buffer position as it was.
        /// </summary>
        public object DEBUG_GetFieldValue(IShadowable obj, int fieldIdx, out NetSerializedDataTypes rType)
        {
            ShadowTag tag = obj.SYS_Tag;

            int oldState = m_objectContent.Position;
            object retVal = DEBUG_ReadField(obj, fieldIdx, out rType);

            m_objectContent.Position = oldState;
            return retVal;
        }

        /// <summary>
        /// Fields have varying widths, so field N is reached only by reading fields 0 through N in
        /// order, using the types reported by the class manager; for fieldIdx 2 it reads fields 0
        /// and 1 to skip them and returns field 2.
        /// </summary>
        private object DEBUG_ReadField(IShadowable obj, int fieldIdx, out NetSerializedDataTypes rType)
        {
            ShadowTag tag = obj.SYS_Tag;

            m_objectContent.Position = tag.StartOffset;
            // Skips the record header: type byte, class id and object id.
            m_objectContent.ReadByte();
            m_objectContent.ReadInt32();
            m_objectContent.ReadInt32();
            // .. .skip to field beginning

            // If invalid arguments were passed, return as if we have reached EOF
            rType = NetSerializedDataTypes.Invalid;
            object retVal = null;

            // This will call proper read operations for all fields until index is met. it will then return
            for (int curIdx = 0; curIdx <= fieldIdx; ++curIdx)
            {
                rType = m_shadowClassMgr.DEBUG_GetFieldType(obj, curIdx);

                switch (rType)
                {
                    case NetSerializedDataTypes.Bool:
                        retVal = m_objectContent.ReadBoolean();
                        break;
                    case NetSerializedDataTypes.UInt8:
                        retVal = m_objectContent.ReadByte();
                        break;
                    case NetSerializedDataTypes.UInt16:
                        retVal = m_objectContent.ReadUInt16();
                        break;
                    case NetSerializedDataTypes.UInt32:
                        retVal = m_objectContent.ReadUInt32();
                        break;
                    case NetSerializedDataTypes.UInt64:
                        retVal = m_objectContent.ReadUInt64();
                        break;
                    case NetSerializedDataTypes.SInt8:
                        retVal = m_objectContent.ReadSByte();
                        break;
                    case NetSerializedDataTypes.SInt16:
                        retVal = m_objectContent.ReadInt16();
                        break;
                    case NetSerializedDataTypes.SInt32:
                        retVal = m_objectContent.ReadInt32();
                        break;
                    case NetSerializedDataTypes.SInt64:
                        retVal = m_objectContent.ReadInt64();
                        break;
                    case NetSerializedDataTypes.Float:
                        retVal = m_objectContent.ReadSingle();
                        break;
                    case NetSerializedDataTypes.Double:
                        retVal = m_objectContent.ReadDouble();
                        break;
                    // Object references are stored as ids, with 0 standing for null.
                    case NetSerializedDataTypes.ObjectId:
                        int objectId = m_objectContent.ReadInt32();
                        if (objectId != 0)
                        {
                            retVal = objectId;
                        }
                        else
                        {
                            retVal = null;
                        }
                        break;
                    // An unrecognized type reads no bytes and yields null.
                    default:
                        retVal = null;
                        break;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Unknown ids give null.
        /// </summary>
        public IShadowable GetObject(int objectId)
        {
            if (m_shadowDict.ContainsKey(objectId))
            {
                return m_shadowDict[objectId].Obj;
            }
            return null;
        }

        /// <summary>
        /// rClassId is 0 when the id is unknown.
        /// </summary>
        public IShadowable GetObject(int objectId, out int rClassId)
        {
            if (m_shadowDict.ContainsKey(objectId))
            {
                ShadowTag tag = m_shadowDict[objectId];
                rClassId = tag.ClassId;
                return tag.Obj;
            }
            else
            {
                rClassId = 0;
                return null;
            }
        }

        #region IShadowWriter

        /// <summary>
        /// Each primitive write appends to the buffer and advances the current tag's field index by
        /// one; it needs m_currentTag, which is set only while DoSerialize runs.
        /// </summary>
        public void Write(bool value)
        {
            m_objectContent.Write(value);
            m_currentTag.FieldIdx++;
        }

        public void Write(byte value)
        {
            m_objectContent.Write(value);
            m_currentTag.FieldIdx++;
        }

        public void Write(ushort value)
        {
            m_objectContent.Write(value);
            m_currentTag.FieldIdx++;
        }

        public void Write(uint value)
        {
            m_objectContent.Write(value);
            m_currentTag.FieldIdx++;
        }

        public void Write(ulong value)
        {
            m_objectContent.Write(value);
            m_currentTag.FieldIdx++;
        }

        public void Write(sbyte value)
        {
            m_objectContent.Write(value);
            m_currentTag.FieldIdx++;
        }

        public void Write(short value)
        {
            m_objectContent.Write(value);
            m_currentTag.FieldIdx++;
        }

        public void Write(int value)
        {
            m_objectContent.Write(value);
            m_currentTag.FieldIdx++;
        }

        public void Write(long value)
        {
            m_objectContent.Write(value);
            m_currentTag.FieldIdx++;
        }

        public void Write(float value)
        {
            m_objectContent.Write(value);
            m_currentTag.FieldIdx++;
        }

        public void Write(double value)
        {
            m_objectContent.Write(value);
            m_currentTag.FieldIdx++;
        }

        /// <summary>
        /// A reference is written as the target's object id, or 0 for null, and the target is
        /// tagged the first time it is seen.
        /// </summary>
        public void Write(IShadowable obj)
        {
            if (!Object.ReferenceEquals(obj, null))
            {
                ShadowTag tag = GetShadowTag(obj);
                m_objectContent.Write(tag.ObjectId);

                // Only serialize if it has not been visited (modified data => not visited)
                if (tag.LastTouch != LastTouch)
                {
                    // AddToScanQueue stamps the tag, so an object is queued at most once per
                    // LastTouch value, and cyclic references end: when B points back to an already
                    // queued A, A is not pushed again.
                    AddToScanQueue(tag);
                }
            }
            else
            {
                m_objectContent.Write((int)0);
            }

            m_currentTag.FieldIdx++;
        }
        
        #endregion

        /// <summary>
        /// Writes one object record at the current buffer position and records its start offset and
        /// length in the tag; the header is written directly and does not count toward FieldIdx,
        /// which starts at 0 for the first real field.
        /// </summary>
        private void DoSerialize(ShadowTag tag)
        {
            tag.StartOffset = m_objectContent.Position;
            tag.FieldIdx = 0;

            m_objectContent.Write(TYPE_SERIALIZED_OBJECT);
            m_objectContent.Write(tag.ClassId);
            m_objectContent.Write(tag.ObjectId);

            // Field itself
            m_currentTag = tag;
            tag.Obj.Serialize(this, false);
            // Once cleared, a Write called outside DoSerialize hits a null m_currentTag.
            m_currentTag = null;

            // Example: a record that started at offset 40 and ends with the position at 73 gets
            // Length 33, header included.
            int end = m_objectContent.Position;
            int length = end - tag.StartOffset;
            tag.Length = length;
        }

        /// <summary>
        /// Stamping before pushing is what Write(IShadowable) checks to avoid queueing the tag
        /// twice.
        /// </summary>
        private void AddToScanQueue(ShadowTag tag)
        {
            tag.LastTouch = LastTouch;
            if (m_scanQueueIdx == m_scanQueue.Length)
            {
                // Example: the 257th push grows the stack from 256 to 512 slots.
                Array.Resize(ref m_scanQueue, m_scanQueue.Length * 2);
            }
            m_scanQueue[m_scanQueueIdx] = tag;
            ++m_scanQueueIdx;
        }

        /// <summary>
        /// Returns null when the stack is empty, which ends the loop in Update.
        /// </summary>
        private ShadowTag PopFromScanQueue()
        {
            if (m_scanQueueIdx > 0)
            {
                --m_scanQueueIdx;
                ShadowTag ret = m_scanQueue[m_scanQueueIdx];
                return ret;
            }

            return null;
        }

        /// <summary>
        /// An untagged object is registered on first request, and the tag is then read back from
        /// the object rather than taken from the registration's return value.
        /// </summary>
        public ShadowTag GetShadowTag(IShadowable obj)
        {
            ShadowTag tag = obj.SYS_Tag;
            if (Object.ReferenceEquals(tag, null))
            {
                RegisterObject(obj);
            }
            return obj.SYS_Tag;
        }

        private void RegisterObject(IShadowable obj)
        {
            // The class manager supplies the class id, the inherited RegisterObject creates the
            // tag, and this class indexes it by object id.
            int classId = m_shadowClassMgr.GetClassId(obj);
            ShadowTag tag = RegisterObject(classId, obj);
            m_shadowDict[tag.ObjectId] = tag;
        }

        /// <summary>
        /// Linear search over every registered tag by reference, independent of the object's
        /// SYS_Tag.
        /// </summary>
        private ShadowTag DEBUG_GetTag(IShadowable obj)
        {
            foreach (ShadowTag tag in m_shadowDict.Values)
            {
                if (tag.Obj == obj)
                    return tag;
            }

            return null;
        }

    }
}
