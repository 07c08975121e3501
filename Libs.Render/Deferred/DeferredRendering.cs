/*
 * Fills a quad with one color through the effect loaded in the constructor. Process sets the
 * vertex declaration, writes the color into the first four vertices of the inherited vertex array,
 * then draws.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Libs.Render.Deferred
{
	internal class ClearGBuffer : DrawQuad
	{
		private Effect m_renderEffect;

		public ClearGBuffer(GraphicsDevice device, ContentManager content) : base(device)
		{
			m_renderEffect = content.Load<Effect>("Effects\\Render\\Deferred\\ClearGbuffer");
		}

		public void Process(Color color)
		{
			m_device.VertexDeclaration = m_myVertexDeclaration;

			// The color goes into the vertex data, so the effect gets it per vertex rather than as
			// a parameter.
			m_verticeArray[0].Color = color;
			m_verticeArray[1].Color = color;
			m_verticeArray[2].Color = color;
			m_verticeArray[3].Color = color;

			Draw(m_renderEffect);
		}
	}
}
