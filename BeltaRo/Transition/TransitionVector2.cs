using Microsoft.Xna.Framework;

namespace BeltaRo.Transition
{
	/// <summary>
	/// Structure to manage calculation of a transition an a step-to-step basis.
	/// </summary>
	public struct TransitionVector2
	{
		/// <summary>
		/// Collection of weights for every step of a transition.
		/// </summary>
		private float[] m_transition;

		/// <summary>
		/// Value at a given step of a transition.
		/// </summary>
		private Vector2 m_val;

		/// <summary>
		/// Value before transition began.
		/// </summary>
		private Vector2 m_from;

		/// <summary>
		/// Final value of a given transition.
		/// </summary>
		private Vector2 m_target;

		/// <summary>
		/// Distance between the from and to values.
		/// </summary>
		private Vector2 m_dist;

		/// <summary>
		/// Current step of a transition.
		/// </summary>
		private int m_step;

		/// <summary>
		/// Maximum steps of the transition.
		/// </summary>
		private int m_maxSteps;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="maxSteps">Maximum steps of the transition.</param>
		public TransitionVector2(int maxSteps)
		{
			m_val = Vector2.Zero;
			m_from = Vector2.Zero;
			m_target = Vector2.Zero;
			m_dist = Vector2.Zero;

			// Starts completed, so Update holds the zero target until Value is set.
			m_step = maxSteps;
			m_maxSteps = maxSteps;

			m_transition = TransitionHelper.GetLookupTable(maxSteps, TransitionType.Smooth);
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="maxSteps">Maximum steps of the transition.</param>
		/// <param name="type">Kind of transition curve.</param>
		public TransitionVector2(int maxSteps, TransitionType type)
		{
			m_val = Vector2.Zero;
			m_from = Vector2.Zero;
			m_target = Vector2.Zero;
			m_dist = Vector2.Zero;

			m_step = maxSteps;
			m_maxSteps = maxSteps;

			m_transition = TransitionHelper.GetLookupTable(maxSteps, type);
		}

		#region Properties

		/// <summary>
		/// Read-only access to check if a Transition has completed.
		/// </summary>
		public bool IsCompleted
		{
			get
			{
				return (m_step >= m_maxSteps);
			}
		}

		/// <summary>
		/// Gets ande sets the Transistion's Value.
		/// </summary>
		public Vector2 Value
		{
			get
			{
				return m_val;
			}
			set
			{
				// A value within a distance of 0.001 of the current target neither restarts nor
				// retargets the transition.
				if (!IsEqual(ref value))
				{
					// Starting from the displayed value lets an interrupted transition continue
					// without a jump.
					m_from = m_val;
					m_target = value;
					CalcTransition();
				}
			}
		}


		public Vector2 ActualValue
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
				// Completed at once, so Update keeps this value.
				m_step = m_maxSteps;
			}
		}

		public void SetTransitionSteps(int steps)
		{
			if (m_maxSteps != steps)
			{
				m_maxSteps = steps >= 0 ? steps : 0;
				m_transition = TransitionHelper.GetLookupTable(steps, TransitionType.Smooth);

				// Restart the transition with the new step count
				CalcTransition();
			}
		}

		public void SetTransitionSteps(int steps, TransitionType type)
		{
			// An equal step count returns early, so a new curve type with an unchanged count is
			// ignored.
			if (m_maxSteps != steps)
			{
				m_maxSteps = steps >= 0 ? steps : 0;
				m_transition = TransitionHelper.GetLookupTable(steps, type);

				// Restart the transition with the new step count
				CalcTransition();
			}
		}
		#endregion Properties

		#region Methods

		/// <summary>
		/// Advances forward one step in the transition.
		/// </summary>
		public void Update()
		{
			if (m_step < m_maxSteps)
			{
				// m_val serves as scratch: it holds the scaled distance first and is then offset
				// by m_from. The current step's entry is used before advancing.
				Vector2.Multiply(ref m_dist, m_transition[m_step], out m_val);
				Vector2.Add(ref m_from, ref m_val, out m_val);
				m_step++;
			}
			else
			{
				m_val = m_target;
			}
		}

		/// <summary>
		/// Checks equality of a value with the Target
		/// </summary>
		/// <param name="value">Value to be checked against target.</param>
		/// <returns>A boolean value indiciating whether the value is equal to or
		/// not.</returns>
		public bool IsEqual(ref Vector2 value)
		{
			float s;
			Vector2.Distance(ref m_target, ref value, out s);
			// This is the Euclidean distance to the target, with 0.001 inclusive counting as
			// equal.
			return (s <= 0.001f && s >= -0.001f);
		}
		#endregion Methods
		#region Private Methods

		/// <summary>
		/// Performs the calculations for a transition.
		/// </summary>
		void CalcTransition()
		{
			// Needed here because the SetTransitionSteps overloads call this without setting
			// m_from themselves.
			m_from = m_val;
			Vector2.Subtract(ref m_target, ref m_val, out m_dist);
			m_step = 0;
		}
		#endregion Private Methods
	}
}
