/*
 * Moves a four-component value toward a target by at most a fixed speed per component on each
 * Update call, then snaps to the target once it is within 0.001. The Value setter changes the
 * target, while its getter returns the current value. The ActualValue setter jumps both to the
 * given value, while its getter returns the target. Being a struct, it must be updated where it is
 * stored, because Update on a copy leaves the original unchanged.
 */
using System;
using Microsoft.Xna.Framework;

namespace BeltaRo.Transition
{
    /// <summary>
    /// Vector4型版 目標値に向けて一定スピードで近づいていくキャッチアップトランジション
    /// </summary>
    public struct CatchupVector4
    {
        private Vector4 m_val;
        private Vector4 m_target;
        private Vector4 m_add;
        private float m_speed;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="speed"></param>
        public CatchupVector4(float speed)
        {
            // Negative speeds are stored as their magnitude, and a speed of 0 leaves the value
            // where it is.
            m_speed = Math.Abs(speed);
            m_val = Vector4.Zero;
            m_target = Vector4.Zero;
            m_add = Vector4.Zero;
        }

        /// <summary>
        ///  遷移が終了したかの判定
        /// </summary>
        public bool IsCompleted
        {
            get
            {
                return IsEqual(ref m_val);
            }
        }

        /// <summary>
        /// 目標値
        /// </summary>
        public Vector4 Value
        {
            set
            {
                // A new target within 0.001 of the current target is ignored.
                if (IsEqual(ref value) == false)
                {
                    m_target = value;
                }
            }
            get
            {
                return m_val;
            }
        }

        /// <summary>
        /// 現実値
        /// </summary>
        public Vector4 ActualValue
        {
            set
            {
                m_target = value;
                m_val = value;
            }
            get
            {
                return m_target;
            }
        }

        /// <summary>
        /// スピードの設定
        /// </summary>
        /// <param name="speed"></param>
        public void SetSpeed(float speed)
        {
            if (m_speed != speed)
            {
                m_speed = Math.Abs(speed);
            }
        }

        /// <summary>
        /// 更新
        /// </summary>
        public void Update()
        {
            // The step is recomputed on each call from the remaining gap, so a changed target
            // takes effect on the next Update.
            if (IsEqual(ref m_val) == false)
            {
                CalcTransition();

                // Components already within 0.001 of their target are left alone.
                if (IsEqual(m_val.X, m_target.X) == false) m_val.X += m_add.X;
                if (IsEqual(m_val.Y, m_target.Y) == false) m_val.Y += m_add.Y;
                if (IsEqual(m_val.Z, m_target.Z) == false) m_val.Z += m_add.Z;
                if (IsEqual(m_val.W, m_target.W) == false) m_val.W += m_add.W;
            }
            else
            {
                // Closes the last gap of at most 0.001 so the stored value matches the target
                // exactly.
                m_val = m_target;
            }
        }

        public bool IsEqual(ref Vector4 value)
        {
            float distance;
            // Compares the whole vector against the target by Euclidean distance.
            Vector4.Distance(ref m_target, ref value, out distance);
            return (distance <= 0.001f &&
                    distance >= -0.001f);
        }

        public bool IsEqual(float value1, float value2)
        {
            float d = value1 - value2;
            return (d <= 0.001f && d >= -0.001f);
        }

        /// <summary>
        /// 遷移の計算
        /// </summary>
        private void CalcTransition()
        {
            Vector4 val;

            Vector4.Subtract(ref m_target, ref m_val, out val);
            m_add.X = CalcSpeed(val.X);
            m_add.Y = CalcSpeed(val.Y);
            m_add.Z = CalcSpeed(val.Z);
            m_add.W = CalcSpeed(val.W);
        }

        /// <summary>
        /// スピード設定を取得
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private float CalcSpeed(float value)
        {
            if (value <= 0.001f &&
                value >= -0.001f) return 0.0f;

            // Clamps the step to the speed and keeps the sign of the gap. With speed 0.25, a gap
            // of -1 gives -0.25 and a gap of 0.1 gives 0.1, so the last step lands exactly on the
            // target.
            float ret = Math.Abs(value) >= m_speed ? m_speed : Math.Abs(value);
            if (value < 0.0f) ret = -ret;

            return ret;
        }
    } 
}
