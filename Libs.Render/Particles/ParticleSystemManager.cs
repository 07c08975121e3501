/*
 * Hands out and recycles particle systems using two lists: m_active holds systems that are updated
 * and drawn, and m_pool holds idle ones waiting for reuse. Spawn takes a matching system from the
 * pool, or creates one while fewer than MAX_SYSTEMS exist, and gives it the manager's current
 * matrices. Kill, or Update when a system reports false, moves a system back to the pool. Prepare
 * fills the pool ahead of time. One random generator is shared by all systems through Update and
 * Random.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using BeltaRo.Math2;

namespace Libs.Render.Particles
{
    public class ParticleSystemManager
    {
        /// <summary>
        /// Checked only by Spawn when creating a new system; pooled systems count toward the limit.
        /// </summary>
        private const int MAX_SYSTEMS = 64;

        private GraphicsDevice m_device;
        private ContentManager m_contentMgr;
        private Texture2D m_texDefault;

        private Matrix m_projectionMatrix = Matrix.Identity;
        private Matrix m_viewMatrix = Matrix.Identity;
        private Matrix m_worldMatrix = Matrix.Identity;

        private List<IManagedParticleSystem> m_active = new List<IManagedParticleSystem>();
        private List<IManagedParticleSystem> m_pool = new List<IManagedParticleSystem>();

        private MersenneTwister m_rnd = new MersenneTwister();

        /// <summary>
        /// When true, Update moves systems whose Update returns false into the pool; when false,
        /// they stay active and keep being drawn.
        /// </summary>
        private Boolean m_bRecycleEmptySystems = true;

        /// <summary>
        /// When true, spawned systems get a view matrix squeezed to 0.75 along X.
        /// </summary>
        private Boolean m_bIsWidescreen;

        public ParticleSystemManager(GraphicsDevice device, ContentManager contentMgr, Texture2D texDefault)
        {
            m_device = device;
            m_contentMgr = contentMgr;
            m_texDefault = texDefault;
            m_bIsWidescreen = false;
        }

        public ParticleSystemManager(GraphicsDevice device, ContentManager contentMgr, Texture2D texDefault, Boolean bIsWidescreen)
        {
            m_device = device;
            m_contentMgr = contentMgr;
            m_texDefault = texDefault;
            m_bIsWidescreen = bIsWidescreen;
        }

        public bool RecycleEmptySystems
        {
            get { return m_bRecycleEmptySystems; }
            set { m_bRecycleEmptySystems = value; }
        }

        /// <summary>
        /// Sums the particle counts of active systems only; pooled systems are not counted.
        /// </summary>
        public int ParticleCount
        {
            get
            {
                int count = 0;
                for (int i = 0; i < m_active.Count; i++)
                {
                    count += m_active[i].ParticleCount;
                }
                return count;
            }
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

        public float Random()
        {
            return m_rnd.RandomF();
        }

        /// <summary>
        /// Compares by reference. A killed or recycled system reports false, and can report true
        /// again once Spawn hands the same object out.
        /// </summary>
        public Boolean IsAlive(IParticleSystem ps)
        {
            for (int i = 0; i < m_active.Count; i++)
            {
                if (object.ReferenceEquals(m_active[i], ps))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Tops up the pool so that active plus pooled systems reach numSystems; for example, 3
        /// active and 2 pooled with numSystems 10 adds 5. It never removes systems and always
        /// creates the Basic kind.
        /// </summary>
        public void Prepare(int numSystems)
        {
            int existingSystems = m_active.Count + m_pool.Count;

            if (numSystems > existingSystems)
            {
                for (int prepareCount = numSystems - existingSystems; prepareCount > 0; prepareCount--)
                {
                    // for now just add the basic particle system to the pool
                    IManagedParticleSystem newSystem = new Particles.Basic.ParticleSystem(m_device, m_contentMgr, m_texDefault);
                    m_pool.Add(newSystem);
                }
            }
        }

        /// <summary>
        /// Returns null when no pooled system matches and MAX_SYSTEMS systems already exist, or
        /// when the type has no case here.
        /// </summary>
        public IParticleSystem Spawn(ParticleSystemType type)
        {
            /* First search the pool of particle systems, and reuse one if possible */
            for (int poolIndex = 0; poolIndex < m_pool.Count; poolIndex++)
            {
                IManagedParticleSystem ps = m_pool[poolIndex];

                switch ( type )
                {
                    case ParticleSystemType.Basic:
                        // Returning right after RemoveAt keeps the loop from continuing over the
                        // changed list.
                        if (ps is Particles.Basic.ParticleSystem)
                        {
                            m_pool.RemoveAt(poolIndex);
                            m_active.Add(ps);

                            ps.Projection = m_projectionMatrix;
                            Matrix view = m_viewMatrix;
                            if (m_bIsWidescreen) {
                                // Scaling X by 0.75 narrows the image horizontally; x = 4 in view
                                // space becomes 3.
                                view = m_viewMatrix * Matrix.CreateScale(0.75f, 1.0f, 1.0f); 
                            }
                            ps.View = view;
                            ps.World = m_worldMatrix;
                            // Resets the color so a reused system does not keep the tint its
                            // previous user set.
                            ps.Color = Vector4.One;
                            return ps;
                        }
                        break;
                    default:
                        break;
                }
            }

            /* Didn't find one in the pool so try to spawn a new one instead */
            int existingSystems = m_active.Count + m_pool.Count;
            if (existingSystems < MAX_SYSTEMS)
            {
                switch (type)
                {
                    case ParticleSystemType.Basic:
                        {
                            IManagedParticleSystem ps = new Particles.Basic.ParticleSystem(m_device, m_contentMgr, m_texDefault);
                            m_active.Add(ps);

                            ps.Projection = m_projectionMatrix;
                            Matrix view = m_viewMatrix;
                            if (m_bIsWidescreen) {
                                view = m_viewMatrix * Matrix.CreateScale(0.75f, 1.0f, 1.0f); 
                            }
                            ps.View = view;
                            ps.World = m_worldMatrix;
                            ps.Color = Vector4.One;
                            return ps;
                        }
                    default:
                        break;
                }
            }

            return null;
        }

        /// <summary>
        /// Has no effect when the system is not active, so killing twice or killing a pooled system
        /// changes nothing.
        /// </summary>
        public void Kill(IParticleSystem ps)
        {
            int index = IndexOf(ps);

            if (index >= 0)
            {
                IManagedParticleSystem mps = m_active[index];
                m_active.RemoveAt(index);
                m_pool.Add(mps);
            }
        }

        public void Update()
        {
            // Runs backward so RemoveAt does not shift systems that are still to be visited.
            for (int i = m_active.Count - 1; i >= 0; i--)
            {
                IManagedParticleSystem ps = m_active[i];
                // Each system advances with the shared generator, and a false result marks it for
                // recycling.
                if (ps.Update(m_rnd) == false)
                {
                    if (m_bRecycleEmptySystems)
                    {
                        m_active.RemoveAt(i);
                        m_pool.Add(ps);
                    }
                }
            }
        }

        /// <summary>
        /// Draws active systems in list order; List.Add appends, so newly spawned or reused systems
        /// are drawn last.
        /// </summary>
        public void Draw() {
            for (int i = 0; i < m_active.Count; i++) {
                m_active[i].Draw();
            }
        }

        /// <summary>
        /// Reference lookup used by Kill. It is the same test as IsAlive but returns the position,
        /// or -1.
        /// </summary>
        private int IndexOf(IParticleSystem ps)
        {
            for (int i = 0; i < m_active.Count; i++)
            {
                if (object.ReferenceEquals(m_active[i], ps))
                    return i;
            }
            return -1;
        }
    }
}
