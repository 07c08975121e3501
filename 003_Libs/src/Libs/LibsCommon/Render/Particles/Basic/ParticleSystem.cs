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

		private Effect m_effectPointSprites;

		private VertexDeclaration m_vertexDecl;
		private DynamicVertexBuffer m_vertexBuffer;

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
			m_effectPointSprites = contentMgr.Load<Effect>("Effects/PointSprites");

			m_vertexDecl = new VertexDeclaration(device, VertexPositionColorSize.VertexElements);
			m_vertexBuffer = new DynamicVertexBuffer(device, VertexPositionColorSize.SizeInBytes * MAX_PARTICLES, BufferUsage.Points);

			m_particleCount = 0;

			Emitter emitter = new Emitter();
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

		public bool Update(MersenneTwister rnd)
		{
			bool isEmit = true;
			if (m_emitter.EmitterDecayTime >= 0)
			{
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

			Vector3 particleForce = Force;

			int p;
			for (p = 0; p < m_particleCount; p++)
			{
				if (m_data[p].Decay > 0)
				{
					m_data[p].OldPos = m_positions[p].Position;
					Vector3.Add(ref m_positions[p].Position, ref m_data[p].Velocity, out m_positions[p].Position);
					Vector3.Add(ref m_data[p].Velocity, ref particleForce, out m_data[p].Velocity);

					m_positions[p].Size += m_data[p].SizeDelta;

					m_data[p].OldColor = m_positions[p].Color;
					Vector4.Add(ref m_positions[p].Color, ref m_data[p].ColorDelta, out m_positions[p].Color);

					m_data[p].Decay--;
				}
				else
				{
					m_particleCount--;
					VertexPositionColorSize pos = m_positions[m_particleCount];
					m_positions[m_particleCount] = m_positions[p];
					m_positions[p] = pos;
					ParticleData data = m_data[m_particleCount];
					m_data[m_particleCount] = m_data[p];
					m_data[p] = data;
				}
			}

			m_bReady = false;
			if (m_particleCount > 0)
			{
				m_device.Vertices[0].SetSource(null, 0, 0);
				try
				{
					m_vertexBuffer.SetData<VertexPositionColorSize>(m_positions, 0, m_particleCount);
					m_bReady = true;
				}
				catch (Exception e)
				{
					Util.DebugEx.ExceptionLog.Add(Util.DebugEx.LogEntryType.Warning, e);
				}
			}

			return m_particleCount > 0;
		}

		public void Draw()
		{
			if (!m_bReady || m_particleCount <= 0 || Texture == null)
				return;

			GraphicsDevice device = m_device;

			device.RenderState.DepthBufferEnable = false;
			device.RenderState.CullMode = CullMode.CullCounterClockwiseFace;

			device.RenderState.AlphaBlendEnable = true;
			device.RenderState.AlphaSourceBlend = Blend.One;
			device.RenderState.AlphaDestinationBlend = Blend.Zero;

			device.RenderState.DestinationBlend = DestinationBlend;
			device.RenderState.SourceBlend = SourceBlend;

			device.RenderState.PointSpriteEnable = true;
			device.RenderState.BlendFactor = new Color(1f, 1f, 1f, 1f);

			Matrix match = World * View * Projection;

			m_effectPointSprites.Parameters["WorldViewProjection"].SetValue(match);
			m_effectPointSprites.Parameters["Tex0"].SetValue(Texture);
			m_effectPointSprites.Parameters["Color"].SetValue(Color);

			device.VertexDeclaration = m_vertexDecl;
			device.Vertices[0].SetSource(m_vertexBuffer, 0, VertexPositionColorSize.SizeInBytes);

			m_effectPointSprites.Begin();
			m_effectPointSprites.CurrentTechnique.Passes[0].Begin();

			device.DrawPrimitives(PrimitiveType.PointList, 0, m_particleCount);

			m_effectPointSprites.CurrentTechnique.Passes[0].End();
			m_effectPointSprites.End();
		}

		public IParticleEmitter Emitter { get { return m_emitter; } }
		public int ParticleCount { get { return m_particleCount; } }
	}
}
