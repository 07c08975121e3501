/*
 * Draws the twelve edges of an axis-aligned box as a line list, given its minimum and maximum
 * corners. Both overloads write the same 24 corner positions into one shared static vertex array
 * and submit it as 12 line segments. One overload also sets the effect colour and runs every pass
 * of the effect's current technique. The other draws with whatever effect and render state the
 * caller has already applied. Because the array is shared, each call overwrites the corners left
 * by the previous one.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BeltaRo.Render
{
	public class BoundingBox
	{
		#region Static Methods
		
		/// <summary>
		/// Sets the effect's DiffuseColor from color and fills the vertices. It then wraps the draw
		/// in effect.Begin/End and each pass's Begin/End, so the line list is drawn once per pass.
		/// Only DiffuseColor is changed here: the world, view and projection matrices and any other
		/// effect settings must already be set by the caller.
		/// </summary>
		public static void Draw(GraphicsDevice device, BasicEffect effect, Vector3 min, Vector3 max, Color color)
		{
			effect.DiffuseColor = color.ToVector3();

			// Vertices come in pairs, and each pair is one edge. Pairs 0-1 and 2-3 run along X on
			// the min-Z face, and 4-5 and 6-7 run along Y on that face. Vertices 8 to 15 repeat
			// both for the max-Z face, and 16 to 23 are the four edges along Z that join the
			// faces. With min (0,0,0) and max (1,2,3), vertices 0 and 1 are (0,0,0) and (1,0,0).
			// Texture coordinates are never written and keep their default values.
			g_domainVertices[0].Position.X = min.X; g_domainVertices[0].Position.Y = min.Y; g_domainVertices[0].Position.Z = min.Z;
			g_domainVertices[1].Position.X = max.X; g_domainVertices[1].Position.Y = min.Y; g_domainVertices[1].Position.Z = min.Z;
			
			g_domainVertices[2].Position.X = min.X; g_domainVertices[2].Position.Y = max.Y; g_domainVertices[2].Position.Z = min.Z;
			g_domainVertices[3].Position.X = max.X; g_domainVertices[3].Position.Y = max.Y; g_domainVertices[3].Position.Z = min.Z;

			g_domainVertices[4].Position.X = min.X; g_domainVertices[4].Position.Y = min.Y; g_domainVertices[4].Position.Z = min.Z;
			g_domainVertices[5].Position.X = min.X; g_domainVertices[5].Position.Y = max.Y; g_domainVertices[5].Position.Z = min.Z;
			
			g_domainVertices[6].Position.X = max.X; g_domainVertices[6].Position.Y = min.Y; g_domainVertices[6].Position.Z = min.Z;
			g_domainVertices[7].Position.X = max.X; g_domainVertices[7].Position.Y = max.Y; g_domainVertices[7].Position.Z = min.Z;

			g_domainVertices[8].Position.X = min.X; g_domainVertices[8].Position.Y = min.Y; g_domainVertices[8].Position.Z = max.Z;
			g_domainVertices[9].Position.X = max.X; g_domainVertices[9].Position.Y = min.Y; g_domainVertices[9].Position.Z = max.Z;

			g_domainVertices[10].Position.X = min.X; g_domainVertices[10].Position.Y = max.Y; g_domainVertices[10].Position.Z = max.Z;
			g_domainVertices[11].Position.X = max.X; g_domainVertices[11].Position.Y = max.Y; g_domainVertices[11].Position.Z = max.Z;

			g_domainVertices[12].Position.X = min.X; g_domainVertices[12].Position.Y = min.Y; g_domainVertices[12].Position.Z = max.Z;
			g_domainVertices[13].Position.X = min.X; g_domainVertices[13].Position.Y = max.Y; g_domainVertices[13].Position.Z = max.Z;

			g_domainVertices[14].Position.X = max.X; g_domainVertices[14].Position.Y = min.Y; g_domainVertices[14].Position.Z = max.Z;
			g_domainVertices[15].Position.X = max.X; g_domainVertices[15].Position.Y = max.Y; g_domainVertices[15].Position.Z = max.Z;

			g_domainVertices[16].Position.X = min.X; g_domainVertices[16].Position.Y = min.Y; g_domainVertices[16].Position.Z = min.Z;
			g_domainVertices[17].Position.X = min.X; g_domainVertices[17].Position.Y = min.Y; g_domainVertices[17].Position.Z = max.Z;
			
			g_domainVertices[18].Position.X = max.X; g_domainVertices[18].Position.Y = min.Y; g_domainVertices[18].Position.Z = min.Z;
			g_domainVertices[19].Position.X = max.X; g_domainVertices[19].Position.Y = min.Y; g_domainVertices[19].Position.Z = max.Z;

			g_domainVertices[20].Position.X = min.X; g_domainVertices[20].Position.Y = max.Y; g_domainVertices[20].Position.Z = min.Z;
			g_domainVertices[21].Position.X = min.X; g_domainVertices[21].Position.Y = max.Y; g_domainVertices[21].Position.Z = max.Z;

			g_domainVertices[22].Position.X = max.X; g_domainVertices[22].Position.Y = max.Y; g_domainVertices[22].Position.Z = min.Z;
			g_domainVertices[23].Position.X = max.X; g_domainVertices[23].Position.Y = max.Y; g_domainVertices[23].Position.Z = max.Z;

			effect.Begin();
			foreach (EffectPass pass in effect.CurrentTechnique.Passes)
			{
				pass.Begin( );
				// LineList takes two vertices per line, so 24 / 2 gives 12 primitives, one per box
				// edge.
				device.DrawUserPrimitives<VertexPositionTexture>(PrimitiveType.LineList, g_domainVertices, 0, g_domainVertices.Length / 2);
				pass.End();
			}
			effect.End();
		}


		/// <summary>
		/// Writes the same vertices as the other overload but sets no colour and begins no effect,
		/// so an effect pass must already be active on the device when this is called.
		/// </summary>
		public static void Draw(GraphicsDevice device, Vector3 min, Vector3 max)
		{ 
			// Nothing orders min and max, and swapping any of their components yields the same
			// eight corners and so the same outline.
			g_domainVertices[0].Position.X = min.X; g_domainVertices[0].Position.Y = min.Y; g_domainVertices[0].Position.Z = min.Z;
			g_domainVertices[1].Position.X = max.X; g_domainVertices[1].Position.Y = min.Y; g_domainVertices[1].Position.Z = min.Z;

			g_domainVertices[2].Position.X = min.X; g_domainVertices[2].Position.Y = max.Y; g_domainVertices[2].Position.Z = min.Z;
			g_domainVertices[3].Position.X = max.X; g_domainVertices[3].Position.Y = max.Y; g_domainVertices[3].Position.Z = min.Z;

			g_domainVertices[4].Position.X = min.X; g_domainVertices[4].Position.Y = min.Y; g_domainVertices[4].Position.Z = min.Z;
			g_domainVertices[5].Position.X = min.X; g_domainVertices[5].Position.Y = max.Y; g_domainVertices[5].Position.Z = min.Z;

			g_domainVertices[6].Position.X = max.X; g_domainVertices[6].Position.Y = min.Y; g_domainVertices[6].Position.Z = min.Z;
			g_domainVertices[7].Position.X = max.X; g_domainVertices[7].Position.Y = max.Y; g_domainVertices[7].Position.Z = min.Z;

			g_domainVertices[8].Position.X = min.X; g_domainVertices[8].Position.Y = min.Y; g_domainVertices[8].Position.Z = max.Z;
			g_domainVertices[9].Position.X = max.X; g_domainVertices[9].Position.Y = min.Y; g_domainVertices[9].Position.Z = max.Z;

			g_domainVertices[10].Position.X = min.X; g_domainVertices[10].Position.Y = max.Y; g_domainVertices[10].Position.Z = max.Z;
			g_domainVertices[11].Position.X = max.X; g_domainVertices[11].Position.Y = max.Y; g_domainVertices[11].Position.Z = max.Z;

			g_domainVertices[12].Position.X = min.X; g_domainVertices[12].Position.Y = min.Y; g_domainVertices[12].Position.Z = max.Z;
			g_domainVertices[13].Position.X = min.X; g_domainVertices[13].Position.Y = max.Y; g_domainVertices[13].Position.Z = max.Z;

			g_domainVertices[14].Position.X = max.X; g_domainVertices[14].Position.Y = min.Y; g_domainVertices[14].Position.Z = max.Z;
			g_domainVertices[15].Position.X = max.X; g_domainVertices[15].Position.Y = max.Y; g_domainVertices[15].Position.Z = max.Z;

			g_domainVertices[16].Position.X = min.X; g_domainVertices[16].Position.Y = min.Y; g_domainVertices[16].Position.Z = min.Z;
			g_domainVertices[17].Position.X = min.X; g_domainVertices[17].Position.Y = min.Y; g_domainVertices[17].Position.Z = max.Z;

			g_domainVertices[18].Position.X = max.X; g_domainVertices[18].Position.Y = min.Y; g_domainVertices[18].Position.Z = min.Z;
			g_domainVertices[19].Position.X = max.X; g_domainVertices[19].Position.Y = min.Y; g_domainVertices[19].Position.Z = max.Z;

			g_domainVertices[20].Position.X = min.X; g_domainVertices[20].Position.Y = max.Y; g_domainVertices[20].Position.Z = min.Z;
			g_domainVertices[21].Position.X = min.X; g_domainVertices[21].Position.Y = max.Y; g_domainVertices[21].Position.Z = max.Z;

			g_domainVertices[22].Position.X = max.X; g_domainVertices[22].Position.Y = max.Y; g_domainVertices[22].Position.Z = min.Z;
			g_domainVertices[23].Position.X = max.X; g_domainVertices[23].Position.Y = max.Y; g_domainVertices[23].Position.Z = max.Z;

			device.DrawUserPrimitives<VertexPositionTexture>(PrimitiveType.LineList, g_domainVertices, 0, g_domainVertices.Length / 2);
		}

		#endregion Static Methods

		#region Members

		/// <summary>
		/// Scratch buffer of 24 vertices reused by both overloads. Its length fixes the primitive
		/// count passed to DrawUserPrimitives, so adding edges means growing the array and writing
		/// the new pairs.
		/// </summary>
		private static VertexPositionTexture[] g_domainVertices = new VertexPositionTexture[24];

		#endregion Members
	}
}
