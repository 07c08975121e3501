/*
 * Builds and mirrors a byte table of class definitions for the shadow serializer. Each class takes
 * a 3-byte header (kind, content class id, field count) followed by one type byte per field
 * written. These bytes are recorded by running the object's Serialize against this class, whose
 * Write methods emit type tags instead of values. Classes from the registry are static; classes
 * added later are dynamic and must be IShadowableEx. UpdateState and StateCopy rebuild a peer's
 * copy from bytes by reparsing the table into per-id offset records.
 */
using System;
using System.Collections.Generic;

using BeltaRo.Container;

using Libs.Services. 	Net.Exception;

namespace Libs.Services.Net.Shadow.Shared
{
	public class ShadowClassManagerState : IShadowWriter
	{
		/// <summary>
		/// Id 0 means a null reference. Slot 0 holds an empty record, and real classes are numbered
		/// from 1.
		/// </summary>
		public const int NullId = 0;

		protected const int HEADER_OFFSET_TYPE = 0;
		protected const int HEADER_OFFSET_CONTENTCLASS_TYPE = 1;
		protected const int HEADER_OFFSET_FIELD_COUNT = 2;
		protected const int HEADER_OFFSET_FIELDS = 3;
		/// <summary>
		/// The header is exactly three bytes, so the field type bytes begin at
		/// HEADER_OFFSET_FIELDS.
		/// </summary>
		protected const int HEADER_SIZE = 3;

		protected byte[] m_scratchpad;

		protected FixedSerializedArray m_classDef = new FixedSerializedArray(2048);

		protected class ClassRecord
		{
			public int Id;
			public int Offset;
			public int Length;
			public ClassRecord(int id, int offset, int length)
			{
				Id = id;
				Offset = offset;
				Length = length;
			}
		}

		/// <summary>
		/// Indexed by class id and holds ids 0 to 255; a higher id raises IndexOutOfRangeException.
		/// </summary>
		private ClassRecord[] m_classIdToOffset = new ClassRecord[256];
		private State m_state;

		public ShadowClassManagerState(IShadowRegistry registry)
		{
			m_classIdToOffset[NullId] = new ClassRecord(0, 0, 0);
			// classId is counted form 1 upwards.
			// 0 is null as in null-pointer. 
			m_classId++;

			m_state = State.Creation;
			if (registry != null)
			{
				List<ShadowRegistryEntry> list = registry.GetClasses();

				// register explicitely listed classes
				for (int n = 0; n < list.Count; n++)
				{
					RegisterClass(list[n].Object);
				}
			}

			m_state = State.Normal;

			// Everything below this offset and id came from the registry. IsStatic, CheckFieldType
			// and GetStaticDefs rely on this boundary.
			m_dynamicStartOffset = m_classDef.Length;
			m_dynamicFirstClassId = m_classId;

			OnStateUpdated();
		}

		public int Capacity { get { return m_classDef.Length; } }
		/// <summary>
		/// Returns the next free id, so it counts the null slot: with 5 registered classes it
		/// returns 6.
		/// </summary>
		public int Count { get { return m_classId; } }

		public int MemUsed { get { return m_classDef.Length; } }

		#region
		private int m_classId;
		private int m_dynamicStartOffset;
		private int m_dynamicFirstClassId;

		#endregion

		public bool IsStatic(int classId)
		{
			return classId < m_dynamicFirstClassId;
		}

		public bool CheckFieldType(ShadowTag tag, NetSerializedDataTypes type)
		{
			NetSerializedDataTypes actual;
			ClassRecord cr = m_classIdToOffset[tag.ClassId];
			int fieldOffset = cr.Offset + HEADER_OFFSET_FIELDS + tag.FieldIdx;

			// Static classes always read the stored byte. Dynamic classes read it only when the
			// index falls inside their record; otherwise the field is taken to be an object
			// reference. For example, a dynamic record of length 5 holds 2 field bytes, so
			// FieldIdx 2 lands at Offset + 5, outside the record, and ObjectId is assumed.
			if (tag.ClassId < m_dynamicFirstClassId || fieldOffset < cr.Offset + cr.Length)
			{
				actual = (NetSerializedDataTypes)m_classDef.ReadByte(fieldOffset);
			}
			else
			{
				// this is a field of a dynamically added class
				// dynamic arrays of dynamically registered classes don't fill out 
				// the content class metadata
				actual = NetSerializedDataTypes.ObjectId;
			}
			return (actual == type);
		}

		internal void GetStaticDefs(ClientCmdWriter writer)
		{
			// Only the static prefix is sent, which is what IsEqualStaticDefs compares against on
			// the receiving side.
			writer.SendStaticClassDef(m_classDef.AsBytes, m_dynamicStartOffset);
		}

		public bool IsEqualStaticDefs(FixedSerializedArray array, int length)
		{
			// The lengths must match exactly before the bytes are compared, starting from the
			// array's current position.
			return length == m_dynamicStartOffset && 
				m_classDef.IsEqual(0, array.AsBytes, array.Position, length);
		}

		internal void StateDiff(ShadowClassManagerState newState, ServerCmdWriter writer)
		{
			FixedSerializedArray newClassDef = newState.m_classDef;
			FixedSerializedArray curClassDef = m_classDef;

			int newSize = newClassDef.Length;
			int curSize = curClassDef.Length;
			int diff = newSize - curSize;

			// Only growth is sent, as the tail from the current length onward. A new table of the
			// same or smaller size sends nothing.
			if (diff > 0)
			{
				// definitions were added, 
				writer.SendClassDef(newClassDef.AsBytes, curSize, diff);
			}
		}

		public bool IsEqualBytes(byte[] mem1, byte[] mem2, int length)
		{
			int i = 0;
			// If either buffer is shorter than length, the loop is skipped and the result is
			// false, except for length 0, which is true.
			if (length <= mem1.Length && length <= mem2.Length)
			{
				for (; i < length; ++i)
				{
					if (mem1[i] != mem2[i])
						break;
				}
			}
			// i reaches length only if every byte matched.
			return (i >= length);
		}

		public void StateCopy(ShadowClassManagerState obj)
		{
			// Offsets are reparsed only when Copy returns a positive value.
			if (m_classDef.Copy(obj.m_classDef) > 0)
			{
				ParseClassData();
			}
		}

		public int STATS_GetDataSize()
		{
			return m_classDef.Length;
		}

		public void UpdateState(int idx, FixedSerializedArray array, int length)
		{
			// The incoming bytes are written at idx. Then the offset records and the next id are
			// rebuilt from the whole table before the subclass hook runs.
			m_classDef.Write(idx, array, length);

			ParseClassData();

			OnStateUpdated();
		}

		private void ParseClassData()
		{
			int size = m_classDef.Length;
			int classId = 1;
			int i = 0;
			// Walks the table header by header, assigning ids from 1 in the same order that
			// RegisterClass appended them. For example, field counts 2 and 1 give records (1, 0,
			// 5) and (2, 5, 4) in a 9-byte table.
			while (i + HEADER_SIZE < size)
			{
				NetSerializedDataTypes classType = (NetSerializedDataTypes)m_classDef.ReadByte(i);
				m_classDef.ReadByte(i + HEADER_OFFSET_CONTENTCLASS_TYPE);
				int fieldCount = m_classDef.ReadByte(i + HEADER_OFFSET_FIELD_COUNT);
				if (
					(
						classType == NetSerializedDataTypes.Class || 
						classType == NetSerializedDataTypes.DynamicClass
					)
					&& fieldCount >= 0
				)
				{
					int classSize = HEADER_SIZE + fieldCount;
					m_classIdToOffset[classId] = new ClassRecord(classId, i, classSize);
					classId++;
					i += classSize;
				}
				else
				{
					throw new ShadowException();
				}
			}
			// Leftover bytes that do not form a whole class record make the table invalid.
			if (i != size)
			{
				throw new ShadowException();
			}
			m_classId = classId;
		}

		protected virtual int RegisterClass(IShadowable obj)
		{
			// After construction only IShadowableEx objects may register, because a dynamic class
			// takes its content class id from FillDynamicClassRecord.
			if (m_state == State.Normal && !(obj is IShadowableEx))
			{
				throw new ShadowException();
			}

			int offset;
			NetSerializedDataTypes type;
			int contentClassId;
			int currentSize = m_classDef.Length;
			// offset is where this class's field type bytes will begin.
			offset = currentSize + HEADER_SIZE;

			if (m_state == State.Creation)
			{
				contentClassId = 0;
				type = NetSerializedDataTypes.Class;
			}
			else
			{
				type = NetSerializedDataTypes.DynamicClass;
				IShadowableEx newobj = (IShadowableEx)obj;
				ShadowDynamicClassRecord record;
				newobj.FillDynamicClassRecord(out record);
				contentClassId = record.ContentClassId;
			}

			// notice: all fields are written with the custom append function (!)
			m_classDef.Write(currentSize + HEADER_OFFSET_TYPE,					(byte)type);
			m_classDef.Write(currentSize + HEADER_OFFSET_CONTENTCLASS_TYPE,		(byte)contentClassId);
			// The field count starts as a placeholder and is patched once Serialize has appended
			// the field bytes.
			m_classDef.Write(currentSize + HEADER_OFFSET_FIELD_COUNT,			(byte)0);

			// we will start creating the
			// class defintion of this class
			obj.Serialize(this, true);

			// we have a .fieldCount method
			// but some classes are serialized
			// by writing them as byte array
			int fieldCountTotal = m_classDef.Length - offset;
			m_classDef.Write(currentSize + HEADER_OFFSET_FIELD_COUNT, (byte)fieldCountTotal);

			int classId = m_classId;
			m_classId++;
			// The record length includes the 3-byte header.
			m_classIdToOffset[classId] =
				new ShadowClassManagerState.ClassRecord(
					classId, currentSize, m_classDef.Length - currentSize
				);

			return classId;
		}

		protected void EnumerateClasses(IShadowClassDefReceiver receiver)
		{
			int endPos = m_classDef.Length;
			NetSerializedDataTypes classType;
			int fieldCount, contentClassId;

			int nClassId = 1;
			// Starts at class 1's offset, which is 0 once class 1 has been registered or parsed.
			int i = m_classIdToOffset[nClassId].Offset;
			while (i + HEADER_SIZE < endPos)
			{
				classType = (NetSerializedDataTypes)m_classDef.ReadByte(i);
				contentClassId = m_classDef.ReadByte(i + HEADER_OFFSET_CONTENTCLASS_TYPE);
				fieldCount = m_classDef.ReadByte(i + HEADER_OFFSET_FIELD_COUNT);
				if (
					(
						classType == NetSerializedDataTypes.Class ||
						classType == NetSerializedDataTypes.DynamicClass
					)
					&& fieldCount >= 0
				)
				{
					int classSize = HEADER_SIZE + fieldCount;

					// call delegate
					receiver.DefineClass(nClassId, contentClassId, i);

					nClassId++;
					i += classSize;
				}
				else
				{
					throw new ShadowException();
				}
			}
			if (i != endPos)
			{
				throw new ShadowException();
			}
		}

		/// <summary>
		/// Hook for subclasses, called at the end of construction and after each UpdateState.
		/// </summary>
		protected virtual void OnStateUpdated()
		{
		}

		#region DBG
		#region DEBUG_...
		public int DEBUG_GetFieldCount(int classId)
		{
			// Ids outside 0 to Count - 1 return 0 instead of throwing.
			if (classId >= 0 && classId < m_classId)
			{
				ClassRecord cr = m_classIdToOffset[classId];
				return m_classDef.ReadByte(cr.Offset + HEADER_OFFSET_FIELD_COUNT);
			}
			return 0;
		}
		public NetSerializedDataTypes DEBUG_GetFieldType(int classId, int fieldIdx)
		{
			if (classId >= 0 && classId < m_classId && fieldIdx >= 0 && fieldIdx < DEBUG_GetFieldCount(classId))
			{
				int fieldOffset = m_classIdToOffset[classId].Offset + HEADER_OFFSET_FIELDS + fieldIdx;
				return (NetSerializedDataTypes)m_classDef.ReadByte(fieldOffset);
			}
			return NetSerializedDataTypes.Invalid;
		}
		#endregion
		#endregion

		#region class definition writer

		/// <summary>
		/// Each writer call records only the field's type tag; the value itself is ignored.
		/// </summary>
		public void Write(bool value) { m_classDef.Add((byte)NetSerializedDataTypes.Bool); }

		public void Write(byte value) { m_classDef.Add((byte)NetSerializedDataTypes.UInt8); }
		
		public void Write(ushort value) { m_classDef.Add((byte)NetSerializedDataTypes.UInt16); }
		
		public void Write(uint value) { m_classDef.Add((byte)NetSerializedDataTypes.UInt32); }
		
		public void Write(ulong value) { m_classDef.Add((byte)NetSerializedDataTypes.UInt64); }

		public void Write(sbyte value) { m_classDef.Add((byte)NetSerializedDataTypes.SInt8); }
		
		public void Write(short value) { m_classDef.Add((byte)NetSerializedDataTypes.SInt16); }
		
		public void Write(int value) { m_classDef.Add((byte)NetSerializedDataTypes.SInt32); }
		
		public void Write(long value) { m_classDef.Add((byte)NetSerializedDataTypes.SInt64); }

		public void Write(float value) { m_classDef.Add((byte)NetSerializedDataTypes.Float); }
		
		public void Write(double value) { m_classDef.Add((byte)NetSerializedDataTypes.Double); }

		/// <summary>
		/// Any object reference, null included, is recorded only as ObjectId.
		/// </summary>
		public void Write(IShadowable obj) { m_classDef.Add((byte)NetSerializedDataTypes.ObjectId); }
		#endregion

		private enum State
		{
			Creation,
			Normal
		}
	}
}
