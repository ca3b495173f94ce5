using System;
using Microsoft.Xna.Framework;

namespace NorroFenPlayLibrary
{
    /// <summary>
    /// Leaves a steady stream of particles along a moving position (trails).
    /// </summary>
    public class ParticleEmitter
    {
        ParticleSystem particleSystem;
        float timeBetweenParticles;
        float timeLeftOver;
        Vector3 previousPosition;

        public ParticleEmitter(ParticleSystem particleSystem, float particlesPerSecond, Vector3 initialPosition)
        {
            this.particleSystem = particleSystem;
            SetNewEmitterSpeed(particlesPerSecond);
            previousPosition = initialPosition;
        }

        public void SetNewEmitterSpeed(float particlesPerSecond)
        {
            timeBetweenParticles = 1.0f / particlesPerSecond;
        }

        /// <summary>
        /// Moves the emitter and adds the particles due since the last update, spread evenly
        /// between the old and the new position.
        /// </summary>
        public void Update(float elapsedTimeSeconds, ref Vector3 newPosition)
        {
            if (elapsedTimeSeconds > 0)
            {
                Vector3 velocity = (newPosition - previousPosition) / elapsedTimeSeconds;
                float timeToSpend = timeLeftOver + elapsedTimeSeconds;
                float currentTime = -timeLeftOver;

                while (timeToSpend > timeBetweenParticles)
                {
                    currentTime += timeBetweenParticles;
                    timeToSpend -= timeBetweenParticles;
                    Vector3 position = Vector3.Lerp(previousPosition, newPosition, currentTime / elapsedTimeSeconds);
                    particleSystem.AddParticle(ref position, velocity);
                }
                timeLeftOver = timeToSpend;
            }
            previousPosition = newPosition;
        }
    }
}
