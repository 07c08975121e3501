/*
 * Makes a DynamicArray replicable. Serialize writes capacity, count and each element, and
 * Deserialize validates and restores them. FillDynamicClassRecord reports the content class id
 * used when the array type is registered as a dynamic class. During a class-field scan only the
 * two size fields are written.
 */
using System;
using System.Linq;

using Libs.Util.Container;
using Libs.Services.Net.Shadow;
using Libs.Services.Net.Exception;

using Libs.Services.Net.Concepts.Facade;

namespace Libs.Services.Net.Concepts.Shared
{
	public class DynamicArrayEx<T> : DynamicArray<T>, IShadowableEx where T : class
	{
		private int m_contentClassId;
		bool m_bResizeOnDeserialize;

		private ShadowTag m_shadowTag;

		/// <summary>
		/// The backing array is not allocated here. The first Deserialize allocates it at the
		/// received capacity.
		/// </summary>
		public DynamicArrayEx(int contentClassId, ShadowConstructorOnly v)
		{
			m_contentClassId = contentClassId;
			m_bResizeOnDeserialize = true;
		}
		public DynamicArrayEx(int maxCapacity, int contentClassId) : base(maxCapacity)
		{
			m_contentClassId = contentClassId;
		}


		#region IShadowable Members

		public ShadowTag SYS_Tag
		{
			get { return m_shadowTag; }
			set { m_shadowTag = value; }
		}

		public void Serialize(IShadowWriter writer, Boolean bIsClassFieldScan)
		{
			writer.Write(m_array.Length);
			writer.Write(this.Count);

			// In a class-field scan the definition gets only the two int fields. Leaving out the
			// elements keeps the definition independent of the current count.
			if (!bIsClassFieldScan)
			{
				for (int i = 0; i < this.Count; ++i)
				{
					writer.Write(m_array[i] as IShadowable);
				}
			}
		}

		public void Deserialize(IShadowReader reader)
		{
			int capacity;
			reader.Read(out capacity);

			int count;
			reader.Read(out count);

			if (m_bResizeOnDeserialize)
			{
				m_array = new T[capacity];
				m_bResizeOnDeserialize = false;
			}

			// Capacity must match the local array, and count must lie between 0 and capacity. For
			// example, capacity 16 with count 17 throws.
			if (capacity != this.Capacity || count < 0 || count > capacity)
			{
				throw new ShadowException();
			}

			for (int i = 0; i < count; ++i)
			{
				reader.Read(out m_array[i]);
			}

			// Clearing the tail drops references left over from an earlier, larger state.
			for (int i = count; i < capacity; ++i)
			{
				m_array[i] = default(T);
			}

			m_count = count;
		}

		public void DeserializationComplete() { }

		public void FillDynamicClassRecord(out ShadowDynamicClassRecord record)
		{
			record.ContentClassId = m_contentClassId;
		}

		#endregion
	}
}
