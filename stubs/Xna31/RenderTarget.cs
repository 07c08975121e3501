// Stands in for XNA 3.1's GraphicsDevice.SetRenderTarget(index, target) and RenderTarget2D.GetTexture(). In XNA 4.0
// a render target is itself the texture, and the targets of several indices are set together.
namespace Microsoft.Xna.Framework.Graphics
{
	public static class RenderTargetXna31
	{
		static readonly System.Runtime.CompilerServices.ConditionalWeakTable<GraphicsDevice, RenderTarget2D[]> g_targets =
			new System.Runtime.CompilerServices.ConditionalWeakTable<GraphicsDevice, RenderTarget2D[]>();

		extension(RenderTarget2D renderTarget)
		{
			public Texture2D GetTexture()
			{
				return renderTarget;
			}
		}

		extension(GraphicsDevice device)
		{
			/// <summary>
			/// Sets the target of one index; target 0 null draws to the back buffer again.
			/// </summary>
			public void SetRenderTarget(int renderTargetIndex, RenderTarget2D renderTarget)
			{
				RenderTarget2D[] targets = g_targets.GetValue(device, d => new RenderTarget2D[4]);
				targets[renderTargetIndex] = renderTarget;

				int count = 0;
				while (count < targets.Length && targets[count] != null) {
					++count;
				}
				if (count <= 1) {
					device.SetRenderTarget(targets[0]);
				} else {
					RenderTargetBinding[] bindings = new RenderTargetBinding[count];
					for (int i = 0; i < count; ++i) {
						bindings[i] = new RenderTargetBinding(targets[i]);
					}
					device.SetRenderTargets(bindings);
				}
			}
		}
	}
}
