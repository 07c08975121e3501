/*
 * Presents an IDynamicArray of one reference type as an IDynamicArray of another. It forwards
 * every call to the wrapped array and converts items with as, so items that are not of the target
 * type come through as null. The wrapped array must be set, by the constructor or by Wrap, before
 * any member is used. Array arguments are passed through a single reused ConstArrayWrapper rather
 * than being copied.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Libs.Util.Container
{
    public class DynamicArrayWrapper<TTO,TFROM>: IDynamicArray<TTO> 
        where TTO : class
        where TFROM : class 
    {
        IDynamicArray<TFROM> m_array;

        /// <summary>
        /// Shared by the three array-taking methods: it is pointed at the caller's array and handed
        /// to the wrapped array, so that array's listeners receive this adapter as the event
        /// object.
        /// </summary>
        ConstArrayWrapper<TFROM, TTO> m_arrayParamWrapper = new ConstArrayWrapper<TFROM, TTO>(null);

        public DynamicArrayWrapper()
        {
            m_array = null;
        }

        public DynamicArrayWrapper(IDynamicArray<TFROM> array)
        {
            m_array = array;
        }

        public void Wrap(IDynamicArray<TFROM> array)
        {
            m_array = array;
        }

        #region IConstArray<TTO> Members

        public int Count
        {
            get { return m_array.Count; }
        }

        #endregion

        #region IDynamicArray<TTO> Members

        public int Capacity
        {
            get { return m_array.Capacity; }
        }

        public void AddEventListener(DynamicArrayOnChangeBegin onChange)
        {
            m_array.AddEventListener(onChange);
        }

        public void RemoveEventListener(DynamicArrayOnChangeBegin onChange)
        {
            m_array.RemoveEventListener(onChange);
        }

        public TTO this[int index]
        {
            set
            {
                // A value that cannot be converted to TFROM is stored as null.
                m_array[index] = value as TFROM; ;
            }
            get
            {
                return m_array[index] as TTO;
            }
        }

        public void Clear()
        {
            m_array.Clear();
        }

        public void Add(TTO t)
        {
            m_array.Add(t as TFROM);
        }

        public void Add(IConstArray<TTO> array)
        {
            m_arrayParamWrapper.SetArray(array);
            // The adapter keeps referencing the caller's array after this returns, until the next
            // array-taking call replaces it.
            m_array.Add(m_arrayParamWrapper);
        }

        public bool Contains(TTO obj)
        {
            return m_array.Contains(obj as TFROM);
        }

        public void Remove(TTO obj)
        {
            m_array.Remove(obj as TFROM);
        }

        public void Remove(IConstArray<TTO> array)
        {
            m_arrayParamWrapper.SetArray(array);
            m_array.Remove(m_arrayParamWrapper);
        }

        public void RemoveFast(TTO obj)
        {
            m_array.RemoveFast(obj as TFROM);
        }

        public void RemoveFast(IConstArray<TTO> array)
        {
            m_arrayParamWrapper.SetArray(array);
            m_array.RemoveFast(m_arrayParamWrapper);
        }

        #endregion
    }
}
