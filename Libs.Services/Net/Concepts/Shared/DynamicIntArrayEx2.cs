namespace Libs.Services.Net.Concepts.Shared
{
    #region Using Directives

    using Libs.Services.Net.Exception;
    using Libs.Services.Net.Shadow;
    using Libs.Util.Container;

    #endregion

    /// <summary>
    /// Dynamic integer array that can be shadowed over the network.
    /// </summary>
    public class DynamicIntArrayEx2 : DynamicArray<int>, IShadowable
    {
        #region Private Attributes

        /// <summary>
        /// Reallocate the array on the next deserialization.
        /// </summary>
        bool m_bResizeOnDeserialize;

        /// <summary>
        /// Shadow tag of this object.
        /// </summary>
        ShadowTag m_shadowTag;

        #endregion

        #region Constructor

        /// <summary>
        /// Object constructor used by the shadow system.
        /// </summary>
        /// <param name="v">Dummy parameter.</param>
        public DynamicIntArrayEx2(ShadowConstructorOnly v)
            : base(250)
        {
            m_bResizeOnDeserialize = false;
        }

        /// <summary>
        /// Object constructor.
        /// </summary>
        public DynamicIntArrayEx2()
            : base(250)
        {
        }

        #endregion

        #region IShadowable Members

        /// <summary>
        /// Shadow tag of this object.
        /// </summary>
        public ShadowTag SYS_Tag
        {
            get { return m_shadowTag; }
            set { m_shadowTag = value; }
        }

        /// <summary>
        /// Write the content of the array.
        /// </summary>
        /// <param name="writer">Target writer.</param>
        /// <param name="bIsClassFieldScan">Is this a scan of the class fields.</param>
        public void Serialize(IShadowWriter writer, bool bIsClassFieldScan)
        {
            // Only the first Count values follow the capacity and count. With capacity 250 and
            // count 10 that is 12 ints instead of 252.
            writer.Write(m_array.Length);
            writer.Write(Count);
            for (int i = 0; i < Count; i++)
            {
                writer.Write(m_array[i]);
            }
        }

        /// <summary>
        /// Read the content of the array.
        /// </summary>
        /// <param name="reader">Source reader.</param>
        public void Deserialize(IShadowReader reader)
        {
            int capacity;
            reader.Read(out capacity);
            int count;
            reader.Read(out count);

            if (m_bResizeOnDeserialize)
            {
                m_array = new int[capacity];
                m_bResizeOnDeserialize = false;
            }

            // The capacity must equal the local capacity (250 by default) and count must lie in
            // 0..capacity, or the stream is rejected.
            if (capacity != Capacity || count < 0 || count > capacity)
                throw new ShadowException();

            for (int i = 0; i < count; i++)
            {
                reader.Read(out m_array[i]);
            }
            // Slots past the count are zeroed so stale values from an earlier state never show
            // through.
            for (int i = count; i < capacity; i++)
            {
                m_array[i] = 0;
            }
            m_count = count;
        }

        /// <summary>
        /// Deserialization has completed.
        /// </summary>
        public void DeserializationComplete()
        {
        }

        #endregion
    }
}
