/*
 * Eases a Vector4 from its current value toward a target over a fixed number of Update calls,
 * weighting the distance by a per-step factor from a TransitionHelper lookup table. Setting Value
 * records the start and the target, and CalcTransition stores their difference and resets the
 * step. Each Update then sets the value to start + difference × table[step] until the steps run
 * out, when it snaps to the target. Being a struct, a copy carries its own step and vectors, so
 * Update must run on the stored instance.
 */
using Microsoft.Xna.Framework;

namespace BeltaRo.Transition
{
    public struct TransitionVector4
    {
        #region data

        float[] m_transition;

        Vector4 m_val;
        Vector4 m_from;
        Vector4 m_target;
        Vector4 m_dist;

        int m_step;
        int m_maxSteps;
        #endregion

        // constructor
        public TransitionVector4(int maxSteps)
        {
            m_val = Vector4.Zero;
            m_from = Vector4.Zero;
            m_target = Vector4.Zero;
            m_dist = Vector4.Zero;

            // Starting at maxSteps leaves the transition completed, so Update holds the zero
            // target until Value is set.
            m_step = maxSteps;
            m_maxSteps = maxSteps;
            m_transition = TransitionHelper.GetLookupTable(maxSteps, TransitionType.Smooth);
        }

        public TransitionVector4(int maxSteps, TransitionType type)
        {
            m_val = Vector4.Zero;
            m_from = Vector4.Zero;
            m_target = Vector4.Zero;
            m_dist = Vector4.Zero;

            m_step = maxSteps;
            m_maxSteps = maxSteps;
            m_transition = TransitionHelper.GetLookupTable(maxSteps, type);
        }

        #region accessors

        public bool IsCompleted
        {
            get { return m_step >= m_maxSteps; }
        }

        public Vector4 Value 
        { 
            set 
            {
                // A value within 0.001 of the current target changes nothing, so setting the same
                // target every frame does not restart the easing.
                if (!IsEqual(ref value))
                {
                    m_from = m_val;
                    m_target = value;
                    CalcTransition();
                }
            }
            get { return m_val; }
        }

        /// <summary>
        /// Setting jumps straight to the value with no easing; the getter returns the target, not
        /// the value shown mid-transition.
        /// </summary>
        public Vector4 ActualValue 
        {
            set 
            { 
                m_from = value; 
                m_target = value;
                m_val = value;
                m_step = m_maxSteps;
            }
            get { return m_target; }
        }

        public void SetTransitionSteps(int steps)
        {
            if (m_maxSteps != steps)
            {
                m_maxSteps = (steps >= 0) ? steps : 0;
                m_transition = TransitionHelper.GetLookupTable(steps, TransitionType.Smooth);
                // Restarts from the value shown now toward the unchanged target, using the new
                // table.
                m_from = m_val;
                CalcTransition();
            }
        }

        public void SetTransitionSteps(int steps, TransitionType type)
        {
            if (m_maxSteps != steps)
            {
                m_maxSteps = (steps >= 0) ? steps : 0;
                m_transition = TransitionHelper.GetLookupTable(steps, type);
                m_from = m_val;
                CalcTransition();
            }
        }
        #endregion

        #region methods

        public void Update()
        {
            if (m_step < m_maxSteps)
            {
                // Example: from (0,0,0,0) toward (10,0,0,0), a table entry of 0.5 gives (5,0,0,0).
                Vector4.Multiply(ref m_dist, m_transition[m_step], out m_val);
                Vector4.Add(ref m_from, ref m_val, out m_val);
                ++m_step;
            }
            else
                m_val = m_target;
        }

        public bool IsEqual(ref Vector4 value)
        {
            float fDist;
            Vector4.Distance(ref m_target, ref value, out fDist);
            if (fDist > 0.001f)
                return false;
            return !(fDist < -0.001f);
        }

        private void CalcTransition()
        {
            Vector4.Subtract(ref m_target, ref m_val, out m_dist);
            m_step = 0;
        }

        #endregion
    }
}
