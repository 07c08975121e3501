/*
 * Spawns particles into caller-owned parallel vertex and per-particle data arrays. Each call to
 * the public Emit picks a count from EmitsPerFrame plus a random share of EmitsPerFrameVar. It
 * then fills slots upward from rParticleCount until that count is used up or the arrays are full.
 * Each new particle gets a random start and end size and color, and a velocity built from
 * randomized pitch, yaw and speed. Its size and color deltas are the total change divided by its
 * decay. The Position setter reads ExScheme, so ExScheme must be set before Position.
 */
using System;
using Microsoft.Xna.Framework;
using BeltaRo.Math2;

namespace Libs.Render.Particles.Basic
{
    public class Emitter : IEmitter, IParticleEmitter
    {
        public bool ExScheme { set { m_bIsExScheme = value; } }
        public Vector3 Position
        {
            get { return m_position; }
            set
            {
                m_position = value;
                if (m_bIsExScheme)
                {
                    // Only X is scaled, so an X of 0.75 is stored as 1.0. Turning ExScheme on
                    // later does not rescale a position that is already stored.
                    m_position.X = value.X * 1.3333334f;    // The width of the screen / the height of the screen in the default ex scheme.
                }
            }
        }
        public int EmitterDecayTime { get { return m_emitterDecayTime; } set { m_emitterDecayTime = value; } }

        public int EmitterDecay { get { return m_emitterDecay; } set { m_emitterDecay = value; } }
        public void Emit(MersenneTwister rnd, VertexPositionColorSize[] vertices, ParticleData[] data, ref int rParticleCount)
        {
            int emit = (int)(EmitsPerFrame + rnd.RandomF() * EmitsPerFrameVar);
            // This guarantees one particle when none are alive, even if the count truncates to
            // zero. For example, EmitsPerFrame 0.4 gives (int)0.4 = 0, which is raised to 1. It
            // applies only when some emission rate is positive.
            if (emit < 1 && rParticleCount < 1 && (EmitsPerFrame > 0 || EmitsPerFrameVar > 0))
            {
                emit = 1;
            }

            // Any requested particles beyond the array capacity are dropped, not queued.
            while (emit > 0 && rParticleCount < vertices.Length)
            {
                Emit(rnd, ref vertices[rParticleCount], ref data[rParticleCount]);
                rParticleCount++;
                emit--;
            }
        }

        private void Emit(MersenneTwister rnd, ref VertexPositionColorSize rVertex, ref ParticleData rData)
        {
            // First compute the attributes
            var decay = Decay + DecayVar * rnd.RandomF();
            var startSize = StartSize + StartSizeVar * rnd.RandomF();
            var endSize = EndSize + EndSizeVar * rnd.RandomF();
            // The change is spread over the decay value. For example, a start of 2, an end of 6
            // and a decay of 4 give a SizeDelta of 1. A decay of zero gives infinite or NaN deltas
            // rather than an exception.
            var sizeDelta = (endSize - startSize) / decay;

            // Compute the speed and direction of the particle. It's done once per particle and stored in the rData.
            Vector3 velocity;
            var yaw = Yaw + YawVar * rnd.RandomF();
            var pitch = Pitch + PitchVar * rnd.RandomF();
            RotationToDirection(pitch, yaw, out velocity);
            var speed = Speed + SpeedVar * rnd.RandomF();
            Vector3.Multiply(ref velocity, speed, out velocity);

            // compute current and final particle color, and supossed delta color.
            Vector4 startColor, endColor;
            startColor.X = StartColor.X + StartColorVar.X * rnd.RandomF();
            startColor.Y = StartColor.Y + StartColorVar.Y * rnd.RandomF();
            startColor.Z = StartColor.Z + StartColorVar.Z * rnd.RandomF();
            startColor.W = StartColor.W + StartColorVar.W * rnd.RandomF();

            endColor.X = EndColor.X + EndColorVar.X * rnd.RandomF();
            endColor.Y = EndColor.Y + EndColorVar.Y * rnd.RandomF();
            endColor.Z = EndColor.Z + EndColorVar.Z * rnd.RandomF();
            endColor.W = EndColor.W + EndColorVar.W * rnd.RandomF();

            Vector4 colorDelta;
            Vector4.Subtract(ref endColor, ref startColor, out colorDelta);
            Vector4.Divide(ref colorDelta, decay, out colorDelta);

            // build the vertex
            rVertex.Position = m_position;
            rVertex.Size = startSize;
            rVertex.Color = startColor;

            // particle stuff
            rData.OldPos = m_position;
            rData.OldColor = startColor;
            rData.ColorDelta = colorDelta;
            rData.SizeDelta = sizeDelta;
            rData.Velocity = velocity;
            // The decay is truncated here, but the deltas above used the unrounded value. A decay
            // of 4.7 divides the deltas by 4.7 and stores 4.
            rData.Decay = (int)decay;
        }

        private void RotationToDirection(float pitch, float yaw, out Vector3 rDirection)
        {
            rDirection = new Vector3();
            // The result is unit length, since its squared components sum to cos²yaw + sin²yaw =
            // 1, so speed alone sets the velocity's magnitude. Pitch 0 and yaw 0 give (0, 1, 0).
            rDirection.X = (float)(-Math.Sin(pitch) * Math.Cos(yaw));
            rDirection.Z = (float)Math.Sin(yaw);
            rDirection.Y = (float)(Math.Cos(yaw) * Math.Cos(pitch));
        }

        /// <summary>
        /// Each base value below pairs with its Var field. Emit computes base + Var * rnd.RandomF()
        /// once per particle, so Var sets the random spread.
        /// </summary>
        public float Yaw;               // radians
        public float YawVar;
        public float Pitch;             // radians
        public float PitchVar;
        public float Speed;
        public float SpeedVar;
        public float EmitsPerFrame;
        public float EmitsPerFrameVar;
        public float Decay;
        public float DecayVar;
        public float StartSize;
        public float StartSizeVar;
        public float EndSize;
        public float EndSizeVar;
        public Vector4 StartColor;
        public Vector4 StartColorVar;
        public Vector4 EndColor;
        public Vector4 EndColorVar;

        private int m_emitterDecayTime = -1;
        private bool m_bIsExScheme;
        private int m_emitterDecay;
        private Vector3 m_position;
    }
}
