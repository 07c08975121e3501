/*
 * Runs a small deferred renderer. Geometry is drawn into color, normal and depth render targets,
 * and a directional light computed from these is written into a fourth target. That fourth target
 * is then drawn to the screen through the RestoreZbuffer effect, which is given the depth target.
 * Callers set View, Projection, World and CameraPosition, then call GBufferEnable, Clear and
 * DrawInstances, and finally GBufferDisable and Present. GBufferEnable saves the device's
 * RenderTargetUsage and GBufferDisable puts it back. DrawBar reuses the instanced path with its
 * own fixed orthographic camera to draw a waving row of copies.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Libs.Render.Deferred
{
    public class RenderAPI
    {
        /// <summary>
        /// Number of copies per batch; the InstancedModel buffers, m_tempArray and DrawBar's row
        /// length all depend on it.
        /// </summary>
        private const int m_maxInstances = 240;

        private GraphicsDevice m_device;
        private ContentManager m_content;
        private SpriteBatch m_spriteBatch;
        private VertexDeclaration m_myVertexDeclaration;

        private bool m_bIsGBufferActive;

        private RenderTarget2D m_colorBuffer;
        private RenderTarget2D m_normalBuffer;
        private RenderTarget2D m_depthBuffer;
        private RenderTarget2D m_extraBuffer;

        private Effect m_effectRenderInstances;
        private Effect m_effectDirectionalLight;
        private Effect m_effectRestoreZbuffer;
        private ClearGBuffer m_clearGBuffer;
        private DrawQuad m_drawQuad;

        private Matrix m_worldMatrix;
        private Matrix m_cameraViewMatrix;
        private Matrix m_cameraProjectionMatrix;
        private Vector3 m_cameraPosition;
        private Vector2 m_halfPixel;

        /// <summary>
        /// Staging array of m_maxInstances positions, sent to the effect as positionArray and
        /// shared by DrawInstances and DrawBar. Entries beyond a batch's size keep their earlier
        /// values.
        /// </summary>
        private Vector4[] m_tempArray;

        private RenderTargetUsage m_renderTargetUsage;

        /// <summary>
        /// Static, so it is shared by every RenderAPI instance. Each constructor resets it, and
        /// each DrawBar call advances it by 0.1 to animate the wave.
        /// </summary>
        private static float sinusOffset;

        private Color m_fluidFgColor;
        private Color m_fluidBgColor;

        /// <summary>
        /// bgColor clears the light target in Present, and fgColor is the directional light's
        /// color.
        /// </summary>
        public void setColor(Color bgColor, Color fgColor) {
            this.m_fluidFgColor = fgColor;
            this.m_fluidBgColor = bgColor;
        }

        public Matrix World
        {
            get { return m_worldMatrix; }
            set { m_worldMatrix = value; }
        }

        public Matrix View
        {
            get { return m_cameraViewMatrix; }
            set { m_cameraViewMatrix = value; }
        }

        public Matrix Projection
        {
            get { return m_cameraProjectionMatrix; }
            set { m_cameraProjectionMatrix = value; }
        }

        public Vector3 CameraPosition
        {
            get { return m_cameraPosition; }
            set { m_cameraPosition = value; }
        }

        // Expose render targets so we can dump them to the screen
        public RenderTarget2D ColorBuffer
        {
            get { return m_colorBuffer; }
        }

        public RenderTarget2D NormalBuffer
        {
            get { return m_normalBuffer; }
        }

        public RenderTarget2D DepthBuffer
        {
            get { return m_depthBuffer; }
        }

        public RenderTarget2D ExtraBuffer
        {
            get { return m_extraBuffer; }
        }

        public RenderAPI(GraphicsDevice device, SpriteBatch spritebatch, ContentManager content)
        {
            this.m_device = device;
            this.m_content = content;

            RenderAPI.sinusOffset = 0.0f;

            int backBufferWidth = m_device.PresentationParameters.BackBufferWidth;
            int backBufferHeight = m_device.PresentationParameters.BackBufferHeight;
            // All four targets match the back buffer size. Only the color target has a 24-bit
            // depth buffer, and the depth target stores single floats.
            m_colorBuffer = new RenderTarget2D(m_device, backBufferWidth, backBufferHeight, false, SurfaceFormat.Color, DepthFormat.Depth24, 0, RenderTargetUsage.DiscardContents);
            m_normalBuffer = new RenderTarget2D(m_device, backBufferWidth, backBufferHeight, false, SurfaceFormat.Color, DepthFormat.None, 0, RenderTargetUsage.DiscardContents);
            m_depthBuffer = new RenderTarget2D(m_device, backBufferWidth, backBufferHeight, false, SurfaceFormat.Single, DepthFormat.None, 0, RenderTargetUsage.DiscardContents);
            m_extraBuffer = new RenderTarget2D(m_device, backBufferWidth, backBufferHeight, false, SurfaceFormat.Color, DepthFormat.None, 0, RenderTargetUsage.DiscardContents);

            m_effectRenderInstances = m_content.Load<Effect>("Effects\\Render\\Deferred\\RenderGbufferInstance");
            m_effectDirectionalLight = m_content.Load<Effect>("Effects\\Render\\Deferred\\DirectionalLight");
            m_effectRestoreZbuffer = m_content.Load<Effect>("Effects\\Render\\Deferred\\RestoreZbuffer");

            m_drawQuad = new DrawQuad(m_device);

            // Half a texel in texture coordinates, passed to the light effect; at 1280 pixels
            // wide, X is 0.5 / 1280 = 0.000390625.
            m_halfPixel.X = 0.5f / backBufferWidth;
            m_halfPixel.Y = 0.5f / backBufferHeight;

            m_spriteBatch = spritebatch;
            m_clearGBuffer = new ClearGBuffer(m_device, m_content);
            // This declaration is set on the device in Present before the light quad is drawn.
            m_myVertexDeclaration = new VertexDeclaration(VertexPositionColorTexture.VertexElements);

            m_tempArray = new Vector4[RenderAPI.m_maxInstances];

            m_fluidFgColor = Color.Green;
            m_fluidBgColor = Color.DarkGreen;
        }

        public InstancedModel CreateInstancedModel(Model model)
        {
            InstancedModel instancedModel = InstancedObjectCreator.Create(m_device, model, m_maxInstances);

            return instancedModel;
        }

        public void GBufferEnable()
        {
            // Saves the current usage so GBufferDisable can restore it. Call this before
            // GBufferDisable, which always writes the saved value back.
            m_renderTargetUsage = m_device.PresentationParameters.RenderTargetUsage;
            m_device.SetRenderTarget(0, m_colorBuffer);
            m_device.SetRenderTarget(1, m_normalBuffer);
            m_device.SetRenderTarget(2, m_depthBuffer);
            m_bIsGBufferActive = true;
        }

        /// <summary>
        /// Same as GBufferEnable, but can switch the device to PreserveContents so the targets keep
        /// their contents across target changes.
        /// </summary>
        public void GBufferEnable(bool bKeepContent)
        {
            m_renderTargetUsage = m_device.PresentationParameters.RenderTargetUsage;
            if (bKeepContent)
            {
                m_device.PresentationParameters.RenderTargetUsage = RenderTargetUsage.PreserveContents;
            }
            m_device.SetRenderTarget(0, m_colorBuffer);
            m_device.SetRenderTarget(1, m_normalBuffer);
            m_device.SetRenderTarget(2, m_depthBuffer);
            m_bIsGBufferActive = true;
        }

        /// <summary>
        /// Unbinds the three G-buffer targets, returning target 0 to the back buffer, and restores
        /// the usage saved by GBufferEnable.
        /// </summary>
        public void GBufferDisable()
        {
            m_device.SetRenderTarget(0, null);
            m_device.SetRenderTarget(1, null);
            m_device.SetRenderTarget(2, null);
            m_bIsGBufferActive = false;
            m_device.PresentationParameters.RenderTargetUsage = m_renderTargetUsage;
        }

        /// <summary>
        /// Depth testing is turned on and blending off before ClearGBuffer.Process draws into
        /// whatever targets are bound.
        /// </summary>
        public void Clear(Color color)
        {
            m_device.RenderState.DepthBufferEnable = true;
            m_device.RenderState.AlphaBlendEnable = false;
            m_clearGBuffer.Process(color);
        }

        public Light AddLight(Vector3 position, LightType lightType)
        {
            Light newLight = null;

            return newLight;
        }

        public void RemoveLight(Light light)
        {
        }

        /// <summary>
        /// Lights the G-buffer into m_extraBuffer and draws the result to the back buffer. It reads
        /// the G-buffer targets as textures, so call it after GBufferDisable.
        /// </summary>
        public void Present()
        {
            bool bIsDepthBufferEnabledSave = m_device.RenderState.DepthBufferEnable;
            m_device.RenderState.DepthBufferEnable = false;

            // Set Vertex Declaration
            m_device.VertexDeclaration = m_myVertexDeclaration;

            // Additive One/One blending, so the light pass adds onto the cleared background color.
            m_device.RenderState.AlphaBlendEnable = true;
            m_device.RenderState.AlphaBlendOperation = BlendFunction.Add;
            m_device.RenderState.SourceBlend = Blend.One;
            m_device.RenderState.DestinationBlend = Blend.One;

            m_device.SetRenderTarget(0, m_extraBuffer);
            m_device.Clear(this.m_fluidBgColor);
            // The single light points down and toward negative Z, and uses the foreground color.
            DrawDirectionalLight(new Vector3(0, -10, -2), this.m_fluidFgColor);
            m_device.SetRenderTarget(0, null);
            m_device.RenderState.AlphaBlendEnable = false;

            // Restores the depth setting saved above, then forces depth on for the composite
            // below.
            m_device.RenderState.DepthBufferEnable = bIsDepthBufferEnabledSave;

            m_spriteBatch.Begin(SpriteBlendMode.None, SpriteSortMode.Deferred, SaveStateMode.None);
            m_device.RenderState.DepthBufferEnable = true;

            // Gives the restore effect the depth target so it can be sampled while the lit image
            // is drawn.
            m_effectRestoreZbuffer.Parameters["DepthTexture"].SetValue(m_depthBuffer.GetTexture());

            m_effectRestoreZbuffer.Begin();
            {
                foreach (EffectPass pass in m_effectRestoreZbuffer.CurrentTechnique.Passes)
                {
                    // Begin current pass
                    pass.Begin();

                    // The lit image is drawn as one full-size sprite at the origin inside each
                    // pass of the restore effect.
                    m_spriteBatch.Draw(m_extraBuffer.GetTexture(), Vector2.Zero, Color.White);

                    // End the current pass
                    pass.End();
                }
            }
            m_effectRestoreZbuffer.End();

            m_spriteBatch.End();
        }

        /// <summary>
        /// Draws positionArraySize copies of the model at the given positions, in batches of at
        /// most m_maxInstances, using the camera matrices and World set on this object.
        /// </summary>
        public void DrawInstances(Vector4[] positionArray, int positionArraySize, InstancedModel model, Color color)
        {
            m_device.RenderState.DepthBufferEnable = true;
            m_device.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
            m_device.RenderState.AlphaBlendEnable = false;

            // Transformation
            m_effectRenderInstances.Parameters["View"].SetValue(m_cameraViewMatrix);
            m_effectRenderInstances.Parameters["Projection"].SetValue(m_cameraProjectionMatrix);
            m_effectRenderInstances.Parameters["World"].SetValue(m_worldMatrix);
            m_effectRenderInstances.Parameters["InputColor"].SetValue(color.ToVector3());

            m_device.VertexDeclaration = model.VertexDeclaration;
            m_device.Vertices[0].SetSource(
                model.VertexBuffer, 0, VertexPositionNormalInstance.SizeInBytes);
            m_device.Indices = model.IndexBuffer;

            m_effectRenderInstances.Begin();
            {
                int numberOfIndizes;
                // With 500 positions the batches hold 240, 240 and 20 copies.
                for (int i = 0; i < positionArraySize; i += m_maxInstances)
                {
                    int iBlockSize = positionArraySize - i;
                    if (iBlockSize > m_maxInstances)
                    {
                        iBlockSize = m_maxInstances;
                    }

                    // Triangle count for this batch, since three indices make one triangle. A
                    // 36-index mesh in a 20-copy batch gives 36 * 20 / 3 = 240 triangles, which
                    // covers only the first 20 copies in the index buffer.
                    numberOfIndizes = model.ModelIndices * iBlockSize / 3;

                    Array.Copy(positionArray, i, m_tempArray, 0, iBlockSize);

                    // The whole staging array is sent for each batch, and CommitChanges pushes the
                    // new positions before the pass begins.
                    m_effectRenderInstances.Parameters["positionArray"].SetValue(m_tempArray);
                    m_effectRenderInstances.CommitChanges();
                    m_effectRenderInstances.CurrentTechnique.Passes[0].Begin();
                    // The vertex range is the whole batch buffer; the primitive count is what
                    // limits how many copies are drawn.
                    m_device.DrawIndexedPrimitives(PrimitiveType.TriangleList,
                        0, 0, model.BatchModelVertices, 0, numberOfIndizes);
                    m_effectRenderInstances.CurrentTechnique.Passes[0].End();
                }
            }
            m_effectRenderInstances.End();
        }

        /// <summary>
        /// Draws a row of all m_maxInstances copies, spanning sizeInProcent percent of
        /// maxSizeInPixels, with Y offsets that wave over time. With bInverse the row extends
        /// toward negative X.
        /// </summary>
        public void DrawBar(Vector2 position, int sizeInProcent, int maxSizeInPixels, InstancedModel model, bool bInverse)
        {
            Color color = Color.White;
            // Integer math: 400 pixels at 50 percent gives 200, and 33 percent of 10 gives 3.
            int sizeInPixel = (maxSizeInPixels * sizeInProcent) / 100;

            // Spacing between copies: the size is divided by 10 and spread over 240 copies, so 200
            // pixels gives 200 / 10 / 240 ≈ 0.083 per copy.
            float sizeOfOnePixel = (sizeInPixel / 10.0f) / (float)m_maxInstances;
            float positionInOpenGlX = position.X / 10.0f;
            float positionInOpenGlY = position.Y / 10.0f;

            RenderAPI.sinusOffset += 0.1f;

            if (!bInverse)
            {
                for (int i = 0; i < m_maxInstances; i++)
                {
                    // Two sines at different frequencies are summed and divided by 3, so the Y
                    // offset stays within about ±0.67.
                    float sinFactor = (float)Math.Sin(RenderAPI.sinusOffset + i / 10.0);
                    sinFactor += (float)Math.Sin(RenderAPI.sinusOffset + (i * 2.0) / 10.0);
                    sinFactor /= 3.0f;
                    m_tempArray[i].X = -64.0f + (positionInOpenGlX + (sizeOfOnePixel * i));
                    m_tempArray[i].Y = 36.0f - positionInOpenGlY + sinFactor;
                    m_tempArray[i].Z = -5.0f;
                }
            }
            else
            {
                // Negating the step makes X decrease as i grows, so the row grows leftward from
                // the start point.
                sizeOfOnePixel = -sizeOfOnePixel;
                for (int i = (m_maxInstances - 1); i >= 1; i--)
                {
                    float sinFactor = (float)Math.Sin(RenderAPI.sinusOffset + i / 10.0);
                    sinFactor += (float)Math.Sin(RenderAPI.sinusOffset + (i * 2.0) / 10.0);
                    sinFactor /= 3.0f;
                    m_tempArray[i].X = -64.0f + (positionInOpenGlX + (sizeOfOnePixel * i));
                    m_tempArray[i].Y = 36.0f - positionInOpenGlY + sinFactor;
                    m_tempArray[i].Z = -5.0f;
                }
            }

            m_device.RenderState.AlphaBlendEnable = false;

            // Transformation
            Vector3 eye = new Vector3(0.0f, 0.0f, 0.0f); // Kamera Position aka eye
            Vector3 forward = new Vector3(0.0f, 0.0f, -5.0f);  // Ziel center
            Vector3 upverctor = new Vector3(0.0f, 1.0f, 0.0f); // obenRichtung
            // A fixed camera at the origin looks down negative Z through a 256 by 144 orthographic
            // view, replacing the caller's View and Projection for this draw.
            m_effectRenderInstances.Parameters["View"].SetValue(Matrix.CreateLookAt(eye, forward, upverctor));
            m_effectRenderInstances.Parameters["Projection"].SetValue(Matrix.CreateOrthographic(256.0f, 144.0f, 1.0f, 2000.0f));
            m_effectRenderInstances.Parameters["World"].SetValue(Matrix.Identity * Matrix.CreateScale(2.0f));
            m_effectRenderInstances.Parameters["InputColor"].SetValue(color.ToVector3());

            m_device.VertexDeclaration = model.VertexDeclaration;
            m_device.Vertices[0].SetSource(
                model.VertexBuffer, 0, VertexPositionNormalInstance.SizeInBytes);
            m_device.Indices = model.IndexBuffer;

            m_effectRenderInstances.Begin();

            // Always draws every copy in the buffer whatever sizeInProcent is; the percentage
            // changes only their spacing.
            int numberOfIndizesForNumberOfInstances = model.ModelIndices * RenderAPI.m_maxInstances / 3;

            m_effectRenderInstances.Parameters["positionArray"].SetValue(this.m_tempArray);
            m_effectRenderInstances.CommitChanges();
            m_effectRenderInstances.CurrentTechnique.Passes[0].Begin();
            m_device.DrawIndexedPrimitives(PrimitiveType.TriangleList,
                0, 0, model.BatchModelVertices, 0, numberOfIndizesForNumberOfInstances);
            m_effectRenderInstances.CurrentTechnique.Passes[0].End();

            m_effectRenderInstances.End();
        }

        /// <summary>
        /// Fills the light effect from the three G-buffer textures and the camera, then draws a
        /// quad from (-1,-1) to (1,1) into the bound target.
        /// </summary>
        private void DrawDirectionalLight(Vector3 lightDirection, Color color)
        {
            // Set effect parameters
            m_effectDirectionalLight.Parameters["colorMap"].SetValue(m_colorBuffer.GetTexture());
            m_effectDirectionalLight.Parameters["normalMap"].SetValue(m_normalBuffer.GetTexture());
            m_effectDirectionalLight.Parameters["depthMap"].SetValue(m_depthBuffer.GetTexture());
            m_effectDirectionalLight.Parameters["lightDirection"].SetValue(lightDirection);
            m_effectDirectionalLight.Parameters["Color"].SetValue(color.ToVector3());
            m_effectDirectionalLight.Parameters["cameraPosition"].SetValue(m_cameraPosition);
            // The inverse of view times projection is recomputed from the current camera on every
            // call.
            m_effectDirectionalLight.Parameters["InvertViewProjection"].SetValue(Matrix.Invert(m_cameraViewMatrix * m_cameraProjectionMatrix));
            m_effectDirectionalLight.Parameters["halfPixel"].SetValue(m_halfPixel);

            // Calculate the current directional light contribution
            m_effectDirectionalLight.Begin();
            m_effectDirectionalLight.Techniques[0].Passes[0].Begin();
            m_drawQuad.Draw(Vector2.One * -1, Vector2.One);
            m_effectDirectionalLight.Techniques[0].Passes[0].End();
            m_effectDirectionalLight.End();
        }
    }
}
