#region File Description
//-----------------------------------------------------------------------------
// ParticleEffect.cs
//
// ParticleEffect particle system code
//-----------------------------------------------------------------------------
#endregion

#region Using Statements
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using LanveLio;
#endregion

namespace NorroFenPlayLibrary
{
    /// <summary>
    /// The particle effect that I'm actually drawing to the screen.
    /// </summary>
    public class SvParticleEffect : NorroFenLib
    {
        //maximum particle effects
        const int MAX_EXPLOSIONS = 5;
        /// <summary>
        /// Together with MAX_EXPLOSIONS above, these counts set how many pooled effects of each
        /// type LoadContent creates. The sum 5+5+5+5+5+2+3+10+5+20+20+5+5 gives 95 effects in all.
        /// A type's count is the most effects of that type that can run at once; when all of them
        /// are busy, RunParticleEffect restarts the oldest one.
        /// </summary>
        const int MAX_LARGEEXPLOSIONS = 5;
        const int MAX_EXPLOSIONSSMOKE = 5;
        const int MAX_LARGEEXPLOSIONSSMOKE = 5;
        const int MAX_SMOKE = 5;
        /// <summary>
        /// Only two fire effects exist, and Restart adds no particles for FIRE.
        /// </summary>
        const int MAX_FIRE = 2;
        const int MAX_PROJECTILE = 3;
        /// <summary>
        /// MAX_BLOODHIT is also read by InitializeSmallDirtSettings as its MaxParticles, so
        /// changing it changes the small dirt setting as well.
        /// </summary>
        const int MAX_BLOODHIT = 10;
        const int MAX_BLOODHEAD = 5;
        /// <summary>
        /// The small smoke and small dirt pools are the largest, at 20 each. Up to 20 of these
        /// short bursts can play at once before older ones are taken over.
        /// </summary>
        const int MAX_SMALLSMOKE = 20;
        const int MAX_SMALLDIRT = 20;
        const int MAX_DIRT = 5;
        const int MAX_LARGEDIRT = 5;

        //list of ParticleEffects
        public static List<SvParticleEffect> particleEffectList = new List<SvParticleEffect>();
        /// <summary>
        /// Restart pre-increments this counter, so the first identity handed out is 2 and no
        /// started effect carries 0, the value Stop and MovePosition treat as match-any. A later
        /// start always gets a larger number, which is how RunParticleEffect finds the oldest
        /// running effect.
        /// </summary>
        static long sequenceCounter = 1;    //increments each time ParticleEffect is started

        //particle systems defined here to minimize storage of attributes
        public static ParticleSystem explosionParticles;
        /// <summary>
        /// These shared templates, explosionParticles included, are built and loaded once in
        /// LoadContent. Each pooled effect gets its own ParticleSystem made from one of them, and
        /// Restart and ParticleEffectUpdate read the template's settings.MaxParticles to size
        /// bursts.
        /// </summary>
        public static ParticleSystem largeExplosionParticles;
        public static ParticleSystem explosionSmokeParticles;
        public static ParticleSystem largeExplosionSmokeParticles;
        public static ParticleSystem smokePlumeParticles;
        public static ParticleSystem fireParticles;
        public static ParticleSystem projectileTrailParticles;
        public static ParticleSystem bloodHitParticles;
        public static ParticleSystem bloodHeadParticles;
        public static ParticleSystem smallSmokeParticles;
        public static ParticleSystem smallDirtParticles;
        public static ParticleSystem dirtParticles;
        public static ParticleSystem largeDirtParticles;

        #region Fields
        /// <summary>
        /// Fixed when AddParticleEffect creates the effect. RunParticleEffect matches on it, and
        /// Restart and ParticleEffectUpdate switch on it to pick the emission pattern.
        /// </summary>
        internal PARTICLEEFFECT particleEffectType;
        /// <summary>
        /// True from Restart until ParticleEffectUpdate finds the time expired and every particle
        /// retired, or until InitGameStart clears it. Only running effects are updated and drawn,
        /// and RunParticleEffect reuses non-running ones first.
        /// </summary>
        internal bool running;
        /// <summary>
        /// Copied from sequenceCounter on each Restart. A reused effect gets a new identity, so a
        /// caller holding the old one no longer matches in Stop or MovePosition.
        /// </summary>
        internal long sequenceIdentity;
        /// <summary>
        /// Seconds to wait before a delayed burst; 0 means emit at once. Only the EXPLOSION,
        /// LARGEEXPLOSION and LARGEEXPLOSIONSMOKE branches of ParticleEffectUpdate count it down.
        /// </summary>
        internal float startDelay;

        /// <summary>
        /// Above 0 it counts down in seconds, and exactly 0 never expires, which PROJECTILE uses.
        /// Stop and the update's wind-down set 0.001, so the next update drops it to 0 or below and
        /// checks whether all particles are retired.
        /// </summary>
        internal float timeToLive;
        /// <summary>
        /// Emission point for every AddParticle call, and the point the draw passes measure camera
        /// distance from. MovePosition leaves it unchanged.
        /// </summary>
        internal Vector3 position;
        /// <summary>
        /// Passed along with each added particle; the short RunParticleEffect overload supplies
        /// Vector3.Zero.
        /// </summary>
        internal Vector3 velocity;
        internal float nearDistanceSquared;     //if non zero, then only draws if within this distance
        internal BoundingSphere drawBoundingSphere;     //if ParticleEffect within this region, draws it

        /// <summary>
        /// Each pooled effect owns its own instance, made in AddParticleEffect from the matching
        /// template.
        /// </summary>
        internal ParticleSystem particleSystem;                 //the particle system to use for this effect
        /// <summary>
        /// 0 turns off the timed adding in ParticleEffectUpdate; 1 fires on every update and 2 on
        /// every second one. The EXPLOSIONSMOKE and LARGEEXPLOSIONSMOKE branches set it back to 0
        /// once AddParticle reports failure.
        /// </summary>
        internal int addInterval;                               //particles are added when addcounter == addinterval
        /// <summary>
        /// Counts update calls since the last timed add. It is reset to 0 on each Restart and each
        /// time it reaches addInterval.
        /// </summary>
        internal int addCounter;
        #endregion

        /// <summary>
        /// Loads graphics content for the different particle types.
        /// </summary>
        public static void LoadContent(ContentManager content)
        {
            // Starts null and is replaced by a new ParticleSettings inside each
            // Initialize...Settings call through the ref parameter, so every template is loaded
            // with its own settings object.
            ParticleSettings particleSettings = null;

            //initialize the particle effect lists
            explosionParticles = new ParticleSystem();
            // All thirteen templates are created, then loaded, before the pool is built, because
            // AddParticleEffect passes a template into each new ParticleSystem.
            largeExplosionParticles = new ParticleSystem();
            explosionSmokeParticles = new ParticleSystem();
            largeExplosionSmokeParticles = new ParticleSystem();
            smokePlumeParticles = new ParticleSystem();
            fireParticles = new ParticleSystem();
            projectileTrailParticles = new ParticleSystem();
            bloodHitParticles = new ParticleSystem();
            bloodHeadParticles = new ParticleSystem();
            smallSmokeParticles = new ParticleSystem();
            smallDirtParticles = new ParticleSystem();
            dirtParticles = new ParticleSystem();
            largeDirtParticles = new ParticleSystem();

            //initialize explosion particle
            InitializeExplosionSettings(ref particleSettings);
            // Each Initialize call must come directly before the LoadContent it feeds, since the
            // next Initialize call replaces particleSettings.
            explosionParticles.LoadContent(content, particleSettings);

            //initialize large explosion particle
            InitializeLargeExplosionSettings(ref particleSettings);
            largeExplosionParticles.LoadContent(content, particleSettings);

            //initialize explosion smoke particle
            InitializeExplosionSmokeSettings(ref particleSettings);
            explosionSmokeParticles.LoadContent(content, particleSettings);

            //initialize large explosion smoke particle
            InitializeLargeExplosionSmokeSettings(ref particleSettings);
            largeExplosionSmokeParticles.LoadContent(content, particleSettings);

            //initialize smoke particle
            InitializeSmokeSettings(ref particleSettings);
            smokePlumeParticles.LoadContent(content, particleSettings);

            //initialize fire particle
            InitializeFireSettings(ref particleSettings);
            fireParticles.LoadContent(content, particleSettings);

            //initialize projectile trail
            InitializeProjectileTrailSettings(ref particleSettings);
            projectileTrailParticles.LoadContent(content, particleSettings);

            //initialize blood hit particle
            InitializeBloodHitSettings(ref particleSettings);
            bloodHitParticles.LoadContent(content, particleSettings);

            //initialize blood head particle
            InitializeBloodHeadSettings(ref particleSettings);
            bloodHeadParticles.LoadContent(content, particleSettings);

            //initialize small smoke particle
            InitializeSmallSmokeSettings(ref particleSettings);
            smallSmokeParticles.LoadContent(content, particleSettings);

            //initialize small Dirt particle
            InitializeSmallDirtSettings(ref particleSettings);
            smallDirtParticles.LoadContent(content, particleSettings);

            //initialize Dirt particle
            InitializeDirtSettings(ref particleSettings);
            dirtParticles.LoadContent(content, particleSettings);

            //initialize Large Dirt particle
            InitializeLargeDirtSettings(ref particleSettings);
            largeDirtParticles.LoadContent(content, particleSettings);

            //create empty list of particle systems
            lock (particleEffectList)
            {
                // Clearing first means a second LoadContent call replaces the pool instead of
                // adding another 95 effects to it.
                particleEffectList.Clear();
            }

            // Effects are appended grouped by type in this order. RunParticleEffect scans the list
            // from the front, so among free effects of one type the earliest added is picked
            // first.
            for (int i = 0; i < MAX_EXPLOSIONS; i++)
            {
                // The returned effect is not kept here; it is reached later through
                // particleEffectList.
                AddParticleEffect(content, PARTICLEEFFECT.EXPLOSION);
            }
            for (int i = 0; i < MAX_LARGEEXPLOSIONS; i++)
            {
                AddParticleEffect(content, PARTICLEEFFECT.LARGEEXPLOSION);
            }
            for (int i = 0; i < MAX_EXPLOSIONSSMOKE; i++)
            {
                AddParticleEffect(content, PARTICLEEFFECT.EXPLOSIONSMOKE);
            }
            for (int i = 0; i < MAX_LARGEEXPLOSIONSSMOKE; i++)
            {
                AddParticleEffect(content, PARTICLEEFFECT.LARGEEXPLOSIONSMOKE);
            }
            for (int i = 0; i < MAX_SMOKE; i++)
            {
                AddParticleEffect(content, PARTICLEEFFECT.SMOKE);
            }
            for (int i = 0; i < MAX_FIRE; i++)
            {
                AddParticleEffect(content, PARTICLEEFFECT.FIRE);
            }
            for (int i = 0; i < MAX_PROJECTILE; i++)
            {
                AddParticleEffect(content, PARTICLEEFFECT.PROJECTILE);
            }
            for (int i = 0; i < MAX_BLOODHIT; i++)
            {
                AddParticleEffect(content, PARTICLEEFFECT.BLOODHIT);
            }
            for (int i = 0; i < MAX_BLOODHEAD; i++)
            {
                AddParticleEffect(content, PARTICLEEFFECT.BLOODHEAD);
            }
            for (int i = 0; i < MAX_SMALLSMOKE; i++)
            {
                AddParticleEffect(content, PARTICLEEFFECT.SMALLSMOKE);
            }
            for (int i = 0; i < MAX_SMALLDIRT; i++)
            {
                AddParticleEffect(content, PARTICLEEFFECT.SMALLDIRT);
            }
            for (int i = 0; i < MAX_DIRT; i++)
            {
                AddParticleEffect(content, PARTICLEEFFECT.DIRT);
            }
            for (int i = 0; i < MAX_LARGEDIRT; i++)
            {
                AddParticleEffect(content, PARTICLEEFFECT.LARGEDIRT);
            }
        }   //LoadContent

        /// <summary>
        /// Adds a new ParticleEffect into the effects list.
        /// </summary>
        public static SvParticleEffect AddParticleEffect(ContentManager content, PARTICLEEFFECT particleEffectType)
        {
            // A new effect starts with running false, sequenceIdentity 0 and all timing fields at
            // 0, so RunParticleEffect can use it until it is first started.
            SvParticleEffect particleEffect = new SvParticleEffect();
            particleEffect.particleEffectType = particleEffectType;
            // Each type listed in this switch gets a ParticleSystem built from its template and
            // the content manager; a type with no case leaves particleSystem null.
            switch (particleEffectType)
            {
                case PARTICLEEFFECT.EXPLOSION:
                    particleEffect.particleSystem = new ParticleSystem(content, explosionParticles);
                    break;
                case PARTICLEEFFECT.LARGEEXPLOSION:
                    particleEffect.particleSystem = new ParticleSystem(content, largeExplosionParticles);
                    break;
                case PARTICLEEFFECT.EXPLOSIONSMOKE:
                    particleEffect.particleSystem = new ParticleSystem(content, explosionSmokeParticles);
                    break;
                case PARTICLEEFFECT.LARGEEXPLOSIONSMOKE:
                    particleEffect.particleSystem = new ParticleSystem(content, largeExplosionSmokeParticles);
                    break;
                case PARTICLEEFFECT.SMOKE:
                    particleEffect.particleSystem = new ParticleSystem(content, smokePlumeParticles);
                    break;
                case PARTICLEEFFECT.FIRE:
                    particleEffect.particleSystem = new ParticleSystem(content, fireParticles);
                    break;
                case PARTICLEEFFECT.PROJECTILE:
                    particleEffect.particleSystem = new ParticleSystem(content, projectileTrailParticles);
                    break;
                case PARTICLEEFFECT.BLOODHIT:
                    particleEffect.particleSystem = new ParticleSystem(content, bloodHitParticles);
                    break;
                case PARTICLEEFFECT.BLOODHEAD:
                    particleEffect.particleSystem = new ParticleSystem(content, bloodHeadParticles);
                    break;
                case PARTICLEEFFECT.SMALLSMOKE:
                    particleEffect.particleSystem = new ParticleSystem(content, smallSmokeParticles);
                    break;
                case PARTICLEEFFECT.SMALLDIRT:
                    particleEffect.particleSystem = new ParticleSystem(content, smallDirtParticles);
                    break;
                case PARTICLEEFFECT.DIRT:
                    particleEffect.particleSystem = new ParticleSystem(content, dirtParticles);
                    break;
                case PARTICLEEFFECT.LARGEDIRT:
                    particleEffect.particleSystem = new ParticleSystem(content, largeDirtParticles);
                    break;
            }
            //add to list
            lock (particleEffectList)
            {
                // The same lock guards every walk over the list in this class, so an addition
                // waits until any update, draw or search loop has finished.
                particleEffectList.Add(particleEffect);
            }

            // Returned so a caller can hold the new effect directly as well as through the list.
            return particleEffect;
        }   //AddParticleEffect

        /// <summary>
        /// Initializes things.
        /// </summary>
        public static void InitGameStart()
        {
            // Runs under the list lock, so no update or draw loop sees an effect half reset.
            lock (particleEffectList)
            {
                foreach (SvParticleEffect particleEffect in particleEffectList)
                {
                    // Clearing running first makes ParticleEffectUpdate skip the effect at once,
                    // so the 0.001 wind-down that Stop sets is never counted down. The effect
                    // stays idle until RunParticleEffect restarts it.
                    particleEffect.running = false;
                    // Passing 0 matches any sequence identity, so every effect is stopped
                    // whichever run it is on.
                    particleEffect.Stop(0);     //stop any running effects
                }
            }
        }   //InitGameStart


        /// <summary>
        /// Runs the ParticleEffect.
        /// Calls overload with velocity and startDelay as 0.
        /// </summary>
        static public SvParticleEffect RunParticleEffect(PARTICLEEFFECT particleEffectType, ref Vector3 position)
        {
            // A startDelay of 0 makes Restart emit burst types such as EXPLOSION at once instead
            // of waiting in ParticleEffectUpdate.
            return RunParticleEffect(particleEffectType, ref position, Vector3.Zero, 0);
        }   //RunParticleEffect

        /// <summary>
        /// Runs the ParticleEffect.
        /// </summary>
        static public SvParticleEffect RunParticleEffect(PARTICLEEFFECT particleEffectType, ref Vector3 position, Vector3 velocity, float startDelay = 0)
        {
            // Holds the first effect of the wanted type, then the oldest running one seen. It
            // stays null if the list has no effect of this type, for example before LoadContent,
            // and null is then returned.
            SvParticleEffect effect = null;

            // The whole search and the Restart run under the list lock. Two callers cannot pick
            // the same free effect, and updates cannot see it half restarted.
            lock (particleEffectList)
            {
                //find an available ParticleEffect in the particleEffectList
                foreach (SvParticleEffect particleEffect in particleEffectList)
                {
                    if (particleEffect.particleEffectType == particleEffectType)
                    {
                        // First match of the type: it is taken at once if free, otherwise kept as
                        // the current oldest candidate.
                        if (effect == null)
                        {
                            effect = particleEffect;
                            if (effect.running)
                            {
                                //running already, so keep looking through effects for a non running effect
                                continue;
                            }
                            else //use this one
                            {
                                // Restart stores the new sequence identity before the effect is
                                // returned, so the caller can read it from the result.
                                effect.Restart(ref position, ref velocity, startDelay);
                                return effect;
                            }
                        }
                        else
                        {
                            //already found a suitable effect
                            if (!particleEffect.running)//use this one
                            {
                                // A later free effect wins over any running candidate held so far.
                                effect = particleEffect;
                                effect.Restart(ref position, ref velocity, startDelay);
                                return effect;
                            }
                            else //still running, so need to compare sequence identities
                            {
                                // A smaller identity means an earlier start. Example: running
                                // effects of one type with identities 7, 4 and 9 in list order set
                                // the candidate to 7, switch it to 4 and keep 4, so the effect
                                // started with 4 is restarted.
                                if (particleEffect.sequenceIdentity < effect.sequenceIdentity)//this one is older
                                {
                                    effect = particleEffect; //keep looking for older one
                                }
                            }
                        }   //else already found one to use
                    }
                }   //foreach ParticleEffect in particleEffectList

                //if we get here, then the oldest one found is used
                if (effect != null)
                {
                    // Every effect of this type is running, so the oldest one is restarted in
                    // place. Its previous run ends at once, and its old identity no longer matches
                    // Stop or MovePosition calls.
                    effect.Restart(ref position, ref velocity, startDelay);
                }
                // Null only when the list holds no effect of the requested type.
                return effect;
            }
        }   //RunParticleEffect

        /// <summary>
        /// Restarts a previously stopped particle effect.
        /// </summary>
        public void Restart(ref Vector3 position, ref Vector3 velocity, float startDelay)
        {
            // The counter is shared by all effects, so identities are unique across types. Reached
            // through RunParticleEffect, this runs under the list lock.
            sequenceCounter++;
            this.sequenceIdentity = sequenceCounter;
            this.running = true;

            // Default lifetime of 10 seconds for every type. The switch below overrides it for
            // EXPLOSIONSMOKE (5), LARGEEXPLOSIONSMOKE (30) and PROJECTILE (0, never expires).
            this.timeToLive = 10;
            this.position = position;
            this.velocity = velocity;
            this.startDelay = startDelay;
            // 0 places the effect in the far draw pass only; the switch sets 9 or 16 for the smoke
            // types that get the near/far split.
            this.nearDistanceSquared = 0;
            // Frustum culling in both draw passes tests this sphere, not position. Its radius is
            // 10 by default, and 2 for the blood, small smoke and small dirt types below.
            this.drawBoundingSphere.Center = position;
            this.drawBoundingSphere.Radius = 10;

            // Both are reset so a reused effect does not carry timed adding over from its previous
            // run. Only the cases below that need timed adding turn it back on.
            this.addInterval = 0;
            this.addCounter = 0;
            // Called before the switch, so this run's particles are added only after the effect's
            // system is restarted.
            particleSystem.Restart();

            switch (this.particleEffectType)
            {
                case PARTICLEEFFECT.EXPLOSION:
                    // With no delay, the template's settings.MaxParticles particles are added in
                    // one go. With a delay, the burst is left to ParticleEffectUpdate.
                    if (startDelay == 0)
                    {
                        //add all of the particles now
                        for (int i = 0; i < explosionParticles.settings.MaxParticles; i++)
                        {
                            particleSystem.AddParticle(ref position, velocity);
                        }
                    }
                    else
                    {
                        // addInterval 1 makes ParticleEffectUpdate visit the EXPLOSION branch on
                        // each update to count the delay down. After the burst it stays 1, but
                        // that branch adds nothing more, and the effect ends when timeToLive runs
                        // out.
                        addInterval = 1;    //add on each update call (for ever)
                    }
                    break;
                case PARTICLEEFFECT.LARGEEXPLOSION:
                    // Same split as EXPLOSION, using the large explosion template's particle
                    // count.
                    if (startDelay == 0)
                    {
                        //add all of the particles now
                        for (int i = 0; i < largeExplosionParticles.settings.MaxParticles; i++)
                        {
                            particleSystem.AddParticle(ref position, velocity);
                        }
                    }
                    else
                    {
                        addInterval = 1;    //add on each update call (for ever)
                    }
                    break;
                case PARTICLEEFFECT.EXPLOSIONSMOKE:
                    // 9 is 3 squared, so the draw passes can compare squared distances without a
                    // square root. At 3 or less from the camera this effect goes to the near pass,
                    // and beyond that to the far pass.
                    this.nearDistanceSquared = 9; //only draw if within 3 meters
                    // Five seconds of timed adding. With addInterval 2 and, say, 60 updates a
                    // second, that is up to 150 add attempts, unless AddParticle fails first and
                    // adding is switched off.
                    this.timeToLive = 5;
                    addInterval = 2;            //add every 2 update calls, for ever
                    break;
                case PARTICLEEFFECT.LARGEEXPLOSIONSMOKE:
                    // 16 is 4 squared, compared against the squared camera distance in both draw
                    // passes.
                    this.nearDistanceSquared = 16; //only draw if within 4 meters
                    if (startDelay == 0)
                    {
                        // Without a delay, only half the template's MaxParticles go in, using
                        // integer division, so 75 would give 37. addInterval stays 0, so no more
                        // particles are added.
                        for (int i = 0; i < (largeExplosionSmokeParticles.settings.MaxParticles/2); i++)
                        {
                            particleSystem.AddParticle(ref position, velocity);
                        }
                    }
                    else
                    {
                        // With a delay, the update adds the full MaxParticles once the delay ends.
                        // It then keeps adding one per update until AddParticle fails.
                        addInterval = 1;    //add on each update call (for ever)
                    }
                    // 30 seconds, the longest lifetime here; it is set after the burst and
                    // overrides the default 10.
                    this.timeToLive = 30;
                    break;
                case PARTICLEEFFECT.SMOKE:
                    this.nearDistanceSquared = 9; //only draw if within 3 meters
                    // Smoke adds one particle on every update for the whole 10-second default
                    // lifetime, because its branch in ParticleEffectUpdate never turns adding off.
                    addInterval = 1;            //add every update call, for ever
                    break;
                case PARTICLEEFFECT.PROJECTILE:
                    // With timeToLive 0, ParticleEffectUpdate skips the countdown, and with
                    // addInterval 0 it adds nothing. The effect only updates its particle system
                    // until Stop sets 0.001 and the wind-down takes over.
                    this.timeToLive = 0; //run while process runs
                    break;
                //short lived, so create all particles now
                case PARTICLEEFFECT.BLOODHIT:
                    // The smaller sphere, radius 2, lets the frustum test drop these small effects
                    // as soon as they are out of view.
                    this.drawBoundingSphere.Radius = 2;
                    // The whole burst is added now and addInterval stays 0. The effect then ages
                    // out over the 10-second default lifetime and stops once its particles are
                    // retired.
                    for (int i = 0; i < bloodHitParticles.settings.MaxParticles; i++)
                    {
                        particleSystem.AddParticle(ref position, velocity);
                    }
                    break;
                case PARTICLEEFFECT.BLOODHEAD:
                    this.drawBoundingSphere.Radius = 2;
                    for (int i = 0; i < bloodHeadParticles.settings.MaxParticles; i++)
                    {
                        particleSystem.AddParticle(ref position, velocity);
                    }
                    break;
                case PARTICLEEFFECT.SMALLSMOKE:
                    this.drawBoundingSphere.Radius = 2;
                    for (int i = 0; i < smallSmokeParticles.settings.MaxParticles; i++)
                    {
                        particleSystem.AddParticle(ref position, velocity);
                    }
                    break;
                case PARTICLEEFFECT.SMALLDIRT:
                    this.drawBoundingSphere.Radius = 2;
                    for (int i = 0; i < smallDirtParticles.settings.MaxParticles; i++)
                    {
                        particleSystem.AddParticle(ref position, velocity);
                    }
                    break;
                // Dirt and large dirt keep the default radius-10 sphere, while still adding their
                // whole burst at once.
                case PARTICLEEFFECT.DIRT:
                    for (int i = 0; i < dirtParticles.settings.MaxParticles; i++)
                    {
                        particleSystem.AddParticle(ref position, velocity);
                    }
                    break;
                case PARTICLEEFFECT.LARGEDIRT:
                    for (int i = 0; i < largeDirtParticles.settings.MaxParticles; i++)
                    {
                        particleSystem.AddParticle(ref position, velocity);
                    }
                    break;
                // FIRE adds nothing here and has addInterval 0, so this class never adds fire
                // particles. The effect runs its 10 seconds and then winds down.
                case PARTICLEEFFECT.FIRE:
                    break;
            }
        }   //Restart

        /// <summary>
        /// Stops the ParticleEffect.
        /// </summary>
        public void Stop(long sequenceIdentity)
        {
            // 0 acts as match-any; any other value must equal the current run's identity. A caller
            // holding the identity of a run that has since been replaced cannot stop the newer
            // run.
            if (sequenceIdentity == 0 || sequenceIdentity == this.sequenceIdentity)
            {
                // 0.001 is used rather than 0, because 0 means never expire. The next
                // ParticleEffectUpdate normally counts it below zero, stops adding, and sets
                // running false once every particle is retired.
                this.timeToLive = 0.001f;
                if (particleSystem != null)
                {
                    particleSystem.Restart();
                }
            }
        }   //Stop

        /// <summary>
        /// Moves the ParticleEffect position (only the draw bounding sphere).
        /// </summary>
        public void MovePosition(long sequenceIdentity, ref Vector3 newPosition)
        {
            // Same identity rule as Stop: 0 matches any run, otherwise only the current one.
            if (sequenceIdentity == 0 || sequenceIdentity == this.sequenceIdentity)
            {
                // Adding the difference leaves Center equal to newPosition. Only the culling
                // sphere moves; position, used for emission and the near/far distance test, keeps
                // the start point.
                this.drawBoundingSphere.Center += newPosition - this.drawBoundingSphere.Center;
            }
        }   //MovePosition

        /// <summary>
        /// This just calls Update for all particle systems.
        /// </summary>
        public static void ListUpdate(float elapsedTimeSeconds, NorroFenMap mapGame)
        {
            // Holding the lock for the whole pass keeps RunParticleEffect, AddParticleEffect and
            // the draw passes from touching effects while they are being updated.
            lock (particleEffectList)
            {
                foreach (SvParticleEffect particleEffect in particleEffectList)
                {
                    // Each effect decides for itself whether to do anything; idle effects return
                    // at once.
                    particleEffect.ParticleEffectUpdate(elapsedTimeSeconds, mapGame);
                }
            }
        }   //ListUpdate

        /// <summary>
        /// This updates the particle system, and also manages added particles (if addInterval is not 0).
        /// </summary>
        public void ParticleEffectUpdate(float elapsedTimeSeconds, NorroFenMap mapGame)
        {
            // Idle effects are skipped entirely, including their particle system update.
            if (!this.running)
            {
                return;
            }
            // A timeToLive of 0 skips the countdown, so such an effect never expires by itself.
            if (this.timeToLive > 0)        //this is a time to live particle system
            {
                this.timeToLive -= elapsedTimeSeconds;
                // Example: timeToLive 0.01 and an elapsed time of 0.016 give -0.006, so expiry is
                // handled on this update.
                if (this.timeToLive <= 0) //stop
                {
                    // The effect is only freed once its particle system reports every particle
                    // retired, so particles still in flight finish their lives first.
                    if (particleSystem.AllParticlesRetired())
                    {
                        this.running = false;
                    }
                    else
                    {
                        particleSystem.Update(elapsedTimeSeconds);
                        // 0.001 keeps the effect in this branch: the next update counts it below 0
                        // again and rechecks retirement. The early return below skips the
                        // timed-adding code, so no more particles appear.
                        this.timeToLive = 0.001f;       //that is, no more particles are added
                    }
                    // Returning skips both the timed adding and the Update call at the end; the
                    // still-active path above has already advanced the particle system.
                    return;
                }
            }
            // Skipped while addInterval is 0, which is the case for every type and start Restart
            // did not give an interval.
            if (addInterval > 0)
            {
                addCounter++;
                // Example: addInterval 2 takes the counter to 1 with no add, then to 2, where it
                // adds and resets, so every second update adds.
                if (addCounter >= addInterval)
                {
                    addCounter = 0;
                    switch (this.particleEffectType)
                    {
                        // These cases do nothing; Restart sets no addInterval for any of them, so
                        // they are not reached after a Restart.
                        case PARTICLEEFFECT.FIRE:
                        case PARTICLEEFFECT.PROJECTILE:
                        case PARTICLEEFFECT.BLOODHIT:
                        case PARTICLEEFFECT.BLOODHEAD:
                        case PARTICLEEFFECT.SMALLSMOKE:
                        case PARTICLEEFFECT.SMALLDIRT:
                        case PARTICLEEFFECT.DIRT:
                        case PARTICLEEFFECT.LARGEDIRT:
                            break;
                        case PARTICLEEFFECT.SMOKE:
                            // One particle per update for the whole lifetime. The return value of
                            // AddParticle is ignored, so adding is not switched off for SMOKE.
                            particleSystem.AddParticle(ref position, velocity);
                            break;
                        case PARTICLEEFFECT.EXPLOSION:
                            // startDelay is only counted on updates that pass the addInterval
                            // check. Restart sets the interval to 1 in the delayed case, so every
                            // update counts. Example: a 0.5-second delay with 1/60-second updates
                            // fires the burst on about the 30th update. Because timeToLive is
                            // checked first, a delay of 10 seconds or more expires the effect
                            // before the burst.
                            if (startDelay > 0) //is there a start delay
                            {
                                startDelay -= elapsedTimeSeconds;
                                if (startDelay <= 0)
                                {
                                    //start delay complete
                                    startDelay = 0;
                                    //add all of the particles now
                                    for (int i = 0; i < explosionParticles.settings.MaxParticles; i++)
                                    {
                                        particleSystem.AddParticle(ref position, velocity);
                                    }
                                }
                            }
                            // After the burst startDelay is 0, so later updates pass through this
                            // branch with nothing to do.
                            break;
                        case PARTICLEEFFECT.LARGEEXPLOSION:
                            // Same delayed burst as EXPLOSION, using the large explosion
                            // template's count.
                            if (startDelay > 0) //is there a start delay
                            {
                                startDelay -= elapsedTimeSeconds;
                                if (startDelay <= 0)
                                {
                                    //start delay complete
                                    startDelay = 0;
                                    //add all of the particles now
                                    for (int i = 0; i < largeExplosionParticles.settings.MaxParticles; i++)
                                    {
                                        particleSystem.AddParticle(ref position, velocity);
                                    }
                                }
                            }
                            break;
                        case PARTICLEEFFECT.EXPLOSIONSMOKE:
                            //more smoke wanted?
                            if (!particleSystem.AddParticle(ref position, velocity))
                            {
                                //at limit, so stop adding
                                addInterval = 0;
                            }
                            break;
                        case PARTICLEEFFECT.LARGEEXPLOSIONSMOKE:
                            // This delayed path adds the full MaxParticles once, while Restart's
                            // immediate case adds half. After the burst, the else branch tops up
                            // one particle per update.
                            if (startDelay > 0) //is there a start delay
                            {
                                startDelay -= elapsedTimeSeconds;
                                if (startDelay <= 0)
                                {
                                    //start delay complete
                                    startDelay = 0;
                                    //add all of the particles now
                                    for (int i = 0; i < largeExplosionSmokeParticles.settings.MaxParticles; i++)
                                    {
                                        particleSystem.AddParticle(ref position, velocity);
                                    }
                                }
                            }
                            else
                            {
                                //more smoke wanted?
                                if (!particleSystem.AddParticle(ref position, velocity))
                                {
                                    //at limit, so stop adding
                                    addInterval = 0;
                                }
                            }
                            break;
                    }   //switch particleEffectType
                }   //if addCounter >= addInterval
            }   //if addInterval > 0

            // Every running effect whose lifetime has not expired has its particle system advanced
            // here, after any particles added on this update.
            particleSystem.Update(elapsedTimeSeconds);
        }   //ParticleEffectUpdate

        /// <summary>
        /// Draws particle effects.
        /// </summary>
        public static void DrawParticleEffectsFar(ref Matrix viewMatrix, ref Matrix projectionMatrix, 
            NorroFenMap mapGame, ref Vector3 cameraPosition)
        {
            // Set once any effect is drawn, so render state is only restored after particle
            // drawing took place.
            bool needsReset = false;

            // Drawing under the list lock keeps updates and restarts from changing effects
            // mid-draw.
            lock (particleEffectList)
            {
                foreach (SvParticleEffect particleEffect in particleEffectList)
                {
                    if (particleEffect.running)
                    {
                        // Effects with nearDistanceSquared 0 are always drawn in this far pass;
                        // the others are drawn here only when farther away than their near
                        // distance.
                        if (particleEffect.nearDistanceSquared != 0)
                        {
                            //check if near or far
                            if (!((particleEffect.position - cameraPosition).LengthSquared() > particleEffect.nearDistanceSquared))
                            {
                                // At or within the near distance, the effect is left to
                                // DrawParticleEffectsNear. The two passes use opposite tests on
                                // the same squared distance, so an effect in view is drawn in
                                // exactly one of them. Example: with nearDistanceSquared 9, a
                                // camera 2 away gives 4 and the near pass draws it; a camera 5
                                // away gives 25 and it is drawn here.
                                continue;
                            }
                        }
                        // Culling uses drawBoundingSphere, whose centre MovePosition can shift,
                        // while the distance test above uses position.
                        if (mapGame.frustumCamera.Intersects(particleEffect.drawBoundingSphere))
                        {
                            particleEffect.particleSystem.Draw(ref viewMatrix, ref projectionMatrix);
                            needsReset = true;
                        }
                    }
                }
                if (needsReset)
                {
                    // Puts the device back to opaque blending and default depth-stencil after
                    // particle drawing, since the particle settings ask for Additive or
                    // NonPremultiplied blend states.
                    SvParticleEffect.device.BlendState = BlendState.Opaque;
                    SvParticleEffect.device.DepthStencilState = DepthStencilState.Default;
                }
            }
        }   //DrawParticleEffectsFar

        /// <summary>
        /// Draws particle effects.
        /// </summary>
        public static void DrawParticleEffectsNear(ref Matrix viewMatrix, ref Matrix projectionMatrix,
            NorroFenMap mapGame, ref Vector3 cameraPosition)
        {
            bool needsReset = false;

            lock (particleEffectList)
            {
                foreach (SvParticleEffect particleEffect in particleEffectList)
                {
                    if (particleEffect.running)
                    {
                        // Only effects with a near distance take part in this pass; those with 0
                        // are drawn by DrawParticleEffectsFar.
                        if (particleEffect.nearDistanceSquared > 0)
                        {
                            //check if near or far
                            if ((particleEffect.position - cameraPosition).LengthSquared() <= particleEffect.nearDistanceSquared)
                            {
                                // Same sphere culling as the far pass.
                                if (mapGame.frustumCamera.Intersects(particleEffect.drawBoundingSphere))
                                {
                                    particleEffect.particleSystem.Draw(ref viewMatrix, ref projectionMatrix);
                                    needsReset = true;
                                }
                            }
                        }
                    }
                }
                if (needsReset)
                {
                    // Same state restore as the far pass, done only if this pass drew something.
                    SvParticleEffect.device.BlendState = BlendState.Opaque;
                    SvParticleEffect.device.DepthStencilState = DepthStencilState.Default;
                }
            }
        }   //DrawParticleEffectsNear

        /// <summary>
        /// Initialize explosion particles.
        /// </summary>
        static void InitializeExplosionSettings(ref ParticleSettings settings)
        {
            // Replaces the caller's object through ref, so LoadContent's variable now refers to
            // these explosion settings.
            settings = new ParticleSettings();

            settings.TextureName = "particles/explosion";

            // Handed to the explosion template; Restart and ParticleEffectUpdate read the
            // template's MaxParticles as the number of particles in one explosion burst.
            settings.MaxParticles = 50;

            settings.Duration = TimeSpan.FromSeconds(1.5);

            settings.DurationRandomness = 1;

            settings.EmitterVelocitySensitivity = 1;

            settings.MinHorizontalVelocity = 0.5f;
            settings.MaxHorizontalVelocity = 1.5f;

            settings.MinVerticalVelocity = 0.5f;
            settings.MaxVerticalVelocity = 1.5f;

            // Zero gravity, so explosion particles are not pulled in any direction.
            settings.Gravity = new Vector3(0, 0, 0);

            settings.EndVelocity = 0;

            settings.MinColor = Color.DarkGray;
            settings.MaxColor = Color.Gray;

            settings.MinRotateSpeed = -1;
            settings.MaxRotateSpeed = 1;

            settings.MinStartSize = 0.3f;
            settings.MaxStartSize = 0.5f;

            // End sizes of 5 to 8 against start sizes of 0.3 to 0.5 make each particle grow many
            // times over its life.
            settings.MinEndSize = 5;
            settings.MaxEndSize = 8;

            // Use additive blending.
            settings.BlendState = BlendState.Additive;
        }   //InitializeExplosionSettings

        /// <summary>
        /// Initialize large explosion particles.
        /// </summary>
        static void InitializeLargeExplosionSettings(ref ParticleSettings settings)
        {
            settings = new ParticleSettings();

            settings.TextureName = "particles/explosion";

            // Twice the regular explosion's count.
            settings.MaxParticles = 100;

            settings.Duration = TimeSpan.FromSeconds(1.5);

            settings.DurationRandomness = 1;

            settings.EmitterVelocitySensitivity = 1;

            settings.MinHorizontalVelocity = 0.5f;
            settings.MaxHorizontalVelocity = 1.5f;

            settings.MinVerticalVelocity = 0.5f;
            settings.MaxVerticalVelocity = 1.5f;

            settings.Gravity = new Vector3(0, 0, 0);

            settings.EndVelocity = 0;

            settings.MinColor = Color.DarkGray;
            settings.MaxColor = Color.Gray;

            settings.MinRotateSpeed = -1;
            settings.MaxRotateSpeed = 1;

            settings.MinStartSize = 0.3f;
            settings.MaxStartSize = 0.5f;

            // Apart from the doubled count, these end sizes of 15 to 25 are the only values that
            // differ from InitializeExplosionSettings.
            settings.MinEndSize = 15;
            settings.MaxEndSize = 25;

            // Use additive blending.
            settings.BlendState = BlendState.Additive;
        }   //InitializeLargeExplosionSettings

        /// <summary>
        /// Initializes explosion smoke particles.
        /// </summary>
        static void InitializeExplosionSmokeSettings(ref ParticleSettings settings)
        {
            settings = new ParticleSettings();

            // The same smoke texture used by the other smoke types and the projectile trail.
            settings.TextureName = "particles/smoke";

            // Explosion smoke adds these one at a time on every second update rather than in a
            // burst, until AddParticle fails.
            settings.MaxParticles = 50;

            // Four seconds, within the five-second lifetime Restart gives explosion smoke.
            settings.Duration = TimeSpan.FromSeconds(4);

            settings.EmitterVelocitySensitivity = 1;

            settings.MinHorizontalVelocity = 0;
            settings.MaxHorizontalVelocity = 1.2f;

            settings.MinVerticalVelocity = 0;
            settings.MaxVerticalVelocity = 1.2f;

            settings.Gravity = new Vector3(0, 0, 0);

            settings.EndVelocity = 0;

            settings.MinColor = Color.Gray;
            settings.MaxColor = Color.White;

            settings.MinRotateSpeed = -2;
            settings.MaxRotateSpeed = 2;

            settings.MinStartSize = .5f;
            settings.MaxStartSize = .7f;

            settings.MinEndSize = 5;
            settings.MaxEndSize = 8;

            // Use alpha blending.
            settings.BlendState = BlendState.NonPremultiplied;
        }   //InitializeExplosionSmokeSettings

        /// <summary>
        /// Initializes large explosion smoke particles.
        /// </summary>
        static void InitializeLargeExplosionSmokeSettings(ref ParticleSettings settings)
        {
            settings = new ParticleSettings();

            settings.TextureName = "particles/smoke";

            // 75 particles in a full delayed burst; an undelayed start adds 37 of them, half using
            // integer division.
            settings.MaxParticles = 75;

            settings.Duration = TimeSpan.FromSeconds(5);

            settings.EmitterVelocitySensitivity = 1;

            settings.MinHorizontalVelocity = .5f;
            settings.MaxHorizontalVelocity = 1.2f;

            settings.MinVerticalVelocity = .3f;
            settings.MaxVerticalVelocity = 1.2f;

            // A slight negative Y gravity of -0.1.
            settings.Gravity = new Vector3(0, -.1f, 0);

            settings.EndVelocity = 1f;

            settings.MinColor = Color.Gray;
            settings.MaxColor = Color.White;

            settings.MinRotateSpeed = -2;
            settings.MaxRotateSpeed = 2;

            settings.MinStartSize = 2f;
            settings.MaxStartSize = 3f;

            settings.MinEndSize = 10;
            settings.MaxEndSize = 15;

            // Use alpha blending.
            settings.BlendState = BlendState.NonPremultiplied;
        }   //InitializeLargeExplosionSmokeSettings

        /// <summary>
        /// Initializes smoke plume particles.
        /// </summary>
        static void InitializeSmokeSettings(ref ParticleSettings settings)
        {
            settings = new ParticleSettings();

            settings.TextureName = "particles/smoke";

            settings.MaxParticles = 50;

            settings.Duration = TimeSpan.FromSeconds(10);

            settings.EmitterVelocitySensitivity = 1;

            settings.MinHorizontalVelocity = 0;
            settings.MaxHorizontalVelocity = 1;

            settings.MinVerticalVelocity = 0;
            settings.MaxVerticalVelocity = 1.2f;

            // Gravity points along negative X as well as negative Y, so the plume drifts sideways
            // while it moves vertically.
            settings.Gravity = new Vector3(-.2f, -.5f, 0);

            // No colours are set for the plume, so it keeps whatever MinColor and MaxColor a new
            // ParticleSettings starts with.
            settings.EndVelocity = 0.75f;

            settings.MinRotateSpeed = -1;
            settings.MaxRotateSpeed = 1;

            settings.MinStartSize = .5f;
            settings.MaxStartSize = 1;

            settings.MinEndSize = 5;
            settings.MaxEndSize = 10;

            // Use alpha blending.
            settings.BlendState = BlendState.NonPremultiplied;
        }   //InitializeSmokeSettings

        /// <summary>
        /// Initializes fire particles.
        /// </summary>
        static void InitializeFireSettings(ref ParticleSettings settings)
        {
            //number is too large for particle system, but I don't actually use all particles
            settings = new ParticleSettings();

            settings.TextureName = "particles/fire";

            // Neither Restart nor ParticleEffectUpdate reads this value for FIRE, since no fire
            // particles are added in this class.
            settings.MaxParticles = 2400;

            settings.Duration = TimeSpan.FromSeconds(2);

            settings.DurationRandomness = 1;

            settings.EmitterVelocitySensitivity = 1;

            settings.MinHorizontalVelocity = 0;
            settings.MaxHorizontalVelocity = 15;

            settings.MinVerticalVelocity = 0;
            settings.MaxVerticalVelocity = 10;

            // A positive Y gravity of 15, unlike the zero or negative Y gravity of every other
            // type here.
            settings.Gravity = new Vector3(0, 15, 0);

            settings.EndVelocity = 1;

            // Alpha values of 10 and 40 out of 255 make each fire particle faint on its own.
            settings.MinColor = new Color(255, 255, 255, 10);
            settings.MaxColor = new Color(255, 255, 255, 40);

            settings.MinStartSize = 5;
            settings.MaxStartSize = 10;

            settings.MinEndSize = 10;
            settings.MaxEndSize = 40;

            // Use additive blending.
            settings.BlendState = BlendState.Additive;
        }   //InitializeFireSettings

        /// <summary>
        /// Initializes projectile trail particles.
        /// </summary>
        static void InitializeProjectileTrailSettings(ref ParticleSettings settings)
        {
            settings = new ParticleSettings();

            settings.TextureName = "particles/smoke";

            // PROJECTILE adds no particles through this class, so nothing here reads this 50.
            settings.MaxParticles = 50;

            settings.Duration = TimeSpan.FromSeconds(3);

            settings.DurationRandomness = 1.5f;

            // 0.1, the only EmitterVelocitySensitivity below 1 among these settings.
            settings.EmitterVelocitySensitivity = 0.1f;

            settings.MinHorizontalVelocity = 0;
            settings.MaxHorizontalVelocity = .2f;

            settings.MinVerticalVelocity = -.2f;
            settings.MaxVerticalVelocity = .2f;

            settings.Gravity = new Vector3(0, 0, 0);

            settings.EndVelocity = 1f;

            settings.MinColor = new Color(64, 96, 128, 255);
            settings.MaxColor = new Color(255, 255, 255, 128);

            settings.MinRotateSpeed = -4;
            settings.MaxRotateSpeed = 4;

            settings.MinStartSize = 0.5f;
            settings.MaxStartSize = 0.2f;

            settings.MinEndSize = 1;
            settings.MaxEndSize = 2;

            // Use alpha blending.
            settings.BlendState = BlendState.NonPremultiplied;
        }   //InitializeProjectileTrailSettings

        /// <summary>
        /// Initializes blood hit particles.
        /// </summary>
        static void InitializeBloodHitSettings(ref ParticleSettings settings)
        {
            settings = new ParticleSettings();

            settings.TextureName = "particles/blood";

            // A blood hit adds all 15 particles at once on Restart.
            settings.MaxParticles = 15;

            settings.Duration = TimeSpan.FromSeconds(1);

            // The blood types have no duration randomness.
            settings.DurationRandomness = 0;

            settings.EmitterVelocitySensitivity = 1;

            settings.MinHorizontalVelocity = 0;
            settings.MaxHorizontalVelocity = 1.5f;

            settings.MinVerticalVelocity = 0;
            settings.MaxVerticalVelocity = 1.5f;

            // The same downward pull of -0.8 in Y is used by blood head and all three dirt types.
            settings.Gravity = new Vector3(0, -.8f, 0);

            settings.EndVelocity = 0.2f;

            settings.MinColor = new Color(255, 0, 255, 255);
            settings.MaxColor = new Color(50, 0, 50, 255);

            settings.MinRotateSpeed = -1;
            settings.MaxRotateSpeed = 1;

            settings.MinStartSize = 0.05f;
            settings.MaxStartSize = 0.1f;

            settings.MinEndSize = 0.15f;
            settings.MaxEndSize = 0.2f;

            // Use alpha blending.
            settings.BlendState = BlendState.NonPremultiplied;
        }   //InitializeBloodHitSettings

        /// <summary>
        /// Initializes blood head particles.
        /// </summary>
        static void InitializeBloodHeadSettings(ref ParticleSettings settings)
        {
            settings = new ParticleSettings();

            settings.TextureName = "particles/blood";

            // Twice the blood hit count; the other values match InitializeBloodHitSettings.
            settings.MaxParticles = 30;

            settings.Duration = TimeSpan.FromSeconds(1);

            settings.DurationRandomness = 0;

            settings.EmitterVelocitySensitivity = 1;

            settings.MinHorizontalVelocity = 0;
            settings.MaxHorizontalVelocity = 1.5f;

            settings.MinVerticalVelocity = 0;
            settings.MaxVerticalVelocity = 1.5f;

            settings.Gravity = new Vector3(0f, -.8f, 0f);

            settings.EndVelocity = 0.2f;

            settings.MinColor = new Color(255, 0, 255, 255);
            settings.MaxColor = new Color(50, 0, 50, 255);

            settings.MinRotateSpeed = -1;
            settings.MaxRotateSpeed = 1;

            settings.MinStartSize = 0.05f;
            settings.MaxStartSize = 0.1f;

            settings.MinEndSize = 0.15f;
            settings.MaxEndSize = 0.2f;

            // Use alpha blending.
            settings.BlendState = BlendState.NonPremultiplied;
        }   //InitializeBloodHeadSettings

        /// <summary>
        /// Initializes small smoke particles.
        /// </summary>
        static void InitializeSmallSmokeSettings(ref ParticleSettings settings)
        {
            settings = new ParticleSettings();

            settings.TextureName = "particles/smoke";

            // Five particles per small smoke burst, all added on Restart; the 20 pooled small
            // smoke effects share this template.
            settings.MaxParticles = 5;

            settings.Duration = TimeSpan.FromSeconds(1);
            settings.DurationRandomness = 1;

            settings.EmitterVelocitySensitivity = 1;

            settings.MinHorizontalVelocity = 0.1f;
            settings.MaxHorizontalVelocity = 0.5f;

            settings.MinVerticalVelocity = 0.1f;
            settings.MaxVerticalVelocity = 0.5f;

            settings.Gravity = new Vector3(0, -.1f, 0);

            settings.EndVelocity = 0;

            settings.MinColor = Color.DarkGray;
            settings.MaxColor = Color.Gray;

            settings.MinRotateSpeed = -1;
            settings.MaxRotateSpeed = 1;

            settings.MinStartSize = 0.1f;
            settings.MaxStartSize = 0.2f;

            settings.MinEndSize = 0.5f;
            settings.MaxEndSize = 0.6f;

            // Use alpha blending.
            settings.BlendState = BlendState.NonPremultiplied;
        }   //InitializeSmallSmokeSettings

        /// <summary>
        /// Initializes small dirt particles.
        /// </summary>
        static void InitializeSmallDirtSettings(ref ParticleSettings settings)
        {
            settings = new ParticleSettings();

            settings.TextureName = "particles/dirtgrain";

            settings.MaxParticles = MAX_BLOODHIT;

            // 0.3 seconds, the shortest duration of all the types.
            settings.Duration = TimeSpan.FromSeconds(.3);
            settings.DurationRandomness = 1;

            settings.EmitterVelocitySensitivity = 1;

            settings.MinHorizontalVelocity = 0.2f;
            settings.MaxHorizontalVelocity = 1.5f;

            settings.MinVerticalVelocity = 0.2f;
            settings.MaxVerticalVelocity = 1.5f;

            settings.Gravity = new Vector3(0, -.8f, 0);

            settings.EndVelocity = 0.8f;

            settings.MinColor = Color.DarkGray;
            settings.MaxColor = Color.Gray;

            settings.MinRotateSpeed = -2;
            settings.MaxRotateSpeed = 2;

            settings.MinStartSize = 0.01f;
            settings.MaxStartSize = 0.02f;

            settings.MinEndSize = 0.04f;
            settings.MaxEndSize = 0.05f;

            // Use alpha blending.
            settings.BlendState = BlendState.NonPremultiplied;
        }   //InitializeSmallDirtSettings

        /// <summary>
        /// Initializes dirt particles.
        /// </summary>
        static void InitializeDirtSettings(ref ParticleSettings settings)
        {
            settings = new ParticleSettings();

            settings.TextureName = "particles/dirtgrain";

            // 30 particles per dirt burst, between small dirt and large dirt's 50.
            settings.MaxParticles = 30;

            settings.Duration = TimeSpan.FromSeconds(1);
            settings.DurationRandomness = 1;

            settings.EmitterVelocitySensitivity = 1;

            settings.MinHorizontalVelocity = 1.5f;
            settings.MaxHorizontalVelocity = 2.5f;

            settings.MinVerticalVelocity = 1.5f;
            settings.MaxVerticalVelocity = 2.5f;

            settings.Gravity = new Vector3(0, -.8f, 0);

            settings.EndVelocity = 0.8f;

            settings.MinColor = Color.DarkGray;
            settings.MaxColor = Color.Gray;

            settings.MinRotateSpeed = -2;
            settings.MaxRotateSpeed = 2;

            settings.MinStartSize = 0.02f;
            settings.MaxStartSize = 0.08f;

            settings.MinEndSize = 0.03f;
            settings.MaxEndSize = 0.09f;

            // Use alpha blending.
            settings.BlendState = BlendState.NonPremultiplied;
        }   //InitializeDirtSettings

        /// <summary>
        /// Initializes large dirt particles.
        /// </summary>
        static void InitializeLargeDirtSettings(ref ParticleSettings settings)
        {
            settings = new ParticleSettings();

            settings.TextureName = "particles/dirtgrain";

            // 50 particles per large dirt burst, all added on Restart.
            settings.MaxParticles = 50;

            settings.Duration = TimeSpan.FromSeconds(2);
            settings.DurationRandomness = 1;

            settings.EmitterVelocitySensitivity = 1;

            settings.MinHorizontalVelocity = 0.4f;
            settings.MaxHorizontalVelocity = 3;

            settings.MinVerticalVelocity = 0.4f;
            settings.MaxVerticalVelocity = 2.5f;

            settings.Gravity = new Vector3(0, -.8f, 0);

            settings.EndVelocity = 1;

            settings.MinColor = Color.DarkGray;
            settings.MaxColor = Color.Gray;

            settings.MinRotateSpeed = -2;
            settings.MaxRotateSpeed = 2;

            settings.MinStartSize = 0.02f;
            settings.MaxStartSize = 0.09f;

            // The start and end size ranges are the same here, 0.02 to 0.09.
            settings.MinEndSize = 0.02f;
            settings.MaxEndSize = 0.09f;

            // Use alpha blending.
            settings.BlendState = BlendState.NonPremultiplied;
        }   //InitializeLargeDirtSettings

    } //SvParticleEffect
}   //NorroFenPlayLibrary
