/*
 * Moves a float toward a target in equal increments, one per Update call, over a set number of
 * steps. Setting Value starts a new transition from the current value, while setting ActualValue
 * moves value and target at once.
 */
using System;
using System.Linq;

namespace BeltaRo.Transition {
	public struct LinearTransitionValue {
		private float m_val;
		private float m_target;
		private float m_speed;
		private int m_step;
		private int m_maxSteps;

		public LinearTransitionValue( int maxSteps ) {
			maxSteps = Math.Max( 1, maxSteps );

			m_val = 0.0f;
			m_target = 0.0f;
			m_speed = 0.0f;
			m_step = maxSteps;
			m_maxSteps = maxSteps;
		}

		public bool IsCompleted {
			get {
				return ( m_step >= m_maxSteps );
			}
		}

		public float Value {
			get {
				return m_val;
			}
			set {
				if( !IsEqual( value ) ) {
					m_target = value;
					CalcTransition();
				}
			}
		}

		public float ActualValue {
			get {
				return m_target;
			}
			set {
				m_target = value;
				m_val = value;
				m_step = m_maxSteps;
			}
		}

		public void SetTransitionSteps( int steps ) {
			if( m_maxSteps != steps ) {
				m_maxSteps = ( steps >= 1 ) ? steps : 1;
				CalcTransition();
			}
		}

		/// <summary>
		/// Example: value 0, target 1 and 4 steps give a speed of 0.25 and values 0.25, 0.5, 0.75,
		/// 1.0. Later calls assign the target exactly, which removes any float drift.
		/// </summary>
		public void Update() {
			if( m_step < m_maxSteps ) {
				m_val += m_speed;
				m_step += 1;
			} else {
				m_val = m_target;
			}
		}

		public bool IsEqual( float value ) {
			float diff = m_target - value;

			return !( diff > 0.001f || diff < -0.001f );
		}

		private void CalcTransition() {
			m_speed = ( m_target - m_val ) / m_maxSteps;
			m_step = 0;
		}
	}
}
