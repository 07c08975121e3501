using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BeltaRo.Math2;

namespace Libs.Render.Particles
{
    /// <summary>
    /// Each value needs a case in ParticleSystemManager.Spawn; a value without one makes Spawn
    /// return null.
    /// </summary>
    public enum ParticleSystemType
    {
        Basic
    }

    /// <summary>
    /// The emitter of a particle system, as its user places it
    /// </summary>
    public interface IParticleEmitter
    {
        Vector3 Position { get; set; }
    }

    /// <summary>
    /// A particle system as handed out by the ParticleSystemManager
    /// </summary>
    public interface IParticleSystem
    {
        IParticleEmitter Emitter { get; }
        Texture2D Texture { get; set; }
        Blend SourceBlend { get; set; }
        Blend DestinationBlend { get; set; }
        Vector3 Force { get; set; }
    }

    /// <summary>
    /// A particle system as the ParticleSystemManager runs it
    /// </summary>
    public interface IManagedParticleSystem : IParticleSystem
    {
        /// <summary>
        /// The manager sets Color to Vector4.One and overwrites Projection, View and World each
        /// time it hands a system out.
        /// </summary>
        Vector4 Color { get; set; }
        Matrix Projection { get; set; }
        Matrix View { get; set; }
        Matrix World { get; set; }
        int ParticleCount { get; }

        /// <summary>
        /// Emits, moves and ages the particles; false when no particle is left
        /// </summary>
        bool Update(MersenneTwister rnd);
        void Draw();
    }
}
