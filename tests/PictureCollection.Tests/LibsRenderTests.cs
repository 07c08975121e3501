/*
 * Tests the particle and instancing renderers on a real device. Particle tests set up a still,
 * variance-free emitter so that particle counts, lifetimes and drawn pixels can be predicted
 * exactly. Instancing tests build a quad model by hand and check how a single-part mesh is read
 * and batched.
 */
using System.Collections.Generic;
using BeltaRo.Render;
using Libs.Render.Deferred;
using Libs.Render.Instanced;
using Libs.Render.Particles;
using Libs.Render.Particles.Basic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace PictureCollection.Tests
{
    public class ParticleSystemTests : IClassFixture<CoreDeviceFixture>
    {
        private readonly CoreDeviceFixture m_fixture;

        public ParticleSystemTests(CoreDeviceFixture fixture)
        {
            m_fixture = fixture;
        }

        // a resting emitter in the middle of the screen, as Rocket configures one
        private Emitter Configure(IParticleSystem ps, int decayTime, float emitsPerFrame, float decay)
        {
            // Every random variance and the speed are set to zero, so each frame emits exactly
            // EmitsPerFrame particles and they stay at the origin. Additive blending (SourceAlpha
            // onto One) over black leaves a particle's own colour on screen.
            Emitter emitter = (Emitter)ps.Emitter;
            ps.SourceBlend = Blend.SourceAlpha;
            ps.DestinationBlend = Blend.One;
            ps.Force = Vector3.Zero;
            ps.Texture = m_fixture.White;
            emitter.Position = Vector3.Zero;
            emitter.EmitterDecayTime = decayTime;
            emitter.EmitterDecay = decayTime;
            emitter.EmitsPerFrame = emitsPerFrame;
            emitter.EmitsPerFrameVar = 0;
            emitter.Decay = decay;
            emitter.DecayVar = 0;
            emitter.Speed = 0;
            emitter.SpeedVar = 0;
            return emitter;
        }

        [Fact]
        public void BurstLivesForTheEmittersDecayThenTheSystemIsRecycled()
        {
            ParticleSystemManager mgr = new ParticleSystemManager(m_fixture.Device, null, m_fixture.White);
            IParticleSystem ps = mgr.Spawn(ParticleSystemType.Basic);
            // The emitter lives 1 frame and emits 50 particles, which live 10 frames. The count
            // holds at 50 for frames 1 to 10, and by frame 20 both the particles and the system
            // are gone.
            Configure(ps, 1, 50, 10);

            for (int frame = 1; frame <= 10; frame++)
            {
                mgr.Update();
                Assert.Equal(50, mgr.ParticleCount);
            }
            for (int frame = 11; frame <= 20; frame++)
                mgr.Update();

            Assert.Equal(0, mgr.ParticleCount);
            Assert.False(mgr.IsAlive(ps));
            // A dead system is recycled, so the next Spawn returns the same instance.
            Assert.Same(ps, mgr.Spawn(ParticleSystemType.Basic));
        }

        [Fact]
        public void EndlessEmitterKeepsEmittingUpToTheSystemsCapacity()
        {
            ParticleSystemManager mgr = new ParticleSystemManager(m_fixture.Device, null, m_fixture.White);
            IParticleSystem ps = mgr.Spawn(ParticleSystemType.Basic);
            // A decay time of -1 keeps the emitter going. At 700 a frame with a 100-frame life,
            // the second frame would give 1400, but the count stops at the system's capacity of
            // 1000.
            Configure(ps, -1, 700, 100);

            mgr.Update();
            Assert.Equal(700, mgr.ParticleCount);
            mgr.Update();
            Assert.Equal(1000, mgr.ParticleCount);
            mgr.Update();
            Assert.Equal(1000, mgr.ParticleCount);
            Assert.True(mgr.IsAlive(ps));
        }

        [Fact]
        public void ParticleIsDrawnWithTheColourAndSizeOfItsAge()
        {
            GraphicsDevice device = m_fixture.Device;
            ParticleSystemManager mgr = new ParticleSystemManager(device, null, m_fixture.White);
            IParticleSystem ps = mgr.Spawn(ParticleSystemType.Basic);
            // A single particle with a 10-frame life, drawn at the screen centre (160, 120).
            Emitter emitter = Configure(ps, 1, 1, 10);
            emitter.StartColor = new Vector4(1, 0, 0, 1);
            emitter.EndColor = new Vector4(0, 0, 1, 1);
            emitter.StartSize = 40;
            emitter.EndSize = 20;

            // half its life: colour halfway from red to blue, 30 pixels wide
            for (int frame = 0; frame < 5; frame++)
                mgr.Update();

            device.SetRenderTarget(null);
            device.Clear(Color.Black);
            mgr.Draw();

            Color center = m_fixture.Pixel(160, 120);
            // Halfway from (1,0,0) to (0,0,1) is (0.5,0,0.5), about 127 or 128 per channel. The
            // size goes from 40 to 20, so halfway it is 30 pixels, a half-width of 15. Offsets of
            // 12 fall inside the particle and offsets of 18 fall outside.
            Assert.InRange(center.R, 125, 130);
            Assert.InRange(center.G, 0, 2);
            Assert.InRange(center.B, 125, 130);
            Assert.Equal(center, m_fixture.Pixel(160 + 12, 120));
            Assert.Equal(center, m_fixture.Pixel(160, 120 - 12));
            Assert.Equal(Color.Black, m_fixture.Pixel(160 + 18, 120));
            Assert.Equal(Color.Black, m_fixture.Pixel(160, 120 + 18));
        }
    }

    public class InstancingTests : IClassFixture<CoreDeviceFixture>
    {
        private readonly CoreDeviceFixture m_fixture;

        public InstancingTests(CoreDeviceFixture fixture)
        {
            m_fixture = fixture;
        }

        /// <summary>
        /// The field order matches the declaration's offsets: position 0, colour 12 (4 bytes),
        /// normal 16, texture coordinate 28, giving a 36-byte stride.
        /// </summary>
        private struct ColouredVertex
        {
            public Vector3 Position;
            public Color Color;
            public Vector3 Normal;
            public Vector2 TextureCoordinate;
        }

        // a 2 x 2 quad from the origin, with a colour between position and normal, in one mesh of numParts parts
        private Model Quad(int numParts)
        {
            GraphicsDevice device = m_fixture.Device;
            VertexDeclaration declaration = new VertexDeclaration(
                new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
                new VertexElement(12, VertexElementFormat.Color, VertexElementUsage.Color, 0),
                new VertexElement(16, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0),
                new VertexElement(28, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0));
            ColouredVertex[] vertices = new ColouredVertex[4];
            for (int i = 0; i < 4; i++)
            {
                // The texture coordinates for i = 0..3 are (0,0), (1,0), (1,1) and (0,1), running
                // round the quad.
                vertices[i].TextureCoordinate = new Vector2((i == 1 || i == 2) ? 1 : 0, (i >= 2) ? 1 : 0);
                // Doubling gives corners (0,0), (2,0), (2,2) and (0,2), so the quad's centre is at
                // (1,1).
                vertices[i].Position = new Vector3(vertices[i].TextureCoordinate * 2, 0);
                vertices[i].Color = Color.Red;
                vertices[i].Normal = Vector3.UnitZ;
            }
            VertexBuffer vertexBuffer = new VertexBuffer(device, declaration, 4, BufferUsage.None);
            vertexBuffer.SetData(vertices);
            // The colour element and the 32-bit indices are the unusual format and index size the
            // reading test has to cope with.
            IndexBuffer indexBuffer = new IndexBuffer(device, IndexElementSize.ThirtyTwoBits, 6, BufferUsage.None);
            indexBuffer.SetData(new[] { 0, 1, 2, 0, 2, 3 });

            List<ModelMeshPart> parts = new List<ModelMeshPart>();
            for (int i = 0; i < numParts; i++)
                parts.Add(new ModelMeshPart { VertexBuffer = vertexBuffer, IndexBuffer = indexBuffer, NumVertices = 4, PrimitiveCount = 2 });
            ModelBone bone = new ModelBone { Index = 0, Transform = Matrix.Identity };
            ModelMesh mesh = new ModelMesh(device, parts) { ParentBone = bone };
            // A single bone with an identity transform, so the mesh's positions are not moved.
            return new Model(device, new List<ModelBone> { bone }, new List<ModelMesh> { mesh });
        }

        // a single part mesh is read whatever its vertex format and index size; a mesh of more parts is not instanced
        [Fact]
        public void ASinglePartMeshIsReadAndInstancedWhateverItsFormatAndIndexSize()
        {
            SimpleModel simple = ModelProcessor.ExtractMesh(Quad(1), 0);
            // Centring subtracts the quad's centre (1,1,0), so corner (0,0) becomes (-1,-1,0) and
            // corner (2,2) becomes (1,1,0).
            Assert.Equal(new Vector3(-1, -1, 0), simple.Vertices[0].Position);      // centred
            Assert.Equal(new Vector3(1, 1, 0), simple.Vertices[2].Position);
            Assert.Equal(Vector3.UnitZ, simple.Vertices[3].Normal);
            Assert.Equal(new Vector2(1, 0), simple.Vertices[1].TextureCoordinate);
            Assert.Equal(new[] { 0, 1, 2, 0, 2, 3 }, simple.Indices);

            InstancedModel instanced = InstancedObjectCreator.Create(m_fixture.Device, Quad(1), 3);
            // For 3 instances of a 4-vertex, 6-index quad, the batch holds 3 × 6 = 18 indices and
            // 3 × 4 = 12 vertices.
            Assert.Equal(6, instanced.ModelIndices);
            Assert.Equal(18, instanced.BatchModelIndices);
            Assert.Equal(12, instanced.BatchModelVertices);

            // Both creators return null for a mesh of two parts.
            Assert.Null(InstancedObjectCreator.Create(m_fixture.Device, Quad(2), 3));
            Assert.Null(InstancedObjectCreatorEx.Create(m_fixture.Device, Quad(2), 0, 3));
        }
    }
}
