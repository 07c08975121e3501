// Stands in for XNA 3.1's Color.TransparentBlack: XNA 4.0's Color.Transparent is the same transparent black.
namespace Microsoft.Xna.Framework
{
	public static class ColorXna31
	{
		extension(Color)
		{
			public static Color TransparentBlack
			{
				get { return Color.Transparent; }
			}
		}
	}
}
