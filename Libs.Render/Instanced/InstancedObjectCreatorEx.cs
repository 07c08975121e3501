using Libs.Render.Deferred;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BeltaRo.Render;

namespace Libs.Render.Instanced
{
    public class InstancedObjectCreatorEx
    {
        public static InstancedModel Create(GraphicsDevice device, Model model, int meshId,
            int maxInstances)
        {
            var simpleModel = ModelProcessor.ExtractMesh(model, meshId); // Extract mesh from model
            return (simpleModel != null) ? Create(device, simpleModel, maxInstances) : null;
        }

        public static InstancedModel Create(GraphicsDevice device, Model model, int meshId,
    int maxInstances, Vector3 modelDimensions)
        {
            var simpleModel = ModelProcessor.ExtractMesh(model, meshId, modelDimensions); // Extract mesh from model
            return (simpleModel != null) ? Create(device, simpleModel, maxInstances, modelDimensions) : null;
        }

        /// <summary>
        /// Create a model that can be configured to have a dinamic amount of instances shared between two shaders.
        /// Model geometry is altered (indices and vertex data are added to the model).
        /// Every instance is ONE model indentified with an id (increasing number from [0 to MaxId - 1])
        /// IndexBuffer is not dynamic, it stores MaxId times the index data inside the buffer with an index offset.
        /// VertexBuffer is not dynamic, it stores MaxId times the vertex data inside the buffer with the instance Id added inside vertex format.
        /// <param name="simpleModel">The simple model that we want to replicate.</param>
        /// </summary>
        public static InstancedModel Create(GraphicsDevice device, SimpleModel simpleModel, int maxInstances)
        {
            InstancedModel model = new InstancedModel();

            var vertices = simpleModel.Vertices;
            var requestedIndices = simpleModel.Indices;
            var indices = new ushort[requestedIndices.Length];
            for (var i = 0; i < requestedIndices.Length; i++)
                indices[i] = (ushort)requestedIndices[i];

            // ReSharper disable once UnusedVariable
            var numVertices = simpleModel.PrimitiveCount;

            // store the number of indices for this model
            var numIndices = indices.Length;
            // store number of indices for all instances that will be stored in index buffer
            var batchModelIndices = numIndices * 2 * maxInstances;

            var use32BitIndices = vertices.Length * maxInstances > ushort.MaxValue + 1;
            var wideIndices = new int[numIndices];
            for (var j = 0; j < numIndices; j++)
                wideIndices[j] = indices[j];

            model.IndexBuffer = new IndexBuffer(device,
                use32BitIndices ? IndexElementSize.ThirtyTwoBits : IndexElementSize.SixteenBits,
                batchModelIndices / 2,
                BufferUsage.WriteOnly);
            for (var i = 0; i < maxInstances; i++)
            {
                if (use32BitIndices)
                    model.IndexBuffer.SetData(i * indices.Length * 4, wideIndices,
                       0, wideIndices.Length);
                else
                    model.IndexBuffer.SetData(i * indices.Length * 2, indices,
                       0, indices.Length);
                for (var j = 0; j < indices.Length; j++)
                {
                    indices[j] += (ushort)vertices.Length;
                    wideIndices[j] += vertices.Length;
                }
            }

            // store all instances from model into a vertex buffer.
            var vertexBufferSize = (vertices.Length) *
                VertexPositionNormalTextureInstance.SizeInBytes * maxInstances;

            model.VertexBuffer = new VertexBuffer(device, new VertexDeclaration(VertexPositionNormalTextureInstance.VertexElements),
                vertexBufferSize / VertexPositionNormalTextureInstance.SizeInBytes, BufferUsage.WriteOnly);

            // store converted elemens in a new vertex array to wirte it to    vb.
            var instancedVertices = new VertexPositionNormalTextureInstance[vertices.Length];
            for (var i = 0; i < (vertices.Length); i++)
            {
                instancedVertices[i].Position = vertices[i].Position;
                instancedVertices[i].Normal = vertices[i].Normal;
                instancedVertices[i].TextureCoordinate = vertices[i].TextureCoordinate;
            }

            // store models in buffer with instance ids
            for (var m = 0; m < maxInstances; m++)
            {
                // set the id and offset for the instances
                for (var i = 0; i < vertices.Length; i++)
                {
                    instancedVertices[i].InstanceId = m;
                }


                // write to the buffer
                model.VertexBuffer.SetData(m * vertices.Length * VertexPositionNormalTextureInstance.SizeInBytes,
                    instancedVertices, 0, instancedVertices.Length,
                    VertexPositionNormalTextureInstance.SizeInBytes);
            }

            model.BatchModelVertices = vertices.Length * maxInstances;
            model.BatchModelIndices = numIndices * maxInstances;
            model.ModelIndices = numIndices;

            model.VertexDeclaration = new VertexDeclaration(
                VertexPositionNormalTextureInstance.VertexElements);

            return model;
        }

        /// <summary>
        /// Create a model that can be configured to have a dinamic amount of instances shared between two shaders.
        /// Model geometry is altered (indices and vertex data are added to the model).
        /// Every instance is ONE model indentified with an id (increasing number from [0 to MaxId - 1])
        /// IndexBuffer is not dynamic, it stores MaxId times the index data inside the buffer with an index offset.
        /// VertexBuffer is not dynamic, it stores MaxId times the vertex data inside the buffer with the instance Id added inside vertex format.
        /// <param name="simpleModel">The simple model that we want to replicate.</param>
        /// </summary>
        public static InstancedModel Create(GraphicsDevice device, SimpleModel simpleModel, int maxInstances, Vector3 modelDimensions )
        {
            InstancedModel model = new InstancedModel();

            var vertices = simpleModel.Vertices;
            var requestedIndices = simpleModel.Indices;
            var indices = new ushort[requestedIndices.Length];
            for (var i = 0; i < requestedIndices.Length; i++)
                indices[i] = (ushort)requestedIndices[i];

            // ReSharper disable once UnusedVariable
            var numVertices = simpleModel.PrimitiveCount;

            // store the number of indices for this model
            var numIndices = indices.Length;
            // store number of indices for all instances that will be stored in index buffer
            var batchModelIndices = numIndices * 2 * maxInstances;

            var use32BitIndices = vertices.Length * maxInstances > ushort.MaxValue + 1;
            var wideIndices = new int[numIndices];
            for (var j = 0; j < numIndices; j++)
                wideIndices[j] = indices[j];

            model.IndexBuffer = new IndexBuffer(device,
                use32BitIndices ? IndexElementSize.ThirtyTwoBits : IndexElementSize.SixteenBits,
                batchModelIndices / 2,
                BufferUsage.WriteOnly);
            for (var i = 0; i < maxInstances; i++)
            {
                if (use32BitIndices)
                    model.IndexBuffer.SetData(i * indices.Length * 4, wideIndices,
                       0, wideIndices.Length);
                else
                    model.IndexBuffer.SetData(i * indices.Length * 2, indices,
                       0, indices.Length);
                for (var j = 0; j < indices.Length; j++)
                {
                    indices[j] += (ushort)vertices.Length;
                    wideIndices[j] += vertices.Length;
                }
            }

            // store all instances from model into a vertex buffer.
            var vertexBufferSize = (vertices.Length) *
                VertexPositionNormalTextureInstance.SizeInBytes * maxInstances;

            model.VertexBuffer = new VertexBuffer(device, new VertexDeclaration(VertexPositionNormalTextureInstance.VertexElements),
                vertexBufferSize / VertexPositionNormalTextureInstance.SizeInBytes, BufferUsage.WriteOnly);

            // store converted elemens in a new vertex array to wirte it to    vb.
            var instancedVertices = new VertexPositionNormalTextureInstance[vertices.Length];
            for (var i = 0; i < (vertices.Length); i++)
            {
                instancedVertices[i].Position = vertices[i].Position;
                instancedVertices[i].Normal = vertices[i].Normal;
                instancedVertices[i].TextureCoordinate = vertices[i].TextureCoordinate;
            }

            // store models in buffer with instance ids
            for (var m = 0; m < maxInstances; m++)
            {
                // set the id and offset for the instances
                for (var i = 0; i < vertices.Length; i++)
                {
                    instancedVertices[i].InstanceId = m;
                }


                // write to the buffer
                model.VertexBuffer.SetData(m * vertices.Length * VertexPositionNormalTextureInstance.SizeInBytes,
                    instancedVertices, 0, instancedVertices.Length,
                    VertexPositionNormalTextureInstance.SizeInBytes);
            }

            model.BatchModelVertices = vertices.Length * maxInstances;
            model.BatchModelIndices = numIndices * maxInstances;
            model.ModelIndices = numIndices;

            model.VertexDeclaration = new VertexDeclaration(
                VertexPositionNormalTextureInstance.VertexElements);
            return model;
        }
    }
}
