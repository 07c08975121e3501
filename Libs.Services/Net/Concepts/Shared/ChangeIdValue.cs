/*
 * A change counter whose visible Value is the stored field plus one, so a default struct reads 1,
 * and Change never produces a Value of 0.
 */
using Libs.Services.Net.Exception;

namespace Libs.Services.Net.Concepts.Shared
{
    public struct ChangeIdValue
    {
        private int m_value;

        public int Value
        {
            get { return m_value + 1; }
        }

        public void Change()
        {
            ++m_value;
            // Example: a stored -2 steps to -1, whose Value would be 0, so it steps once more to 0
            // and Value becomes 1.
            if (m_value + 1 == 0)
            {
                ++m_value;
            }
        }

        public void SYS_SetId(int value)
        {
            // A nonzero value makes Value equal to it; setting 0 stores 0, so Value reads 1.
            if (value != 0)
            {
                m_value = value - 1;
            }
            else
            {
                m_value = value;
            }
        }

        public static implicit operator int(ChangeIdValue obj)
        {
            return obj.Value;
        }
    }
}
