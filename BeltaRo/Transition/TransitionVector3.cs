namespace BeltaRo.Transition
{
    using Microsoft.Xna.Framework;

    /// <summary>
    /// A special structure used for simple vector transitions.
    /// </summary>
    public struct TransitionVector3
    {
        #region Variables.
        /// <summary>
        /// m_transition is the cached table shared with other transitions of the same type and
        /// length. m_step indexes it until it reaches m_maxSteps.
        /// </summary>
        float[] m_transition;
        Vector3 m_val,
            m_from,
            m_target,
            m_dist;
        int m_step,
            m_maxSteps;
        #endregion

        public TransitionVector3(int maxSteps)
        {
            m_val = Vector3.Zero;
            m_from = Vector3.Zero;
            m_target = Vector3.Zero;
            m_dist = Vector3.Zero;
            // Starts completed, so Update holds the zero target until Value is set.
            m_step = maxSteps;
            m_maxSteps = maxSteps;
            m_transition = BeltaRo.Transition.TransitionHelper.GetLookupTable(maxSteps, TransitionType.Smooth);
        }

        public TransitionVector3(int maxSteps, BeltaRo.Transition.TransitionType type)
        {
            m_val = Vector3.Zero;
            m_from = Vector3.Zero;
            m_target = Vector3.Zero;
            m_dist = Vector3.Zero;
            m_step = maxSteps;
            m_maxSteps = maxSteps;
            m_transition = BeltaRo.Transition.TransitionHelper.GetLookupTable(maxSteps, type);
        }

        /// <summary>
        /// Returns true when the transition is completed.
        /// </summary>
        public bool IsCompleted
        {
            get { return (m_step >= m_maxSteps); }
        }

        /// <summary>
        /// Gets or sets the transition value.
        /// Setting this value will initiate a new transition step.
        /// </summary>
        public Vector3 Value
        {
            get
            {
                return m_val;
            }
            set
            {
                // A value within 0.001 of the current target neither restarts nor retargets the
                // transition.
                if (IsEqual(ref value))
                    return;
                // Starting from the displayed value lets an interrupted transition continue from
                // where it is.
                m_from = m_val;
                m_target = value;
                CalcTransition();
            }
        }

        /// <summary>
        /// Gets or sets the actual target value.
        /// </summary>
        public Vector3 ActualValue
        {
            get
            {
                return m_target;
            }
            set
            {
                m_from = value;
                m_target = value;
                m_val = value;
                // Completed at once, so Update keeps this value without animating.
                m_step = m_maxSteps;
            }
        }

        /// <summary>
        /// Lets you change the amount of steps a transition has to do.
        /// </summary>
        /// <param name="steps">Amount of steps the transition should take.</param>
        public void SetTransitionSteps(int steps)
        {
            if (m_maxSteps == steps)
                return;
            m_maxSteps = steps >= 0 ? steps : 0;
            // This overload always switches to the Smooth curve, whatever type the constructor
            // chose.
            m_transition = BeltaRo.Transition.TransitionHelper.GetLookupTable(steps, TransitionType.Smooth);
            // Restarts at step 0 toward the unchanged target, from the current value.
            CalcTransition();
        }

        /// <summary>
        /// Lets you change the amount of steps a transition has to do.
        /// </summary>
        /// <param name="steps">Amount of steps the transition should take.</param>
        public void SetTransitionSteps(int steps, TransitionType type)
        {
            // An equal step count returns early, so a new curve type with an unchanged count is
            // ignored.
            if (m_maxSteps == steps)
                return;
            m_maxSteps = steps >= 0 ? steps : 0;
            m_transition = BeltaRo.Transition.TransitionHelper.GetLookupTable(steps, type);
            CalcTransition();
        }

        /// <summary>
        /// Updates the transition step.
        /// </summary>
        public void Update()
        {
            if (m_step < m_maxSteps)
            {
                // The current step's entry is used before incrementing. After the last entry, the
                // next Update sets the target exactly.
                Vector3.Multiply(ref m_dist, m_transition[m_step], out m_val);
                Vector3.Add(ref m_from, ref m_val, out m_val);
                ++m_step;
            }
            else
            {
                m_val = m_target;
            }
        }

        /// <summary>
        /// Checks if the value is the same as the target value.
        /// </summary>
        /// <param name="value">The value that needs to be compared.</param>
        /// <returns>Returns true if the values are the same.</returns>
        public bool IsEqual(ref Vector3 value)
        {
            float diff;
            // compare the distance
            Vector3.Distance(ref m_target, ref value, out diff);
            // A distance up to 0.001, inclusive, counts as equal.
            if (diff > 0.001f || diff < -0.001f)
                return false;

            return true;
        }

        /// <summary>
        /// Recalculates the transition distance.
        /// </summary>
        private void CalcTransition()
        {
            // get the distance between the value we want and the value we have now.
            // this is the maximum distance the transition can take us.
            // since the transition itself is a percentage, we can use it to draw
            // back the actual transition distance.
            m_from = m_val;
            Vector3.Subtract(ref m_target, ref m_val, out m_dist);
            // reset the transition step
            m_step = 0;
        }
    }
}
