/*
 * Keeps every live projectile (bullets, laser beams, thrown axes and grenades) in a shared static
 * list and runs its flight, collisions and network sync. FireNewBulletShot creates one or more
 * projectiles and appends them to bulletList. For locally owned shots in a network session, it
 * also queues a copy in bulletNetworkList, which SendBulletPacket drains into a packet and
 * ReceiveBulletPacket replays on other machines as ownerless projectiles. ListUpdate advances
 * every projectile each frame through BulletUpdate, which applies gravity and drag, resolves ray
 * or sphere collisions against the map, and then bounces, sticks or detonates the projectile,
 * returning true when it should leave the list. Removal is deferred through bulletEraseList so
 * bulletList never changes while it is being walked, and every access to the shared lists in this
 * class goes through a lock on the list object.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Net;

using SkinnedModel;
using LanveLio;

using Microsoft.Xna.Framework.Graphics;
using System.Linq;


namespace NorroFenPlayLibrary
{
    /// <summary>
    /// Each instance holds its own flight state (velocity, bounce count, timers), while the static
    /// lists and the collision scratch objects are shared by all instances.
    /// </summary>
    public class SvBulletShot : NorroFenObject
    {
        /// <summary>
        /// Soft cap on bulletList length, checked in FireNewBulletShot; it is also reused as the
        /// laser beam speed, 50 units per second.
        /// </summary>
        private const float MAX_BULLET_COUNT = 50;

        /// <summary>
        /// Every live projectile, local or replayed from the network; every access in this class
        /// holds lock(bulletList).
        /// </summary>
        public static List<SvBulletShot> bulletList = new List<SvBulletShot>();
        /// <summary>
        /// Projectiles waiting for removal; filled by ListUpdate and FindAndEraseBullet and emptied
        /// at the end of ListUpdate, always under lock(bulletList).
        /// </summary>
        private static List<SvBulletShot> bulletEraseList = new List<SvBulletShot>();

        /// <summary>
        /// Marks a stopped projectile that FireNewBulletShot may drop when it trims the front of an
        /// overfull list; set when speed, explodeTime and bulletId are all zero, or when timeToLive
        /// expires.
        /// </summary>
        private bool eraseBullet;

        /// <summary>
        /// Zero means the projectile has stopped; BulletUpdate integrates motion only while this is
        /// positive.
        /// </summary>
        private float bulletSpeed;
        /// <summary>
        /// Velocity in units per second; gravity and drag act on it, and bounces reflect it.
        /// </summary>
        private Vector3 bulletMoveVector;
        /// <summary>
        /// Smoothed heading used to orient a non-spinning projectile; each update eases it halfway
        /// toward the velocity.
        /// </summary>
        private Vector3 bulletPrevMoveVector;
        /// <summary>
        /// Position at the end of the last update, used to detect a projectile that no longer
        /// moves.
        /// </summary>
        private Vector3 prevPosition = Vector3.Zero;
        /// <summary>
        /// Velocity multiplier applied once per update; 1 means no drag.
        /// </summary>
        private float airFriction = 1.0f;
        /// <summary>
        /// Per-axis velocity multiplier applied after each reflection; zero, as for the laser,
        /// removes all motion on the first one.
        /// </summary>
        private Vector3 bounceFriction = Vector3.One;

        /// <summary>
        /// Distance a projectile is moved along its heading after sticking in a soft surface; a
        /// negative value pulls it back out.
        /// </summary>
        private float stuckLength;
        private NorroFenPlayer bulletOwner;
        private short playerId;
        private short bulletDamage;
        /// <summary>
        /// Bounce threshold: a projectile with a positive value bounces off surfaces harder than
        /// it; with zero, only surfaces of hardness exactly 1 reflect it.
        /// </summary>
        private float bulletBounce;
        private int BounceCount;

        /// <summary>
        /// Squared camera distance beyond which DrawBullets skips the projectile.
        /// </summary>
        private float bulletLodSquaredDistance;
        /// <summary>
        /// Zero selects ray collision; a positive value selects sphere collision with that radius.
        /// </summary>
        private float collisionRadius;
        /// <summary>
        /// Fuse in seconds, counted down each update; while it is positive, timeToLive is not
        /// counted down.
        /// </summary>
        private float explodeTime;

        /// <summary>
        /// Source of network ids for axes and grenades; it wraps within 1 to 255, so 0 stays free
        /// to mean no id.
        /// </summary>
        private static byte bulletIdCounter = 0;
        /// <summary>
        /// Together with playerId, identifies a projectile across machines for FindAndEraseBullet;
        /// stays 0 for bullets and laser beams.
        /// </summary>
        private byte bulletId;
        /// <summary>
        /// Seconds a stopped axe or grenade may linger once explodeTime is zero; reaching 0 removes
        /// it.
        /// </summary>
        private float timeToLive = 0;

        /// <summary>
        /// Heading handed to the gem item created for a thrown axe when it comes to rest.
        /// </summary>
        private Vector3 rotationVector;

        /// <summary>
        /// Selects which fields SendBulletPacket writes for this entry.
        /// </summary>
        private BULLETSTATE bulletState;
        private MODELITEM bulletType;
        /// <summary>
        /// Hit location and victim, recorded when an owned projectile hits a player; a hitPoint
        /// above 80 sets the final flag in RemoteBulletKilledEnemy.
        /// </summary>
        private byte hitPoint;
        private short hitPlayerId;
        /// <summary>
        /// Nonzero only on the first projectile of a cluster, so receivers play one shot sound per
        /// volley.
        /// </summary>
        private byte weaponNumber;

        /// <summary>
        /// Angular velocity in radians per second; a positive X makes BulletUpdate spin the model
        /// instead of pointing it along its velocity.
        /// </summary>
        private Vector3 bulletSpinning = Vector3.Zero;
        /// <summary>
        /// Compared with the squared length of the velocity after a reflection; below it, the
        /// projectile stops.
        /// </summary>
        private float bulletSquaredMinSpeed = 0.5f;
        /// <summary>
        /// Compared with BounceCount directly; exceeding it stops the projectile.
        /// </summary>
        private int bulletSquaredMaxBounce = 30;

        /// <summary>
        /// Scratch collision objects shared by all projectiles; each check re-initialises them, so
        /// their results hold only until the next projectile's check.
        /// </summary>
        private static LanveLio.CollisionResult collResult = new LanveLio.CollisionResult(0.0f);
        private static SvEllipsoidColStatus collisionStatus = new SvEllipsoidColStatus();


        /// <summary>
        /// Copies of newly fired local projectiles waiting for SendBulletPacket; every access holds
        /// lock(bulletNetworkList).
        /// </summary>
        public static List<SvBulletShot> bulletNetworkList = new List<SvBulletShot>();


        /// <summary>
        /// Builds a projectile from a yaw and pitch aim. InitBulletShot sets the per-type defaults
        /// and the starting velocity, and the explicit damage, owner, player id and weapon number
        /// are stored after it.
        /// </summary>
        public SvBulletShot(MODELITEM bulletType,
                            ref Vector3 position,
                            float rotationY,
                            float rotationX,
                            float precisionWeapon,
                            short bulletDamage,
                            NorroFenPlayer bulletOwner,
                            short playerId,
                            byte weaponNumber,
                            ref Vector3 moveVector,
                            float explodeTime,
                            float speedControl,
                            byte bulletId)
        {
            // Pitch goes in X and yaw in Y, which is how InitBulletShot feeds them to
            // CreateFromYawPitchRoll.
            Vector3 rotation = new Vector3(rotationX, rotationY, 0.0f);

            this.InitBulletShot(bulletType, ref position, ref rotation, precisionWeapon, ref moveVector, speedControl, bulletId);

            this.bulletType = bulletType;
            this.bulletDamage = bulletDamage;
            this.bulletOwner = bulletOwner;
            this.playerId = playerId;
            this.weaponNumber = weaponNumber;

            // Only a positive value overrides the type default, so a grenade keeps its 4 second
            // fuse when 0 is passed, and other types stay at 0.
            if (explodeTime > 0)
            {
                this.explodeTime = explodeTime;
            }
            this.bulletState = BULLETSTATE.NONE;

            // Points the model along the initial velocity and seeds the smoothed heading with it,
            // so BulletUpdate's easing starts without a jump.
            this.UpdatePositionPointAtVector(this.bulletMoveVector);
            this.bulletPrevMoveVector = this.bulletMoveVector;
        }

        /// <summary>
        /// Snapshot for the network queue: copies state, type, damage, owner, weapon number, id,
        /// position, rotation and velocity, and leaves all other fields at their defaults.
        /// </summary>
        public SvBulletShot(SvBulletShot srcBullet)
        {
            this.bulletState = srcBullet.bulletState;

            this.bulletType = srcBullet.bulletType;
            this.bulletDamage = srcBullet.bulletDamage;
            this.bulletOwner = srcBullet.bulletOwner;
            this.weaponNumber = srcBullet.weaponNumber;
            this.bulletId = srcBullet.bulletId;

            this.position = srcBullet.position;
            this.rotation = srcBullet.rotation;
            this.bulletMoveVector = srcBullet.bulletMoveVector;
        }

        /// <summary>
        /// Sets the per-type model and flight constants, then derives the starting velocity. A
        /// nonzero moveVector is used unchanged. Otherwise the aim is jittered by precisionWeapon
        /// and turned into a unit direction, the spawn point is pushed forward for axes and
        /// grenades, and the direction is scaled to bulletSpeed times speedControl.
        /// </summary>
        public void InitBulletShot(MODELITEM bulletType,
                                   ref Vector3 position,
                                   ref Vector3 rotation,
                                   float precisionWeapon,
                                   ref Vector3 moveVector,
                                   float speedControl,
                                   byte bulletId)
        {
            switch (bulletType)
            {
                case MODELITEM.BULLET:
                    InitGameObject(SvModelItems.content, "Bullet", "items/bullet/bullet", position, rotation, Vector3.One * 0.7f,
                        GAMEOBJECT_TYPE.MISSILE, -1, -1.0f, 16.0f);
                    // 500 units per second; with speedControl 1 and an update of 1/60 s, a bullet
                    // moves about 8.3 units per frame.
                    this.bulletSpeed = 500.0f;
                    this.stuckLength = 0.05f;
                    this.airFriction = 1.0f;
                    this.bounceFriction = new Vector3(0.35f, 0.35f, 0.35f);
                    // Squared distance 100, so a bullet is drawn only within 10 units of the
                    // camera; it also starts hidden until its first collision.
                    this.bulletLodSquaredDistance = 100.0f * 1.0f;
                    this.bulletSquaredMinSpeed = 0.5f;
                    this.bulletSquaredMaxBounce = 10;
                    this.ObjectVisible = false;
                    break;
                case MODELITEM.LASERBEAM:
                    InitGameObject(SvModelItems.content, "Laser Beam", "items/laser/laser", position, rotation, new Vector3(5, 5, 10.0f),
                        GAMEOBJECT_TYPE.MISSILE, -1, -1.0f, 16.0f);
                    // Uses the list cap constant as a speed of 50 units per second.
                    this.bulletSpeed = MAX_BULLET_COUNT;
                    this.stuckLength = 0.05f;
                    this.airFriction = 1.0f;
                    // A zero bounce factor drops the speed below bulletSquaredMinSpeed on the
                    // first hard-surface reflection, which detonates the beam.
                    this.bounceFriction = Vector3.Zero;
                    // Drawn within 350 units of the camera.
                    this.bulletLodSquaredDistance = 350.0f * 350.0f;
                    this.bulletSquaredMinSpeed = 0.5f;
                    this.bulletSquaredMaxBounce = 10;
                    this.ObjectVisible = true;
                    this.ObjectCullNone = true;
                    this.useEmessiveColor = true;
                    this.emessiveColor = Color.White.ToVector3();
                    break;
                case MODELITEM.THROWAXE:
                    InitGameObject(SvModelItems.content, "Throwaxe", "weapons/axe/throwaxe", position, rotation, Vector3.One * 1.15f,
                        GAMEOBJECT_TYPE.MISSILE, -1, -1.0f, 16.0f);
                    this.bulletSpeed = 20;
                    this.stuckLength = 0.05f;
                    // Applied once per update, not per second: at 60 updates a second, 0.995
                    // leaves about 74% of the speed after one second.
                    this.airFriction = 0.995f;
                    this.bounceFriction = new Vector3(0.35f, 0.1f, 0.35f);
                    this.bulletBounce = 0.7f;
                    this.bulletLodSquaredDistance = 50.0f * 50.0f;
                    this.bulletSquaredMinSpeed = 0.1f;
                    this.bulletSquaredMaxBounce = 5;
                    // Radius 0 makes the axe use ray collision, like bullets.
                    this.collisionRadius = 0.0f;
                    // A received nonzero id is kept so both machines refer to the same axe; 0
                    // draws a fresh local id.
                    this.bulletId = bulletId == 0 ? GetNextBulletIdCounter() : bulletId;
                    this.timeToLive = 30;
                    this.ObjectVisible = true;
                    break;
                case MODELITEM.GRENADE:
                    InitGameObject(SvModelItems.content, "Grenade", "weapons/grenade/grenade", position, rotation, Vector3.One * 1.4f,
                        GAMEOBJECT_TYPE.MISSILE, -1, -1.0f, 16.0f);
                    this.bulletSpeed = 20;
                    // Negative, so a grenade that sticks is pulled 0.09 back out of the surface
                    // instead of pushed in.
                    this.stuckLength = -0.09f;
                    this.airFriction = 0.995f;
                    this.bounceFriction = new Vector3(0.5f, 0.35f, 0.5f);
                    // Random spin: X between 0 and 179 degrees per second and Y between -180 and
                    // 179; BulletUpdate spins the model only while X is positive, so a roll of 0
                    // leaves it unspun.
                    this.bulletSpinning = new Vector3(MathHelper.ToRadians(NorroFenLib.random.Next(180)),
                                    MathHelper.ToRadians(NorroFenLib.random.Next(360) - 180), 0.0f);
                    this.bulletBounce = 0.01f;
                    this.bulletLodSquaredDistance = 50.0f * 50.0f;
                    this.bulletSquaredMinSpeed = 0.01f;
                    this.bulletSquaredMaxBounce = 10;
                    // A positive radius switches the grenade to sphere collision.
                    this.collisionRadius = 0.05f;
                    // Default fuse; the constructor replaces it only with a positive explodeTime.
                    this.explodeTime = 4;
                    this.bulletId = bulletId == 0 ? GetNextBulletIdCounter() : bulletId;
                    // Counts down only after the fuse has reached zero.
                    this.timeToLive = 10;
                    this.ObjectVisible = true;
                    break;
            }

            // A nonzero vector already holds the full launch velocity, as sent in a SHOOT record,
            // so no spread, spawn offset or speed scaling is applied again.
            if (moveVector != Vector3.Zero)
            {
                this.bulletMoveVector = moveVector;
            }
            else
            {
                // Picks a random point in a disc of radius precisionWeapon around the aim: the
                // angle is uniform over a full turn and the length uniform from 0 to
                // precisionWeapon, so shots cluster toward the centre. Example: angle pi/2 and
                // length 0.02 add 0.02 to yaw and nothing to pitch.
                if (precisionWeapon > 0)
                {
                    float angle = (float)NorroFenLib.random.NextDouble() * (float)Math.PI * 2.0f;
                    float length = (float)NorroFenLib.random.NextDouble() * precisionWeapon;
                    rotation.Y += (float)(Math.Sin(angle) * length);
                    rotation.X += (float)(Math.Cos(angle) * length);
                }

                // calciulate moveVector
                this.bulletMoveVector = Vector3.Transform(Vector3.Forward, Matrix.CreateFromYawPitchRoll(rotation.Y, rotation.X, rotation.Z));

                // Moves the spawn point along the still-unit direction: 0.4 units for an axe and
                // 0.2 for a grenade.
                switch (bulletType)
                {
                    case MODELITEM.THROWAXE:
                        this.position += this.bulletMoveVector * 0.4f;
                        break;
                    case MODELITEM.GRENADE:
                        this.position += this.bulletMoveVector * 0.2f;
                        break;
                }

                // Scales the unit direction to the launch speed; for example, an axe at
                // speedControl 0.5 leaves at 10 units per second.
                this.bulletMoveVector *= this.bulletSpeed * speedControl;
            }
            
            // Seeds the stall check in BulletUpdate with the final spawn point.
            this.prevPosition = this.position;
        }

        /// <summary>
        /// Pre-increments and skips 0 on wrap, so after 255 the next id is 1 and 0 never identifies
        /// a projectile.
        /// </summary>
        private byte GetNextBulletIdCounter()
        {
            bulletIdCounter++;
            if (bulletIdCounter == 0)
            {
                bulletIdCounter = 1;
            }
            return bulletIdCounter;
        }

        /// <summary>
        /// Empties both shared lists for a new round; the erase list is not touched here, since
        /// ListUpdate clears it on every pass.
        /// </summary>
        public static void InitGameStart()
        {
            lock (bulletList)
            {
                bulletList.Clear();
            }
            lock (bulletNetworkList)
            {
                bulletNetworkList.Clear();
            }
        }

        /// <summary>
        /// Spawns clusterCount projectiles from the same origin and aim, each with its own random
        /// spread unless moveVector is nonzero; a clusterCount of 0 or less spawns nothing.
        /// </summary>
        public static void FireNewBulletShot(MODELITEM bulletType,
                                ref Vector3 position,
                                float rotationY,
                                float rotationX,
                                int clusterCount,
                                float precisionWeapon,
                                short bulletDamage,
                                NorroFenPlayer bulletOwner,
                                short playerId,
                                byte weaponNumber,
                                ref Vector3 moveVector,
                                float explodeTime,
                                float speedControl,
                                byte bulletId)
        {
            SvBulletShot newBullet;

            for (int i = 0; i < clusterCount; ++i)
            {
                // Only the first projectile of the cluster carries weaponNumber; the rest carry 0,
                // which receivers treat as silent.
                newBullet = new SvBulletShot(bulletType, ref position, rotationY, rotationX, precisionWeapon, bulletDamage, bulletOwner,
                    playerId, (byte)((i == 0) ? weaponNumber : 0), ref moveVector, explodeTime, speedControl, bulletId);

                // Marks the projectile as a shot, which selects the SHOOT layout for its network
                // copy.
                newBullet.bulletState = BULLETSTATE.SHOOT;

                // Trimming beyond the cap removes at most three projectiles from the front, and
                // only while each one is flagged eraseBullet, so an unflagged oldest projectile
                // lets the list grow past 50. Example: 51 entries whose first two are flagged and
                // third is not leave 49.
                lock (bulletList)
                {
                    bulletList.Add(newBullet);

                    if (bulletList.Count() > MAX_BULLET_COUNT)
                    {
                        if (bulletList[0].eraseBullet)
                        {
                            bulletList.RemoveAt(0);
                            if (bulletList[0].eraseBullet)
                            {
                                bulletList.RemoveAt(0);
                                if (bulletList[0].eraseBullet)
                                {
                                    bulletList.RemoveAt(0);
                                }
                            }
                        }
                    }
                }

                // Only locally owned shots are broadcast; replays from ReceiveBulletPacket pass a
                // null owner, so they are not sent back out.
                if (bulletOwner != null && SvNetworkSession.networkSession != null)
                {
                    lock (bulletNetworkList)
                    {
                        bulletNetworkList.Add(new SvBulletShot(newBullet));
                    }
                }
            }
        }

        /// <summary>
        /// Applies a hit reported by another machine; shooter and victim must both be found locally
        /// or the report is dropped.
        /// </summary>
        public static void RemoteBulletHitEnemy(MODELITEM bulletType, short playerId, byte hitPoint, short hitPlayerId, short bulletDamage)
        {
            NorroFenPlayer bulletOwner = NorroFenPlayer.GetPlayerFromListByPlayerId(playerId);
            NorroFenPlayer owner = NorroFenPlayer.GetPlayerFromListByPlayerId(hitPlayerId);

            if (bulletOwner != null && owner != null)
            {
                owner.ObjectHitByBulletCallBack(bulletOwner, (int)bulletType, hitPoint, ref hitPlayerId, bulletDamage);
            }
        }

        /// <summary>
        /// Applies a kill reported by another machine. Score and feed need both players; the
        /// respawn request needs only the victim and runs when the victim is a remote player here.
        /// </summary>
        public static void RemoteBulletKilledEnemy(MODELITEM bulletType, short playerId, byte hitPoint, short hitPlayerId, short killScore)
        {
            NorroFenPlayer killer = NorroFenPlayer.GetPlayerFromListByPlayerId(playerId);
            NorroFenPlayer victim = NorroFenPlayer.GetPlayerFromListByPlayerId(hitPlayerId);

            if (victim != null)
            {
                if (killer != null)
                {
                    // A hitPoint above 80 sets the final flag passed to AddScoreAndHitFeedInfo.
                    victim.AddScoreAndHitFeedInfo(bulletType, killer, killScore, (hitPoint > 80));
                }

                if (victim.playerType == PLAYERTYPE.REMOTE)
                {
                    victim.SendPlayerReSpawnPoint();
                }
            }
        }


        /// <summary>
        /// Advances every projectile once, collects those whose update returns true and removes
        /// them after the loop, since the list cannot change during foreach; removals queued
        /// earlier by FindAndEraseBullet are applied in the same pass.
        /// </summary>
        public static void ListUpdate(float elapsedTimeSeconds, NorroFenMap mapGame)
        {
            lock (bulletList)
            {
                foreach (SvBulletShot bullet in bulletList)
                {
                    if (bullet.BulletUpdate(elapsedTimeSeconds, mapGame) == true)
                    {
                        bulletEraseList.Add(bullet);
                    }
                }

                foreach (SvBulletShot bullet in bulletEraseList)
                {
                    bulletList.Remove(bullet);
                }

                bulletEraseList.Clear();
            }
        }

        /// <summary>
        /// Advances one projectile by elapsedTimeSeconds and returns true when it should be
        /// removed. While bulletSpeed is positive it moves the projectile and handles collisions;
        /// once stopped, it decays any spin and hands an owned axe or grenade over as a gem item.
        /// The fuse and lifetime timers run last, unless an earlier branch has already returned.
        /// </summary>
        public bool BulletUpdate(float elapsedTimeSeconds, NorroFenMap mapGame)
        {
            if (this.bulletSpeed > 0)
            {
                // Gravity of 9.82 units per second squared on the vertical velocity.
                this.bulletMoveVector.Y -= 9.82f * elapsedTimeSeconds;

                this.bulletMoveVector *= this.airFriction;

                bool collisionDetected = false;
                // Displacement for this frame; the collision checks may shorten or redirect it
                // before it is applied.
                Vector3 moveVector = this.bulletMoveVector * elapsedTimeSeconds;

                // Ray path: on a hit, the step is cut to the hit distance minus 0.005 so the
                // projectile stops just short of the surface. Example: velocity 500 and 1/60 s
                // give an 8.33 step, and a hit at 3.0 moves it 2.995.
                if (this.collisionRadius == 0.0f)
                {
                    collResult.InitForCollisionCheck(0.0f);
                    collisionDetected = this.CheckRayCollision(mapGame, ref this.position, ref moveVector, collResult);
                    if (collisionDetected == true)
                    {
                        moveVector.Normalize();
                        moveVector *= (collResult.distance - 0.005f);
                    }
                }
                else
                {
                    // Sphere path: CheckSphereCollision may replace moveVector with the
                    // displacement the solver allowed.
                    collisionDetected = this.CheckSphereCollision(mapGame, ref this.position, ref moveVector, collResult);
                }

                this.position += moveVector;

                if (collisionDetected == true)
                {
                    // Projectiles that start hidden become visible from their first contact on.
                    this.ObjectVisible = true;
                    // Reflects when a bouncing type meets a surface harder than its bulletBounce,
                    // or when any type meets hardness exactly 1; all other contacts stick or
                    // register a player hit in the else branch.
                    if ((this.bulletBounce > 0 && this.bulletBounce < collResult.hardness) || collResult.hardness == 1.0f)
                    {
                        this.bulletMoveVector = Vector3.Reflect(this.bulletMoveVector, collResult.collPlaneNormal);

                        if (this.bulletBounce > 0)
                        {
                            // Harder surfaces keep more speed: hardness 0.6 gives 0.8.
                            float fBounceFriction = 0.5f + (collResult.hardness * 0.5f);

                            MathHelper.Clamp(fBounceFriction, 0.5f, 1.0f);

                            // The per-axis and hardness factors compound. Example: a grenade at
                            // (10,-5,0) hitting a floor of hardness 0.6 reflects to (10,5,0),
                            // becomes (5,1.75,0) after (0.5,0.35,0.5), and (4,1.4,0) after 0.8.
                            this.bulletMoveVector *= this.bounceFriction;
                            this.bulletMoveVector *= fBounceFriction;

                            switch (this.bulletType)
                            {
                                case MODELITEM.THROWAXE:
                                    // Steps the axe back 1% of the frame's move, away from the
                                    // surface.
                                    this.position -= moveVector * 0.01f;
                                    // Once three bounces have been counted, the next contact stops
                                    // the axe and turns it into the surface.
                                    if (this.BounceCount > 2)
                                    {
                                        float dotP;
                                        Vector3.Dot(ref moveVector, ref collResult.collPlaneNormal, out dotP);

                                        // Unless the axe already meets the surface nearly head-on
                                        // (dot at or below -0.85), its direction is blended 70%
                                        // toward the inward normal so it rests pointing into the
                                        // surface.
                                        if (dotP > -0.85f)
                                        {
                                            moveVector = Vector3.Lerp(moveVector, -collResult.collPlaneNormal, 0.7f);
                                        }
                                        this.rotationVector = moveVector;
                                        this.bulletMoveVector = moveVector;
                                        this.UpdatePositionPointAtVector(moveVector);
                                        this.bulletSpeed = 0;
                                    }
                                    break;
                            }
                        }
                        else
                        {
                            // Non-bouncing types reflecting off hardness 1 lose speed only through
                            // bounceFriction: 65% per axis for a bullet, and all of it for a laser
                            // beam.
                            this.bulletMoveVector *= this.bounceFriction;
                        }

                        // Stops on too many bounces or too little speed; a laser beam always lands
                        // here on its first reflection, because its velocity has just been zeroed.
                        if (this.BounceCount > this.bulletSquaredMaxBounce || this.bulletMoveVector.LengthSquared() < this.bulletSquaredMinSpeed)
                        {
                            this.bulletSpeed = 0;
                            // With the speed now 0, only projectiles with no fuse and no network
                            // id become disposable.
                            this.eraseBullet = this.bulletSpeed == 0 && this.explodeTime == 0 && this.bulletId == 0;

                            switch (this.bulletType)
                            {
                                case MODELITEM.LASERBEAM:
                                    SvParticleEffect.RunParticleEffect(PARTICLEEFFECT.EXPLOSION, ref this.position);
                                    SvParticleEffect.RunParticleEffect(PARTICLEEFFECT.EXPLOSIONSMOKE, ref this.position, NorroFenMapBase.windDirection * 0.1f, 0.3f);
                                    SvParticleEffect.RunParticleEffect(PARTICLEEFFECT.DIRT, ref this.position);

                                    SvSoundPlayList.PlaySoundEffektPlayList("explosion1", 2.0f, this.position);

                                    // Applies the beam's blast at the impact point with no owner
                                    // object; the beam is then removed.
                                    SvGemItem.CheckExplosionStatic(null, this.bulletType,
                                                                    ref this.position, null, 1.0f, 3.0f, 400);

                                    return true;
                            }
                        }
                        else
                        {
                            // Counts the bounce; the first one of a bullet leaves smoke and dirt
                            // at the impact point.
                            this.BounceCount += 1;
                            if (this.BounceCount == 1)
                            {
                                switch (this.bulletType)
                                {
                                    case MODELITEM.BULLET:
                                        SvParticleEffect.RunParticleEffect(PARTICLEEFFECT.SMALLSMOKE, ref this.position, collResult.collPlaneNormal);
                                        SvParticleEffect.RunParticleEffect(PARTICLEEFFECT.SMALLDIRT, ref this.position, collResult.collPlaneNormal);
                                        break;
                                }
                            }
                        }

                        // Each bounce takes 1% off the spin.
                        if (this.bulletSpinning.X > 0)
                        {
                            this.bulletSpinning *= 0.99f;
                        }
                    }
                    else
                    {
                        // Player hit: the model is pointed along the velocity, and for a locally
                        // owned projectile the hit location and victim are recorded and, when a
                        // session exists, reported.
                        if (collResult.hitPlayer == true)
                        {
                            this.UpdatePositionPointAtVector(this.bulletMoveVector);
                            if (this.bulletOwner != null)
                            {
                                this.bulletState = BULLETSTATE.HIT;
                                this.hitPoint = collResult.hitPoint;
                                this.hitPlayerId = collResult.hitPlayerId;

                                if (SvNetworkSession.networkSession != null)
                                {
                                    this.bulletOwner.SendBulletHitPacket(this.bulletType, this.bulletOwner.playerId, this.hitPoint,
                                                this.hitPlayerId, this.bulletDamage);
                                }

                                // A projectile that hits its own shooter is removed with no
                                // further effect here.
                                if (collResult.hitObject == this.bulletOwner)
                                {
                                    return true;
                                }
                                else
                                {
                                    // Teammate hits remove the projectile only when the owner's
                                    // team id is positive.
                                    if (this.bulletOwner.teamId > 0 &&
                                        collResult.hitObject is NorroFenPlayer && ((NorroFenPlayer)collResult.hitObject).teamId == this.bulletOwner.teamId)
                                    {
                                        return true;
                                    }
                                }
                            }

                            // An axe is removed on any player hit; a laser beam leaves impact
                            // smoke and carries on.
                            switch (this.bulletType)
                            {
                                case MODELITEM.THROWAXE:
                                    return true;
                                case MODELITEM.LASERBEAM:
                                    SvParticleEffect.RunParticleEffect(PARTICLEEFFECT.SMALLSMOKE, ref this.position, collResult.collPlaneNormal);
                                    SvParticleEffect.RunParticleEffect(PARTICLEEFFECT.SMALLDIRT, ref this.position, collResult.collPlaneNormal);
                                    SvParticleEffect.RunParticleEffect(PARTICLEEFFECT.SMALLSMOKE, ref this.position, collResult.collPlaneNormal);
                                    SvParticleEffect.RunParticleEffect(PARTICLEEFFECT.SMALLDIRT, ref this.position, collResult.collPlaneNormal);
                                    break;
                            }

                            // Replayed projectiles, which have a null owner, are removed; locally
                            // owned ones that get here keep flying with their speed unchanged.
                            return this.bulletOwner == null;
                        }

                        // Sticking in a soft surface: a bullet leaves impact effects only if it
                        // has bounced at most twice.
                        if (this.BounceCount <= 2)
                        {
                            switch (this.bulletType)
                            {
                                case MODELITEM.BULLET:
                                    SvParticleEffect.RunParticleEffect(PARTICLEEFFECT.SMALLSMOKE, ref this.position, collResult.collPlaneNormal);
                                    SvParticleEffect.RunParticleEffect(PARTICLEEFFECT.SMALLDIRT, ref this.position, collResult.collPlaneNormal);
                                    break;
                            }
                        }

                        moveVector = this.bulletMoveVector;
                        moveVector.Normalize();
                        // Nudges the projectile along its unit heading by stuckLength: 0.05 deeper
                        // for bullets and axes, 0.09 back out for grenades.
                        this.position += moveVector * this.stuckLength;
                        switch (this.bulletType)
                        {
                            case MODELITEM.THROWAXE:
                                float dotP;
                                Vector3.Dot(ref moveVector, ref collResult.collPlaneNormal, out dotP);

                                // Same inward tilt as in the bounce case, so a stuck axe rests
                                // pointing into the surface.
                                if (dotP > -0.85)
                                {
                                    moveVector = Vector3.Lerp(moveVector, -collResult.collPlaneNormal, 0.7f);
                                }
                                this.rotationVector = moveVector;
                                this.UpdatePositionPointAtVector(moveVector);
                                break;
                            case MODELITEM.LASERBEAM:
                                SvParticleEffect.RunParticleEffect(PARTICLEEFFECT.EXPLOSION, ref this.position);
                                SvParticleEffect.RunParticleEffect(PARTICLEEFFECT.EXPLOSIONSMOKE, ref this.position, NorroFenMapBase.windDirection * 0.1f, 0.3f);
                                SvParticleEffect.RunParticleEffect(PARTICLEEFFECT.DIRT, ref this.position);

                                SvSoundPlayList.PlaySoundEffektPlayList("explosion1", 2.0f, this.position);

                                SvGemItem.CheckExplosionStatic(null, this.bulletType,
                                                                ref this.position, null, 1.0f, 3.0f, 400);
                                return true;
                            default:
                                this.UpdatePositionPointAtVector(this.bulletMoveVector);
                                break;
                        }

                        // Stuck projectiles stay in the list; a bullet with no fuse becomes
                        // disposable for the trim in FireNewBulletShot.
                        this.bulletSpeed = 0;
                        this.eraseBullet = this.bulletSpeed == 0 && this.explodeTime == 0 && this.bulletId == 0;
                        return false;
                    }
                }
                else
                {
                    // No collision: anything below -0.5 or above 300 in height, or more than four
                    // map widths or depths from the origin along X or Z, is discarded.
                    if (this.position.Y < -0.5f || this.position.Y > 300.0f ||
                        this.position.X > NorroFenMapBase.mapWidth * 4 || this.position.X < -NorroFenMapBase.mapWidth * 4 ||
                        this.position.Z > NorroFenMapBase.mapDepth * 4 || this.position.Z < -NorroFenMapBase.mapDepth * 4)
                    {
                        this.position.Y = 0.0f;
                        this.bulletSpeed = 0;
                        return true;
                    }
                }

                // A spinning projectile tumbles at its spin rate; otherwise its model eases
                // halfway toward the velocity direction each update, which smooths sudden turns
                // after bounces.
                if (this.bulletSpinning.X > 0)
                {
                    this.rotation += this.bulletSpinning * elapsedTimeSeconds;
                    this.UpdatePosition();
                }
                else
                {
                    this.bulletPrevMoveVector = Vector3.Lerp(this.bulletPrevMoveVector, this.bulletMoveVector, 0.5f);
                    this.UpdatePositionPointAtVector(this.bulletPrevMoveVector);
                }

                // A moving projectile whose position did not change this frame, for example when a
                // sphere collision allowed no movement, is stopped.
                if (this.bulletSpeed > 0 && this.position == this.prevPosition)
                {
                    this.bulletSpeed = 0;
                    this.eraseBullet = this.bulletSpeed == 0 && this.explodeTime == 0 && this.bulletId == 0;
                }

                this.prevPosition = this.position;
            }
            else if (this.bulletSpinning.X > 0)
            {
                // Stopped but still spinning: the spin loses 30% per update and its X part is cut
                // to zero below 0.1, after which the next branch takes over.
                this.bulletSpinning *= 0.7f;
                this.rotation += this.bulletSpinning * elapsedTimeSeconds;
                this.UpdatePosition();
                if (this.bulletSpinning.X < 0.1f)
                {
                    this.bulletSpinning.X = 0;
                }
            }
            else
            {
                // At rest without spin, an owned axe or grenade becomes a gem item. The host
                // creates it and drops the projectile. A client asks the host instead, keeps the
                // projectile with a 0.01 fuse and clears the owner so the request goes out once;
                // the projectile then lingers until its timers expire or FindAndEraseBullet
                // removes it.
                switch (this.bulletType)
                {
                    case MODELITEM.THROWAXE:
                        if (this.bulletOwner != null)
                        {
                            if (SvNetworkSession.IsHost() == true)
                            {
                                SvGemItem.AddGemItemThrowAxe(ref this.position, ref this.rotationVector, this.bulletOwner.playerId, this.bulletId);
                                return true;
                            }
                            else
                            {
                                this.bulletOwner.SendPlayerAddGemItem(MODELITEM.THROWAXE, ref this.position, ref this.rotationVector, 0.0f, 0, this.bulletId);
                                this.explodeTime = 0.01f;
                                this.bulletOwner = null;
                                return false;
                            }
                        }
                        break;
                    case MODELITEM.GRENADE:
                        if (this.bulletOwner != null)
                        {
                            if (SvNetworkSession.IsHost() == true)
                            {
                                // Hands over the remaining fuse plus 0.002 seconds.
                                SvGemItem.AddGemItemGrenade(ref this.position, ref this.rotation, this.explodeTime + 0.002f, this.bulletOwner.playerId, this.bulletId);
                                return true;
                            }
                            else
                            {
                                this.bulletOwner.SendPlayerAddGemItem(MODELITEM.GRENADE, ref this.position, ref this.rotation,
                                                                        this.explodeTime + 0.002f, 0, this.bulletId);
                                this.explodeTime = 0.01f;
                                this.bulletOwner = null;
                                return false;
                            }
                        }
                        break;
                }
            }

            // The fuse counts down even in flight. On expiry, an owned grenade is handed over as a
            // gem item with a 0.002 second fuse, either directly by the host or by a client
            // request. timeToLive counts only once the fuse is zero; for example, an ownerless
            // grenade with the default 4 s fuse and 10 s lifetime lasts about 14 s.
            if (this.explodeTime > 0)
            {
                this.explodeTime -= elapsedTimeSeconds;
                if (this.explodeTime < 0)
                {
                    this.explodeTime = 0;
                    // Axes and grenades carry a nonzero id, so this flag is set here only for
                    // projectiles without an id.
                    this.eraseBullet = this.bulletSpeed == 0 && this.explodeTime == 0 && this.bulletId == 0;

                    switch (this.bulletType)
                    {
                        case MODELITEM.GRENADE:
                            if (this.bulletOwner != null)
                            {
                                if (SvNetworkSession.IsHost() == true)
                                {
                                    SvGemItem.AddGemItemGrenade(ref this.position, ref this.rotation, 0.002f, this.bulletOwner.playerId, this.bulletId);
                                    return true;
                                }
                                else
                                {
                                    this.bulletOwner.SendPlayerAddGemItem(MODELITEM.GRENADE, ref this.position, ref this.rotation, 0.002f, 0, this.bulletId);
                                    this.bulletOwner = null;
                                }
                            }
                            break;
                    }
                }
            }
            else if (this.timeToLive > 0)
            {
                // Lifetime expiry always removes the projectile.
                this.timeToLive -= elapsedTimeSeconds;
                if (this.timeToLive < 0)
                {
                    this.timeToLive = 0;
                    this.eraseBullet = true;

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Casts a ray along this frame's step with length collResult.distance, as set by the
        /// initialisation from the step length; owned projectiles also pass their shooter's
        /// collision object, type and damage into the result.
        /// </summary>
        public bool CheckRayCollision(NorroFenMap mapGame, ref Vector3 movePosition, ref Vector3 moveVector, LanveLio.CollisionResult collResult)
        {
            collResult.InitForCollisionCheck(moveVector.Length());

            // Hardness starts at 0 for every check, because collResult is shared by all
            // projectiles.
            collResult.hardness = 0.0f;

            if (this.bulletOwner != null)
            {
                collResult.ShooterObject = this.bulletOwner.collision;
                collResult.bulletType = (int)this.bulletType;
                collResult.bulletDamage = this.bulletDamage;
            }

            Vector3 moveVectorRay = moveVector;
            moveVectorRay.Normalize();
            moveVectorRay *= collResult.distance;

            return NorroFenCollisionObject.CheckRayWithCollision(ref movePosition, ref moveVectorRay, mapGame, collResult);
        }

        /// <summary>
        /// Moves a sphere of radius collisionRadius through the map using the shared ellipsoid
        /// status; if the solver moved it, moveVector becomes the allowed displacement, and NaN
        /// components are reset. A contact copies hardness and plane normal into collResult and
        /// clears every player-hit field, so projectiles on this path never report a player hit.
        /// </summary>
        public bool CheckSphereCollision(NorroFenMap mapGame, ref Vector3 movePosition, ref Vector3 moveVector, LanveLio.CollisionResult collResult)
        {
            bool collisionDetected = false;

            SvBulletShot.collisionStatus.InitForCollisionCheck();

            // Equal radii on all three axes make the ellipsoid a sphere.
            SvBulletShot.collisionStatus.eRadius = new Vector3(this.collisionRadius);
            SvBulletShot.collisionStatus.R3Position = movePosition;
            SvBulletShot.collisionStatus.R3Velocity = moveVector;
            SvBulletShot.collisionStatus.collisionActive = false;
            SvBulletShot.collisionStatus.maxSloap = -1.0f;
            SvBulletShot.collisionStatus.hardness = 0.0f;

            NorroFenCollisionObject.CheckSphereWithCollision(mapGame, ref SvBulletShot.collisionStatus);

            if (SvBulletShot.collisionStatus.isPositionChanged == true)
            {
                moveVector = SvBulletShot.collisionStatus.R3Position - movePosition;
            }

            NorroFenMath.ResetNanValues(ref moveVector);

            if (SvBulletShot.collisionStatus.collisionActive == true)
            {
                collResult.hardness = SvBulletShot.collisionStatus.hardness;
                collResult.collPlaneNormal = SvBulletShot.collisionStatus.collPlaneNormal;
                collResult.hitPlayer = false;
                collResult.hitPoint = 0;
                collResult.hitPlayerId = 0;
                collResult.hitObject = null;
                collisionDetected = true;
            }

            return collisionDetected;
        }

        /// <summary>
        /// Draws projectiles closer to the camera than their LOD distance; comparing squared
        /// lengths avoids a square root.
        /// </summary>
        public static void DrawBullets(ref Matrix viewMatrix, ref Matrix projectionMatrix, ref Vector3 cameraPosition)
        {
            lock (bulletList)
            {
                foreach (SvBulletShot bullet in bulletList)
                {
                    if ((bullet.position - cameraPosition).LengthSquared() < bullet.bulletLodSquaredDistance)
                    {
                        bullet.DrawGameObject(ref viewMatrix, ref projectionMatrix);
                    }
                }
            }
        }

        /// <summary>
        /// Writes a count and then one record per queued entry, then clears the queue; returns
        /// false and writes nothing when the queue is empty. Each record starts with state and type
        /// as shorts, and ReceiveBulletPacket must read the fields in exactly this order.
        /// </summary>
        public static bool SendBulletPacket(PacketWriter packetWriter)
        {
            lock (bulletNetworkList)
            {
                if (bulletNetworkList.Count > 0)
                {
                    packetWriter.Write((short)bulletNetworkList.Count);

                    foreach (SvBulletShot bullet in bulletNetworkList)
                    {
                        packetWriter.Write((short)bullet.bulletState);

                        packetWriter.Write((short)bullet.bulletType);

                        switch (bullet.bulletState)
                        {
                            case BULLETSTATE.SHOOT:
                                // Every entry needs a non-null owner; FireNewBulletShot queues
                                // only projectiles that have one.
                                packetWriter.Write(bullet.bulletOwner.playerId);
                                packetWriter.Write(bullet.position);
                                packetWriter.Write(bullet.rotation.Y);
                                packetWriter.Write(bullet.rotation.X);
                                packetWriter.Write(bullet.weaponNumber);
                                packetWriter.Write(bullet.bulletMoveVector);
                                packetWriter.Write(bullet.bulletId);
                                break;

                            // HIT and KILLED share one layout: shooter id, hit point, victim id,
                            // damage.
                            case BULLETSTATE.HIT:
                                packetWriter.Write(bullet.bulletOwner.playerId);
                                packetWriter.Write(bullet.hitPoint);
                                packetWriter.Write(bullet.hitPlayerId);
                                packetWriter.Write(bullet.bulletDamage);
                                break;

                            case BULLETSTATE.KILLED:
                                packetWriter.Write(bullet.bulletOwner.playerId);
                                packetWriter.Write(bullet.hitPoint);
                                packetWriter.Write(bullet.hitPlayerId);
                                packetWriter.Write(bullet.bulletDamage);
                                break;
                        }
                    }

                    bulletNetworkList.Clear();

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Reads a packet written by SendBulletPacket and replays each record locally.
        /// </summary>
        public static void ReceiveBulletPacket(PacketReader packetReader)
        {
            int length = packetReader.ReadInt16();

            for (int i = 0; i < length; i++)
            {
                BULLETSTATE bulletState = (BULLETSTATE)packetReader.ReadInt16();
                MODELITEM bulletType = (MODELITEM)packetReader.ReadInt16();
                short playerId;
                Vector3 position;
                float rotationY, rotationX;
                byte weaponNumber;
                Vector3 moveVector;
                NorroFenPlayer pBulletOwner;

                byte bulletId;

                byte hitPoint;
                short hitPlayerId;
                short bulletDamage;

                switch (bulletState)
                {
                    case BULLETSTATE.SHOOT:
                        playerId = packetReader.ReadInt16();
                        position = packetReader.ReadVector3();
                        rotationY = packetReader.ReadSingle();
                        rotationX = packetReader.ReadSingle();
                        weaponNumber = packetReader.ReadByte();
                        moveVector = packetReader.ReadVector3();
                        bulletId = packetReader.ReadByte();

                        // Replays the shot as a single ownerless projectile with the sender's
                        // velocity and id, no spread, damage 0 and weapon number 0; the sender's
                        // player id is kept so FindAndEraseBullet can match it later.
                        FireNewBulletShot(bulletType, ref position, rotationY, rotationX, 1, 0.0f, 0, null, playerId, 0, ref moveVector, 0, 1.0f, bulletId);
                        switch(bulletType)
                        {
                            case MODELITEM.LASERBEAM:
                                SvSoundPlayList.PlaySoundEffektPlayList("alienlasershoot", 2.0f, position);
                                break;

                            default:
                                pBulletOwner = NorroFenPlayer.GetPlayerFromListByPlayerId(playerId);
                                if (pBulletOwner != null)
                                {
                                    pBulletOwner.playerWeapon.StartShootFlashAnimation();

                                    // Plays the weapon sound only for the first projectile of a
                                    // volley, and only if the shooter still holds that weapon;
                                    // non-local shooters play at half volume.
                                    if (weaponNumber != 0 && weaponNumber == (byte)pBulletOwner.playerWeapon.weaponNumber)
                                    {
                                        float d = pBulletOwner.playerType == PLAYERTYPE.LOCAL ? 1.0f : 0.5f;

                                        SvSoundPlayList.PlaySoundEffektPlayList(pBulletOwner.playerWeapon.weaponData.shootSound, pBulletOwner.playerWeapon.weaponData.soundVolume * d, position);
                                    }
                                }
                                break;
                        }
                        break;
                    case BULLETSTATE.HIT:
                        // The first short is the shooter's id, matching the write order; it is
                        // stored in hitPlayerId and passed on as the shooter, while playerId
                        // receives the victim.
                        hitPlayerId = packetReader.ReadInt16();
                        hitPoint = packetReader.ReadByte();
                        playerId = packetReader.ReadInt16();
                        bulletDamage = packetReader.ReadInt16();

                        RemoteBulletHitEnemy(bulletType, hitPlayerId, hitPoint, playerId, bulletDamage);
                        break;
                    case BULLETSTATE.KILLED:
                        hitPlayerId = packetReader.ReadInt16();
                        hitPoint = packetReader.ReadByte();
                        playerId = packetReader.ReadInt16();
                        bulletDamage = packetReader.ReadInt16();

                        // Bullets, axes and knives go through RemoteBulletKilledEnemy with the
                        // last field as kill score; NONE, SPAWN, ammo boxes, plane bombs and
                        // grenades go through RemoteOtherKilledEnemy; other types, such as the
                        // laser beam, are ignored.
                        switch (bulletType)
                        {
                            case MODELITEM.NONE:
                            case MODELITEM.SPAWN:
                                NorroFenPlayer.RemoteOtherKilledEnemy(hitPlayerId, bulletType, playerId, bulletDamage);
                                break;
                            case MODELITEM.BULLET:
                            case MODELITEM.THROWAXE:
                            case MODELITEM.KNIFE:
                                RemoteBulletKilledEnemy(bulletType, hitPlayerId, hitPoint, playerId, bulletDamage);
                                break;
                            case MODELITEM.AMMOBOX:
                            case MODELITEM.PLANEBOMB:
                            case MODELITEM.GRENADE:
                                NorroFenPlayer.RemoteOtherKilledEnemy(hitPlayerId, bulletType, playerId, bulletDamage);
                                break;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Queues the projectile with this owner and id for removal at the next ListUpdate. If it
        /// has stopped, its position and rotation are copied into the ref arguments; otherwise they
        /// are left unchanged. Id 0 never matches, and only the first match is taken.
        /// </summary>
        public static void FindAndEraseBullet(short playerId, byte bulletId, ref Vector3 position, ref Vector3 rotation)
        {
            if (bulletId == 0)
            {
                return;
            }

            lock (bulletList)
            {
                foreach (SvBulletShot bullet in bulletList)
                {
                    if (bullet.bulletId == bulletId && bullet.playerId == playerId)
                    {
                        if (bullet.bulletSpeed == 0)
                        {
                            position = bullet.position;
                            rotation = bullet.rotation;
                        }
                        bulletEraseList.Add(bullet);
                        return;
                    }
                }
            }
        }
    }
}
