using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Libs.Render
{
    /// <summary>
    /// Class to simply draw a quad
    /// </summary>
    public class DrawQuad
    {
        /// <summary>
        /// Builds four clip-space vertices at depth 1 that cover the render target. The order
        /// bottom-left, top-left, bottom-right, top-right forms a two-triangle strip.
        /// </summary>
        public DrawQuad(GraphicsDevice device)
        {
            m_device = device;

            // Create the vertice array
            m_verticeArray = new VertexPositionColorTexture[4];

            // Create a quad to cover the entire render target
            m_verticeArray[0].Position = new Vector3(-1.01f, -1.0f, 1.0f); // bottom left
            m_verticeArray[1].Position = new Vector3(-1.01f, 1.0f, 1.0f); // top left
            m_verticeArray[2].Position = new Vector3(1.0f, -1.0f, 1.0f); // bottom right
            m_verticeArray[3].Position = new Vector3(1.0f, 1.0f, 1.0f); // top right

            // V runs opposite to clip Y. Clip y = +1 is the top of the target, but v = 0 is the
            // top row of the texture.
            m_verticeArray[0].TextureCoordinate = new Vector2(0.0f, 1.0f); // bottom left
            m_verticeArray[1].TextureCoordinate = new Vector2(0.0f, 0.0f); // top left
            m_verticeArray[2].TextureCoordinate = new Vector2(1.0f, 1.0f); // bottom right
            m_verticeArray[3].TextureCoordinate = new Vector2(1.0f, 0.0f); // top right

            m_myVertexDeclaration = new VertexDeclaration(VertexPositionColorTexture.VertexElements);
        }

        /// <summary>
        /// Sets its own vertex declaration, then draws the strip once for each pass of the effect's
        /// current technique.
        /// </summary>
        public void Draw(Effect effect)
        {
            m_device.VertexDeclaration = m_myVertexDeclaration;

            effect.Begin();
            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Begin();
                m_device.DrawUserPrimitives(PrimitiveType.TriangleStrip, m_verticeArray, 0, 2);
                pass.End();
            }
            effect.End();
        }

        /// <summary>
        /// min and max are clip-space corners. The positions are overwritten for this call only and
        /// then reset to the ±1 full-target quad. Z keeps the value set in the constructor.
        /// </summary>
        public void Draw(Effect effect,Vector2 min, Vector2 max)
        {
            m_verticeArray[0].Position.X = min.X ; // bottom left
            m_verticeArray[0].Position.Y = min.Y ; // bottom left

            m_verticeArray[1].Position.X = min.X; // top left
            m_verticeArray[1].Position.Y = max.Y ; // top left

            m_verticeArray[2].Position.X = max.X ; // bottom right
            m_verticeArray[2].Position.Y =min.Y ; // bottom right

            m_verticeArray[3].Position.X = max.X; // top right
            m_verticeArray[3].Position.Y =max.Y ; // top right
            effect.Begin();
            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Begin();
                m_device.DrawUserPrimitives(PrimitiveType.TriangleStrip, m_verticeArray, 0, 2);
                pass.End();
            }
            effect.End();

            m_verticeArray[0].Position = new Vector3(-1f, -1f, 1.0f); // bottom left
            m_verticeArray[1].Position = new Vector3(-1f, 1f, 1.0f); // top left
            m_verticeArray[2].Position = new Vector3(1f, -1f, 1.0f); // bottom right
            m_verticeArray[3].Position = new Vector3(1f, 1f, 1.0f); // top right
        }

        /// <summary>
        /// Sets neither a vertex declaration nor an effect, so the caller must already have a
        /// matching declaration set and a pass active.
        /// </summary>
        public void Draw()
        {
            m_device.DrawUserPrimitives(PrimitiveType.TriangleStrip, m_verticeArray, 0, 2);
        }

        /// <summary>
        /// Handles bounds the same way as Draw(Effect, min, max), but relies on the caller's active
        /// effect pass.
        /// </summary>
        public void Draw(Vector2 min, Vector2 max)
        {
            m_verticeArray[0].Position.X = min.X; // bottom left
            m_verticeArray[0].Position.Y = min.Y; // bottom left

            m_verticeArray[1].Position.X = min.X; // top left
            m_verticeArray[1].Position.Y = max.Y; // top left

            m_verticeArray[2].Position.X = max.X; // bottom right
            m_verticeArray[2].Position.Y = min.Y; // bottom right

            m_verticeArray[3].Position.X = max.X; // top right
            m_verticeArray[3].Position.Y = max.Y; // top right
            m_device.DrawUserPrimitives(PrimitiveType.TriangleStrip, m_verticeArray, 0, 2);

            m_verticeArray[0].Position = new Vector3(-1f, -1f, 1.0f); // bottom left
            m_verticeArray[1].Position = new Vector3(-1f, 1f, 1.0f); // top left
            m_verticeArray[2].Position = new Vector3(1f, -1f, 1.0f); // bottom right
            m_verticeArray[3].Position = new Vector3(1f, 1f, 1.0f); // top right
        }

        protected readonly VertexDeclaration m_myVertexDeclaration; // A custom vertex declaration
        protected readonly VertexPositionColorTexture[] m_verticeArray;
        protected readonly GraphicsDevice m_device;
    }
}
