using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace NorroFenPlayLibrary
{
    /// <summary>
    /// How one kind of particle looks and moves; a ParticleSystem reads it for every particle it adds.
    /// </summary>
    public class ParticleSettings
    {
        public string TextureName = null;
        /// <summary>
        /// Fixes the pool length at load; the index buffer holds shorts, so at most 8192 particles.
        /// </summary>
        public int MaxParticles = 100;
        public TimeSpan Duration = TimeSpan.FromSeconds(1);
        public float DurationRandomness = 0;        //random shortening of a particle's life
        public float EmitterVelocitySensitivity = 1; //share of the emitter velocity a particle keeps
        public float MinHorizontalVelocity = 0;
        public float MaxHorizontalVelocity = 0;
        public float MinVerticalVelocity = 0;
        public float MaxVerticalVelocity = 0;
        /// <summary>
        /// Added on top of the velocity curve as 0.5 * Gravity * age squared.
        /// </summary>
        public Vector3 Gravity = Vector3.Zero;
        public float EndVelocity = 1;               //velocity at end of life as a factor of the start velocity
        /// <summary>
        /// Each particle's colour is picked once between MinColor and MaxColor; its alpha is faded
        /// on top at draw time.
        /// </summary>
        public Color MinColor = Color.White;
        public Color MaxColor = Color.White;
        public float MinRotateSpeed = 0;
        public float MaxRotateSpeed = 0;
        /// <summary>
        /// Sizes are full edge lengths of the square in world units; Draw halves them.
        /// </summary>
        public float MinStartSize = 1;
        public float MaxStartSize = 1;
        public float MinEndSize = 1;
        public float MaxEndSize = 1;
        /// <summary>
        /// Draw sets this on the device and leaves it set.
        /// </summary>
        public BlendState BlendState = BlendState.NonPremultiplied;
    }
}
