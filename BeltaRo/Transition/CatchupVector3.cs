/*
 * Moves a Vector3 toward a target by at most a fixed step per axis each time Update is called.
 * Setting Value only changes the target, while setting ActualValue moves both the current value
 * and the target at once. Update advances the current value until it is within 0.001 of the
 * target, then copies the target exactly. Because this is a struct, a copy held in another
 * variable advances separately, so Update must be called on the stored field.
 */
using System;
using Microsoft.Xna.Framework;


namespace BeltaRo.Transition
{
    public struct CatchupVector3
    {
        #region Members
        private Vector3 m_val;
        private Vector3 m_target;
        private Vector3 m_add;
        /// <summary>
        /// Maximum change per axis per Update call; always stored as a non-negative value.
        /// </summary>
        private float m_speed;
        #endregion

        #region - /// Construction / Destruction -------------------------------------------------------------------
        public CatchupVector3( float speed )
        {
            m_speed = Math.Abs( speed );
            m_val = Vector3.Zero;
            m_target = Vector3.Zero;
            m_add = Vector3.Zero;
        }
        #endregion

        #region - /// Properties -------------------------------------------------------------------------------------
        public bool IsCompleted
        {
            get
            {
                return IsEqual( ref m_val );
            }
        }

        public Vector3 Value
        {
            get
            {
                return m_val;
            }

            set
            {
                // A new target within 0.001 of the current target is ignored.
                if( IsEqual( ref value ) == false )
                {
                    m_target = value;
                }
            }
        }

        /// <summary>
        /// Reads the target, not the current value; setting it skips the transition entirely.
        /// </summary>
        public Vector3 ActualValue
        {
            get { return m_target; }
            set
            {
                m_target = value;
                m_val = value;
            }
        }
        #endregion

        #region - /// Functions ----------------------------------------------------------------------------------------

        public void SetSpeed( float speed )
        {
            if( m_speed != speed )
            {
                m_speed = Math.Abs( speed );
            }
        }

        /// <summary>
        /// Example: with speed 0.5, value (0,0,0) and target (2,0.3,0), the first call adds
        /// (0.5,0.3,0). After four calls X reaches 2, and the next call finds the distance within
        /// 0.001 and copies the target. A speed of 0 gives steps of 0, so the value never moves.
        /// </summary>
        public void Update()
        {
            if( IsEqual( ref m_val ) == false )
            {
                CalcTransition();

                if( IsEqual( m_val.X, m_target.X ) == false )
                {
                    m_val.X += m_add.X;
                }

                if( IsEqual( m_val.Y, m_target.Y ) == false )
                {
                    m_val.Y += m_add.Y;
                }

                if( IsEqual( m_val.Z, m_target.Z ) == false )
                {
                    m_val.Z += m_add.Z;
                }
            }
            else
            {
                m_val = m_target;
            }
        }
        #endregion

        #region - /// Helper ------------------------------------------------------------------------------------------

        /// <summary>
        /// Measures Euclidean distance to the target, so this is true only when the whole vector
        /// lies within 0.001 of it.
        /// </summary>
        public bool IsEqual( ref Vector3 value )
        {
            float distance;
            Vector3.Distance( ref m_target, ref value, out distance );
            return ( distance > 0.001f ) || ( distance < -0.001f ) ? false : true;
        }

        public bool IsEqual( float value1, float value2 )
        {
            float dif = ( value1 ) - ( value2 );
            return ( dif > 0.001f ) || ( dif < -0.001f ) ? false : true;
        }

        private void CalcTransition()
        {
            Vector3 dif;
            Vector3.Subtract( ref m_target, ref m_val, out dif );
            m_add.X = CalcSpeed( dif.X );
            m_add.Y = CalcSpeed( dif.Y );
            m_add.Z = CalcSpeed( dif.Z );

        }

        /// <summary>
        /// Clamps the remaining difference to plus or minus m_speed, keeping its sign. With speed
        /// 0.5, a difference of -2 gives -0.5 and a difference of 0.3 gives 0.3; differences within
        /// 0.001 give 0.
        /// </summary>
        private float CalcSpeed( float value )
        {
            if( ( value > 0.001f ) || ( value < -0.001f ) )
            {
                float val = ( Math.Abs( value ) >= m_speed ) ? ( m_speed ) : ( Math.Abs( value ) );
                return ( value >= 0f ) ? val : -val;
            }

            return 0f;
        }
        #endregion
    }
}
