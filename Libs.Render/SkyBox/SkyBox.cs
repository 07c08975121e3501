/*
 * Draws a textured cube around the viewer as a sky backdrop. The constructor loads one effect and
 * six face textures, and builds each face as six vertices forming two triangles on a cube of
 * half-size 4000. drawSkybox feeds the world, view and projection matrices to the effect once.
 * Within one Begin/End of the effect, it then swaps the texture parameter and draws each face
 * through every pass in turn. The world matrix passed in places the cube, and depth testing is
 * turned on for the draw.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Libs.Render.SkyBox
{
	public class SkyBox
	{
		/// <summary>
		/// Built at the end of the constructor from VertexPositionTexture's layout and set on the
		/// device before drawing.
		/// </summary>
		VertexDeclaration m_myVertexDeclaration;
		/// <summary>
		/// Each face array holds two independent triangles: indices 0-1-2 and 3-4-5.
		/// </summary>
		VertexPositionTexture[] m_verticeArrayFront;
		VertexPositionTexture[] m_verticeArrayRight;
		VertexPositionTexture[] m_verticeArrayLeft;
		VertexPositionTexture[] m_verticeArrayTop;
		VertexPositionTexture[] m_verticeArrayBottom;
		VertexPositionTexture[] m_verticeArrayBack;

		Effect m_renderEffect;
		GraphicsDevice m_device;
		
		ContentManager m_content;

		/// <summary>
		/// One texture per face, bound while that face is drawn.
		/// </summary>
		Texture2D m_textureBack;
		Texture2D m_textureBottom;
		Texture2D m_textureFront;
		Texture2D m_textureLeft;
		Texture2D m_textureRight;
		Texture2D m_textureTop;

		public SkyBox(GraphicsDevice device, ContentManager content)
		{
			m_device = device;
			m_content = content;
			m_renderEffect = content.Load<Effect>(@"Effects\Render\SkyBox\SkyBoxRender");

			m_textureBack = content.Load<Texture2D>(@"Textures\SkyBox\skybox_back");
			m_textureBottom = content.Load<Texture2D>(@"Textures\SkyBox\skybox_Bottom");
			m_textureFront = content.Load<Texture2D>(@"Textures\SkyBox\skybox_Front");
			m_textureLeft = content.Load<Texture2D>(@"Textures\SkyBox\skybox_Left");
			m_textureRight = content.Load<Texture2D>(@"Textures\SkyBox\skybox_Right");
			m_textureTop = content.Load<Texture2D>(@"Textures\SkyBox\skybox_Top");

			m_verticeArrayFront = new VertexPositionTexture[6];
			m_verticeArrayRight = new VertexPositionTexture[6];
			m_verticeArrayLeft = new VertexPositionTexture[6];
			m_verticeArrayTop = new VertexPositionTexture[6];
			m_verticeArrayBottom = new VertexPositionTexture[6];
			m_verticeArrayBack = new VertexPositionTexture[6];

			// Half the cube's edge length, so the cube spans -4000..4000 on each axis. Its corners
			// lie about 6928 units from the center, so viewed from the center the projection's far
			// plane must reach that far to keep the corners.
			float size = 4000;

			// Front face at z = -size. Indices 3 to 5 are filled out of order, so the second
			// triangle is (size,size), (size,-size), (-size,size).
			m_verticeArrayFront[0].Position = new Vector3(-size,	-size, -size);
			m_verticeArrayFront[1].Position = new Vector3(-size,	 size, -size);
			m_verticeArrayFront[2].Position = new Vector3( size, -size, -size);
			m_verticeArrayFront[5].Position = new Vector3(-size,  size, -size);
			m_verticeArrayFront[4].Position = new Vector3( size, -size, -size);
			m_verticeArrayFront[3].Position = new Vector3( size,  size, -size);

			// On the side faces, vertices at y = -size get v = 1 and vertices at y = size get v =
			// 0. This keeps the image upright, since texture v grows downward.
			m_verticeArrayFront[0].TextureCoordinate = new Vector2(0, 1);
			m_verticeArrayFront[1].TextureCoordinate = new Vector2(0, 0);
			m_verticeArrayFront[2].TextureCoordinate = new Vector2(1, 1);
			m_verticeArrayFront[3].TextureCoordinate = new Vector2(1, 0);
			m_verticeArrayFront[4].TextureCoordinate = new Vector2(1, 1);
			m_verticeArrayFront[5].TextureCoordinate = new Vector2(0, 0);

			// Right face at x = size, running from z = -size (u = 0) to z = size (u = 1).
			m_verticeArrayRight[0].Position = new Vector3(size, -size, -size);
			m_verticeArrayRight[1].Position = new Vector3(size,  size, -size);
			m_verticeArrayRight[2].Position = new Vector3(size, -size, size);
			m_verticeArrayRight[3].Position = new Vector3(size,  size, -size);
			m_verticeArrayRight[4].Position = new Vector3(size,  size,  size);
			m_verticeArrayRight[5].Position = new Vector3(size, -size,  size);

			m_verticeArrayRight[0].TextureCoordinate = new Vector2(0, 1);
			m_verticeArrayRight[1].TextureCoordinate = new Vector2(0, 0);
			m_verticeArrayRight[2].TextureCoordinate = new Vector2(1, 1);
			m_verticeArrayRight[3].TextureCoordinate = new Vector2(0, 0);
			m_verticeArrayRight[4].TextureCoordinate = new Vector2(1, 0);
			m_verticeArrayRight[5].TextureCoordinate = new Vector2(1, 1);

			// Left face at x = -size, running from z = size (u = 0) to z = -size (u = 1). This
			// continues the horizontal direction of the right face around the cube.
			m_verticeArrayLeft[0].Position = new Vector3(-size, -size,  size);
			m_verticeArrayLeft[1].Position = new Vector3(-size,  size,  size);
			m_verticeArrayLeft[2].Position = new Vector3(-size, -size, -size);
			m_verticeArrayLeft[3].Position = new Vector3(-size, -size, -size);
			m_verticeArrayLeft[4].Position = new Vector3(-size,  size,  size);
			m_verticeArrayLeft[5].Position = new Vector3(-size,  size, -size);

			m_verticeArrayLeft[0].TextureCoordinate = new Vector2(0, 1);
			m_verticeArrayLeft[1].TextureCoordinate = new Vector2(0, 0);
			m_verticeArrayLeft[2].TextureCoordinate = new Vector2(1, 1);
			m_verticeArrayLeft[3].TextureCoordinate = new Vector2(1, 1);
			m_verticeArrayLeft[4].TextureCoordinate = new Vector2(0, 0);
			m_verticeArrayLeft[5].TextureCoordinate = new Vector2(1, 0);

			// Top face at y = size. Here u follows x and v is 1 at z = -size and 0 at z = size.
			m_verticeArrayTop[0].Position = new Vector3(-size, size, -size);
			m_verticeArrayTop[1].Position = new Vector3(-size, size,  size);
			m_verticeArrayTop[2].Position = new Vector3( size, size, -size);
			m_verticeArrayTop[3].Position = new Vector3( size, size, -size);
			m_verticeArrayTop[4].Position = new Vector3(-size, size,  size);
			m_verticeArrayTop[5].Position = new Vector3( size, size,  size);

			m_verticeArrayTop[0].TextureCoordinate = new Vector2(0, 1);
			m_verticeArrayTop[1].TextureCoordinate = new Vector2(0, 0);
			m_verticeArrayTop[2].TextureCoordinate = new Vector2(1, 1);
			m_verticeArrayTop[3].TextureCoordinate = new Vector2(1, 1);
			m_verticeArrayTop[4].TextureCoordinate = new Vector2(0, 0);
			m_verticeArrayTop[5].TextureCoordinate = new Vector2(1, 0);

			// Bottom face at y = -size. Here u follows x, but v is 1 at z = size and 0 at z =
			// -size, the reverse of the top face.
			m_verticeArrayBottom[0].Position = new Vector3(-size, -size,  size);
			m_verticeArrayBottom[1].Position = new Vector3(-size, -size, -size);
			m_verticeArrayBottom[2].Position = new Vector3( size, -size,  size);
			m_verticeArrayBottom[3].Position = new Vector3( size, -size,  size);
			m_verticeArrayBottom[4].Position = new Vector3(-size, -size, -size);
			m_verticeArrayBottom[5].Position = new Vector3( size, -size, -size);

			m_verticeArrayBottom[0].TextureCoordinate = new Vector2(0, 1);
			m_verticeArrayBottom[1].TextureCoordinate = new Vector2(0, 0);
			m_verticeArrayBottom[2].TextureCoordinate = new Vector2(1, 1);
			m_verticeArrayBottom[3].TextureCoordinate = new Vector2(1, 1);
			m_verticeArrayBottom[4].TextureCoordinate = new Vector2(0, 0);
			m_verticeArrayBottom[5].TextureCoordinate = new Vector2(1, 0);

			// Back face at z = size, running from x = size (u = 0) to x = -size (u = 1).
			m_verticeArrayBack[0].Position = new Vector3(size, -size,  size);
			m_verticeArrayBack[1].Position = new Vector3(size, size,  size);
			m_verticeArrayBack[2].Position = new Vector3(-size, -size,  size);
			m_verticeArrayBack[3].Position = new Vector3(-size, -size,  size);
			m_verticeArrayBack[4].Position = new Vector3(size,  size,  size);
			m_verticeArrayBack[5].Position = new Vector3(-size,  size,  size);

			m_verticeArrayBack[0].TextureCoordinate = new Vector2(0, 1);
			m_verticeArrayBack[1].TextureCoordinate = new Vector2(0, 0);
			m_verticeArrayBack[2].TextureCoordinate = new Vector2(1, 1);
			m_verticeArrayBack[3].TextureCoordinate = new Vector2(1, 1);
			m_verticeArrayBack[4].TextureCoordinate = new Vector2(0, 0);
			m_verticeArrayBack[5].TextureCoordinate = new Vector2(1, 0);

			// Describes position plus one texture coordinate to the device, matching the six face
			// arrays.
			m_myVertexDeclaration = new VertexDeclaration(VertexPositionTexture.VertexElements);
		}

		/// <summary>
		/// The three matrices are set once, before Begin, because every face shares them; only the
		/// texture differs between faces.
		/// </summary>
		public void drawSkybox(Matrix projectionMatrix, Matrix viewMatrix, Matrix worldMatrix)
		{
			m_device.VertexDeclaration = m_myVertexDeclaration;

			// Depth testing is on for the sky, so with a 4000 half-size and a world matrix that
			// keeps it around the camera, it sits behind nearer geometry drawn later.
			m_device.RenderState.DepthBufferEnable = true;
			m_renderEffect.Parameters["inputWorld"].SetValue(worldMatrix);
			m_renderEffect.Parameters["inputView"].SetValue(viewMatrix);
			m_renderEffect.Parameters["inputProjection"].SetValue(projectionMatrix);
			m_renderEffect.Begin();
			// The texture is changed between faces, outside any pass, so each face's passes begin
			// with that face's texture set.
			m_renderEffect.Parameters["inputTexture"].SetValue(m_textureFront);
			foreach (EffectPass pass in m_renderEffect.CurrentTechnique.Passes)
			{
				pass.Begin();
				// Two triangles from six vertices starting at index 0.
				m_device.DrawUserPrimitives<VertexPositionTexture>(PrimitiveType.TriangleList, m_verticeArrayFront, 0, 2);
				pass.End();
			}
			m_renderEffect.Parameters["inputTexture"].SetValue(m_textureRight);
			foreach (EffectPass pass in m_renderEffect.CurrentTechnique.Passes)
			{
				pass.Begin();
				m_device.DrawUserPrimitives<VertexPositionTexture>(PrimitiveType.TriangleList, m_verticeArrayRight, 0, 2);
				pass.End();
			}
			m_renderEffect.Parameters["inputTexture"].SetValue(m_textureLeft);
			foreach (EffectPass pass in m_renderEffect.CurrentTechnique.Passes)
			{
				pass.Begin();
				m_device.DrawUserPrimitives<VertexPositionTexture>(PrimitiveType.TriangleList, m_verticeArrayLeft, 0, 2);
				pass.End();
			}
			m_renderEffect.Parameters["inputTexture"].SetValue(m_textureTop);
			foreach (EffectPass pass in m_renderEffect.CurrentTechnique.Passes)
			{
				pass.Begin();
				m_device.DrawUserPrimitives<VertexPositionTexture>(PrimitiveType.TriangleList, m_verticeArrayTop, 0, 2);
				pass.End();
			}
			m_renderEffect.Parameters["inputTexture"].SetValue(m_textureBottom);
			foreach (EffectPass pass in m_renderEffect.CurrentTechnique.Passes)
			{
				pass.Begin();
				m_device.DrawUserPrimitives<VertexPositionTexture>(PrimitiveType.TriangleList, m_verticeArrayBottom, 0, 2);
				pass.End();
			}
			m_renderEffect.Parameters["inputTexture"].SetValue(m_textureBack);
			foreach (EffectPass pass in m_renderEffect.CurrentTechnique.Passes)
			{
				pass.Begin();
				m_device.DrawUserPrimitives<VertexPositionTexture>(PrimitiveType.TriangleList, m_verticeArrayBack, 0, 2);
				pass.End();
			}
			// One End closes the single Begin that wraps all six faces.
			m_renderEffect.End();
		}
	}
}
