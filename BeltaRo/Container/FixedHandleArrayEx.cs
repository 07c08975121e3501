using System;

namespace BeltaRo.Container
{
    #region Note
    /** 
     * Handle layout 32bit [unused 8bit | generation counter 8bit | index 24bit]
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
     *  0   1   2   3   4   5   6   7  <- m_pVirtualIdxToHandle
     * 
     * ( using RemoveFastAt is faster, e.g. ( i0 fast removed ) 0 -> 7 | 1 -> 1 | 2 -> 2 | 3 -> 6 | 4 -> 4 | 5 -> 5 )       
     */
    #endregion

    public class FixedHandleArrayEx<T> where T : class
    {
        /// <summary>
        /// Its low 24 bits are 0xFFFFFF, so IsValidHandle rejects it for any capacity up to
        /// 16,777,215.
        /// </summary>
        public const int INVALID_HANDLE = int.MaxValue;

        #region Fields
        /// <summary>
        /// A handle holds the slot index in its low 24 bits and a generation in the top 8 bits.
        /// Positions 0..Count-1 of m_pVirtualIdxToHandle hold the live handles in order. Positions
        /// from Count up hold free handles, each already carrying its next generation.
        /// </summary>
        private T[] m_pArray;
        private int[] m_pHandleToVirtualIdx;
        private int[] m_pVirtualIdxToHandle;
        private int m_count;
        #endregion

        #region Props
        public int Count { get { return m_count; } }
        public int Capacity { get { return m_pArray.Length; } }
        #endregion

        #region Methods
        public FixedHandleArrayEx(int capacity) 
        { 
            Init(capacity); 
        }

        public void Clear() 
        { 
            // Only the count is reset. Items and handle order stay, so the next Add reuses the
            // handle parked at position 0.
            m_count = 0; 
        }

        public void Copy(FixedHandleArrayEx<T> src) 
        { 
            // The source is indexed by this capacity, so it must be at least as large.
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
            // Hands out the free handle parked at position Count, keeping the generation it
            // already has.
            int virtualIdx = m_pVirtualIdxToHandle[m_count];
            int index = virtualIdx & 0x00FFffFF;
            m_pArray[index] = item;
            m_count++;
            return virtualIdx;
        }

        // note plase use RemoveFast if possible due more overhead??

        public void Remove(int hItem)
        {            
            // Generation 255 sits in the sign bit, so the arithmetic shift gives -1 and the new
            // generation wraps to 0. E.g. removing 0x01000003 parks 0x02000003.
            int generation = (hItem >> 24) + 1;
            generation = generation > 255 ? 0 : generation;
            --m_count;
            int hIdx = hItem & 0x00FFffFF;

            m_pArray[hIdx] = default(T);        

            int idx = m_pHandleToVirtualIdx[hIdx];

            // move values in the virtual index array to the left to match the removed idx    
            for (int i = idx; i < m_count; ++i)
            {
                // Shifting keeps the order of the remaining items, at a cost linear in Count.
                int value = m_pVirtualIdxToHandle[i + 1];
                m_pVirtualIdxToHandle[i] = value;
                m_pHandleToVirtualIdx[value & 0x00FFffFF] = i;
            }

            // The removed slot is parked just past the live range with the bumped generation, so
            // the old handle no longer matches in IsValidHandle.
            m_pVirtualIdxToHandle[m_count] = hIdx | (generation << 24);
            m_pHandleToVirtualIdx[hIdx] = m_count;
        }

        public void RemoveFast(int hItem)
        {        
            int generation = (hItem >> 24) + 1;
            generation = generation > 255 ? 0 : generation;      
            int hIdx = hItem & 0x00FFffFF;        

            m_pArray[hIdx] = default(T);        
            --m_count;
            int idx = m_pHandleToVirtualIdx[hIdx];

            // move values in the virtual index array to the left to match the removed idx    
            int value = m_pVirtualIdxToHandle[m_count];    
            int hValue = value & 0x00FFffFF;
            
            // The last live handle fills the hole, so order is lost but the cost is constant. E.g.
            // removing position 0 of 0..7 moves handle 7 to position 0.
            m_pVirtualIdxToHandle[idx] = value;
            m_pVirtualIdxToHandle[m_count] = hIdx | (generation << 24);
            m_pHandleToVirtualIdx[hIdx] = m_count;
            m_pHandleToVirtualIdx[hValue] = idx;
        }

        public void RemoveAt(int idx)
        { 
            Remove(IndexToHandle(idx));
        }

        public void RemoveFastAt(int idx)
        { 
            RemoveFast(IndexToHandle(idx));
        }

        public T Get(int hItem) 
        {
            int hIdx = hItem & 0x00FFffFF;
            return m_pArray[hIdx]; 
        }

        /// <summary>
        /// idx is a position in 0..Count-1, unlike Get, which takes a handle.
        /// </summary>
        public T At(int idx) 
        {
            int hIdx = m_pVirtualIdxToHandle[idx] & 0x00FFffFF;
            return m_pArray[hIdx]; 
        }

        public void Set(int idx, T obj) 
        {
            int hIdx = m_pVirtualIdxToHandle[idx] & 0x00FFffFF;
            m_pArray[hIdx] = obj; 
        }

        public int IndexToHandle(int idx) 
        {
            return m_pVirtualIdxToHandle[idx]; 
        }

        public int HandleToIndex(int hItem) 
        { 
            int hIdx = hItem & 0x00FFffFF;
            return m_pHandleToVirtualIdx[hIdx]; 
        }

        public bool IsValidHandle(int hItem) 
        { 
            int hIdx = hItem & 0x00FFffFF;
            // The stored handle must match including the generation, so a handle from before a
            // Remove is rejected even after its slot is reused.
            return hIdx >= 0 && hIdx < m_pHandleToVirtualIdx.Length && m_pHandleToVirtualIdx[hIdx] < m_count && m_pVirtualIdxToHandle[m_pHandleToVirtualIdx[hIdx]] == hItem;
        }

        public bool IsValidIndex(int index) 
        { 
            return index >= 0 && index < Count; 
        }
        #endregion

        #region Impl
        private void Init(int capacity)
        {
            int c = capacity >= 0 ? capacity : 0;
            m_count = 0;
            m_pArray = new T[c];
            m_pVirtualIdxToHandle = new int[c];
            m_pHandleToVirtualIdx = new int[c];

            // At first every handle equals its index, with generation 0.
            for (int i = 0; i < capacity; ++i)
            {
                m_pVirtualIdxToHandle[i] = i;
                m_pHandleToVirtualIdx[i] = i;
            }
        }

        private void DEBUG_SanityCheck()
        {
            int val;

            for(int i = 0; i < m_pVirtualIdxToHandle.Length; ++i)
            {
                val = m_pVirtualIdxToHandle[i];
            }           
        }
        #endregion

    }

}
