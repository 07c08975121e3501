using System;
using System.Linq;

namespace BeltaRo.Container
{
    #region Note
    
    /** 
     * 
	 * the first pointer 'm_pArray' exposes the accual array
	 * 'm_count' is keeping track how many objects are on the m_pArray
	 * if we add a element its index is calculated by 'm_count++' so te index pointer is second m_pArray
	 * if we remove a element like the index 3 which is at index 1
	 *  
	 * FROM
	 *  0   1   2   3   4   5   6   7  <- m_pVirtualIdxToHandle[i]
	 * [0] [1] [2] [3] [4] [5] [6] [7] <- m_pHandleToVirtualIdx[0=<i VirtualIdx aka Index]
	 *  0   1   2   3   4   5   6   7  <- m_pVirtualIdxToHandle      
	 *
	 * TO
	 *  0   1   2   3   4   5   6   7  <- m_pVirtualIdxToHandle[i]
     * [0] [1] [2] [3] [4] [5] [6] [7] <- m_pHandleToVirtualIdx[0=<i VirtualIdx aka Index]
	 *  0   1   2   6   4   5   3   7  <- m_pVirtualIdxToHandle	
	 * 
     * ( i0 removed ) 0 -> 7 | 1 -> 1 | 2 -> 2 | 3 -> 6 | 4 -> 4 | 5 -> 5
     *                         6     |     |     | 
    */
    #endregion

    public class FixedHandleArray<T> where T : class
    {
        public const int INVALID_HANDLE = int.MaxValue;

        #region Fields
        /// <summary>
        /// Indexed by handle, not by dense index. A handle's slot never moves, so Get stays valid
        /// while other items are removed.
        /// </summary>
        private T[] m_pArray;
        private int[] m_pHandleToVirtualIdx;    // get virtual idx from handle
        private int[] m_pVirtualIdxToHandle;    // get handle from virtual idx
        /// <summary>
        /// Live handles sit at dense positions 0..m_count-1 of m_pVirtualIdxToHandle. The rest are
        /// free handles, in the order Add will reuse them.
        /// </summary>
        private int m_count;
        #endregion

        #region Props
        public int Count { get { return m_count; } }
        public int Capacity { get { return m_pArray.Length; } }
        #endregion

        #region Methods
        public FixedHandleArray(int capacity) 
        {
            Init(capacity); 
        }

        public void Clear() 
        {
            // Only the count is reset. Both maps and the stored items are kept, so Add hands out
            // handles again in their current order.
            m_count = 0; 
        }

        public void Copy(FixedHandleArray<T> src)
        {
            // Loops over this instance's capacity, so src must be at least as large or indexing
            // src throws.
            for (int i = 0; i < m_pArray.Length; ++i)
            {
                m_pHandleToVirtualIdx[i] = src.m_pHandleToVirtualIdx[i];
                m_pVirtualIdxToHandle[i] = src.m_pVirtualIdxToHandle[i];
                m_pArray[i] = src.m_pArray[i];
            }

            m_count = src.Count;
        }

        public int Add(T item)
        {
            // Takes the first free handle, stored just past the live ones. Count must be below
            // Capacity or this index throws. The return value is the handle, not the dense index.
            int virtualIdx = m_pVirtualIdxToHandle[m_count];
            m_pArray[virtualIdx] = item;
            m_count++;
            return virtualIdx;
        }

        /// <summary>
        /// Swaps the removed handle with the last live one so live handles stay packed in
        /// 0..Count-1. E.g. with 4 items, Remove(1) moves handle 3 to position 1 and handle 1 to
        /// position 3, so Add returns 1 next. hItem must be live (see IsValidHandle), and its item
        /// stays in m_pArray until that handle is reused.
        /// </summary>
        public void Remove(int hItem)
        {
            --m_count;
            // get the virtual idx
            int hIdx = m_pHandleToVirtualIdx[hItem];     
            
            // get the value from the array
            int value = m_pVirtualIdxToHandle[m_count];

            // this code is used to ensure that FOR loops will run successfully without an additional kind of index( DOES NOT WORK VICE VERSA )
            // move the value in the Idxary to the left
            m_pVirtualIdxToHandle[hIdx] = value;
            // set the free position to the right                
            m_pVirtualIdxToHandle[m_count] = hItem; 

            // update the reference to the handle
            m_pHandleToVirtualIdx[hItem] = m_count;
            // update the reference to the value
            m_pHandleToVirtualIdx[value] = hIdx;            
        }

        public void RemoveAt(int idx)
        { 
            Remove(IndexToHandle(idx)); 
        }

        /// <summary>
        /// Takes a handle. At and Set take a dense index.
        /// </summary>
        public T Get(int hItem) 
        { 
            return m_pArray[hItem]; 
        }

        public T At(int idx) 
        { 
            return m_pArray[m_pVirtualIdxToHandle[idx]]; 
        }
        
        public void Set(int idx, T obj) 
        { 
            m_pArray[m_pVirtualIdxToHandle[idx]] = obj; 
        }
        
        public int IndexToHandle(int idx)
        { 
            return m_pVirtualIdxToHandle[idx]; 
        }

        public int HandleToIndex(int hItem) 
        { 
            return m_pHandleToVirtualIdx[hItem]; 
        }
        
        public bool IsValidHandle(int hItem) 
        { 
            // A handle is live when its dense position falls below Count.
            return hItem >= 0 && hItem < m_pHandleToVirtualIdx.Length && m_pHandleToVirtualIdx[hItem] < m_count; 
        }
        
        public bool IsValidIndex(int index) 
        { 
            return index >= 0 && index < Count; 
        }
        #endregion

        #region Impl
        private void Init(int capacity)
        {
            // A negative capacity gives empty arrays, and the loop below then runs zero times.
            int c = capacity >= 0 ? capacity : 0;
            m_count = 0;
            m_pArray = new T[c];
            m_pVirtualIdxToHandle = new int[c];
            m_pHandleToVirtualIdx = new int[c];

            for (int i = 0; i < capacity; ++i)
            {
                m_pVirtualIdxToHandle[i] = i;
                m_pHandleToVirtualIdx[i] = i;
            }
        }
        #endregion
    }

}
