using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Libs.Render
{
	public struct VertexPosition
	{
		public Vector3 Position;

		public static int SizeInBytes = 3 * sizeof(float);
		public static VertexElement[] VertexElements = new VertexElement[]
		{
			new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
		};
	}

	public struct VertexPositionNormal
	{
		public Vector3 Position;
		public Vector3 Normal;

		public static int SizeInBytes = 6 * sizeof(float);
		public static VertexElement[] VertexElements = new VertexElement[]
		{
			new VertexElement( 0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
			new VertexElement( 0, 12, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Normal, 0)
		};
	}

	public struct VertexPositionColorSize
	{
		public Vector3 Position;
		public Vector4 Color;
		public float Size;

		public static int SizeInBytes = 3 * sizeof(float) + 4 * sizeof(float) + 1 * sizeof(float);
		public static VertexElement[] VertexElements = new VertexElement[]
		{
			new VertexElement(0, 0,	VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
			new VertexElement(0, 12, VertexElementFormat.Vector4, VertexElementMethod.Default, VertexElementUsage.Color, 0),
			new VertexElement(0, 28, VertexElementFormat.Single, VertexElementMethod.Default, VertexElementUsage.PointSize, 0)
		};
	}
}
