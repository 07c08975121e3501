namespace BeltaRo.Math2
{
    using Microsoft.Xna.Framework;

    /// <summary>  
    /// 3D cubic spline segment, evaluated step by step using forward differences.  
    /// </summary>  
    public class Spline3D
    {
        #region Variables.
        // position of the curve as the previous step, may be used for speeding up  
        // or slowing down the path...  
        Vector3 m_pos;
        // speed of the approximation steps  
        float m_ux, m_uy, m_uz;
        // acceleration of the approximation steps  
        float m_vx, m_vy, m_vz;
        // constant part  
        float m_kx, m_ky, m_kz;
        // linear part  
        float m_lx, m_ly, m_lz;
        // quadratic part  
        float m_mx, m_my, m_mz;
        #endregion

        /// <summary>
        /// After n calls to Step, Pos is the curve at t = n/steps, so after steps calls it reaches
        /// vertices[3], up to float rounding. For one axis with points 0,0,0,1 and steps 2: k =
        /// 0.125, l = m = 0.75, and two steps give 0.125, then 1.
        /// </summary>
        public Vector3 Pos
        {
            get { return m_pos; }
        }

        /// <summary>  
        /// Prepares the class for spline calculation  
        /// </summary>  
        /// <param name="vertices">4 points defining 1 segment: 1 and 4 are the end points while 2 and 3 are the control points between 1 and 4</param>  
        /// <param name="steps">Amount of steps the segment is divided into.</param>  
        public void Prepare(Vector3[] vertices, int steps)
        {
            // a, b and c are the cubic, quadratic and linear coefficients of a*t^3 + b*t^2 + c*t +
            // d, with d the first end point; vertices needs at least 4 entries.
            float ax = vertices[3].X - vertices[2].X * 3 + vertices[1].X * 3 - vertices[0].X;
            float ay = vertices[3].Y - vertices[2].Y * 3 + vertices[1].Y * 3 - vertices[0].Y;
            float az = vertices[3].Z - vertices[2].Z * 3 + vertices[1].Z * 3 - vertices[0].Z;
            float bx = vertices[2].X * 3 - vertices[1].X * 6 + vertices[0].X * 3;
            float by = vertices[2].Y * 3 - vertices[1].Y * 6 + vertices[0].Y * 3;
            float bz = vertices[2].Z * 3 - vertices[1].Z * 6 + vertices[0].Z * 3;
            float cx = vertices[1].X * 3 - vertices[0].X * 3;
            float cy = vertices[1].Y * 3 - vertices[0].Y * 3;
            float cz = vertices[1].Z * 3 - vertices[0].Z * 3;

            float dx = vertices[0].X;
            float dy = vertices[0].Y;
            float dz = vertices[0].Z;

            // steps must be positive; zero makes h infinite and every difference non-finite.
            float h = 1f / steps;
            float h2 = h * h;
            float h3 = h * h2;

            // set\reset the starting values  
            m_pos.X = dx;
            m_pos.Y = dy;
            m_pos.Z = dz;

            // initially there's no movement, so both speed and acceleration are 0  
            m_ux = 0;
            m_uy = 0;
            m_uz = 0;

            m_vx = 0;
            m_vy = 0;
            m_vz = 0;

            // initial constant is the cubic part + quadric part + linear part  
            float h3ax = ax * h3;
            float h3ay = ay * h3;
            float h3az = az * h3;
            float h2bx = bx * h2;
            float h2by = by * h2;
            float h2bz = bz * h2;

            // initial constant part  
            m_kx = h3ax + h2bx + cx * h;
            m_ky = h3ay + h2by + cy * h;
            m_kz = h3az + h2bz + cz * h;

            // the quadratic part is described by the cubic part  
            m_mx = (h3ax * 6);
            m_my = (h3ay * 6);
            m_mz = (h3az * 6);

            // the linear part is the sum of the cubic and quadratic part for a point in the curve.  
            m_lx = h2bx * 2 + m_mx;
            m_ly = h2by * 2 + m_my;
            m_lz = h2bz * 2 + m_mz;
        }

        /// <summary>  
        /// Advances the position along the spline by one step.  
        /// </summary>  
        public void Step()
        {
            // Each level adds the old value of the level below, so keep this order: position, then
            // u, then v. k + u is the first difference, l + v the second, m the constant third.
            m_pos.X += m_ux + m_kx;
            m_pos.Y += m_uy + m_ky;
            m_pos.Z += m_uz + m_kz;
            m_ux += m_vx + m_lx;
            m_uy += m_vy + m_ly;
            m_uz += m_vz + m_lz;
            m_vx += m_mx;
            m_vy += m_my;
            m_vz += m_mz;
        }
    }
}
