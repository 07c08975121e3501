// Stands in for XNA 3.1's Effect.Begin/End/CommitChanges and EffectPass.Begin/End. In XNA 4.0 a pass is applied
// with EffectPass.Apply (which also commits the parameters); an effect itself has nothing to begin or end.
namespace Microsoft.Xna.Framework.Graphics
{
	public static class EffectXna31
	{
		[System.ThreadStatic]
		static EffectPass g_activePass;

		extension(Effect effect)
		{
			public void Begin()
			{
			}

			public void End()
			{
			}

			/// <summary>
			/// Hands parameter changes made inside Begin/End of one of this effect's passes on to the device.
			/// </summary>
			public void CommitChanges()
			{
				if (g_activePass != null) {
					foreach (EffectTechnique technique in effect.Techniques) {
						foreach (EffectPass pass in technique.Passes) {
							if (pass == g_activePass) {
								pass.Apply();
								return;
							}
						}
					}
				}
			}
		}

		extension(EffectPass pass)
		{
			public void Begin()
			{
				g_activePass = pass;
				pass.Apply();
			}

			public void End()
			{
				g_activePass = null;
			}
		}
	}
}
