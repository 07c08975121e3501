// Stands in for XNA 3.1's vertex plumbing on the device: GraphicsDevice.VertexDeclaration (set),
// GraphicsDevice.Vertices[0].SetSource(buffer, offsetInBytes, stride) and the static VertexElements of the
// built-in vertex types. In XNA 4.0 a vertex declaration travels with the vertex buffer or the vertex type drawn.
namespace Microsoft.Xna.Framework.Graphics
{
	/// <summary>
	/// The device's vertex streams (3.1's GraphicsDevice.Vertices).
	/// </summary>
	public struct VertexStreamCollection
	{
		readonly GraphicsDevice m_device;

		internal VertexStreamCollection(GraphicsDevice device)
		{
			m_device = device;
		}

		public VertexStream this[int index]
		{
			get { return new VertexStream(m_device); }
		}
	}

	/// <summary>
	/// One vertex stream of the device. The code feeds stream 0 only, MonoGame's single vertex buffer.
	/// </summary>
	public struct VertexStream
	{
		readonly GraphicsDevice m_device;

		internal VertexStream(GraphicsDevice device)
		{
			m_device = device;
		}

		public void SetSource(VertexBuffer vertexBuffer, int offsetInBytes, int vertexStride)
		{
			m_device.SetVertexBuffer(vertexBuffer, offsetInBytes / vertexStride);
		}
	}

	public static class GraphicsDeviceVerticesXna31
	{
		extension(GraphicsDevice device)
		{
			public VertexStreamCollection Vertices
			{
				get { return new VertexStreamCollection(device); }
			}

			// MonoGame takes the declaration from the vertex buffer or from the IVertexType of the vertices drawn,
			// which is where the declaration set here came from.
			public VertexDeclaration VertexDeclaration
			{
				set { }
			}
		}
	}

	public static class VertexPositionColorXna31
	{
		extension(VertexPositionColor)
		{
			public static VertexElement[] VertexElements
			{
				get { return VertexPositionColor.VertexDeclaration.GetVertexElements(); }
			}
		}
	}

	public static class VertexPositionColorTextureXna31
	{
		extension(VertexPositionColorTexture)
		{
			public static VertexElement[] VertexElements
			{
				get { return VertexPositionColorTexture.VertexDeclaration.GetVertexElements(); }
			}
		}
	}

	public static class VertexPositionTextureXna31
	{
		extension(VertexPositionTexture)
		{
			public static VertexElement[] VertexElements
			{
				get { return VertexPositionTexture.VertexDeclaration.GetVertexElements(); }
			}
		}
	}

	public static class VertexPositionNormalTextureXna31
	{
		extension(VertexPositionNormalTexture)
		{
			public static VertexElement[] VertexElements
			{
				get { return VertexPositionNormalTexture.VertexDeclaration.GetVertexElements(); }
			}
		}
	}
}
