/*
 * Moves a 2D value toward a target by at most a fixed step per axis on each Update, so it arrives
 * over several calls instead of jumping. Setting Value changes only the target; setting
 * ActualValue moves both at once. Differences within 0.001 count as equal, and once reached Update
 * snaps the value to the target.
 */
using System;
using win = Microsoft.Xna.Framework;

namespace BeltaRo.Transition
{
    public struct CatchupVector2
    {
        #region Fields
        private win.Vector2 m_val;
        private win.Vector2 m_target;
        private win.Vector2 m_add;
        /// <summary>
        /// Largest step per axis per Update, kept non-negative.
        /// </summary>
        private float m_speed;
        #endregion

        #region Methods
        public CatchupVector2(float speed)
        {
            m_speed = Math.Abs(speed);
            m_val = win.Vector2.Zero;
            m_target = win.Vector2.Zero;
            m_add = win.Vector2.Zero;
        }

        public bool IsCompleted { get { return IsEqual(ref m_val); } }

        public win.Vector2 Value
        {
            get { return m_val; }
            // Only the target changes, and only if it differs by more than 0.001; the getter
            // returns the current value.
            set { if (!IsEqual(ref value)) m_target = value; }
        }

        public win.Vector2 ActualValue
        {
            get { return m_target; }
            set { m_target = value; m_val = value; }
        }

        public void SetSpeed(float speed)
        {
            // Negative input is stored as its absolute value.
            if (m_speed != speed) m_speed = Math.Abs(speed);
        }

        /// <summary>
        /// With speed 2, value (0,0) and target (5,-1), successive calls give (2,-1), (4,-1),
        /// (5,-1), then a snap.
        /// </summary>
        public void Update()
        {
            if (!IsEqual(ref m_val))
            {
                this.CalcTransition();

                if (!IsEqual(m_val.X, m_target.X)) m_val.X += m_add.X;

                if (!IsEqual(m_val.Y, m_target.Y)) m_val.Y += m_add.Y;
            }
            else
            {
                m_val = m_target;
            }
        }

        public bool IsEqual(ref win.Vector2 value)
        {
            float dist;
            win.Vector2.Distance(ref m_target, ref value, out dist);
            return !(dist > 0.001f) && !(dist < -0.001f);
        }

        public bool IsEqual(float value1, float value2)
        {
            float dist = value1 - value2;
            return !(dist > 0.001f) && !(dist < -0.001f);
        }
        #endregion

        #region Impl
        private void CalcTransition()
        {
            win.Vector2 dist;
            win.Vector2.Subtract(ref m_target, ref m_val, out dist);
            this.m_add.X = this.CalcSpeed(dist.X);
            this.m_add.Y = this.CalcSpeed(dist.Y);
        }

        private float CalcSpeed(float value)
        {
            if (value > 0.001f || value < -0.001f)
            {
                // The step is clamped to the remaining distance so the value never overshoots, and
                // takes the sign of the direction.
                bool bLt = Math.Abs(value) >= m_speed;
                float tmp = bLt == true ? m_speed : Math.Abs(value);
                return (value >= 0) ? tmp : -tmp;
            }

            return 0.0f;
        }
        #endregion
    }
}
