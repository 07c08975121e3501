using Microsoft.Xna.Framework;
using BeltaRo.Math2;

namespace Libs.Render.Particles.Basic
{
    /// <summary>
    /// The emitter of the basic particle system
    /// </summary>
    public interface IEmitter : IParticleEmitter
    {
        /// <summary>
        /// ParticleSystem counts EmitterDecay down each frame only while EmitterDecayTime &gt;= 0.
        /// A negative time means the emitter never stops.
        /// </summary>
        int EmitterDecayTime { get; set; }
        int EmitterDecay { get; set; }

        /// <summary>
        /// Emits this frame's particles into the free slots behind rParticleCount
        /// </summary>
        void Emit(MersenneTwister rnd, VertexPositionColorSize[] vertices, ParticleData[] data, ref int rParticleCount);
    }

    /// <summary>
    /// What a particle carries besides its vertex
    /// </summary>
    public struct ParticleData
    {
        /// <summary>
        /// OldPos and OldColor hold the values from before the most recent update step.
        /// </summary>
        public Vector3 OldPos;
        public Vector4 OldColor;
        public Vector4 ColorDelta;
        public float SizeDelta;
        public Vector3 Velocity;
        public int Decay;               // frames left to live
    }
}
