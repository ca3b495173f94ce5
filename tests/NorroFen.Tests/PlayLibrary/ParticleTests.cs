/*
 * Fills a three-particle system and checks that a fourth particle is refused. It then ages the
 * particles past their one-second duration, so they retire and free room for new ones.
 */
using System;
using Microsoft.Xna.Framework;
using NorroFenPlayLibrary;
using Xunit;

namespace NorroFen.Tests.PlayLibrary
{
    public class ParticleTests
    {
        [Fact]
        public void ParticlesLiveForTheirDurationThenRetire()
        {
            ParticleSystem template = new ParticleSystem();
            template.settings = new ParticleSettings { MaxParticles = 3, Duration = TimeSpan.FromSeconds(1) };
            ParticleSystem particles = new ParticleSystem(null, template);
            Vector3 position = Vector3.Zero;
            for (int i = 0; i < 3; i++)
            {
                Assert.True(particles.AddParticle(ref position, Vector3.Zero));
            }
            Assert.False(particles.AddParticle(ref position, Vector3.Zero));    //full

            particles.Update(0.9f);
            Assert.False(particles.AllParticlesRetired());
            // 0.9 + 0.2 = 1.1 s of age, past the 1 s duration; at 0.9 s the particles were still
            // alive.
            particles.Update(0.2f);
            Assert.True(particles.AllParticlesRetired());
            Assert.True(particles.AddParticle(ref position, Vector3.Zero));
        }
    }
}
