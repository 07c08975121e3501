// Stands in for XNA 3.1's GraphicsDevice.Clear(options, color, depth, stencil, rectangles), which clears only the
// given rectangles. MonoGame clears the viewport while the scissor test is on, so each rectangle is cleared as the
// viewport, and the device's viewport and rasterizer state are put back afterwards.
namespace Microsoft.Xna.Framework.Graphics
{
	public static class GraphicsDeviceClearXna31
	{
		static readonly RasterizerState g_scissorState = new RasterizerState { ScissorTestEnable = true };

		extension(GraphicsDevice device)
		{
			public void Clear(ClearOptions options, Color color, float depth, int stencil, Rectangle[] regions)
			{
				if (regions == null) {
					device.Clear(options, color, depth, stencil);
					return;
				}

				Viewport origViewport = device.Viewport;
				RasterizerState origRasterizerState = device.RasterizerState;
				try {
					device.RasterizerState = g_scissorState;
					foreach (Rectangle region in regions) {
						device.Viewport = new Viewport(region);
						device.Clear(options, color, depth, stencil);
					}
				} finally {
					device.Viewport = origViewport;
					device.RasterizerState = origRasterizerState;
				}
			}
		}
	}
}
