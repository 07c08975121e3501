using System;
using Microsoft.Xna.Framework;

namespace BeltaRo.Transition
{
	/// <summary>
	/// Moves a rectangle linearly toward a target over a fixed number of Update calls. It is a
	/// struct, so a copy carries its own progress.
	/// </summary>
	public struct TransitionRect
	{
		private Vector4 m_val;

		private Vector4 m_target;

		/// <summary>
		/// Amount added to the value at every step.
		/// </summary>
		private Vector4 m_add;
		
		/// <summary>
		/// Current step of a transition.
		/// </summary>
		private int m_step;
		/// <summary>
		/// Maximum steps of the transition.
		/// </summary>
		private int m_maxSteps;
      
		public TransitionRect(int maxSteps)
		{
			m_val = Vector4.Zero;
			m_target = Vector4.Zero;
			m_add = Vector4.Zero;

			// The step starts equal to maxSteps, so a new instance is already completed and Update
			// snaps it to the target.
			m_step = maxSteps;
			m_maxSteps = maxSteps;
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
		public Rectangle Value
		{
			get
			{
				// The vector components hold X, Y, Width and Height in that order. Each is rounded
				// to the nearest integer.
				return new Rectangle(
					(int)Math.Round(m_val.X),
					(int)Math.Round(m_val.Y),
					(int)Math.Round(m_val.Z),
					(int)Math.Round(m_val.W)
					);
			}
			set
			{
				// Convert to a vector 4
				Vector4 newRect = new Vector4(value.X, value.Y, value.Width, value.Height);
				// A value within 0.001 of the current target does not restart the transition.
				if (!IsEqual(ref newRect))
				{
					m_target = newRect;
					CalcTransition();
				}
			}
		}


		public Rectangle ActualValue
		{
			get
			{
				return new Rectangle(
				   (int)Math.Round(m_target.X),
				   (int)Math.Round(m_target.Y),
				  (int)Math.Round(m_target.Z),
				  (int)Math.Round(m_target.W)
				  );
			}
			set
			{
				m_target = new Vector4(value.X, value.Y, value.Width, value.Height);
				m_val = m_target;
				m_step = m_maxSteps;
			}
		}

		public void SetTransitionSteps(int steps)
		{
			if (m_maxSteps != steps)
			{
				// Negative counts clamp to 0. With 0 steps, CalcTransition divides by zero, but
				// Update never applies m_add because m_step (0) is not less than 0; it snaps to
				// the target instead.
				m_maxSteps = steps >= 0 ? steps : 0;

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
				Vector4.Add(ref m_val, ref m_add, out m_val);
				m_step++;
			}
			else
			{
				// Snapping to the target at the end discards any float drift from the repeated
				// adds.
				m_val = m_target;
			}
		}

		/// <summary>
		/// Checks equality of a value with the Target
		/// </summary>
		/// <param name="value">Value to be checked against target.</param>
		/// <returns>A boolean value indiciating whether the value is equal to or
		/// not.</returns>
		public bool IsEqual(ref Vector4 value)
		{
			float s;
			Vector4.Distance(ref m_target, ref value, out s);
			// The distance covers all four components together, so the 0.001 tolerance applies to
			// position and size combined.
			return (s <= 0.001f && s >= -0.001f);
		}
		#endregion Methods
		#region Private Methods

		/// <summary>
		/// Performs the calculations for a transition.
		/// </summary>
		void CalcTransition()
		{
			Vector4 dist;
			// The transition measures from the current value, so changing the target
			// mid-transition continues from where the rectangle is now.
			Vector4.Subtract(ref m_target, ref m_val, out dist);
			// Example: going from X = 0 to X = 100 over 10 steps adds 10 per Update.
			Vector4.Divide(ref dist, m_maxSteps, out m_add);
			m_step = 0;
		}
		#endregion Private Methods
	}
}
