/*
 * Implements a fixed-capacity list over a plain array, where m_count tracks how many leading slots
 * are live. Each Add, Remove, RemoveFast and Clear call, and each in-range Insert, first raises
 * the optional change-begin event with the item or source array, then edits the slots. Removal
 * comes in two forms: one shifts later items down to keep their order, and the Fast form moves the
 * last item into the hole. No method grows the array, so callers must keep Count within the
 * capacity given to the constructor.
 */
using System;
using System.Collections.Generic;

namespace Libs.Util.Container
{
    public enum DynamicArrayEventType
    {
        AddBegin,
        RemoveBegin
    }

    /// <summary>
    /// Raised before a change; obj is the single item, the source IConstArray, or the DynamicArray
    /// itself for Clear.
    /// </summary>
    public delegate void DynamicArrayOnChangeBegin(DynamicArrayEventType eventType, object obj);

    public class DynamicArray<T> : IDynamicArray<T>
    {
        protected T[] m_array;
        protected int m_count;

        private event DynamicArrayOnChangeBegin OnChange;

        public DynamicArray()
        {
            // Leaves no backing array; Capacity, Add and Insert need one, which only the sized
            // constructor allocates.
            m_array = null;
        }

        public DynamicArray(int maxCapacity)
        {
            m_array = new T[maxCapacity];
        }

        public void Sort(IComparer<T> comp)
        {
            // Sorts only the live range [0, Count), leaving spare slots alone.
            Array.Sort(m_array, 0, m_count, comp);
        }

        #region IDynamicArray<T> Members

        public void AddEventListener(DynamicArrayOnChangeBegin onChange)
        {
            OnChange += onChange;
        }

        public void RemoveEventListener(DynamicArrayOnChangeBegin onChange)
        {
            OnChange -= onChange;
        }

        public int Capacity
        {
            get { return m_array.Length; }
        }

        public void Clear()
        {
            if (OnChange != null)
            {
                OnChange(DynamicArrayEventType.RemoveBegin, this);
            }

            // Resets the live slots to default so the array stops referencing removed items; slots
            // past Count are not touched.
            for (int idxObject = 0; idxObject < m_count; idxObject++)
            {
                m_array[idxObject] = default(T);
            }
            m_count = 0;
        }

        public void Insert(int idx, T obj)
        {
            // An index equal to Count appends; any other out-of-range index is ignored and raises
            // no event.
            if (idx >= 0 && idx <= m_count)
            {
                if (OnChange != null)
                {
                    OnChange(DynamicArrayEventType.AddBegin, obj);
                }

                // Shifts items from the end toward idx; for example, inserting x at 1 into [a,b,c]
                // gives [a,x,b,c].
                for (int idxIns = m_count; idxIns > idx; idxIns--)
                {
                    m_array[idxIns] = m_array[idxIns - 1];
                }

                m_array[idx] = obj;
                m_count++;
            }
        }

        public void Add(T obj)
        {
            if (OnChange != null)
            {
                OnChange(DynamicArrayEventType.AddBegin, obj);
            }

            // A write at Capacity throws IndexOutOfRangeException, and by then the AddBegin event
            // has already fired.
            m_array[m_count] = obj;
            m_count++;
        }

        public void Add(IConstArray<T> array)
        {
            if (OnChange != null)
            {
                OnChange(DynamicArrayEventType.AddBegin, array);
            }

            // The listener gets one AddBegin for the whole batch, not one per element.
            for (int idx = 0; idx < array.Count; idx++)
            {
                m_array[m_count] = array[idx];
                m_count++;
            }
        }

        public bool Contains(T obj)
        {
            return (Array.IndexOf(m_array, obj, 0, m_count) >= 0);
        }

        public void Remove(T obj)
        {
            if (OnChange != null)
            {
                // The event fires even when obj is not present and nothing is removed.
                OnChange(DynamicArrayEventType.RemoveBegin, obj);
            }

            int idxFound = Array.IndexOf(m_array, obj, 0, m_count);
            if (idxFound >= 0)
            {
                m_count--;
                // Shifts later items down by one; removing a from [a,b,c] gives [b,c] and leaves a
                // copy of c in slot 2, outside the live range.
                for (int idx = m_count; idxFound < idx; idxFound++)
                {
                    m_array[idxFound] = m_array[idxFound + 1];
                }
            }
        }

        public void Remove(IConstArray<T> array)
        {
            if (OnChange != null)
            {
                OnChange(DynamicArrayEventType.RemoveBegin, array);
            }

            // Walks the source array backward; listeners see one RemoveBegin for the array, then
            // another for each element through Remove.
            for (int idx = array.Count; (idx--) > 0; )
            {
                Remove(array[idx]);
            }
        }

        public void RemoveFast(T obj)
        {
            if (OnChange != null)
            {
                OnChange(DynamicArrayEventType.RemoveBegin, obj);
            }

            int idxFound = Array.IndexOf(m_array, obj, 0, m_count);
            if (idxFound >= 0)
            {
                m_count--;
                // Moves the last item into the gap, so order changes: removing b from [a,b,c,d]
                // gives [a,d,c].
                m_array[idxFound] = m_array[m_count];
            }
        }

        public void RemoveFast(IConstArray<T> array)
        {
            if (OnChange != null)
            {
                OnChange(DynamicArrayEventType.RemoveBegin, array);
            }

            for (int idx = array.Count; (idx--) > 0; )
            {
                RemoveFast(array[idx]);
            }
        }

        #endregion

        #region IConstArray<T> Members

        public int Count
        {
            get { return m_count; }
        }

        /// <summary>
        /// The indexer is not checked against Count, so slots beyond it, up to Capacity, can be
        /// read and written.
        /// </summary>
        public T this[int index]
        {
            get
            {
                return m_array[index];
            }
            set
            {
                m_array[index] = value;
            }
        }

        #endregion
    }
}
