// Stands in for XNA 3.1's GraphicsDevice.RenderState: the render states the code sets one at a time, kept per
// device with 3.1's defaults, and handed on to MonoGame's immutable BlendState, DepthStencilState and
// RasterizerState (one state object for each set of values, made when first needed).
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Microsoft.Xna.Framework.Graphics
{
	/// <summary>
	/// Each GraphicsDevice gets one RenderState the first time the RenderState extension property
	/// is read, kept in a ConditionalWeakTable so the entry goes with the device. Each setter of a
	/// mirrored state stores the value and at once puts a cached MonoGame state object on the
	/// device, keyed on the fields that object depends on. With blending off, the blend key becomes
	/// One and Zero plus the blend factor, so all such settings share one BlendState.
	/// </summary>
	public sealed class RenderState
	{
		static readonly ConditionalWeakTable<GraphicsDevice, RenderState> g_renderStates = new ConditionalWeakTable<GraphicsDevice, RenderState>();

		readonly GraphicsDevice m_device;
		readonly Dictionary<(Blend, Blend, Color), BlendState> m_blendStates = new Dictionary<(Blend, Blend, Color), BlendState>();
		readonly Dictionary<(CullMode, bool), RasterizerState> m_rasterizerStates = new Dictionary<(CullMode, bool), RasterizerState>();

		bool m_bAlphaBlendEnable;
		Blend m_sourceBlend = Blend.One;
		Blend m_destinationBlend = Blend.Zero;
		Color m_blendFactor = Color.White;
		Blend m_alphaSourceBlend = Blend.One;
		Blend m_alphaDestinationBlend = Blend.Zero;
		BlendFunction m_alphaBlendOperation = BlendFunction.Add;
		bool m_bDepthBufferEnable = true;
		CullMode m_cullMode = CullMode.CullCounterClockwiseFace;
		bool m_bScissorTestEnable;

		RenderState(GraphicsDevice device)
		{
			m_device = device;
		}

		internal static RenderState Of(GraphicsDevice device)
		{
			return g_renderStates.GetValue(device, d => new RenderState(d));
		}

		public bool AlphaBlendEnable
		{
			get { return m_bAlphaBlendEnable; }
			set { m_bAlphaBlendEnable = value; m_device.BlendState = SYS_BlendState; }
		}

		public Blend SourceBlend
		{
			get { return m_sourceBlend; }
			set { m_sourceBlend = value; m_device.BlendState = SYS_BlendState; }
		}

		public Blend DestinationBlend
		{
			get { return m_destinationBlend; }
			set { m_destinationBlend = value; m_device.BlendState = SYS_BlendState; }
		}

		// The three alpha-channel states below take effect in 3.1 only while SeparateAlphaBlendEnabled is set, which
		// nothing sets (3.1's default is off): the alpha channel blends as the colour does, so they are only kept.
		public Blend AlphaSourceBlend
		{
			get { return m_alphaSourceBlend; }
			set { m_alphaSourceBlend = value; }
		}

		public Blend AlphaDestinationBlend
		{
			get { return m_alphaDestinationBlend; }
			set { m_alphaDestinationBlend = value; }
		}

		public BlendFunction AlphaBlendOperation
		{
			get { return m_alphaBlendOperation; }
			set { m_alphaBlendOperation = value; }
		}

		public Color BlendFactor
		{
			get { return m_blendFactor; }
			set { m_blendFactor = value; m_device.BlendState = SYS_BlendState; }
		}

		public bool DepthBufferEnable
		{
			get { return m_bDepthBufferEnable; }
			set
			{
				m_bDepthBufferEnable = value;
				m_device.DepthStencilState = (value ? DepthStencilState.Default : DepthStencilState.None);
			}
		}

		public CullMode CullMode
		{
			get { return m_cullMode; }
			set { m_cullMode = value; m_device.RasterizerState = SYS_RasterizerState; }
		}

		public bool ScissorTestEnable
		{
			get { return m_bScissorTestEnable; }
			set { m_bScissorTestEnable = value; m_device.RasterizerState = SYS_RasterizerState; }
		}

		/// <summary>
		/// The states 3.1's SpriteBatch.Begin set on the device (and left there with SaveStateMode.None).
		/// </summary>
		internal void SYS_SetSpriteBatchStates(SpriteBlendMode blendMode)
		{
			m_bAlphaBlendEnable = (blendMode != SpriteBlendMode.None);
			if (blendMode == SpriteBlendMode.AlphaBlend) {
				m_sourceBlend = Blend.SourceAlpha;
				m_destinationBlend = Blend.InverseSourceAlpha;
			} else if (blendMode == SpriteBlendMode.Additive) {
				m_sourceBlend = Blend.SourceAlpha;
				m_destinationBlend = Blend.One;
			}
			m_cullMode = CullMode.CullCounterClockwiseFace;
			m_bDepthBufferEnable = false;
		}

		internal BlendState SYS_BlendState
		{
			get
			{
				var key = (m_bAlphaBlendEnable ? (m_sourceBlend, m_destinationBlend, m_blendFactor)
											   : (Blend.One, Blend.Zero, m_blendFactor));
				BlendState state;
				if (!m_blendStates.TryGetValue(key, out state)) {
					state = new BlendState();
					state.ColorSourceBlend = state.AlphaSourceBlend = key.Item1;
					state.ColorDestinationBlend = state.AlphaDestinationBlend = key.Item2;
					state.ColorBlendFunction = state.AlphaBlendFunction = BlendFunction.Add;
					state.BlendFactor = key.Item3;
					m_blendStates.Add(key, state);
				}
				return state;
			}
		}

		internal RasterizerState SYS_RasterizerState
		{
			get
			{
				var key = (m_cullMode, m_bScissorTestEnable);
				RasterizerState state;
				if (!m_rasterizerStates.TryGetValue(key, out state)) {
					state = new RasterizerState();
					state.CullMode = m_cullMode;
					state.ScissorTestEnable = m_bScissorTestEnable;
					m_rasterizerStates.Add(key, state);
				}
				return state;
			}
		}
	}

	public static class GraphicsDeviceRenderStateXna31
	{
		extension(GraphicsDevice device)
		{
			public RenderState RenderState
			{
				get { return Microsoft.Xna.Framework.Graphics.RenderState.Of(device); }
			}
		}
	}
}
