using System;

namespace BeltaRo.Transition
{
    /// <summary>
    /// Provides catch up transition.
    /// Value will catch up its target with constant speed.
    /// </summary>
    public struct CatchupValue
    {
        /// <summary>
        /// Being a struct, copies step independently, so Update has to be called on the stored
        /// field, not on a copy.
        /// </summary>
        private float m_val;
        private float m_target;
        private float m_add;
        private float m_speed;
        /// <summary>
        /// Creates a catch up transition.
        /// </summary>
        /// <param name="speed">speed</param>
        public CatchupValue(float speed)
        {
            // Negative speeds count as their magnitude. With speed 0 the value never moves toward
            // a differing target, and IsCompleted stays false until ActualValue is assigned.
            m_speed = (float)Math.Abs(speed);
            m_val = 0;
            m_target = 0;
            m_add = 0;
        }

        /// <summary>
        /// Completion flag.
        /// </summary>
        public bool IsCompleted
        {
            get { return IsEqual(m_val); }
        }

        /// <summary>
        /// Target value.
        /// </summary>
        public float Value
        {
            // Value reads the moving value, but assigning it sets only the target. ActualValue
            // reads the target, and assigning it jumps both.
            get { return m_val; }

            set
            {
                // A new target within 0.001 of the current target is ignored.
                if (IsEqual(value) == false)
                {
                    m_target = value;
                }
            }
        }
        /// <summary>
        /// Actual value.
        /// </summary>
        public float ActualValue
        {
            get { return m_target; }
            set
            {
                m_target = value;
                m_val = value;
            }
        }
        /// <summary>
        /// Set transition speed.
        /// </summary>
        /// <param name="speed">speed</param>
        public void SetSpeed(float speed)
        {
            if (m_speed != speed)
            {
                m_speed = (float)Math.Abs(speed);
            }
        }
        /// <summary>
        /// Updates actual value according to transition type and speed.
        /// </summary>
        public void Update()
        {
            // Moves at most m_speed per call and never overshoots: val 0, target 1 and speed 0.3
            // give 0.3, 0.6, 0.9, 1.0. Within 0.001 it snaps exactly to the target.
            if (IsEqual(m_val) == false)
            {
                CalcTransition();
                if (IsEqual(m_val, m_target) == false)
                {
                    m_val += m_add;
                }
            }
            else
            {
                m_val = m_target;
            }
        }
        /// <summary>
        /// Approximately equality.
        /// </summary>
        /// <param name="value">value</param>
        /// <returns>true if equals, false else</returns>
        public bool IsEqual(float value)
        {
            float diff = (float)(value - m_target);

            // A difference of exactly ±0.001 still counts as equal.
            if (diff > 0.001f || diff < -0.001f) return false;
            else return true;
        }

        /// <summary>
        /// Approximately equality.
        /// </summary>
        /// <param name="value1">value1</param>
        /// <param name="value2">value2</param>
        /// <returns>true if equals, false else</returns>
        public bool IsEqual(float value1, float value2)
        {
            float diff = (float)(value1 - value2);

            if (diff > 0.001f || diff < -0.001f) return false;
            else return true;
        }

        private void CalcTransition()
        {
            float dist = (float)(m_target - m_val);
            m_add = CalcSpeed(dist);
        }
        /// <summary>
        /// Calculates transition speed.
        /// </summary>
        /// <param name="value">target value</param>
        /// <returns>transition speed</returns>
        private float CalcSpeed(float value)
        {
            if (value > 0.001f || value < -0.001f)
            {
                float speed = (Math.Abs(value) >= m_speed) ? m_speed : (float)Math.Abs(value);
                if (value >= 0)
                {
                    return speed;
                }
                else
                {
                    return -speed;
                }
            }

            return 0;
        }
    }
}
