/*
 * Builds one batch that draws many copies of a single mesh in one call. The vertices and indices
 * of the model's first mesh are read back from its buffers and written maxInstances times, back to
 * back, into one vertex buffer and one 32-bit index buffer. Each copy's vertices carry that copy's
 * number in InstanceId. Each copy's indices are shifted by the per-model vertex count so they
 * address that copy's own vertices. The result also records the vertex and index totals for the
 * whole batch and the index count for one model.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Libs.Render.Deferred
{
    public class InstancedObjectCreator
    {
        /// <summary>
        /// Returns null when the first mesh does not have exactly one part. Otherwise the vertex
        /// and index counts multiplied by maxInstances must fit in an int, because every size and
        /// offset below is computed that way.
        /// </summary>
        public static InstancedModel Create(GraphicsDevice device, Model model, int maxInstances)
        {
            InstancedModel instancedModel = new InstancedModel();

            // Extract mesh data
            VertexPositionNormal[] vertices = ExtractMesh(model);
            if (vertices == null)
            {
                return null;    // only a single part mesh can be instanced
            }
            int primitiveCount = model.Meshes[0].MeshParts[0].PrimitiveCount;
            int[] indices = ExtractIndices(model.Meshes[0]);

            // Create the index buffer
            int iMaxIndices = indices.Length;
            int ibfsize = iMaxIndices * sizeof(ushort) * maxInstances;
            // Dividing the byte size by the same element size it was built with gives
            // indices.Length * maxInstances elements, each stored as 32 bits.
            instancedModel.IndexBuffer = new IndexBuffer(device, IndexElementSize.ThirtyTwoBits, ibfsize / sizeof(ushort), BufferUsage.WriteOnly);
            int[] indices32 = Array.ConvertAll(indices, x => (int)x);

            for (int i = 0; i < maxInstances; ++i)
            {
                // Copy i starts at byte i * indices.Length * 4. For example, with 36 indices, copy
                // 2 starts at byte 288.
                instancedModel.IndexBuffer.SetData(i * indices32.Length * sizeof(int), indices32, 0, indices32.Length);

                // correct the indices for the next data set
                for (int j = 0; j < indices.Length; ++j)
                {
                    // After this shift, the next copy addresses its own block of vertices. For
                    // example, with 24 vertices, copy 2 uses vertices 48 to 71.
                    indices32[j] += vertices.Length;
                }
            }

            // create the vertex buffer
            int vbfsize = vertices.Length * VertexPositionNormalInstance.SizeInBytes * maxInstances;
            instancedModel.VertexBuffer = new VertexBuffer(device, new VertexDeclaration(VertexPositionNormalInstance.VertexElements), vbfsize / VertexPositionNormalInstance.SizeInBytes, BufferUsage.WriteOnly);

            // One array is reused for every copy, and only InstanceId changes between uploads.
            VertexPositionNormalInstance[] vertexInstances = new VertexPositionNormalInstance[vertices.Length];

            for (int i = 0; i < vertices.Length; ++i)
            {
                vertexInstances[i].Position = vertices[i].Position;
                vertexInstances[i].Normal = vertices[i].Normal;
            }

            for (int j = 0; j < maxInstances; ++j)
            {
                for (int i = 0; i < vertices.Length; ++i)
                {
                    vertexInstances[i].InstanceId = j;
                }

                // Copy j is placed directly after copy j-1, so vertex k of copy j sits at j *
                // vertices.Length + k, which matches the index shift above.
                instancedModel.VertexBuffer.SetData<VertexPositionNormalInstance>(
                    j * vertices.Length * VertexPositionNormalInstance.SizeInBytes,
                    vertexInstances, 0, vertexInstances.Length,
                    VertexPositionNormalInstance.SizeInBytes);
            }

            instancedModel.BatchModelVertices = vertices.Length * maxInstances;
            instancedModel.BatchModelIndices = iMaxIndices * maxInstances;
            instancedModel.ModelIndices = iMaxIndices;

            instancedModel.VertexDeclaration = new VertexDeclaration(VertexPositionNormalInstance.VertexElements);

            return instancedModel;
        }

        private static VertexPositionNormal[] ExtractMesh(Model model)
        {
            int meshIndex = 0;

            VertexPositionNormal[] vertices = null;
            if (meshIndex >= 0)
            {
                ModelMesh mesh = model.Meshes[meshIndex];

                // A mesh with more than one part leaves vertices null, and Create passes that null
                // on to its caller.
                if (mesh.MeshParts.Count == 1)
                {
                    ModelMeshPart part = mesh.MeshParts[0];
                    int vertexCount = part.NumVertices;

                    // get the bone transforms
                    Matrix[] transforms = new Matrix[model.Bones.Count];
                    model.CopyAbsoluteBoneTransformsTo(transforms);

                    vertices = new VertexPositionNormal[vertexCount];
                    // Reads NumVertices vertices from the start of the part's buffer, stepping by
                    // the buffer's own stride. The leading bytes of each vertex are taken as a
                    // position and a normal.
                    part.VertexBuffer.GetData(0, vertices, 0, part.NumVertices, part.VertexBuffer.VertexDeclaration.VertexStride);

                    #pragma warning disable
                    Matrix xform = transforms[mesh.ParentBone.Index];
                }
            }
            return vertices;
        }

        private static int[] ExtractIndices(ModelMesh mesh)
        {
            int[] indices = null;
            // Reads the first part's whole index buffer. Indices stored as 16 bits are widened one
            // by one, so both branches return the same int array.
            if (mesh.MeshParts[0].IndexBuffer.IndexElementSize == IndexElementSize.SixteenBits)
            {
                int ibfSize = mesh.MeshParts[0].IndexBuffer.IndexCount;

                ushort[] dataFullSize = new ushort[ibfSize];

                mesh.MeshParts[0].IndexBuffer.GetData<ushort>(dataFullSize);

                indices = new int[ibfSize];

                for (int i = 0; i < dataFullSize.Length; ++i)
                {
                    indices[i] = dataFullSize[i];
                }
            }
            else
            {
                // Indices stored as 32 bits are read straight into the result with no conversion.
                indices = new int[mesh.MeshParts[0].IndexBuffer.IndexCount];
                mesh.MeshParts[0].IndexBuffer.GetData<int>(indices);
            }
            return indices;
        }
    }
}
