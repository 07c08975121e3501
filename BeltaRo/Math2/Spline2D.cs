using System;
using System.Linq;
using Microsoft.Xna.Framework;

namespace BeltaRo.Math2
{
    // Use a Spline when you do not want to define a series of straight line segments.
	//
	// Unlike a line, the spline is drawn being forced to go between two Points at the ends
	// of the curve. The control points (x,y) define the gravitational pull the spline is drawn to.
	// The points to draw the curve to within a series of straight lines, the main loop is
	// driven by the sMax variable, the larger sMax is the finer the number of line segments
	// that are drawn. At ever larger render it would be necessary to have sMax increased to 
	// have a smooth curve, at smaller screen resolutions this might be reduced to improve
	// performance.
    public class Spline2D
    {
        #region members

        Vector2 m_pos						;
		float m_ux, m_uy					;
		float m_vx, m_vy					;
        float m_kx, m_ky					;
		float m_lx, m_ly					;
		float m_mx, m_my					;

        #endregion
        #region accessors

        public Vector2 Pos 
        {
            get { return m_pos; }
        }

        #endregion

        #region methods

        // When a spline structure is initialized it calculates information on how to 
		// drive the line segments defining the spline curve.
		// Most line render engines can draw a curve with a single command, so by
		// breaking a spline into line segments the render engine can draw an incredibly
		// smooth curve that is not draw upon a fixed length. This allows the rendering
		// system to draw a curve in fewer or more line segments based upon the distance the
		// curve is currently being viewed from.
        public void Prepare(Vector2[] vertices, int steps)
        {
            float ax, bx, ay, by, cx, cy, dx, dy, x0, y0;
		    float dt, dt2, dt3;

		    // Same Bezier coefficients as Spline1D, taken separately for X and Y; at least four
		    // vertices are needed.
		    ax = vertices[3].X - 3*vertices[2].X + 3*vertices[1].X - vertices[0].X;
            ay = vertices[3].Y - 3*vertices[2].Y + 3*vertices[1].Y - vertices[0].Y;
		    bx = 3*vertices[2].X - 6*vertices[1].X + 3*vertices[0].X;
            by = 3*vertices[2].Y - 6*vertices[1].Y + 3*vertices[0].Y;
		    cx = 3*vertices[1].X - 3*vertices[0].X;
            cy = 3*vertices[1].Y - 3*vertices[0].Y;
		    dx = vertices[0].X;
            dy = vertices[0].Y;

		    dt = 1.0f/steps;
		    dt2 = dt*dt;
		    dt3 = dt*dt2;

		    m_pos.X = x0 = dx;
		    m_pos.Y = y0 = dy;

		        // u and v hold what has built up on top of the initial first and second
		        // differences, so each new curve starts them at zero.
		        m_ux = 0.0f;
                m_uy = 0.0f;
		        m_vx = 0.0f;
                m_vy = 0.0f;

		    // Convert from parametric to difference equation form.

            float dt3ay = dt3 * ay;
            float dt2by = dt2 * by;

		    // kx is the first forward difference, lx the second and mx the constant third, for a
		    // step of dt = 1/steps.
		    float dt3ax = dt3*ax;
		    float dt2bx = dt2*bx;

		    m_kx = dt3ax + dt2bx + cx*dt;
            m_ky = dt3ay + dt2by + cy * dt;

		    m_mx = dt3ax*6.0f;
            m_my = dt3ay * 6.0f;
	
		    m_lx = dt2bx*2.0f + m_mx;
            m_ly = dt2by * 2.0f + m_my;
    
		    return;
        }

        // Return the next x,y position in the line segment
        public void Step()
        {
            // The position moves before the differences update. With X values 0,0,0,1 and 2 steps,
            // kx = 0.125 and lx = mx = 0.75, so Pos.X goes 0, 0.125, 1.0.
            m_pos.X += m_ux + m_kx;
		    m_pos.Y += m_uy + m_ky;

		    m_ux = m_ux + m_vx + m_lx;
            m_uy = m_uy + m_vy + m_ly;
            m_vx += m_mx;
            m_vy += m_my;
            
            return;
        }

        #endregion
    }
}
