using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;

using BeltaRo.Math2;

namespace BeltaRo.Render
{
  /// <summary>
  /// Full-width translucent bar with a white outline. The vertices stay centred on the origin, and
  /// Position moves the bar through the view matrix.
  /// </summary>
  public class BlackBar
  {
    GraphicsDevice m_device;
    VertexDeclaration m_vertexDecl;
    VertexPositionColor[] m_vertices;
    VertexPositionColor[] m_vertices2;
    BasicEffect m_effect;

    float m_alpha;
    Rectangle m_screenSpaceRect;
    
    Vector3 m_position;
    int m_height;
    int m_screenWidth;
    int m_screenHeight;

    //
    // Properties:
    //
    public float Alpha
    {
      get { return m_alpha; }
      set { m_alpha = value; }
    }

    public int Height
    {
      get { return m_height; }
      set
      {
        // The vertices and the screen rectangle both depend on the height, so both are rebuilt.
        m_height = value;
        UpdateDimensions();
        UpdateRect();
      }
    }

    public Vector3 Position
    {
      get { return m_position; }
      set
      {
        m_position = value;
        // Moves the whole bar by translating the view instead of rewriting vertices.
        m_effect.View = Matrix.CreateTranslation(m_position);
        UpdateRect();
      }
    }

    public Rectangle ScreenSpaceRect { get { return m_screenSpaceRect; } }
    

    public BlackBar(GraphicsDevice device)
    {
      m_device = device;
      m_effect = new BasicEffect(device);

      Viewport screen = m_device.Viewport;
      m_screenWidth = screen.Width;
      m_screenHeight = screen.Height;
      
      // The projection is as wide and tall as the viewport, so one world unit is one pixel, with
      // the origin at the screen centre and Y growing upward.
      m_effect.Projection = Matrix.CreateOrthographic(m_screenWidth, m_screenHeight, 1, 100);

      m_vertexDecl = new VertexDeclaration(VertexPositionColor.VertexElements);

      m_vertices = new VertexPositionColor[4];
      m_vertices2 = new VertexPositionColor[4];
      
      UpdateDimensions();
    }

    public void Draw()
    {
      if (m_alpha < 0.0001f)  //No need to draw if it's not even visible
        return;

      // Get the actual graphics device object and set some parameters
      GraphicsDevice device = m_device;

      device.VertexDeclaration = new VertexDeclaration(
        VertexPositionColor.VertexElements);
      // Source-alpha blending lets Alpha fade the bar. With depth off, the bar draws regardless of
      // what is already in the depth buffer.
      device.RenderState.AlphaBlendEnable = true;
      device.RenderState.DepthBufferEnable = false;
      device.RenderState.SourceBlend = Blend.SourceAlpha;
      device.RenderState.DestinationBlend = Blend.InverseSourceAlpha;

      // Specify which effect, technique, and pass we're going to use.
      m_effect.Alpha = m_alpha;
      m_effect.TextureEnabled = false;
      m_effect.Begin();
      foreach (EffectPass pass in m_effect.CurrentTechnique.Passes)
      {
        //Darker (opaque) black bar first:
        m_effect.DiffuseColor = new Vector3(0, 0, 0);

        // Start each pass.
        pass.Begin();

        // The strip order bottom-left, top-left, bottom-right, top-right gives two triangles
        // covering the quad.
        device.DrawUserPrimitives(PrimitiveType.TriangleStrip, m_vertices2, 0, 2);

        // End each pass and the effect itself.
        pass.End();


        //Now the white outline:
        m_effect.DiffuseColor = new Vector3(1.0f, 1.0f, 1.0f);

        // Start each pass.
        pass.Begin();

        // Three segments through vertices 0 to 3: the top, right and bottom edges.
        device.DrawUserPrimitives(PrimitiveType.LineStrip, m_vertices, 0, m_vertices.Length - 1);

        // End each pass and the effect itself.
        pass.End();
      }
      m_effect.End();
    }

    private void UpdateRect()
    {
      //The view has to be translated for this, HAS to...  Look for other notes I placed in the code
      //about this.  Centered at 0,0,0 again.
      int yPos = (int)MathHelperEx.ToScreenSpaceY(m_screenHeight, m_position.Y + m_height / 2);
      m_screenSpaceRect = new Rectangle(0, yPos, m_screenWidth, m_height);
    }

    private void UpdateDimensions()
    {
      int halfScreenWidth = m_screenWidth;
      float halfHeight = m_height / 2;

      //Top left
      m_vertices[0].Position.X = - halfScreenWidth;
      m_vertices[0].Position.Y = halfHeight;
      // When Position.Z is zero, a z of -5 sits between the near and far planes of 1 and 100.
      m_vertices[0].Position.Z = -5;

      //Top right
      m_vertices[1].Position.X = halfScreenWidth;
      m_vertices[1].Position.Y = halfHeight;
      m_vertices[1].Position.Z = -5;

      //Bottom right
      m_vertices[2].Position.X = halfScreenWidth;
      m_vertices[2].Position.Y = -halfHeight;
      m_vertices[2].Position.Z = -5;

      //Bottom left:
      m_vertices[3].Position.X = -halfScreenWidth;
      m_vertices[3].Position.Y = -halfHeight;
      m_vertices[3].Position.Z = -5;


      //Bottom left:
      m_vertices2[0].Position.X = -halfScreenWidth;
      m_vertices2[0].Position.Y = -halfHeight;
      m_vertices2[0].Position.Z = -5;

      //Top left
      m_vertices2[1].Position.X = -halfScreenWidth;
      m_vertices2[1].Position.Y = halfHeight;
      m_vertices2[1].Position.Z = -5;

      //Bottom right
      m_vertices2[2].Position.X = halfScreenWidth;
      m_vertices2[2].Position.Y = -halfHeight;
      m_vertices2[2].Position.Z = -5;

      //Top right
      m_vertices2[3].Position.X = halfScreenWidth;
      m_vertices2[3].Position.Y = halfHeight;
      m_vertices2[3].Position.Z = -5;
    }
  }
}
