/*
 * Keeps up to MaxParticles particles in a fixed array, with the live ones packed at the front.
 * AddParticle draws each particle's velocity, colour, spin, sizes and life from the settings.
 * Update ages the particles and swaps each expired one with the last live one. Draw turns each
 * particle's start values and age into four vertices of a camera-facing quad and draws them all
 * with one indexed call per effect pass. The particles array is also the lock object shared by
 * Restart, AddParticle, Update and the vertex build, so LoadContent or the template constructor
 * must run before any of them.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using LanveLio;

namespace NorroFenPlayLibrary
{
    /// <summary>
    /// A pool of camera-facing particles that move, grow, fade and retire as the settings say.
    /// Positions, sizes, rotation and fade are worked out on the CPU at draw time; the effect
    /// only transforms the quads and multiplies texture by vertex colour.
    /// </summary>
    public class ParticleSystem
    {
        public const string EFFECT_NAME = "Particles/ParticleEffect";

        /// <summary>
        /// Only the start state is stored; where a particle is now and how big it is are worked out
        /// from age at draw time.
        /// </summary>
        struct Particle
        {
            public Vector3 position;    //position when added
            public Vector3 velocity;    //velocity when added
            public Color color;
            public float rotateSpeed;
            public float startSize;
            public float endSize;
            public float lifeTime;      //seconds
            public float age;           //seconds
        }

        /// <summary>
        /// A pool made from a template shares this settings object with it by reference, so a
        /// change made through one is seen by both.
        /// </summary>
        public ParticleSettings settings;
        Texture2D texture;
        Effect effect;

        Particle[] particles;           //live particles are 0..particleCount-1
        int particleCount;
        /// <summary>
        /// Both arrays are built on the first Draw that has particles and are sized for the whole
        /// pool, with four vertices and six indices per particle.
        /// </summary>
        VertexPositionColorTexture[] vertices;
        short[] indices;

        public ParticleSystem()
        {
        }

        /// <summary>
        /// A pool instance using the settings, texture and effect of a loaded template.
        /// </summary>
        public ParticleSystem(ContentManager content, ParticleSystem template)
        {
            settings = template.settings;
            texture = template.texture;
            effect = template.effect;
            // The copy shares the template's settings, texture and effect, but gets its own
            // particles array, and so its own pool and its own lock.
            particles = new Particle[settings.MaxParticles];
        }

        public void LoadContent(ContentManager content, ParticleSettings settings)
        {
            this.settings = settings;
            particles = new Particle[settings.MaxParticles];
            texture = NorroFenLib.LoadTextureThreadSafe(content, settings.TextureName);
            // The effect load holds NorroFenLib.lockGDILoadContent, the lock the game thread takes
            // around each Update and Draw, so it does not run alongside them.
            lock (NorroFenLib.lockGDILoadContent)
            {
                effect = content.Load<Effect>(EFFECT_NAME);
            }
        }

        /// <summary>
        /// Retires all live particles.
        /// </summary>
        public void Restart()
        {
            lock (particles)
            {
                // Zeroing the count is enough to retire every particle; the old entries are
                // overwritten by later adds.
                particleCount = 0;
            }
        }

        public bool AllParticlesRetired()
        {
            return particleCount == 0;
        }

        /// <summary>
        /// Random.Shared can be called from any thread, and it is used here because adds may come
        /// from several threads. For example, min 2, max 6 and a draw of 0.25 give 3.
        /// </summary>
        static float RandomBetween(float min, float max)
        {
            return MathHelper.Lerp(min, max, (float)Random.Shared.NextDouble());
        }

        /// <summary>
        /// Adds one particle; false when all MaxParticles are live.
        /// </summary>
        public bool AddParticle(ref Vector3 position, Vector3 velocity)
        {
            lock (particles)
            {
                // With the pool full, the new particle is dropped and nothing is replaced.
                if (particleCount >= particles.Length)
                {
                    return false;
                }
                // The emitter's velocity is scaled, then a random horizontal speed in a random
                // compass direction on the XZ plane is added. A speed of 2 at angle 0 adds 2 to X,
                // and the vertical range adds to Y.
                velocity *= settings.EmitterVelocitySensitivity;
                float horizontalVelocity = RandomBetween(settings.MinHorizontalVelocity, settings.MaxHorizontalVelocity);
                float horizontalAngle = RandomBetween(0, MathHelper.TwoPi);
                velocity.X += horizontalVelocity * (float)Math.Cos(horizontalAngle);
                velocity.Z += horizontalVelocity * (float)Math.Sin(horizontalAngle);
                velocity.Y += RandomBetween(settings.MinVerticalVelocity, settings.MaxVerticalVelocity);

                // The ref writes straight into the array slot, and the post-increment claims that
                // slot as live.
                ref Particle particle = ref particles[particleCount++];
                particle.position = position;
                particle.velocity = velocity;
                particle.color = Color.Lerp(settings.MinColor, settings.MaxColor, (float)Random.Shared.NextDouble());
                particle.rotateSpeed = RandomBetween(settings.MinRotateSpeed, settings.MaxRotateSpeed);
                particle.startSize = RandomBetween(settings.MinStartSize, settings.MaxStartSize);
                particle.endSize = RandomBetween(settings.MinEndSize, settings.MaxEndSize);
                // DurationRandomness shortens some lives: 1 gives lives between Duration/2 and Duration
                particle.lifeTime = (float)settings.Duration.TotalSeconds / RandomBetween(1, 1 + settings.DurationRandomness);
                particle.age = 0;
                return true;
            }
        }

        /// <summary>
        /// Ages the particles and retires those whose life is over.
        /// </summary>
        public void Update(float elapsedTimeSeconds)
        {
            lock (particles)
            {
                for (int i = 0; i < particleCount; i++)
                {
                    particles[i].age += elapsedTimeSeconds;
                    // After the swap, decrementing i makes the loop look at the moved particle in
                    // the same pass. When the expired particle is the last live one, it is copied
                    // onto itself and the loop ends. The order of particles is not kept.
                    if (particles[i].age >= particles[i].lifeTime)
                    {
                        //the last live particle takes the retired one's place
                        particles[i--] = particles[--particleCount];
                    }
                }
            }
        }

        /// <summary>
        /// Draws the live particles; leaves its own blend and depth states set.
        /// </summary>
        public void Draw(ref Matrix view, ref Matrix projection)
        {
            int count;
            // The inverted view's Right and Up are the camera's axes in world space, so quads
            // built on them always face the camera.
            Matrix invertView = Matrix.Invert(view);
            Vector3 right = invertView.Right;
            Vector3 up = invertView.Up;

            lock (particles)
            {
                // The count is copied under the lock so that the draw call after it uses the same
                // count the vertices were built for, even if particles are added meanwhile.
                count = particleCount;
                if (count == 0)
                {
                    return;
                }
                if (vertices == null)
                {
                    vertices = new VertexPositionColorTexture[particles.Length * 4];
                    indices = new short[particles.Length * 6];
                    for (int i = 0; i < particles.Length; i++)
                    {
                        // Each quad is the two triangles (0,1,2) and (2,1,3), following the vertex
                        // order written below; particle 2 gets indices 8, 9, 10, 10, 9, 11. The
                        // short cast holds vertex numbers up to 32767, which covers pools of at
                        // most 8192 particles.
                        indices[i * 6 + 0] = (short)(i * 4 + 0);
                        indices[i * 6 + 1] = (short)(i * 4 + 1);
                        indices[i * 6 + 2] = (short)(i * 4 + 2);
                        indices[i * 6 + 3] = (short)(i * 4 + 2);
                        indices[i * 6 + 4] = (short)(i * 4 + 1);
                        indices[i * 6 + 5] = (short)(i * 4 + 3);
                    }
                }
                for (int i = 0; i < count; i++)
                {
                    Particle particle = particles[i];
                    float age = particle.age;
                    float normalizedAge = age / particle.lifeTime;

                    // speed goes linearly from the start velocity to EndVelocity times it over the life
                    float travel = particle.lifeTime * normalizedAge * (1 + (settings.EndVelocity - 1) * normalizedAge * 0.5f);
                    // travel is the distance in start-velocity seconds. For a life of 2 s at age 1
                    // s with EndVelocity 0, it is 2·0.5·(1−0.25)=0.75 instead of 1. Gravity then
                    // adds ½·g·age² on top of it.
                    Vector3 center = particle.position + particle.velocity * travel + settings.Gravity * (0.5f * age * age);

                    float halfSize = MathHelper.Lerp(particle.startSize, particle.endSize, normalizedAge) * 0.5f;
                    float rotation = particle.rotateSpeed * age;
                    // The camera axes are rotated by the spin angle and scaled to half the size,
                    // so axisX and axisY are the half-edges of the quad.
                    float cos = (float)Math.Cos(rotation) * halfSize;
                    float sin = (float)Math.Sin(rotation) * halfSize;
                    Vector3 axisX = right * cos + up * sin;
                    Vector3 axisY = up * cos - right * sin;

                    // fades in quickly, then out slowly to nothing at the end of life
                    Color color = particle.color;
                    // The curve x(1−x)²·6.7 is 0 at birth and at death and peaks near 0.99 at a
                    // third of the life; at half the life it gives 0.84. The clamp keeps the
                    // factor within 0 to 1.
                    color.A = (byte)(color.A * MathHelper.Clamp(normalizedAge * (1 - normalizedAge) * (1 - normalizedAge) * 6.7f, 0, 1));

                    int v = i * 4;
                    // The corners are upper left, upper right, lower left and lower right,
                    // matching the index pattern and the texture's corners.
                    vertices[v + 0] = new VertexPositionColorTexture(center - axisX + axisY, color, new Vector2(0, 0));
                    vertices[v + 1] = new VertexPositionColorTexture(center + axisX + axisY, color, new Vector2(1, 0));
                    vertices[v + 2] = new VertexPositionColorTexture(center - axisX - axisY, color, new Vector2(0, 1));
                    vertices[v + 3] = new VertexPositionColorTexture(center + axisX - axisY, color, new Vector2(1, 1));
                }
            }

            GraphicsDevice device = effect.GraphicsDevice;
            device.BlendState = settings.BlendState;
            // With DepthRead, particles are hidden behind solid geometry but write no depth, so
            // they don't cut holes in one another.
            device.DepthStencilState = DepthStencilState.DepthRead;
            effect.Parameters["View"].SetValue(view);
            effect.Parameters["Projection"].SetValue(projection);
            effect.Parameters["Texture"].SetValue(texture);
            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                // Only the live part of the arrays is drawn: four vertices and two triangles per
                // particle.
                device.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, vertices, 0, count * 4, indices, 0, count * 2);
            }
        }
    }
}
