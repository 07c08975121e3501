/*
 * Stores the settings a particle system carries: a texture, a tint color, source and destination
 * blend factors, a force vector, and projection, view and world matrices. Each value is kept in a
 * field behind a plain get/set property, with no checks. Blending defaults to SourceAlpha with
 * One, which adds particles weighted by their alpha onto what is already drawn. The color defaults
 * to opaque white.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Libs.Render.Particles
{
    public abstract class ParticleSystemBase
    {
        private Texture2D m_texture;

        private Vector3 m_force;

        private Matrix m_projectionMatrix;
        private Matrix m_viewMatrix;
        private Matrix m_worldMatrix;

        private Blend m_sourceBlend = Blend.SourceAlpha;
        private Blend m_destinationBlend = Blend.One;

        private Vector4 m_color = Vector4.One;

        /// <summary>
        /// Only the texture is set here; the force and all three matrices start as all-zero structs
        /// until a caller assigns them.
        /// </summary>
        public ParticleSystemBase(Texture2D texDefault)
        {
            m_texture = texDefault;
        }

        public Texture2D Texture
        {
            get { return m_texture; }
            set { m_texture = value; }
        }

        public Vector4 Color
        {
            get { return m_color; }
            set { m_color = value; }
        }

        public Blend SourceBlend
        {
            get { return m_sourceBlend; }
            set { m_sourceBlend = value; }
        }

        public Blend DestinationBlend
        {
            get { return m_destinationBlend; }
            set { m_destinationBlend = value; }
        }

        public Vector3 Force
        {
            get { return m_force; }
            set { m_force = value; }
        }

        public Matrix Projection
        {
            get { return m_projectionMatrix; }
            set { m_projectionMatrix = value; }
        }

        public Matrix View
        {
            get { return m_viewMatrix; }
            set { m_viewMatrix = value; }
        }

        public Matrix World
        {
            get { return m_worldMatrix; }
            set { m_worldMatrix = value; }
        }
    }
}
