namespace BeltaRo.UI.Widgets
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    /// <summary>
    /// A black bar with a position and a height.
    /// This class can be used to make black bars on the top and bottom of the
    /// screen for a widescreen 1.85:1 effect.
    /// </summary>
    public class BlackBar : AWidget
    {
        private VertexDeclaration m_vertexDecl;
        private VertexPositionColor[] m_vertices;   // this array holds the 4 corners of the bar
        private VertexPositionColor[] m_vertices2;  // for the secondary shadow
        private BasicEffect m_effect;

        private int m_screenWidth;
        private int m_screenHeight;

        public BlackBar(WindowBaseServices baseServices) : base(baseServices)
        {
            m_effect = new BasicEffect(baseServices.Device);
            var device = baseServices.Device;
            var viewport = device.Viewport;
            // Screen size is read once here, so later viewport changes are not picked up.
            m_screenWidth = viewport.Width;
            m_screenHeight = viewport.Height;
            // The orthographic projection is centred on the origin with Y up. Position in Update
            // is therefore a pixel offset from the screen centre, and vertices at Z -5 fall inside
            // the 1 to 100 depth range.
            m_effect.Projection = Matrix.CreateOrthographic(m_screenWidth, m_screenHeight, 1f, 100f);

            // create the array of vertices
            m_vertexDecl = new VertexDeclaration(VertexPositionColor.VertexElements);
            m_vertices = new VertexPositionColor[4];
            m_vertices2 = new VertexPositionColor[4];

            UpdateDimensions();
        }

        public override void Update()
        {
            UpdateDimensions();
            var pos = Position;
            m_effect.View = Matrix.CreateTranslation(new Vector3(pos.X, pos.Y, 0f));
            base.Update();
        }

        public override void Draw()
        {
            GraphicsDevice device = BaseServices.Device;
            device.VertexDeclaration = m_vertexDecl;
            device.RenderState.AlphaBlendEnable = true;
            device.RenderState.SourceBlend = Blend.SourceAlpha;
            device.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
            // Depth testing is off so the bar draws over whatever is already on screen.
            device.RenderState.DepthBufferEnable = false;
            
            m_effect.Alpha = BaseAlpha;
            m_effect.TextureEnabled = false;
            m_effect.Begin();
            foreach (EffectPass pass in m_effect.CurrentTechnique.Passes)
            {
                // Set before pass.Begin so each pass draws in its own colour: black fill first,
                // then the white outline.
                m_effect.DiffuseColor = new Vector3(0f, 0f, 0f);
                pass.Begin();
                // shadow
                device.DrawUserPrimitives<VertexPositionColor>(PrimitiveType.TriangleStrip, m_vertices2, 0, 2);
                pass.End();
                
                m_effect.DiffuseColor = new Vector3(1f, 1f, 1f);
                pass.Begin();
                // Four vertices as a line strip give three segments: the top, right and bottom
                // edges. The left edge at -xMax is not drawn.
                device.DrawUserPrimitives<VertexPositionColor>(PrimitiveType.LineStrip, m_vertices, 0, m_vertices.Length - 1);
                pass.End();
            }
            m_effect.End();
        }

        /// <summary>
        /// Updates the vertex values required to describe a rectangle.
        /// The first set outlines the rectangle as a line strip, the second
        /// set covers it as a triangle strip.
        /// </summary>
        private void UpdateDimensions()
        {
            // xMax is the full screen width, twice the half-width the projection shows, so the bar
            // reaches past both screen edges whatever Position.X is.
            int xMax = m_screenWidth;
            float yMax = Height;

            // We just draw a rectangle.
            m_vertices[0].Position.X = -xMax;
            m_vertices[0].Position.Y = 0;
            m_vertices[0].Position.Z = -5;

            m_vertices[1].Position.X = xMax;
            m_vertices[1].Position.Y = 0;
            m_vertices[1].Position.Z = -5;

            m_vertices[2].Position.X = xMax;
            m_vertices[2].Position.Y = -yMax;
            m_vertices[2].Position.Z = -5;

            m_vertices[3].Position.X = -xMax;
            m_vertices[3].Position.Y = -yMax;
            m_vertices[3].Position.Z = -5;

            // User second set of vertices for shadow.
            m_vertices2[0].Position.X = -xMax;
            // Triangle-strip order alternates bottom and top corners, so triangles (0,1,2) and
            // (1,2,3) together cover the rectangle.
            m_vertices2[0].Position.Y = -yMax;
            m_vertices2[0].Position.Z = -5;

            m_vertices2[1].Position.X = -xMax;
            m_vertices2[1].Position.Y = 0;
            m_vertices2[1].Position.Z = -5;

            m_vertices2[2].Position.X = xMax;
            m_vertices2[2].Position.Y = -yMax;
            m_vertices2[2].Position.Z = -5;

            m_vertices2[3].Position.X = xMax;
            m_vertices2[3].Position.Y = 0;
            m_vertices2[3].Position.Z = -5;
        }
    }
}
