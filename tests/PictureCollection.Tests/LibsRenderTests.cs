/*
 * Drives the particle system manager on the shared device. Each test spawns a basic system and
 * configures its emitter to sit still at the origin, with no force, no speed and no random
 * variation. It then steps the manager frame by frame and checks particle counts, the recycling of
 * a finished system, and the colour and size drawn at a particle's mid-life. Setting every
 * variance to zero keeps the counts and pixel values exact.
 */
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
            // The cast assumes the basic system's emitter is an Emitter, whose settings are not on
            // the interface.
            Emitter emitter = (Emitter)ps.Emitter;
            // Additive blending with source alpha: on the cleared black buffer, an opaque particle
            // shows its own colour.
            ps.SourceBlend = Blend.SourceAlpha;
            ps.DestinationBlend = Blend.One;
            ps.Force = Vector3.Zero;
            ps.Texture = m_fixture.White;
            emitter.Position = Vector3.Zero;
            // Emitter lifetime in frames; -1 is used below for an emitter that never stops.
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
            // The emitter lives for 1 frame and emits 50 particles, each living 10 frames.
            Configure(ps, 1, 50, 10);

            // Particles from the first frame last through frames 1 to 10, so the count stays at
            // 50. By frame 20 they are gone, the system is no longer alive, and the next Spawn
            // hands back the same instance.
            for (int frame = 1; frame <= 10; frame++)
            {
                mgr.Update();
                Assert.Equal(50, mgr.ParticleCount);
            }
            for (int frame = 11; frame <= 20; frame++)
                mgr.Update();

            Assert.Equal(0, mgr.ParticleCount);
            Assert.False(mgr.IsAlive(ps));
            Assert.Same(ps, mgr.Spawn(ParticleSystemType.Basic));
        }

        [Fact]
        public void EndlessEmitterKeepsEmittingUpToTheSystemsCapacity()
        {
            ParticleSystemManager mgr = new ParticleSystemManager(m_fixture.Device, null, m_fixture.White);
            IParticleSystem ps = mgr.Spawn(ParticleSystemType.Basic);
            // With the emitter never stopping, at 700 per frame and 100-frame lives: 700 after one
            // frame, then 1400 asked for but held at 1000, which the test treats as the system's
            // capacity.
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
            // A single particle living 10 frames, going from red at size 40 to blue at size 20.
            Emitter emitter = Configure(ps, 1, 1, 10);
            emitter.StartColor = new Vector4(1, 0, 0, 1);
            emitter.EndColor = new Vector4(0, 0, 1, 1);
            emitter.StartSize = 40;
            emitter.EndSize = 20;

            // half its life: colour halfway from red to blue, 30 pixels wide
            for (int frame = 0; frame < 5; frame++)
                mgr.Update();

            // Draws to the back buffer so that Pixel reads what the manager drew.
            device.SetRenderTarget(null);
            device.Clear(Color.Black);
            mgr.Draw();

            // After five of ten frames it is halfway: red and blue near 127 and green near 0. The
            // size is halfway from 40 to 20, which is 30, or 15 pixels on each side of the centre,
            // so 12 pixels out is inside and 18 is outside. The test takes 160,120 to be where the
            // origin lands.
            Color center = m_fixture.Pixel(160, 120);
            Assert.InRange(center.R, 125, 130);
            Assert.InRange(center.G, 0, 2);
            Assert.InRange(center.B, 125, 130);
            Assert.Equal(center, m_fixture.Pixel(160 + 12, 120));
            Assert.Equal(center, m_fixture.Pixel(160, 120 - 12));
            Assert.Equal(Color.Black, m_fixture.Pixel(160 + 18, 120));
            Assert.Equal(Color.Black, m_fixture.Pixel(160, 120 + 18));
        }
    }
}
