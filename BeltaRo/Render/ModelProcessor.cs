/*
 * Turns one mesh of an XNA Model into a SimpleModel that holds plain vertex and index arrays in
 * CPU memory. ExtractMesh reads the vertices and the indices (widened to int), moves each position
 * by the mesh's absolute bone transform, then finds the bounding box and shifts the positions so
 * its center sits at the origin. The overload that takes dimensions also scales each axis so the
 * box matches the requested size. The steps must run in this order: the box is measured on
 * transformed positions, and centering and scaling both use that box.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BeltaRo.Render
{
    public class ModelProcessor
    {
        /// <summary>
        /// Returns null when meshId is negative or the mesh has more than one part, because only a
        /// single-part mesh is handled.
        /// </summary>
        public static SimpleModel ExtractMesh( Model model, int meshId )
        {
            SimpleModel res = null;

            if( meshId >= 0 )
            {
                ModelMesh mesh = model.Meshes[ meshId ];

                if( mesh.MeshParts.Count == 1 )
                {
                    // Get the mesh part
                    ModelMeshPart meshPart = mesh.MeshParts[ 0 ];

                    // Next we need to retrieve the model data that we will need in a moment
                    Matrix[] modelTransforms = new Matrix[ model.Bones.Count ];
                    // Absolute transforms combine each bone with all of its parents, so the mesh
                    // ends up where the full model places it rather than relative to its own bone.
                    model.CopyAbsoluteBoneTransformsTo( modelTransforms );


                    res = new SimpleModel();
                    res.Vertices = ExtractVertices( mesh, meshPart );
                    // Because the part count is exactly 1, the indices read from MeshParts[0]
                    // belong to the same part as the vertices.
                    res.Indices = ExtractIndices( mesh );

                    // Once we have the verts, we need to apply any transformation to the verts before we return the model
                    var meshTransform = modelTransforms[ mesh.ParentBone.Index ];
                    // Only Position is transformed; normals and texture coordinates are kept as
                    // read.
                    for( int i = 0; i < res.Vertices.Length; i++ )
                    {
                        res.Vertices[ i ].Position = Vector3.Transform( res.Vertices[ i ].Position,
                                                               meshTransform );
                    }

                    res.PrimitiveCount = meshPart.PrimitiveCount;
                }

                // res is still null here only when the mesh did not have exactly one part, so a
                // null result skips the bounding box work.
                if( res != null )
                {
                    Vector3 min, max;
                    ExtractMinMax( res, out min, out max );
                    // For example, a box from (0,0,0) to (4,2,2) has its center at (2,1,1), so the
                    // vertex (4,2,2) becomes (2,1,1).
                    CenterModel( res, min, max );
                }
            }
            return res;
        }

        /// <summary>
        /// Works like the first overload, then scales each axis separately so the centered box has
        /// the size given by dimensions.
        /// </summary>
        public static SimpleModel ExtractMesh( Model model, int meshId, Vector3 dimensions )
        {
            SimpleModel res = null;

            if( meshId >= 0 )
            {
                ModelMesh mesh = model.Meshes[ meshId ];

                if( mesh.MeshParts.Count == 1 )
                {
                    // Get the mesh part
                    ModelMeshPart meshPart = mesh.MeshParts[ 0 ];

                    // Next we need to retrieve the model data that we will need in a moment
                    Matrix[] modelTransforms = new Matrix[ model.Bones.Count ];
                    model.CopyAbsoluteBoneTransformsTo( modelTransforms );


                    res = new SimpleModel();
                    res.Vertices = ExtractVertices( mesh, meshPart );
                    res.Indices = ExtractIndices( mesh );

                    // Once we have the verts, we need to apply any transformation to the verts before we return the model
                    var meshTransform = modelTransforms[ mesh.ParentBone.Index ];
                    for( int i = 0; i < res.Vertices.Length; i++ )
                    {
                        res.Vertices[ i ].Position = Vector3.Transform( res.Vertices[ i ].Position,
                                                               meshTransform );
                    }

                    res.PrimitiveCount = meshPart.PrimitiveCount;
                }

                if( res != null )
                {
                    Vector3 min, max;
                    ExtractMinMax( res, out min, out max );
                    CenterModel( res, min, max );
                    Vector3 modelDim = new Vector3();
                    // The size comes from the min and max measured before centering, which is
                    // still valid because a shift does not change the box's extent.
                    Vector3.Subtract( ref max, ref min, out modelDim );
                    // Scaling after centering keeps the center at the origin. With modelDim
                    // (4,2,2) and dimensions (1,1,1), the factors are (0.25,0.5,0.5). An axis with
                    // zero extent divides by zero, so its zero coordinates become NaN.
                    ScaleModel( res, modelDim, dimensions );
                }

            }
            return res;
        }

        /// <summary>
        /// Reads the whole index buffer of part 0, IndexCount entries, and returns every index as
        /// an int whatever its stored width.
        /// </summary>
        private static int[] ExtractIndices( ModelMesh mesh )
        {
            int[] res=null;

            // A 16-bit buffer has to be read into a ushort array, because GetData needs an element
            // type whose size matches the stored indices.
            if( mesh.MeshParts[ 0 ].IndexBuffer.IndexElementSize == IndexElementSize.SixteenBits )
            {
                int count = mesh.MeshParts[ 0 ].IndexBuffer.IndexCount;
                // The modek has 16 bits per index
                ushort[] rawIndices = new ushort[ count ];
                // Get the raw index data from the model
                mesh.MeshParts[ 0 ].IndexBuffer.GetData( rawIndices );

                res = new int[ count ];
                // Convert the 16 bit raw data to ints
                for( int i = 0; i < rawIndices.Length; i++ )
                {
                    res[ i ] = rawIndices[ i ];
                }
                
            }
            else
            {
                // The model has 32 bits per index
                res = new int[ mesh.MeshParts[ 0 ].IndexBuffer.IndexCount ];
                // The stored indices are already 32 bits, the same size as int, so they are read
                // straight into the result.
                mesh.MeshParts[ 0 ].IndexBuffer.GetData( res );
            }

            return res;
        }

        /// <summary>
        /// The result has NumVertices entries, and any field the model's format lacks stays at its
        /// default of zero.
        /// </summary>
        private static VertexPositionNormalTexture[] ExtractVertices( ModelMesh mesh, ModelMeshPart meshPart )
        {
            int vc = meshPart.NumVertices;
            VertexPositionNormalTexture[] res = new VertexPositionNormalTexture[ vc ];

            // Get the vertex format that was used to create this model
            var modelVertexElements = meshPart.VertexBuffer.VertexDeclaration.GetVertexElements();

            var ourElements = VertexPositionNormalTexture.VertexElements;

            // See if our format is the same as the format that the model was created in
            if( IsVertexElementsEqual( modelVertexElements, ourElements ) )
            {
                // Read the mesh part raw data
                meshPart.VertexBuffer.GetData<VertexPositionNormalTexture>( 0, res, 0,
                                           meshPart.NumVertices, 
                                           meshPart.VertexBuffer.VertexDeclaration.VertexStride );

            }
            else
            {
                // Otherwise read our elements from where the model's format holds them
                int stride = meshPart.VertexBuffer.VertexDeclaration.VertexStride;
                Vector3[] v3 = new Vector3[ vc ];
                Vector2[] v2 = new Vector2[ vc ];
                foreach( var element in modelVertexElements )
                {
                    // Only usage index 0 is taken, so for example a second texture coordinate set
                    // is ignored.
                    if( element.UsageIndex != 0 )
                        continue;
                    if( element.VertexElementUsage == VertexElementUsage.Position || element.VertexElementUsage == VertexElementUsage.Normal )
                    {
                        // v3 is shared by Position and Normal, which works because each read
                        // overwrites all vc entries before they are copied.
                        meshPart.VertexBuffer.GetData( element.Offset, v3, 0, vc, stride );
                        for( int i = 0; i < vc; i++ )
                        {
                            if( element.VertexElementUsage == VertexElementUsage.Position )
                                res[ i ].Position = v3[ i ];
                            else
                                res[ i ].Normal = v3[ i ];
                        }
                    }
                    else if( element.VertexElementUsage == VertexElementUsage.TextureCoordinate )
                    {
                        meshPart.VertexBuffer.GetData( element.Offset, v2, 0, vc, stride );
                        for( int i = 0; i < vc; i++ )
                            res[ i ].TextureCoordinate = v2[ i ];
                    }
                }
            }

            // Return the final array of vertices
            return res;
        }

        /// <summary>
        /// Elements are compared by position, so two formats holding the same elements in a
        /// different order count as unequal and take the slower per-element path.
        /// </summary>
        private static Boolean IsVertexElementsEqual( VertexElement[] vertexElements1, VertexElement[] vertexElements2 )
        {
            if( vertexElements1.Length != vertexElements2.Length )
            {
                return false;
            }
            for( int i = 0; i < vertexElements1.Length; i++ )
            {
                if( ( vertexElements1[ i ].Offset != vertexElements2[ i ].Offset ) ||
                    ( vertexElements1[ i ].UsageIndex != vertexElements2[ i ].UsageIndex ) ||
                    ( vertexElements1[ i ].VertexElementFormat != vertexElements2[ i ].VertexElementFormat ) ||
                    ( vertexElements1[ i ].VertexElementUsage != vertexElements2[ i ].VertexElementUsage ) )
                {
                    return false;
                }
            }

            return true;
        }

        static void ExtractMinMax( SimpleModel mesh, out Vector3 rMin, out Vector3 rMax )
        {
            rMin = Vector3.Zero;
            rMax = Vector3.Zero;

            // Starting min at MaxValue and max at MinValue lets the first vertex set both. With no
            // vertices, the box stays inverted at those extremes.
            rMin.X = float.MaxValue;
            rMin.Y = float.MaxValue;
            rMin.Z = float.MaxValue;

            rMax.X = float.MinValue;
            rMax.Y = float.MinValue;
            rMax.Z = float.MinValue;

            for( var i = 0; i < mesh.Vertices.Length; i++ )
            {
                if( mesh.Vertices[ i ].Position.X < rMin.X )
                    rMin.X = mesh.Vertices[ i ].Position.X;
                if( mesh.Vertices[ i ].Position.Y < rMin.Y )
                    rMin.Y = mesh.Vertices[ i ].Position.Y;
                if( mesh.Vertices[ i ].Position.Z < rMin.Z )
                    rMin.Z = mesh.Vertices[ i ].Position.Z;

                if( mesh.Vertices[ i ].Position.X > rMax.X )
                    rMax.X = mesh.Vertices[ i ].Position.X;
                if( mesh.Vertices[ i ].Position.Y > rMax.Y )
                    rMax.Y = mesh.Vertices[ i ].Position.Y;
                if( mesh.Vertices[ i ].Position.Z > rMax.Z )
                    rMax.Z = mesh.Vertices[ i ].Position.Z;
            }
        }

        /// <summary>
        /// Computes center = min + (max - min) / 2 and subtracts it from every position. With min
        /// (-1,0,2) and max (3,4,6), the center is (1,2,4).
        /// </summary>
        static void CenterModel( SimpleModel mesh, Vector3 min, Vector3 max )
        {

            Vector3 modelDim = new Vector3();
            Vector3.Subtract( ref max, ref min, out modelDim );

            Vector3 center = new Vector3();
            Vector3.Divide( ref modelDim, 2, out center );
            Vector3.Add( ref center, ref min, out center );

            for( var i = 0; i < mesh.Vertices.Length; i++ )
                Vector3.Subtract( ref mesh.Vertices[ i ].Position, ref center, out mesh.Vertices[ i ].Position );
        }

        static void ScaleModel( SimpleModel mesh, Vector3 modelDim, Vector3 newDim )
        {
            Vector3 scale = new Vector3();
            // Gives the per-axis factor newDim / modelDim, which is then multiplied into each
            // position component by component.
            Vector3.Divide( ref newDim, ref modelDim, out scale );

            for( var i = 0; i < mesh.Vertices.Length; i++ )
                Vector3.Multiply( ref mesh.Vertices[ i ].Position, ref scale, out mesh.Vertices[ i ].Position );
        }


    }
}
