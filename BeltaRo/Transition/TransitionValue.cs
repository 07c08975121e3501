using System;
using System.Collections.Generic;
using System.Linq;

namespace BeltaRo.Transition
{
    /// <summary>
    /// Performs value transitions given a step count. Percent transition can then be
    /// queried for each time step.
    /// 
    /// Self updates on value set and manual update.
    /// </summary>
    public struct TransitionValue
    {
        /// <value>Transition table.</value>
        private float[] m_transition;
        /// <value>Actual value.</value>
        private float m_val;
        /// <value>From value.</value>
        private float m_from;
        /// <value>Target value we want.</value>
        private float m_target;
        /// <value>Distance.</value>
        private float m_dist;
        /// <value>Current step position.</value>
        private int m_step;
        /// <value>Max steps, equal to script time.</value>
        private int m_maxSteps;

        /// <summary>
        /// Constructs object with initial values.
        /// </summary>
        /// <param name="maxSteps">Maximum steps.</param>
        public TransitionValue(int maxSteps)
        {
            m_val = 0.0f;
            m_from = 0.0f;
            m_target = 0.0f;
            m_dist = 0.0f;

            // The step starts at maxSteps, so a new transition is already complete. Update only
            // holds the target until Value is set.
            m_step = maxSteps;
            m_maxSteps = maxSteps;

            // The table comes from a cache shared by every transition with the same type and step
            // count. It is allocated with maxSteps entries, so the count must not be negative.
            m_transition = TransitionHelper.GetLookupTable(maxSteps, TransitionType.Smooth);
        }

        public TransitionValue(int maxSteps, TransitionType type)
        {
            m_val = 0.0f;
            m_from = 0.0f;
            m_target = 0.0f;
            m_dist = 0.0f;

            m_step = maxSteps;
            m_maxSteps = maxSteps;

            m_transition = TransitionHelper.GetLookupTable(maxSteps, type);
        }

        /// <summary>
        /// Returns whether the transition has completed or not.
        /// </summary>
        public bool IsCompleted
        {
            get
            {
                // Completed once every table entry has been used. The value itself snaps to the
                // target only on the next Update.
                return m_step >= m_maxSteps;
            }
        }

        /// <summary>
        /// Gets or sets value; setting this value will cause a transition from last known
        /// value to set value.
        /// </summary>
        public float Value
        {
            get
            {
                return m_val;
            }
            set
            {
                // This compares against the target, not the displayed value. Setting the current
                // target again mid-transition is ignored and does not restart it.
                if(!IsEqual(value))
                {
                    // A new transition starts from wherever the value currently is, so
                    // interrupting one does not jump.
                    m_from = m_val;
                    m_target = value;
                    CalcTransition();
                }
            }
        }

        /// <summary>
        /// Gets or sets actual value; target value. 
        /// 
        /// Setting this value will behave like instaedly setting <see cref="Value"/> property 
        /// and completing the transition.
        /// </summary>
        public float ActualValue
        {
            get
            {
                // Returns the target, which differs from Value while a transition runs.
                return m_target;
            }
            set
            {
                m_from = value;
                m_target = value;
                m_val = value;
                // Marked completed so that Update keeps this value without animating.
                m_step = m_maxSteps;
            }
        }

        public void SetTransitionSteps(int steps)
        {
            if (m_maxSteps != steps)
            {
                // A negative count becomes 0, which gives an empty table and a transition that is
                // completed at once.
                m_maxSteps = steps >= 0 ? steps : 0;
                // This overload always switches to the Smooth curve, whatever type the constructor
                // chose.
                m_transition = TransitionHelper.GetLookupTable(m_maxSteps, TransitionType.Smooth);
                // Restarts from the current value toward the unchanged target at step 0.
                CalcTransition();
            }
        }

        public void SetTransitionSteps(int steps, TransitionType type)
        {
            // An equal step count returns without touching anything. A different curve type passed
            // with the same count is therefore not applied.
            if (m_maxSteps != steps)
            {
                m_maxSteps = steps >= 0 ? steps : 0;
                m_transition = TransitionHelper.GetLookupTable(m_maxSteps, type);
                CalcTransition();
            }
        }

        /// <summary>
        /// Advances transition; if transition has steps remaining, then updates internal counters and perhaps recalculates transition. However,
        /// if the transition is completed, then this function will do nothing.
        /// </summary>
        public void Update()
        {
            if (m_step < m_maxSteps)
            {
                // The entry for the current step is used before advancing. With a 4-step Linear
                // table, the first four Updates give 0, 25, 50 and 75 percent of the distance. The
                // fifth falls into the else branch and sets the target exactly.
                m_val = m_from + (m_dist * m_transition[m_step]);
                m_step++;
            }
            else
            {
                m_val = m_target;
            }
        }

        /// <summary>
        /// Returns whether actual value matches the given value or not.
        /// </summary>
        /// <param name="value">Value to check.</param>
        /// <returns>True if value is matching (with relatively low threshold).</returns>
        public bool IsEqual(float value)
        {
            float absValue = m_target - value;

            // A difference within 0.001 either side, inclusive, counts as equal.
            return !(absValue > 0.001f || absValue < -0.001f);
        }

        #region Private utilities
        /// <summary>
        /// Calculates full transition; must be updated when one of these members get updated:
        /// - m_from
        /// - m_target
        /// </summary>
        private void CalcTransition()
        {
            // This repeats the setter's assignment because SetTransitionSteps also calls this and
            // does not set m_from itself.
            m_from = m_val;
            // The distance is fixed here, so Update only scales it by table entries.
            m_dist = m_target - m_val;
            m_step = 0;
        }
        #endregion
    }

    /// <summary>
    /// Takes care of linear-transition value (for example image width) transitions.
    /// 
    /// Helper class for calculating transitions. Uses cosinus curve.
    /// </summary>
    /// <remarks>
    /// As the calculation uses lookup-tables, one shouldn't consume many
    /// resources from that point of view, but do still be carefull to not
    /// allow insane ammounts of different transitions to ever be constructed.
    /// </remarks>
    internal class TransitionHelper
    {
        #region Private members
        /// <value>Various number of lookup tables (mapped by <c>length</c> of table). This map caches linear tables.</value>
        private static Dictionary<int, float[]> m_lookupLinearBasedTables = new Dictionary<int, float[]>();
        /// <value>Various number of lookup tables (mapped by <c>length</c> of table). This map caches cos based tables.</value>
        private static Dictionary<int, float[]> m_lookupCosBasedTables = new Dictionary<int, float[]>();
        /// <value>Various number of lookup tables (mapped by <c>length</c> of table). This map caches tailor cos based tables.</value>
        private static Dictionary<int, float[]> m_lookupSquareBasedTables = new Dictionary<int, float[]>();
        /// <value>Various number of lookup tables (mapped by <c>length</c> of table). This map caches ease in tables.</value>
        private static Dictionary<int, float[]> m_lookupEaseInTables = new Dictionary<int, float[]>();
        /// <value>Various number of lookup tables (mapped by <c>length</c> of table). This map caches ease out tables.</value>
        private static Dictionary<int, float[]> m_lookupEaseOutTables = new Dictionary<int, float[]>();
        #endregion

        #region Functions
        /// <summary>
        /// Tables are cached per type and length in static dictionaries and returned by reference.
        /// Every transition with the same type and length shares one array, so callers must not
        /// write to it.
        /// </summary>
        public static float[] GetLookupTable(int length, TransitionType type)
        {
            switch (type)
            {
                case TransitionType.Linear:
                    return GetLinearLookupTable(length);
                case TransitionType.Square:
                    return GetTailorSquareBasedLookupTable(length);
                case TransitionType.easeIn:
                    return GetEaseInLookupTable(length);
                case TransitionType.easeOut:
                    return GetEaseOutLookupTable(length);
                case TransitionType.Smooth:
                default:
                    return GetCosBasedLookupTable(length);
            }
        }

        /// <summary>
        /// Constructs transition based on linear track.
        /// </summary>
        /// <param name="length">Length of table.</param>
        /// <returns>Constructed transition table.</returns>
        public static float[] GetLinearLookupTable(int length)
        {
            // First check if we have already constructed the table and its variants...
            if (m_lookupLinearBasedTables.ContainsKey(length))
            {
                return m_lookupLinearBasedTables[length];
            }

            // We haven't; construct it
            float[] val = new float[length];
            float normalized = 0.0f;
            // Entry a is about a/length, built by repeated addition. Length 4 gives 0, 0.25, 0.5
            // and 0.75, so the last entry stays below 1. Length 0 gives an empty table, and the
            // loop never uses the infinite step.
            float stepWidth = (1.0f / (float)(length - 0.0f));

            for (int a = 0; a < length; ++a)
            {
                val[a] = normalized;

                // Advance within normalized bounds
                normalized += stepWidth;
            }

            // ... cache it
            m_lookupLinearBasedTables[length] = val;

            return val;
        }


        /// <summary>
        /// Constructs transition that starts slow and accelerates (quadratic track).
        /// </summary>
        /// <param name="length">Length of table.</param>
        /// <returns>Constructed transition table.</returns>
        public static float[] GetEaseInLookupTable(int length)
        {
            // First check if we have already constructed the table and its variants...
            if (m_lookupEaseInTables.ContainsKey(length))
            {
                return m_lookupEaseInTables[length];
            }

            // We haven't; construct it
            float[] val = new float[length];
            for (int a = 0; a < length; ++a)
            {
                // Length 4 gives 0, 0.0625, 0.25 and 0.5625.
                float normalized = a / (float)length;
                val[a] = normalized * normalized;
            }

            // ... cache it
            m_lookupEaseInTables[length] = val;

            return val;
        }

        /// <summary>
        /// Constructs transition that starts fast and decelerates (quadratic track).
        /// </summary>
        /// <param name="length">Length of table.</param>
        /// <returns>Constructed transition table.</returns>
        public static float[] GetEaseOutLookupTable(int length)
        {
            // First check if we have already constructed the table and its variants...
            if (m_lookupEaseOutTables.ContainsKey(length))
            {
                return m_lookupEaseOutTables[length];
            }

            // We haven't; construct it
            float[] val = new float[length];
            for (int a = 0; a < length; ++a)
            {
                // Length 4 gives 0, 0.4375, 0.75 and 0.9375.
                float normalized = 1.0f - a / (float)length;
                val[a] = 1.0f - normalized * normalized;
            }

            // ... cache it
            m_lookupEaseOutTables[length] = val;

            return val;
        }

        /// <summary>
        /// Constructs transition based on cos track.
        /// </summary>
        /// <param name="length">Length of table.</param>
        /// <returns>Constructed transition table.</returns>
        public static float[] GetCosBasedLookupTable(int length)
        {
            // First check if we have already constructed the table and its variants...
            if (m_lookupCosBasedTables.ContainsKey(length))
            {
                return m_lookupCosBasedTables[length];
            }

            // We haven't; construct it
            float[] val = new float[length];
            float normalized = 0.0f;
            float stepWidth = (float)Math.PI / (float)(length - 0.0f);

            for (int a = 0; a < length; ++a)
            {
                // The value is (1 - cos(a*pi/length))/2. Length 4 gives 0, 0.146, 0.5 and 0.854.
                val[a] = (float)((-Math.Cos(normalized) + 1) / 2f);

                // Advance within normalized bounds
                normalized += stepWidth;
            }

            // ... cache it
            m_lookupCosBasedTables[length] = val;

            return val;
        }

        /// <summary>
        /// Constructs transition based on tailored cos track blended towards a linear track.
        /// </summary>
        /// <param name="length">Length of table.</param>
        /// <returns>Constructed transition table.</returns>
        public static float[] GetTailorSquareBasedLookupTable(int length)
        {
            // First check if we have already constructed the table and its variants...
            if (m_lookupSquareBasedTables.ContainsKey(length))
            {
                return m_lookupSquareBasedTables[length];
            }

            // We haven't; construct it
            float[] val = new float[length];
            
            // Across the whole table the angle advances by a quarter turn, beginning at start.
            float stepWidth = (float)((Math.PI / 2.0) / (float)(length));

            float start = 1.3439035f;
            
            float normalized = start;

            for (int a = 0; a < length; ++a)
            {
                float calced = TailorEstimate(normalized, 4);
                
                // The shaped term's weight falls linearly from 1 at the first entry toward 0,
                // while the linear term a/length takes over. Later entries therefore approach the
                // linear track.
                val[a] = ((-calced + 1) / 2f) * (1.0f - (a / (float)(length - 0.0f))) + (1.0f * (a / (float)(length - 0.0f)));
                
                // Advance within normalized bounds
                normalized += stepWidth;
            }

            // ... cache it
            m_lookupSquareBasedTables[length] = val;

            return val;
        }

        /// <summary>
        /// Estimates cos...
        /// </summary>
        static private float TailorEstimate(double angle, double order)
        {
            // After dividing by pi, each term is the sine of an odd multiple of twice the input
            // angle. With order 4 the loop sums harmonics 1, 3, 5 and 7 of the square-wave Fourier
            // series, scaled by 4/pi.
            angle /= Math.PI;
            double tmp = 0;

            for (int a = 1; a <= order; ++a)
            {
                double block = Math.Sin((2 * a - 1) * 2 * Math.PI * angle) / (2 * a - 1);
                tmp = tmp + block;
            }

            tmp *= (4 / Math.PI);

            return (float)tmp;
        }
        #endregion
    }
}
