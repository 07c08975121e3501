// Stands in for XNA 3.1's SpriteBlendMode, SaveStateMode and SpriteBatch.Begin(SpriteBlendMode[, SpriteSortMode,
// SaveStateMode[, Matrix]]), which MonoGame (XNA 4.0) replaced by state objects. As in 3.1: AlphaBlend blends
// non-premultiplied colours, Begin sets the render states 3.1's SpriteBatch set (blending, culling, no depth
// buffer) and leaves the scissor test as GraphicsDevice.RenderState.ScissorTestEnable has it.
namespace Microsoft.Xna.Framework.Graphics
{
	public enum SpriteBlendMode
	{
		None,
		AlphaBlend,
		Additive
	}

	public enum SaveStateMode
	{
		None
	}

	public static class SpriteBatchXna31
	{
		extension(SpriteBatch batch)
		{
			public void Begin(SpriteBlendMode blendMode)
			{
				batch.Begin(blendMode, SpriteSortMode.Deferred, SaveStateMode.None);
			}

			public void Begin(SpriteBlendMode blendMode, SpriteSortMode sortMode, SaveStateMode stateMode)
			{
				batch.Begin(blendMode, sortMode, stateMode, Matrix.Identity);
			}

			public void Begin(SpriteBlendMode blendMode, SpriteSortMode sortMode, SaveStateMode stateMode, Matrix transformMatrix)
			{
				RenderState renderState = batch.GraphicsDevice.RenderState;
				renderState.SYS_SetSpriteBatchStates(blendMode);
				batch.Begin(sortMode, renderState.SYS_BlendState, SamplerState.LinearClamp,
							DepthStencilState.None, renderState.SYS_RasterizerState, null, transformMatrix);
			}
		}
	}
}
