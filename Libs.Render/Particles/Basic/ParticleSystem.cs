/*
 * Runs a CPU-side particle system. Update advances emission and every live particle by one step,
 * and Draw turns the live particles into screen-aligned textured quads. Particle state lives in
 * two parallel arrays of 1000 slots: one holds position, color and size, and the other holds
 * velocity, decay and per-step deltas. The first m_particleCount entries of both arrays are live
 * and stay aligned by index. The emitter writes new particles into those arrays and raises the
 * count. Draw needs m_bReady, which only Update sets, so nothing is drawn until Update has run and
 * left particles alive.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using BeltaRo.Math2;

namespace Libs.Render.Particles.Basic
{
	public class ParticleSystem : ParticleSystemBase, IManagedParticleSystem
	{
		private const int MAX_PARTICLES = 1000;

		private VertexPositionColorSize[] m_positions = new VertexPositionColorSize[MAX_PARTICLES];
		private ParticleData[] m_data = new ParticleData[MAX_PARTICLES];

		private GraphicsDevice m_device;

		private BasicEffect m_effectQuads;
		/// <summary>
		/// Six vertices per particle, rebuilt on every Draw. The capacity of 6000 matches
		/// MAX_PARTICLES.
		/// </summary>
		private VertexPositionColorTexture[] m_quads = new VertexPositionColorTexture[MAX_PARTICLES * 6];

		private int m_particleCount;

		private bool m_bReady = false;

		private IEmitter m_emitter;
		public IEmitter EmitterEx
		{
			get { return m_emitter; }
			set { m_emitter = value; }
		}

		public ParticleSystem(GraphicsDevice device, ContentManager contentMgr, Texture2D texDefault)
			: base(texDefault)
		{
			m_device = device;
			m_effectQuads = new BasicEffect(device);
			m_effectQuads.TextureEnabled = true;
			m_effectQuads.VertexColorEnabled = true;

			m_particleCount = 0;

			Emitter emitter = new Emitter();
			// A negative EmitterDecayTime skips the countdown in Update, so this default emitter
			// emits on every call.
			emitter.EmitterDecayTime = -1;
			emitter.EmitsPerFrame	= 1f;
			emitter.EmitsPerFrameVar	= 0f;
			emitter.Pitch		= 0f;
			emitter.PitchVar		= MathHelper.ToRadians(40);
			emitter.YawVar		= 0f;

			emitter.Decay		= 50;
			emitter.DecayVar		= 20;
			emitter.Speed		= 3f;
			emitter.SpeedVar		= 2.5f;
			emitter.StartColor	= new Vector4(1, 1, 1, 1);
			emitter.EndColor		= new Vector4(1, 1, 0, 0);
			emitter.StartSize	= 55;
			emitter.EndSize		= 100;
			m_emitter = emitter;
		}

		/// <summary>
		/// Returns true while at least one particle is still alive after this step.
		/// </summary>
		public bool Update(MersenneTwister rnd)
		{
			bool isEmit = true;
			if (m_emitter.EmitterDecayTime >= 0)
			{
				// A finite emitter counts EmitterDecay down once per call. When it would drop
				// below zero it is pinned at 0, which also stops emission on every later call.
				m_emitter.EmitterDecay -= 1;
				if (m_emitter.EmitterDecay < 0)
				{
					m_emitter.EmitterDecay = 0;
					isEmit = false;
				}
			}

			if (isEmit)
			{
				m_emitter.Emit(rnd, m_positions, m_data, ref m_particleCount);
			}

			// A local copy of Force so it can be passed by ref to Vector3.Add.
			Vector3 particleForce = Force;

			int p;
			for (p = 0; p < m_particleCount; p++)
			{
				if (m_data[p].Decay > 0)
				{
					// Position moves by the velocity from before this step, and the force is added
					// afterward. For example, velocity (0,3,0) with force (0,-1,0) moves the
					// particle up 3 and leaves velocity (0,2,0) for the next step.
					m_data[p].OldPos = m_positions[p].Position;
					Vector3.Add(ref m_positions[p].Position, ref m_data[p].Velocity, out m_positions[p].Position);
					Vector3.Add(ref m_data[p].Velocity, ref particleForce, out m_data[p].Velocity);

					m_positions[p].Size += m_data[p].SizeDelta;

					m_data[p].OldColor = m_positions[p].Color;
					Vector4.Add(ref m_positions[p].Color, ref m_data[p].ColorDelta, out m_positions[p].Color);

					// Decay counts the remaining steps. A particle emitted with Decay 50 moves 50
					// times and is removed on the following call.
					m_data[p].Decay--;
				}
				else
				{
					// Swap-remove: the dead particle trades places with the last live one in both
					// arrays and the count shrinks. This keeps live entries packed at the front
					// without shifting the rest.
					m_particleCount--;
					VertexPositionColorSize pos = m_positions[m_particleCount];
					m_positions[m_particleCount] = m_positions[p];
					m_positions[p] = pos;
					ParticleData data = m_data[m_particleCount];
					m_data[m_particleCount] = m_data[p];
					m_data[p] = data;
				}
			}

			m_bReady = m_particleCount > 0;

			return m_particleCount > 0;
		}

		public void Draw()
		{
			// m_bReady and the count come from the last Update; without a texture there is nothing
			// to sample.
			if (!m_bReady || m_particleCount <= 0 || Texture == null)
				return;

			GraphicsDevice device = m_device;

			// SourceBlend and DestinationBlend come from the base class, while alpha is written
			// straight from the source.
			device.RenderState.DepthBufferEnable = false;
			device.RenderState.CullMode = CullMode.CullCounterClockwiseFace;

			device.RenderState.AlphaBlendEnable = true;
			device.RenderState.AlphaSourceBlend = Blend.One;
			device.RenderState.AlphaDestinationBlend = Blend.Zero;

			device.RenderState.DestinationBlend = DestinationBlend;
			device.RenderState.SourceBlend = SourceBlend;

			device.RenderState.BlendFactor = new Color(1f, 1f, 1f, 1f);

			// One combined matrix takes each particle position directly to clip space.
			Matrix match = World * View * Projection;

			// No point sprites on MonoGame: each particle is a screen aligned textured quad, Size pixels wide
			float pixelX = 1f / device.Viewport.Width;
			float pixelY = 1f / device.Viewport.Height;
			for (int p = 0; p < m_particleCount; p++)
			{
				Vector4 clip = Vector4.Transform(m_positions[p].Position, match);
				// W at or below zero means the particle is at or behind the eye plane. Dividing by
				// it would flip or blow up the point, so its quad collapses to zero size.
				bool behind = clip.W <= 0f;
				Vector3 center = behind ? Vector3.Zero : new Vector3(clip.X, clip.Y, clip.Z) / clip.W;
				// Normalized device coordinates span 2 across the viewport, so half-extent
				// Size/width gives a quad Size pixels wide. For example, Size 55 on a 1100-pixel
				// viewport gives halfX 0.05, so the width is 0.1 of 2, or 55 pixels.
				float halfX = behind ? 0f : m_positions[p].Size * pixelX;
				float halfY = behind ? 0f : m_positions[p].Size * pixelY;
				Color color = new Color(m_positions[p].Color);

				int v = p * 6;
				// NDC y grows upward while texture v grows downward, so the top-left corner takes
				// UV (0,0).
				m_quads[v + 0] = new VertexPositionColorTexture(new Vector3(center.X - halfX, center.Y + halfY, center.Z), color, new Vector2(0, 0));
				m_quads[v + 1] = new VertexPositionColorTexture(new Vector3(center.X + halfX, center.Y + halfY, center.Z), color, new Vector2(1, 0));
				m_quads[v + 2] = new VertexPositionColorTexture(new Vector3(center.X + halfX, center.Y - halfY, center.Z), color, new Vector2(1, 1));
				// The two triangles are corners 0-1-2 and 0-2-5, sharing the 0-2 diagonal.
				m_quads[v + 3] = m_quads[v + 0];
				m_quads[v + 4] = m_quads[v + 2];
				m_quads[v + 5] = new VertexPositionColorTexture(new Vector3(center.X - halfX, center.Y - halfY, center.Z), color, new Vector2(0, 1));
			}

			m_effectQuads.Texture = Texture;
			// The base Color tints every particle on top of its own vertex color. The quads are
			// already in device coordinates, so no effect matrices are set here.
			m_effectQuads.DiffuseColor = new Vector3(Color.X, Color.Y, Color.Z);
			m_effectQuads.Alpha = Color.W;
			m_effectQuads.CurrentTechnique.Passes[0].Apply();

			// Each particle contributes two triangles.
			device.DrawUserPrimitives(PrimitiveType.TriangleList, m_quads, 0, m_particleCount * 2);
		}

		public IParticleEmitter Emitter { get { return m_emitter; } }
		public int ParticleCount { get { return m_particleCount; } }
	}
}
