/*
 * Holds the GPU buffers and counts for a mesh copied many times over;
 * InstancedObjectCreator.Create fills it and RenderAPI draws it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Libs.Render.Deferred
{
    public class InstancedModel
    {
        public IndexBuffer IndexBuffer;
        public VertexBuffer VertexBuffer;
        public VertexDeclaration VertexDeclaration;

        public int BatchModelVertices;
        public int BatchModelIndices;
        public int ModelIndices;
    }
}
