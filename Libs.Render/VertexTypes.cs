/*
 * Defines vertex structs with their field layout, byte stride and element descriptions for custom
 * vertex formats. Each element's first argument is its byte offset, which must match the running
 * sum of the preceding field sizes. SizeInBytes must equal the total of the fields. Extra
 * per-vertex data that has no dedicated usage is described as an additional texture coordinate.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Libs.Render
{
	public struct VertexPosition
	{
		public Vector3 Position;

		/// <summary>
		/// Stride of 12 bytes for one Vector3.
		/// </summary>
		public static int SizeInBytes = 3 * sizeof(float);
		public static VertexElement[] VertexElements = new VertexElement[]
		{
			new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
		};
	}

	public struct VertexPositionNormal
	{
		public Vector3 Position;
		public Vector3 Normal;

		/// <summary>
		/// 24 bytes: the normal starts right after the 12-byte position.
		/// </summary>
		public static int SizeInBytes = 6 * sizeof(float);
		public static VertexElement[] VertexElements = new VertexElement[]
		{
			new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
			new VertexElement(12, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0)
		};
	}

	public struct VertexPositionColorSize
	{
		public Vector3 Position;
		public Vector4 Color;
		public float Size;

		/// <summary>
		/// 32 bytes: position 0 to 11, color stored as a float Vector4 at 12 to 27, size at 28 to
		/// 31. The particle system keeps this as CPU state and copies it into quads rather than
		/// drawing it as is.
		/// </summary>
		public static int SizeInBytes = 3 * sizeof(float) + 4 * sizeof(float) + 1 * sizeof(float);
		public static VertexElement[] VertexElements = new VertexElement[]
		{
			new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
			new VertexElement(12, VertexElementFormat.Vector4, VertexElementUsage.Color, 0),
			new VertexElement(28, VertexElementFormat.Single, VertexElementUsage.PointSize, 0)
		};
	}

	public struct VertexPositionNormalInstance
	{
		public Vector3 Position;
		public Vector3 Normal;
		public float InstanceId;

		/// <summary>
		/// 28 bytes, with InstanceId at offset 24.
		/// </summary>
		public static int SizeInBytes = 7 * sizeof(float);
		public static VertexElement[] VertexElements = new VertexElement[]
		{
			new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
			new VertexElement(12, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0),
			new VertexElement(24, VertexElementFormat.Single, VertexElementUsage.TextureCoordinate, 0)
		};
	}

	public struct VertexPositionNormalTextureInstance
	{
		public Vector3 Position;
		public Vector3 Normal;
		public Vector2 TextureCoordinate;
		public float InstanceId;

		/// <summary>
		/// 36 bytes: the UV occupies 24 to 31 and InstanceId 32 to 35.
		/// </summary>
		public static int SizeInBytes = 9 * sizeof(float);
		public static VertexElement[] VertexElements = new VertexElement[]
		{
			new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
			new VertexElement(12, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0),
			new VertexElement(24, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0),
			new VertexElement(32, VertexElementFormat.Single, VertexElementUsage.TextureCoordinate, 1)
		};
	}
}
