using System;
using Microsoft.Xna.Framework;

namespace BeltaRo.Math2
{
    /// <summary>
    /// Steps one coordinate of a cubic Bezier curve by forward differencing, so each step costs
    /// only additions.
    /// </summary>
    public class Spline1D
    {
        #region members

        float m_pos					;
		float m_ux					;
		float m_vx					;
		float m_kx					;
		float m_lx					;
		float m_mx					;

        #endregion

        #region accessors

        public float Pos
        {
            get { return m_pos; }
        }

        #endregion

        #region methods

        // When a spline structure is initialized it calculates information on how to 
		// drive the Line segments defining the spline curve.
		// Most Line render engines can draw a curve with a single command, so by
		// breaking a spline into line segments the render engine can draw an incredibly
		// smooth curve that is not draw upon a fixed length. This allows the rendering
		// system to draw a curve in fewer or more line segments based upon the distance the
		// curve is currently being viewed from.
        public void Prepare(float[] vertices, int steps)
        {
            float ax, bx, cx, dx;
		    float dt, dt2, dt3;

		    // Power-basis coefficients of a t^3 + b t^2 + c t + d for control values
		    // vertices[0..3]; at least four entries are needed.
		    ax = vertices[3]-3*vertices[2]+3*vertices[1]-vertices[0];
		    bx = 3*vertices[2]-6*vertices[1]+3*vertices[0];
		    cx = 3*vertices[1]-3*vertices[0];
		    dx = vertices[0];

		    // steps must be positive; after that many Step calls Pos reaches vertices[3], up to
		    // float error.
		    dt = 1.0f/steps;
		    dt2 = dt*dt;
		    dt3 = dt*dt2;

		    m_pos = dx;

		        m_ux = 0.0f;
		        m_vx = 0.0f;

		    // Convert from parametric to difference equation form.

		    float dt3ax = dt3*ax;
		    float dt2bx = dt2*bx;

		    m_kx = dt3ax + dt2bx + cx*dt;

		    m_mx = dt3ax*6.0f;
	
		    m_lx = dt2bx*2.0f + m_mx;
    
		    return;
        }

        // Advance to the next x position in the line segment
        public void Step()
        {
            m_pos += m_ux + m_kx;

		    m_ux = m_ux + m_vx + m_lx;
            m_vx += m_mx;

            return;
        }

        #endregion
    }
}
