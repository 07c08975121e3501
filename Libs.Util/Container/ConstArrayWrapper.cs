/*
 * Adapts an IConstArray of one reference type to another by forwarding Count and converting each
 * fetched element with as.
 */
namespace Libs.Util.Container
{
    public class ConstArrayWrapper<T1, T2> : IConstArray<T1> where T1 : class where T2 : class
    {
        IConstArray<T2> m_array;

        public ConstArrayWrapper(IConstArray<T2> array)
        {
            m_array = array;
        }

        public void SetArray(IConstArray<T2> array)
        {
            m_array = array;
        }

        #region IConstArray<T1> Members

        public int Count
        {
            get { return m_array.Count; }
        }

        public T1 this[int index]
        {
            get
            {
                // An element that is not of type T1 comes back as null.
                return m_array[index] as T1;
            }
        }

        #endregion
    }
}
