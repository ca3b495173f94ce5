/*
 * Keeps every dynamic world item of a networked match as instances of one class: thrown axes and
 * grenades, ammo boxes, floating pickups, drones, birds, drone and jet planes with their bombs,
 * and two kinds of spaceship. Behaviour is chosen by a type code in switch statements. The
 * AddGemItem* factories put items into the static gemItemList, and each frame ListUpdate calls
 * GemItemUpdate, which runs a per-type state machine keyed on animState and itemHit; when it
 * returns true the item leaves the list. The host simulates, resolves hits and picks, and queues
 * changed items in gemItemNetworkList, which SendGemItemUpdatePacket batches into ADDED, ACTIVE,
 * PICKED or REMOVED records at most every 0.3 s. Clients rebuild items from those records,
 * interpolate toward the newest snapshot with UpdatePositionSmooth, and send their own picks and
 * hits to the host as requests. Drawing reads worldRenderMatrix, which only CopyRenderData
 * refreshes, so the copy step has to run between updates and drawing.
 */
namespace NorroFenPlayLibrary
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Net;
    using SkinnedModel;
    using Microsoft.Xna.Framework.Audio;
    using System;
    using System.Collections.Generic;
    using LanveLio;

    /// <summary>
    /// One class for all item kinds; each method branches on gemItemType. Static members hold the
    /// live registry, the outgoing network queue, per-kind population counters, shared bird
    /// skinning data and one packet writer used by every send method.
    /// </summary>
    public class SvGemItem : NorroFenObject
    {
        /// <summary>
        /// Selects the update and hit branch. Pickups are built with their real model type, so the
        /// right model loads, and are then switched to PICKITEM; the real model stays in
        /// pickItemModelType.
        /// </summary>
        internal MODELITEM gemItemType;
        /// <summary>
        /// Network identity used by every packet record. It is taken from gemItemIdCounter in the
        /// constructor, and on clients it is overwritten with the host's id.
        /// GetGemItemFromListByGemItemId treats 0 as "no item", so bomb and parent references of 0
        /// mean none.
        /// </summary>
        internal short gemItemId;
        /// <summary>
        /// NONE after construction. On a network host it is ADDED until the first batch sends it
        /// and then ACTIVE. On any other machine it becomes ACTIVE at once. PICKED and REMOVED
        /// records are each written once, after the item has already left gemItemList.
        /// </summary>
        internal GEMITEMSTATE gemItemState;
        /// <summary>
        /// Number of rounds an ammo box gives when picked; AddGemItemAmmoBox refuses to create a
        /// box with 0.
        /// </summary>
        internal short combinedBulletCount;
        /// <summary>
        /// Seconds left before the host expires the item. GemItemUpdate counts it down only while
        /// it is above zero, so 0 means "never expires". When it crosses zero the matching End
        /// method runs and the item is removed. Per-type code sets tiny values such as 0.001 to get
        /// removal on the next host tick.
        /// </summary>
        internal float timeToLive;
        /// <summary>
        /// Hit points for kinds that absorb damage: drones start at 100, the big ship at 10000 and
        /// alien ships at 600. Each hit subtracts bulletDamage, and reaching 0 or below sets
        /// itemHit to 2.
        /// </summary>
        internal int itemHP;
        /// <summary>
        /// Shared status code, read by the update methods and sent to clients. 2 means destroyed,
        /// so explode or fall this frame. 1 means hit: a damaged drone or alien ship, or a plane
        /// just shot down. Planes and alien ships use 3 for the crash on impact. Most hit handlers
        /// accept a new hit only while the code is below a type-specific limit.
        /// </summary>
        internal int itemHit;
        /// <summary>
        /// Bombs carried by a drone plane (only bombItem1) or a jet (both). While attached they are
        /// repositioned every frame by MoveBombAfterPlane, and they are ended together with the
        /// plane if never dropped.
        /// </summary>
        internal SvGemItem bombItem1;
        internal SvGemItem bombItem2;
        /// <summary>
        /// Parent item: the root bird for a follower bird, the leading jet for a wingman, or the
        /// carrying plane for a bomb. Its id travels as hostItemId so clients can relink it.
        /// </summary>
        internal SvGemItem hostItem;
        /// <summary>
        /// Id of the flying bullet that this thrown axe or grenade replaces. Together with
        /// pickedPlayerId it lets clients erase that bullet through
        /// SvBulletShot.FindAndEraseBullet.
        /// </summary>
        internal byte bulletId;
        internal float scale;
        /// <summary>
        /// Grenade fuse in seconds, counted down by UpdateGrenade. Picking a grenade passes the
        /// remaining fuse on to the player's weapon.
        /// </summary>
        internal float explodeTime;
        internal MODELITEM pickItemModelType;
        /// <summary>
        /// State-machine index for the current kind; the numbers have different meanings per kind.
        /// Clients receive it in ACTIVE records. animPrevState lets remote updates notice a change
        /// and play a sound exactly once per transition.
        /// </summary>
        internal int animState;
        internal int animPrevState;
        /// <summary>
        /// Scratch fields whose meaning depends on the kind. animAngle is the wing phase for birds,
        /// the orbit angle for the big ship and the glow blend factor for pickups. animTimer is a
        /// countdown or the length of one glow ramp.
        /// </summary>
        internal float animTimer;
        internal float animAngle;
        internal int animParam;
        internal float animExtraTimer;
        internal float animExtraSpeed;
        /// <summary>
        /// Point the drone heads for, mirrored through the world origin from its start point.
        /// </summary>
        internal Vector3 destPosition;
        /// <summary>
        /// Usually units per second along itemMoveVector. For pickups it is the seconds one full
        /// spin takes, and for the big ship it is radians per second of orbit.
        /// </summary>
        internal float moveSpeed;
        /// <summary>
        /// Facing or travel direction. Once a bomb is dropped it holds the full velocity instead,
        /// because DropBombFromPlane multiplies it by the speed.
        /// </summary>
        internal Vector3 itemMoveVector;
        /// <summary>
        /// Smoothed copy of a falling bomb's velocity, used only to orient the model so it turns
        /// gradually.
        /// </summary>
        internal Vector3 itemPrevMoveVector;
        /// <summary>
        /// Player credited with a pick or kill, or the thrower of an axe or grenade; -1 means none.
        /// After ACTIVE and REMOVED records are written it is reset to -1, so each credit reaches
        /// clients only once.
        /// </summary>
        internal short pickedPlayerId = -1;
        /// <summary>
        /// Frames during which a track-following item has stopped (birds after landing, capped at
        /// 17). It travels in ACTIVE records and shortens the client interpolation in
        /// UpdatePositionSmooth; the host clears it after every send.
        /// </summary>
        internal byte framesMoveZero;
        /// <summary>
        /// When set, MoveItemPosition orients the model along itemMoveVector with itemUpVector as
        /// up. If rotateAdjustVector is also set, itemRotateVectorAdjust is used instead; the alien
        /// ship uses this for its nose-down pose.
        /// </summary>
        internal bool rotateAfterMoveVector;
        internal bool rotateAdjustVector;
        internal Vector3 itemRotateVectorAdjust = Vector3.Zero;
        /// <summary>
        /// When set, MoveItemPosition leaves the collision and draw spheres alone and
        /// AdjustColAndDrawBoxes places them at itemCollisionAdjustVector. X of that vector is the
        /// distance along the travel direction and Y is the vertical offset.
        /// </summary>
        internal bool collisionAdjustVector;
        internal Vector3 itemCollisionAdjustVector = Vector3.Zero;
        internal Vector3 itemUpVector = Vector3.Up;
        /// <summary>
        /// Smoke trail emitter that shares the particle system of particelEffect.
        /// particelEffectSequenceId names the running effect instance so it can be moved and
        /// stopped later.
        /// </summary>
        internal ParticleEmitter trailEmitter;
        internal SvParticleEffect particelEffect;
        internal long particelEffectSequenceId;
        /// <summary>
        /// Precomputed flight path, built on the host only. It is shipped to other machines only in
        /// host-migration snapshots.
        /// </summary>
        internal SvTrackPoints gemItemTrack;
        internal float trackRadius;
        /// <summary>
        /// The current big ship, or null. Alien ships are created only while it exists, build their
        /// track from its position and angle, and fall when it is gone or descending.
        /// </summary>
        public static SvGemItem gemItemSpaceShipBig;
        /// <summary>
        /// Per-frame multiplier on a falling bomb's horizontal velocity. It is not scaled by
        /// elapsed time, so the drag depends on the frame rate.
        /// </summary>
        internal float airFriction = 0.97f;
        /// <summary>
        /// Meaning depends on the kind. Drone: the squared horizontal distance from the world
        /// origin at which it stops to hover. Drone plane: seconds until the bomb drops. Jet: the
        /// squared horizontal distance from gemItemAddMapHeightCenter that triggers the drop.
        /// </summary>
        internal float bombDropLengthSquared;
        /// <summary>
        /// Collision radius saved by ReScaleColBoxesAmount before shrinking. Dropping a bomb
        /// restores it while the value is above zero.
        /// </summary>
        internal float colRadiusOrigin;
        /// <summary>
        /// Sound started by this item. While it exists, its 3D position is refreshed every 0.25 s
        /// using soundEffectTimer.
        /// </summary>
        internal float soundEffectTimer;
        internal NorroFenSound soundEffekt;
        /// <summary>
        /// Drone cruising height. It rises by 2 each time an obstacle blocks the way ahead.
        /// </summary>
        internal float trackHeight;
        /// <summary>
        /// Emissive glow endpoints that pickups blend between in UpdatePickItemCommon.
        /// </summary>
        internal Color startGlowColor = Color.White;
        internal Color endGlowColor = Color.White;
        /// <summary>
        /// Per-kind caps. The Add methods compare their counters against literal numbers equal to
        /// these for drones, birds, drone planes, jets, bombs and both spaceships.
        /// </summary>
        private const int MAX_AMMOBOXES = 0x10;
        private const int MAX_DRONES = 3;
        private const int MAX_BLACKBIRDS = 10;
        private const int MAX_DRONEPLANES = 1;
        private const int MAX_JETPLANES = 2;
        private const int MAX_PLANEBOMBS = 5;
        private const int MAX_PICKITEMS = 20;
        private const int MAX_SPACESHIPBIG = 2;
        private const int MAX_SPACESHIPALIEN = 5;
        /// <summary>
        /// Items found during a pass over gemItemList and removed after the loop, because removing
        /// from a List during foreach would invalidate its enumerator. CheckPickItem, ListUpdate
        /// and ReceiveGemItemUpdatePacket all share it.
        /// </summary>
        private static List<SvGemItem> gemItemEraseList = new List<SvGemItem>();
        /// <summary>
        /// Host outgoing queue. SendGemItemUpdatePacket writes each entry according to its current
        /// gemItemState and then clears the queue.
        /// </summary>
        public static List<SvGemItem> gemItemNetworkList = new List<SvGemItem>();
        /// <summary>
        /// Prototype instances built by LoadContent. They are never added to gemItemList, so they
        /// are not updated, drawn or sent, but each one uses up an id from the counter.
        /// </summary>
        private static SvGemItem gemItemStaticThrowAxe;
        private static SvGemItem gemItemStaticGrenade;
        private static SvGemItem gemItemStaticAmmo;
        private static SvGemItem gemItemStaticDrone;
        private static SvGemItem gemItemStaticBlackBird;
        private static SvGemItem gemItemStaticDronePlane;
        private static SvGemItem gemItemStaticJetPlane;
        private static SvGemItem gemItemStaticPickItemEnergyJar;
        private static SvGemItem gemItemStaticPickItemAstecGold;
        private static SvGemItem gemItemStaticPickItemBomb;
        private static SvGemItem gemItemStaticPickItemMedKit;
        private static SvGemItem gemItemStaticSpaceShipAlien;
        private static SvGemItem gemItemStaticSpaceShipBig;
        /// <summary>
        /// Bird skinning data shared by all birds. It is filled when the first bird is created;
        /// every bird then copies the bind-pose skin transforms and overrides only the two wing
        /// bones.
        /// </summary>
        internal static SkinningData animationSkinBirdData;
        internal static AnimationPlayer animationBirdPlayer;
        internal static int leftWingBoneIndex;
        internal static int rightWingBoneIndex;
        internal Matrix leftWingTransform;
        internal Matrix rightWingTransform;
        /// <summary>
        /// Next id to assign. It wraps from 10001 back to 1, so ids stay positive in a short and
        /// the value 0 is used only by the very first item ever constructed.
        /// </summary>
        private static short gemItemIdCounter = 0;
        /// <summary>
        /// Seconds until the next batched send. Setting it to 0 makes the next
        /// SendGemItemUpdatePacket call send at once.
        /// </summary>
        private static float updateNetworkDelay = 0f;
        /// <summary>
        /// Shared writer for every outgoing packet type here; each sender resets Position to 0
        /// before writing.
        /// </summary>
        private static PacketWriter packetWriter = new PacketWriter();
        /// <summary>
        /// Live count per kind, raised in the Add method and lowered in the End method. The host
        /// refuses new items at the cap; clients create whatever the host announces.
        /// </summary>
        private static int gemItemDroneCounter = 0;
        private static int gemItemBlackBirdCounter = 0;
        private static int gemItemDronePlaneCounter = 0;
        private static int gemItemJetPlaneCounter = 0;
        private static int gemItemPlaneBombCounter = 0;
        private static int gemItemPickItemCounter = 0;
        private static int gemItemSpaceShipBigCounter = 0;
        private static int gemItemSpaceShipAlienCounter = 0;
        /// <summary>
        /// World offset and extra radius that track builders and drop checks add, so flight paths
        /// can be centred off the origin.
        /// </summary>
        public static Vector3 gemItemAddMapHeightCenter = Vector3.Zero;
        public static float gemItemAddRadius = 0f;
        /// <summary>
        /// Offsets of bombs and the wingman relative to their parent's frame, applied through
        /// MoveBombAfterPlane or CopyTrackWidthRelativePos.
        /// </summary>
        private static Vector3 bomb1RelativPosDronePlane = new Vector3(0f, -0.08f, 0.1f);
        private static Vector3 bomb1RelativPosJetPlane = new Vector3(2.5f, -0.4f, 7f);
        private static Vector3 bomb2RelativPosJetPlane = new Vector3(-2.5f, -0.4f, 7f);
        private static Vector3 rootJetPlaneRelativPos = new Vector3(-10f, 1f, 20f);
        private static Vector3 blackBird1RelativPos = new Vector3(-1f, 0.3f, 2f);
        private static Vector3 blackBird2RelativPos = new Vector3(1.3f, 0.1f, 1.5f);
        /// <summary>
        /// simulationState holds the latest host snapshot. previousState holds what was on screen
        /// when that snapshot arrived. displayState holds the interpolated result shown this frame.
        /// </summary>
        private GemItemPredictState simulationState;
        private GemItemPredictState previousState;
        private GemItemPredictState displayState;
        /// <summary>
        /// Frames an interpolation normally spans. At 60 updates per second, 18 frames cover the
        /// 0.3 s send interval.
        /// </summary>
        private const int framesBetweenPackets = 0x12;
        /// <summary>
        /// Interpolation weight: 1 shows previousState, 0 shows simulationState.
        /// </summary>
        private float smoothPos;
        /// <summary>
        /// Marks the item for the next send batch; SendGemItemUpdatePacket queues it and clears the
        /// flag.
        /// </summary>
        internal bool updateNetwork;
        /// <summary>
        /// Set by RemoteGemItemRemove. ListUpdate removes the item after its next update, so the
        /// final explosion still plays on clients.
        /// </summary>
        internal bool removeRemote;
        /// <summary>
        /// Ray result shared by every instance. CheckCollision overwrites it, so callers must read
        /// collResult.distance before the next check.
        /// </summary>
        private static CollisionResult collResult = new CollisionResult(0f);

        /// <summary>
        /// Builds one prototype per model kind with scale 1 at the origin.
        /// </summary>
        public static void LoadContent()
        {
            gemItemStaticThrowAxe = new SvGemItem(MODELITEM.THROWAXE, Vector3.Zero, 0f, 0f, 0f, 1f, 0f);
            gemItemStaticGrenade = new SvGemItem(MODELITEM.GRENADE, Vector3.Zero, 0f, 0f, 0f, 1f, 0f);
            gemItemStaticAmmo = new SvGemItem(MODELITEM.AMMOBOX, Vector3.Zero, 0f, 0f, 0f, 1f, 0f);
            gemItemStaticDrone = new SvGemItem(MODELITEM.DRONE, Vector3.Zero, 0f, 0f, 0f, 1f, 0f);
            gemItemStaticBlackBird = new SvGemItem(MODELITEM.BLACKBIRD, Vector3.Zero, 0f, 0f, 0f, 1f, 0f);
            gemItemStaticDronePlane = new SvGemItem(MODELITEM.DRONEPLANE, Vector3.Zero, 0f, 0f, 0f, 1f, 0f);
            gemItemStaticJetPlane = new SvGemItem(MODELITEM.JETPLANE, Vector3.Zero, 0f, 0f, 0f, 1f, 0f);
            gemItemStaticPickItemEnergyJar = new SvGemItem(MODELITEM.ENERYJAR, Vector3.Zero, 0f, 0f, 0f, 1f, 0f);
            gemItemStaticPickItemAstecGold = new SvGemItem(MODELITEM.ASTECGOLD_PYRAMID, Vector3.Zero, 0f, 0f, 0f, 1f, 0f);
            gemItemStaticPickItemBomb = new SvGemItem(MODELITEM.PLANEBOMB, Vector3.Zero, 0f, 0f, 0f, 1f, 0f);
            gemItemStaticPickItemMedKit = new SvGemItem(MODELITEM.MEDKIT, Vector3.Zero, 0f, 0f, 0f, 1f, 0f);
            gemItemStaticSpaceShipBig = new SvGemItem(MODELITEM.SPACESHIP_BIG, Vector3.Zero, 0f, 0f, 0f, 1f, 0f);
            gemItemStaticSpaceShipAlien = new SvGemItem(MODELITEM.SPACESHIP_ALIEN, Vector3.Zero, 0f, 0f, 0f, 1f, 0f);
        }

        /// <summary>
        /// Resets the world before a match: empties both lists under their locks, forgets the big
        /// ship and zeroes every population counter. The id counter is left as is.
        /// </summary>
        public static void InitGameStart()
        {
            lock (gemItemList)
            {
                gemItemList.Clear();
            }
            gemItemSpaceShipBig = null;
            lock (gemItemNetworkList)
            {
                gemItemNetworkList.Clear();
            }
            gemItemDroneCounter = 0;
            gemItemBlackBirdCounter = 0;
            gemItemDronePlaneCounter = 0;
            gemItemJetPlaneCounter = 0;
            gemItemPlaneBombCounter = 0;
            gemItemPickItemCounter = 0;
            gemItemSpaceShipBigCounter = 0;
            gemItemSpaceShipAlienCounter = 0;
        }

        /// <summary>
        /// Assigns the next id and loads the model via InitGemItem. Example: the counter at 10000
        /// gives this item 10000, then becomes 10001, exceeds the limit and is reset to 1.
        /// rotationY comes before rotationX in the parameter list but is stored as rotation.Y.
        /// </summary>
        public SvGemItem(MODELITEM gemItemType, Vector3 position, float rotationY, float rotationX, float rotationZ, float scale, float hardness)
        {
            this.gemItemType = gemItemType;
            this.scale = scale;
            this.gemItemId = gemItemIdCounter;
            this.gemItemState = GEMITEMSTATE.NONE;
            Vector3 rotation = new Vector3(rotationX, rotationY, rotationZ);
            this.InitGemItem(gemItemType, position, rotation, scale, hardness);
            gemItemIdCounter=(short)(gemItemIdCounter+ 1);
            if (gemItemIdCounter > 0x2710)
            {
                gemItemIdCounter = 1;
            }
        }


        /// <summary>
        /// Loads the model and collision for the kind with a per-kind size, and sets collision mask
        /// 2 for drone planes, jets and the big ship. hardness is used only for bombs. It then
        /// seeds all three interpolation states with the spawn pose and sets smoothPos to 1, so the
        /// first remote frames do not blend from zero.
        /// </summary>
        public void InitGemItem(MODELITEM gemItemType, Vector3 position, Vector3 rotation, float scale, float hardness)
        {
            switch (gemItemType)
            {
                case MODELITEM.THROWAXE:
                    base.InitGameObject(SvModelItems.content, "Throwaxe", "weapons/axe/throwaxe", position, rotation, Vector3.One * 1.15f, GAMEOBJECT_TYPE.TYPE_TARGET_SEARCH_BULLET, 3, 0.8f, 0x10);
                    break;

                case MODELITEM.GRENADE:
                    base.InitGameObject(SvModelItems.content, "Grenade", "weapons/grenade/grenade", position, rotation, Vector3.One * 1.4f, GAMEOBJECT_TYPE.TYPE_TARGET_SEARCH_BULLET, 3, 1f, 0x10);
                    break;

                case MODELITEM.AMMOBOX:
                    base.InitGameObject(SvModelItems.content, "Ammobox", "ammobox/ammobox", position, rotation, Vector3.One * 0.7f, GAMEOBJECT_TYPE.TYPE_TARGET_SEARCH_BULLET, 3, 0.8f, 0x10);
                    break;

                case MODELITEM.DRONE:
                    base.InitGameObject(SvModelItems.content, "Drone", "drone/drone", position, rotation, Vector3.One * 1.5f, GAMEOBJECT_TYPE.TYPE_TARGET_SEARCH_BULLET, 3, 0.8f, 0x10);
                    break;

                case MODELITEM.BLACKBIRD:
                    base.InitGameObject(SvModelItems.content, "Blackbird", "animals/blackbird/bird", position, rotation, (Vector3.One * 2f) * scale, GAMEOBJECT_TYPE.TYPE_TARGET_SEARCH_BULLET, 3, 0.8f, 0x10);
                    break;

                case MODELITEM.DRONEPLANE:
                    base.InitGameObject(SvModelItems.content, "Droneplane", "drone/drone2", position, rotation, Vector3.One * 2f, GAMEOBJECT_TYPE.TYPE_TARGET_SEARCH_BULLET, 3, 0.8f, 10f);
                    this.collision.collMask = 2;
                    break;

                case MODELITEM.JETPLANE:
                    base.InitGameObject(SvModelItems.content, "Jetplane", "jet/jet", position, rotation, Vector3.One * 7f, GAMEOBJECT_TYPE.TYPE_TARGET_SEARCH_BULLET, 3, 1f, 0x10);
                    this.collision.collMask = 2;
                    break;

                case MODELITEM.PLANEBOMB:
                    base.InitGameObject(SvModelItems.content, "Planebomb", "drone/bomb", position, rotation, (Vector3.One * 1.5f) * scale, GAMEOBJECT_TYPE.TYPE_TARGET_SEARCH_BULLET, 3, hardness, 0x10);
                    break;

                case MODELITEM.ASTECGOLD_PYRAMID:
                    base.InitGameObject(SvModelItems.content, "Astec Gold Coin", "enemies/astecgold", position, rotation, (Vector3.One * 1.5f) * scale, GAMEOBJECT_TYPE.TYPE_TARGET_SEARCH_BULLET, 3, 0f, 0x10);
                    break;

                case MODELITEM.ENERYJAR:
                    base.InitGameObject(SvModelItems.content, "EnergyJar", "enemies/energyjar", position, rotation, Vector3.One * 4.5f, GAMEOBJECT_TYPE.TYPE_TARGET_SEARCH_BULLET, 3, 0f, 0x10);
                    break;

                case MODELITEM.MEDKIT:
                    base.InitGameObject(SvModelItems.content, "Medical Kit", "enemies/medkit", position, rotation, (Vector3.One * 1.5f) * scale, GAMEOBJECT_TYPE.TYPE_TARGET_SEARCH_BULLET, 3, 0f, 0x10);
                    break;

                case MODELITEM.SPACESHIP_BIG:
                    base.InitGameObject(SvModelItems.content, "Spaceship big", "enemies/spaceship", position, rotation, Vector3.One * 6f, GAMEOBJECT_TYPE.TYPE_TARGET_SEARCH_BULLET, 3, 0.8f, 10f);
                    this.collision.collMask = 2;
                    break;

                case MODELITEM.SPACESHIP_ALIEN:
                    base.InitGameObject(SvModelItems.content, "Spaceship alien", "enemies/spaceshipalien", position, rotation, Vector3.One * 8f, GAMEOBJECT_TYPE.TYPE_TARGET_SEARCH_BULLET, 3, 0.8f, 10f);
                    break;
            }
            // Counters and interpolation start fresh; MoveItemPosition then places bounds and
            // orientation at the spawn pose.
            this.itemHP = 0;
            this.itemHit = 0;
            this.simulationState.position = position;
            this.simulationState.rotation = rotation;
            this.previousState = this.simulationState;
            this.displayState = this.simulationState;
            this.smoothPos = 1f;
            this.MoveItemPosition(this.displayState.position);
        }

        /// <summary>
        /// Common factory used by every kind-specific Add method. It registers the collision with
        /// the hit callback and adds the item to gemItemList under the list lock.
        /// </summary>
        public static SvGemItem AddGemItem(MODELITEM gemItemType, ref Vector3 position, float rotationY, float rotationX, float rotationZ, float scale, float hardness)
        {
            SvGemItem item;
            lock (gemItemList)
            {
                item = new SvGemItem(gemItemType, position, rotationY, rotationX, rotationZ, scale, hardness);
                item.gemItemState = GEMITEMSTATE.ADDED;
                item.ObjectVisible = true;
                item.AddMoveObjectCollision(item, new ObjectHitByBulletCallBack(item.ObjectHitByBulletCallBack), null);
                SvGemItem.gemItemList.Add(item);
            }
            // A network host queues the new item as ADDED and zeroes the send delay, so clients
            // hear about it in the next batch. Anywhere else the item is ACTIVE at once, because
            // no announcement will follow.
            if (SvNetworkSession.IsNetworkHost())
            {
                lock (gemItemNetworkList)
                {
                    gemItemNetworkList.Add(item);
                }
                updateNetworkDelay = 0f;
            }
            else
            {
                item.gemItemState = GEMITEMSTATE.ACTIVE;
            }
            return item;
        }

        /// <summary>
        /// Moves collision and draw bounds by the difference between the new and the old position.
        /// The difference has to be taken before this.position is overwritten. Bounds are not moved
        /// when collisionAdjustVector is set, because AdjustColAndDrawBoxes places them instead.
        /// </summary>
        public void MoveItemPosition(Vector3 newPosition)
        {
            if (base.Position != newPosition)
            {
                if (!this.collisionAdjustVector)
                {
                    if (this.collision != null)
                    {
                        this.collision.MoveToPosition(ref newPosition);
                    }
                    this.drawBoundingSphere.Center += newPosition - this.position;
                    this.drawBoundingBox.Min += newPosition - this.position;
                    this.drawBoundingBox.Max += newPosition - this.position;
                }
                this.position = newPosition;
                if (this.particelEffect != null)
                {
                    this.particelEffect.MovePosition(this.particelEffectSequenceId, ref newPosition);
                }
            }
            // Orientation is refreshed even when the position did not change, so a turn without a
            // move still updates the world matrix.
            if (this.rotateAfterMoveVector)
            {
                if (this.rotateAdjustVector)
                {
                    base.UpdatePositionPointAtVector(ref this.itemRotateVectorAdjust, ref this.itemUpVector);
                }
                else
                {
                        base.UpdatePositionPointAtVector(ref this.itemMoveVector, ref this.itemUpVector);
                }
            }
            else
            {
                base.UpdatePosition();
            }
        }

        /// <summary>
        /// Entry point for bullet hits from players, and only while the item is ACTIVE. A client
        /// sends the hit to the host as request type 1 and reports no hit itself. The host runs the
        /// per-type handler and, on success, tells the shooter; the throw axe is the only kind that
        /// skips this notice.
        /// </summary>
        public bool ObjectHitByBulletCallBack(object playerObject, int bulletType, byte hitPoint, ref short hitPlayerId, short bulletDamage)
        {
            if ((playerObject != null) && ((playerObject is NorroFenPlayer) && (this.gemItemState == GEMITEMSTATE.ACTIVE)))
            {
                NorroFenPlayer sender = (NorroFenPlayer) playerObject;
                if (!SvNetworkSession.IsHost())
                {
                    this.SendPlayerRequestPickGemItem(1, sender.playerId, (short) bulletType, hitPoint, bulletDamage);
                    return false;
                }
                switch (this.gemItemType)
                {
                    case MODELITEM.THROWAXE:
                        if (!this.ObjectHitByBulletCallBackThrowAxe(sender, bulletType, hitPoint, ref hitPlayerId, bulletDamage))
                        {
                            return false;
                        }
                        return true;

                    case MODELITEM.GRENADE:
                        if (!this.ObjectHitByBulletCallBackGrenade(sender, bulletType, hitPoint, ref hitPlayerId, bulletDamage))
                        {
                            return false;
                        }
                        sender.BulletOwnerHitObjectCallBack(this, 0, 0, 0);
                        return true;

                    case MODELITEM.AMMOBOX:
                        if (!this.ObjectHitByBulletCallBackAmmoBox(sender, bulletType, hitPoint, ref hitPlayerId, bulletDamage))
                        {
                            return false;
                        }
                        sender.BulletOwnerHitObjectCallBack(this, 0, 0, 0);
                        return true;

                    case MODELITEM.DRONE:
                        if (!this.ObjectHitByBulletCallBackDrone(sender, bulletType, hitPoint, ref hitPlayerId, bulletDamage))
                        {
                            return false;
                        }
                        sender.BulletOwnerHitObjectCallBack(this, 0, 0, 0);
                        return true;

                    case MODELITEM.BLACKBIRD:
                        if (!this.ObjectHitByBulletCallBackBlackBird(sender, bulletType, hitPoint, ref hitPlayerId, bulletDamage))
                        {
                            return false;
                        }
                        sender.BulletOwnerHitObjectCallBack(this, 0, 0, 0);
                        return true;

                    case MODELITEM.DRONEPLANE:
                        if (!this.ObjectHitByBulletCallBackDronePlane(sender, bulletType, hitPoint, ref hitPlayerId, bulletDamage))
                        {
                            return false;
                        }
                        sender.BulletOwnerHitObjectCallBack(this, 0, 0, 0);
                        return true;

                    case MODELITEM.JETPLANE:
                        if (!this.ObjectHitByBulletCallBackJetPlane(sender, bulletType, hitPoint, ref hitPlayerId, bulletDamage))
                        {
                            return false;
                        }
                        sender.BulletOwnerHitObjectCallBack(this, 0, 0, 0);
                        return true;

                    case MODELITEM.PLANEBOMB:
                        if (!this.ObjectHitByBulletCallBackPlaneBomb(sender, bulletType, hitPoint, ref hitPlayerId, bulletDamage))
                        {
                            return false;
                        }
                        sender.BulletOwnerHitObjectCallBack(this, 0, 0, 0);
                        return true;

                    case MODELITEM.PICKITEM:
                        if (!this.ObjectHitByBulletCallBackPickItem(sender, bulletType, hitPoint, ref hitPlayerId, bulletDamage))
                        {
                            return false;
                        }
                        sender.BulletOwnerHitObjectCallBack(this, 0, 0, 0);
                        return true;

                    case MODELITEM.SPACESHIP_BIG:
                        if (!this.ObjectHitByBulletCallBackSpaceShipBig(sender, bulletType, hitPoint, ref hitPlayerId, bulletDamage))
                        {
                            return false;
                        }
                        sender.BulletOwnerHitObjectCallBack(this, 0, 0, 0);
                        return true;

                    case MODELITEM.SPACESHIP_ALIEN:
                        if (!this.ObjectHitByBulletCallBackSpaceShipAlien(sender, bulletType, hitPoint, ref hitPlayerId, bulletDamage))
                        {
                            return false;
                        }
                        sender.BulletOwnerHitObjectCallBack(this, 0, 0, 0);
                        return true;
                }
                // Kinds without a case are expired on the next host tick and the hit still counts.
                this.timeToLive = 0.001f;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Scans items of the pickable kinds whose collision sphere touches the player's box and
        /// whose horizontal distance is below 0.55 (0.3025 squared). Height is ignored in that
        /// test. The player must also have room for the item.
        /// </summary>
        public static void CheckPickItem(NorroFenPlayer player)
        {
            player.ItemCanBePicked(MODELITEM.NONE);
            lock (gemItemList)
            {
                foreach (SvGemItem item in gemItemList)
                {
                    switch (item.gemItemType)
                    {
                        case MODELITEM.THROWAXE:
                        case MODELITEM.AMMOBOX:
                        case MODELITEM.GRENADE:
                        case MODELITEM.PICKITEM:
                            if ((item.gemItemState == GEMITEMSTATE.ACTIVE) && item.collision.boundingSphere.Intersects(player.collision.boundingBox))
                            {
                                bool canPick = false;
                                // Example: an offset of (0.4, 1.2, 0.3) gives 0.16 + 0.09 = 0.25
                                // after Y is dropped, which is below 0.3025, so the item is close
                                // enough.
                                Vector3 distance = item.position - player.position;
                                distance.Y = 0f;
                                if (distance.LengthSquared() < 0.3025f)
                                {
                                    switch (item.gemItemType)
                                    {
                                        case MODELITEM.THROWAXE:
                                            canPick = !player.playerWeapon.GetExtraWeaponFull(WEAPONITEM.WEAPON_HAND_THROWAXE);
                                            break;

                                        case MODELITEM.AMMOBOX:
                                            canPick = player.AmmoCanBePicked(item.combinedBulletCount);
                                            break;

                                        case MODELITEM.GRENADE:
                                            canPick = player.ItemCanBePicked(MODELITEM.GRENADE);
                                            break;

                                        case MODELITEM.PICKITEM:
                                            canPick = player.ItemCanBePicked(item.pickItemModelType);
                                            break;

                                        default:
                                            canPick = false;
                                            break;
                                    }
                                    if (canPick)
                                    {
                                        // The host grants the item, marks it PICKED, removes it
                                        // from the list after the scan and, in a network game,
                                        // queues the PICKED record.
                                        if (SvNetworkSession.IsHost())
                                        {
                                            switch (item.gemItemType)
                                            {
                                                case MODELITEM.THROWAXE:
                                                    player.AddExtraWeaponPicked(WEAPONITEM.WEAPON_HAND_THROWAXE, 0f);
                                                    break;

                                                case MODELITEM.AMMOBOX:
                                                    player.AddAmmoPicked(item.combinedBulletCount);
                                                    break;

                                                case MODELITEM.GRENADE:
                                                    player.AddExtraWeaponPicked(WEAPONITEM.WEAPON_HAND_GRENADE, item.explodeTime);
                                                    break;

                                                case MODELITEM.PICKITEM:
                                                    player.AddPickItem(item.pickItemModelType);
                                                    break;
                                            }
                                            item.GemItemPicked(player.playerId);
                                            gemItemEraseList.Add(item);
                                            if (SvNetworkSession.isNetwork())
                                            {
                                                lock (gemItemNetworkList)
                                                {
                                                    gemItemNetworkList.Add(item);
                                                }
                                            }
                                        }
                                        else if (SvNetworkSession.isNetwork())
                                        {
                                            // A client only asks. The fuse is sent in tenths
                                            // inside the damage field: 2.37 s becomes 23 and the
                                            // host turns it back into 2.3 s.
                                            item.SendPlayerRequestPickGemItem(0, player.playerId, 0, 0, (short)(item.explodeTime * 10f));
                                        }
                                    }
                                }
                            }
                            break;
                    }
                }
                // Picked items are removed only after the foreach has finished, so the enumerator
                // stays valid.
                foreach (SvGemItem erasedItem in gemItemEraseList)
                {
                    gemItemList.Remove(erasedItem);
                }
                gemItemEraseList.Clear();
                return;
            }
        }

        /// <summary>
        /// Marks the item picked, records who took it and unregisters its collision so it can no
        /// longer be hit.
        /// </summary>
        public void GemItemPicked(short playerId)
        {
            this.gemItemState = GEMITEMSTATE.PICKED;
            this.pickedPlayerId = playerId;
            base.RemoveMoveObjectCollision();
        }


        /// <summary>
        /// Updates every item once, then removes those whose update returned true or that the host
        /// flagged for remote removal. On a network host each removed item is queued as REMOVED so
        /// clients drop it too.
        /// </summary>
        public static void ListUpdate(float elapsedTimeSeconds, NorroFenMap mapGame)
        {
            lock (gemItemList)
            {
                foreach (SvGemItem item in gemItemList)
                {
                    if (item.GemItemUpdate(elapsedTimeSeconds, mapGame) || item.removeRemote)
                    {
                        item.RemoveMoveObjectCollision();
                        gemItemEraseList.Add(item);
                    }
                }
                foreach (SvGemItem erasedItem in gemItemEraseList)
                {
                    gemItemList.Remove(erasedItem);
                    if (SvNetworkSession.IsNetworkHost())
                    {
                        erasedItem.gemItemState = GEMITEMSTATE.REMOVED;
                        lock (gemItemNetworkList)
                        {
                            gemItemNetworkList.Add(erasedItem);
                        }
                    }
                }
                gemItemEraseList.Clear();
            }
        }

        /// <summary>
        /// Host path: the lifetime countdown runs first; when it runs out, the kind's End method
        /// releases counters, effects or sounds, and the method returns true. Axes, grenades and
        /// ammo boxes have no End method. After that, the host update for the kind decides removal.
        /// Any kind not listed returns true and is removed.
        /// </summary>
        public bool GemItemUpdate(float elapsedTimeSeconds, NorroFenMap mapGame)
        {
            if (SvNetworkSession.IsHost())
            {
                if (this.timeToLive > 0f)
                {
                    this.timeToLive -= elapsedTimeSeconds;
                    if (this.timeToLive <= 0f)
                    {
                        switch (this.gemItemType)
                        {
                            case MODELITEM.DRONE:
                                this.EndDrone();
                                break;

                            case MODELITEM.BLACKBIRD:
                                this.EndBlackBird();
                                break;

                            case MODELITEM.DRONEPLANE:
                                this.EndDronePlane();
                                break;

                            case MODELITEM.JETPLANE:
                                this.EndJetPlane();
                                break;

                            case MODELITEM.PLANEBOMB:
                                this.EndPlaneBomb();
                                break;
                            case MODELITEM.PICKITEM:
                                this.EndPickItem();
                                break;

                            case MODELITEM.SPACESHIP_BIG:
                                this.EndSpaceShipBig();
                                break;

                            case MODELITEM.SPACESHIP_ALIEN:
                                this.EndSpaceShipAlien();
                                break;
                        }

                        return true;
                    }
                }

                switch (this.gemItemType)
                {
                    case MODELITEM.THROWAXE:
                        return this.UpdateThrowAxe(elapsedTimeSeconds, mapGame);

                    case MODELITEM.GRENADE:
                        return this.UpdateGrenade(elapsedTimeSeconds, mapGame);

                    case MODELITEM.AMMOBOX:
                        return this.UpdateAmmoBox(elapsedTimeSeconds, mapGame);

                    case MODELITEM.DRONE:
                        return this.UpdateDroneHost(elapsedTimeSeconds, mapGame);

                    case MODELITEM.BLACKBIRD:
                        return this.UpdateBlackBirdHost(elapsedTimeSeconds, mapGame);

                    case MODELITEM.DRONEPLANE:
                        return this.UpdateDronePlaneHost(elapsedTimeSeconds, mapGame);

                    case MODELITEM.JETPLANE:
                        return this.UpdateJetPlaneHost(elapsedTimeSeconds, mapGame);

                    case MODELITEM.PLANEBOMB:
                        return this.UpdatePlaneBombHost(elapsedTimeSeconds, mapGame);

                    case MODELITEM.PICKITEM:
                        return this.UpdatePickItemHost(elapsedTimeSeconds);

                    case MODELITEM.SPACESHIP_BIG:
                        return this.UpdateSpaceShipBigHost(elapsedTimeSeconds, mapGame);

                    case MODELITEM.SPACESHIP_ALIEN:
                        return this.UpdateSpaceShipAlienHost(elapsedTimeSeconds, mapGame);
                }

                return true;
            }

            // Client path: there is no lifetime countdown. Each kind runs its remote update, and
            // removal comes from the update's result or from removeRemote.
            switch (this.gemItemType)
            {
                case MODELITEM.THROWAXE:
                    return this.UpdateThrowAxe(elapsedTimeSeconds, mapGame);

                case MODELITEM.GRENADE:
                    return this.UpdateGrenade(elapsedTimeSeconds, mapGame);

                case MODELITEM.AMMOBOX:
                    return this.UpdateAmmoBox(elapsedTimeSeconds, mapGame);

                case MODELITEM.DRONE:
                    return this.UpdateDroneRemote(elapsedTimeSeconds);

                case MODELITEM.BLACKBIRD:
                    return this.UpdateBlackBirdRemote(elapsedTimeSeconds);

                case MODELITEM.DRONEPLANE:
                    return this.UpdateDronePlaneRemote(elapsedTimeSeconds);

                case MODELITEM.JETPLANE:
                    return this.UpdateJetPlaneRemote(elapsedTimeSeconds);

                case MODELITEM.PLANEBOMB:
                    return this.UpdatePlaneBombRemote(elapsedTimeSeconds);

                case MODELITEM.PICKITEM:
                    return this.UpdatePickItemRemote(elapsedTimeSeconds);

                case MODELITEM.SPACESHIP_BIG:
                    return this.UpdateSpaceShipBigRemote(elapsedTimeSeconds);

                case MODELITEM.SPACESHIP_ALIEN:
                    return this.UpdateSpaceShipAlienRemote(elapsedTimeSeconds);
            }

            return true;
        }

        /// <summary>
        /// Copies the world and skeleton matrices of every item into the render copies under the
        /// render lock, so drawing reads a consistent pose.
        /// </summary>
        public static void CopyGemItemsRenderData()
        {
            lock (gemItemList)
            {
                foreach (SvGemItem item in gemItemList)
                {
                    item.CopyRenderData();
                }
            }
        }

        /// <summary>
        /// worldRenderMatrix and skeletonRenderMatrix are what DrawGemItems uses; only birds have a
        /// skeleton array, so other kinds copy just the world matrix.
        /// </summary>
        public void CopyRenderData()
        {
            lock (NorroFenObject.lockRenderData)
            {
                this.worldRenderMatrix = this.worldMatrix;
                if (this.skeletonRenderMatrix != null)
                {
                    this.skeletonMatrix.CopyTo(this.skeletonRenderMatrix, 0);
                }
            }
        }

        /// <summary>
        /// Draws only items whose draw sphere intersects the camera frustum, using the copied
        /// render matrix.
        /// </summary>
        public static void DrawGemItems(ref Matrix viewMatrix, ref Matrix projectionMatrix, NorroFenMap mapGame)
        {
            lock (gemItemList)
            {
                foreach (SvGemItem item in gemItemList)
                {
                    if (mapGame.frustumCamera.Intersects(item.drawBoundingSphere))
                    {
                        item.DrawGameObject(ref item.worldRenderMatrix, ref viewMatrix, ref projectionMatrix);
                    }
                }
            }
        }

        /// <summary>
        /// Places a thrown axe. The rotation vector is also used as the facing direction, and the
        /// axe expires after 60 s unless a hit ends it earlier.
        /// </summary>
        public static SvGemItem AddGemItemThrowAxe(ref Vector3 position, ref Vector3 rotation, short thrownPlayerId, byte bulletId)
        {
            SvGemItem item = AddGemItem(MODELITEM.THROWAXE, ref position, rotation.Y, rotation.X, rotation.Z, 1f, 0f);
            item.pickedPlayerId = thrownPlayerId;
            item.bulletId = bulletId;
            item.UpdatePositionPointAtVector(rotation);
            item.timeToLive = 60f;
            return item;
        }

        /// <summary>
        /// Removes the axe once a heavy hit has set itemHit to 2.
        /// </summary>
        private bool UpdateThrowAxe(float elapsedTimeSeconds, NorroFenMap mapGame)
        {
            if (this.itemHit == 2 )
            {
                this.timeToLive = 0.001f;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only hits above 100 damage count, so ordinary bullets leave an axe alone.
        /// </summary>
        public bool ObjectHitByBulletCallBackThrowAxe(object playerObject, int bulletType, byte hitPoint, ref short hitPlayerId, short bulletDamage)
        {
            if ((this.itemHit < 3) && (bulletDamage > 100))
            {
                this.itemHit = 2;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Lifetime is the fuse plus 5 s, so the grenade expires on its own even if it never
        /// explodes.
        /// </summary>
        public static SvGemItem AddGemItemGrenade(ref Vector3 position, ref Vector3 rotation, float explodeTime, short thrownPlayerId, byte bulletId)
        {
            SvGemItem item = AddGemItem(MODELITEM.GRENADE, ref position, rotation.Y, rotation.X, rotation.Z, 1f, 0f);
            item.explodeTime = explodeTime;
            item.timeToLive = explodeTime + 5f;
            item.pickedPlayerId = thrownPlayerId;
            item.bulletId = bulletId;
            return item;
        }

        /// <summary>
        /// When the fuse goes below zero, itemHit becomes 2 and the explosion runs on the following
        /// update: effects, sound, then CheckExplosion with radius 5 and damage 400.
        /// </summary>
        private bool UpdateGrenade(float elapsedTimeSeconds, NorroFenMap mapGame)
        {
            if (this.itemHit == 2)
            {
                this.timeToLive = 0.001f;
                SvParticleEffect.RunParticleEffect(PARTICLEEFFECT.EXPLOSION, ref this.position);
                SvParticleEffect.RunParticleEffect(PARTICLEEFFECT.EXPLOSIONSMOKE, ref this.position, NorroFenMapBase.windDirection * 0.1f, 0.3f);
                SvParticleEffect.RunParticleEffect(PARTICLEEFFECT.DIRT, ref this.position);
                SvSoundPlayList.PlaySoundEffektPlayList("explosion1", 2f, position); 
                this.CheckExplosion(this.collision, 1f, 5f, 400);
                return true;
            }
            this.explodeTime -= elapsedTimeSeconds;
            if (this.explodeTime < 0f)
            {
                this.itemHit = 2;
            }
            return false;
        }

        /// <summary>
        /// Direct hits (bulletType above 0) set off the grenade on its next update. Explosions pass
        /// bulletType 0 and only shorten the fuse: a 3.0 s fuse drops to 0.6 s, and a 0.4 s fuse
        /// halves to 0.2 s. Nearby grenades therefore go off one after another.
        /// </summary>
        public bool ObjectHitByBulletCallBackGrenade(object playerObject, int bulletType, byte hitPoint, ref short hitPlayerId, short bulletDamage)
        {
            if ((this.itemHit < 3) && (bulletDamage > 5))
            {
                if (bulletType > 0)
                {
                    this.itemHit = 2;
                }
                else if (this.explodeTime > 0.6f)
                {
                    this.explodeTime = 0.6f;
                }
                else
                {
                    this.explodeTime *= 0.5f;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns null for an empty box, so callers must check. Boxes expire after 20 s.
        /// </summary>
        public static SvGemItem AddGemItemAmmoBox(ref Vector3 position, float rotationY, short combinedBulletCount)
        {
            if (combinedBulletCount == 0)
            {
                return null;
            }
            SvGemItem item = AddGemItem(MODELITEM.AMMOBOX, ref position, rotationY, 0f, 0f, 1f, 0f);
            item.combinedBulletCount = combinedBulletCount;
            item.timeToLive = 20f;
            return item;
        }

        /// <summary>
        /// A destroyed box explodes once with radius 4 and damage 200, then leaves the list.
        /// </summary>
        private bool UpdateAmmoBox(float elapsedTimeSeconds, NorroFenMap mapGame)
        {
            if (this.itemHit == 2)
            {
                this.timeToLive = 0.001f;
                SvParticleEffect.RunParticleEffect(PARTICLEEFFECT.EXPLOSION, ref this.position);
                SvParticleEffect.RunParticleEffect(PARTICLEEFFECT.EXPLOSIONSMOKE, ref this.position, NorroFenMapBase.windDirection * 0.1f, 0.3f);
                SvParticleEffect.RunParticleEffect(PARTICLEEFFECT.DIRT, ref this.position);
                SvSoundPlayList.PlaySoundEffektPlayList("explosion1", 2f, position);
                this.CheckExplosion(this.collision, 1f, 4f, 200);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Credits the shooter. When the damage comes from another exploding item, that item's
        /// pickedPlayerId is inherited, so chained explosions still credit the first player.
        /// </summary>
        public bool ObjectHitByBulletCallBackAmmoBox(object playerObject, int bulletType, byte hitPoint, ref short hitPlayerId, short bulletDamage)
        {
            if ((this.itemHit < 3) && (bulletDamage > 5))
            {
                if (playerObject != null)
                {
                    if (playerObject is NorroFenPlayer)
                    {
                        this.pickedPlayerId = ((NorroFenPlayer) playerObject).playerId;
                    }
                    else if (playerObject is SvGemItem)
                    {
                        this.pickedPlayerId = ((SvGemItem) playerObject).pickedPlayerId;
                    }
                }
                this.itemHit = 2;
                return true;
            }
            return false;
        }

        /// <summary>
        /// The host stops at 3 drones; clients always create one, because they only mirror the
        /// host. The drone starts at a random angle on an ellipse with half the map width and
        /// depth, and heads for the mirrored point. Example: starting at (40, h, -25) it heads for
        /// (-40, h, 25).
        /// </summary>
        public static SvGemItem AddGemItemDrone(NorroFenMap mapGame)
        {
            if ((gemItemDroneCounter < 3) || !SvNetworkSession.IsHost())
            {
                gemItemDroneCounter+= 1;
                Vector3 startPos = Vector3.Zero;
                double angle = NorroFenLib.random.NextDouble() * 3.1415926535897931 * 2.0;
                startPos.X += (float) (Math.Cos(angle) * NorroFenMapBase.mapWidth) * 0.5f;
                startPos.Z += (float) (Math.Sin(angle) * NorroFenMapBase.mapDepth) * 0.5f;
                if (mapGame != null)
                {
                    startPos.Y = mapGame.mapTerrain.GetClippedHeightAt(startPos.X, startPos.Y, 0f);
                }
                SvGemItem item = AddGemItem(MODELITEM.DRONE, ref startPos, 0f, 0f, 0f, 1f, 0f);
                item.timeToLive = 300f;
                item.destPosition = new Vector3(-startPos.X, startPos.Y, -startPos.Z);
                item.itemMoveVector = item.destPosition - startPos;
                item.itemMoveVector.Normalize();
                item.itemHP = 100;
                item.itemHit = 0;
                item.particelEffect = SvParticleEffect.RunParticleEffect(PARTICLEEFFECT.PROJECTILE, ref startPos);
                item.trailEmitter = new ParticleEmitter(item.particelEffect.particleSystem, 10f, startPos);
                item.particelEffectSequenceId = item.particelEffect.sequenceIdentity;
                item.moveSpeed = 3f;
                item.trackHeight = 14f + gemItemAddMapHeightCenter.Y;
                // Random hover radius from 0 to 15, stored squared: 8 becomes 64, so the drone
                // hovers once it is within 8 units of the origin horizontally.
                item.bombDropLengthSquared = ((float) NorroFenLib.random.NextDouble()) * 15f;
                item.bombDropLengthSquared *= item.bombDropLengthSquared;
                item.animState = 0;
                return item;
            }
            return null;
        }

        /// <summary>
        /// Host flight states: 0 climbs at speed 3 to trackHeight; 1 cruises at 5 toward the
        /// destination; 2 hovers for 5 s; 4 cruises on for 15 s; 3 re-climbs after being blocked in
        /// state 4; 5 descends at 2 until below height 0, then ends. A blocked cruise state (1 or
        /// 4) falls back to its climb state (0 or 3) and raises trackHeight by 2.
        /// </summary>
        private bool UpdateDroneHost(float elapsedTimeSeconds, NorroFenMap mapGame)
        {
            Vector3 position = this.position;
            this.updateNetwork = true;
            switch (this.animState)
            {
                case 0:
                    position.Y += this.moveSpeed * elapsedTimeSeconds;
                    if (position.Y > this.trackHeight)
                    {
                        this.moveSpeed = 5f;
                        this.animState = 1;
                    }
                    break;

                case 1:
                    {
                        // Looks 3 units ahead of the current position, not just this frame's step,
                        // so the drone climbs before it touches an obstacle.
                        Vector3 moveVector = this.itemMoveVector * 3f;
                        if (this.CheckCollision(mapGame, ref this.position, ref moveVector))
                        {
                            this.moveSpeed = 3f;
                            this.animState = 0;
                            this.trackHeight += 2f;
                        }
                        else
                        {
                            position += (this.itemMoveVector * this.moveSpeed) * elapsedTimeSeconds;
                            Vector3 groundVector = position;
                            groundVector.Y = 0f;
                            if (groundVector.LengthSquared() < this.bombDropLengthSquared)
                            {
                                this.animTimer = 5f;
                                this.moveSpeed = 0f;
                                this.animState = 2;
                            }
                        }
                        break;
                    }
                case 2:
                    this.animTimer -= elapsedTimeSeconds;
                    if (this.animTimer < 0f)
                    {
                        this.animTimer = 15f;
                        this.moveSpeed = 5f;
                        this.animState = 4;
                    }
                    break;

                case 3:
                    position.Y += this.moveSpeed * elapsedTimeSeconds;
                    if (position.Y > this.trackHeight)
                    {
                        this.moveSpeed = 5f;
                        this.animState = 4;
                    }
                    break;

                case 4:
                    {
                        Vector3 positionVector = this.itemMoveVector * 3f;
                        if (this.CheckCollision(mapGame, ref this.position, ref positionVector))
                        {
                            this.moveSpeed = 3f;
                            this.animState = 3;
                            this.trackHeight += 2f;
                        }
                        else
                        {
                            position += (this.itemMoveVector * this.moveSpeed) * elapsedTimeSeconds;
                            this.animTimer -= elapsedTimeSeconds;
                            if (this.animTimer < 0f)
                            {
                                this.animTimer = 20f;
                                this.moveSpeed = 2f;
                                this.animState = 5;
                            }
                        }
                        break;
                    }
                case 5:
                    position.Y -= this.moveSpeed * elapsedTimeSeconds;
                    if (position.Y < 0f)
                    {
                        this.EndDrone();
                        return true;
                    }
                    break;
            }
            // The drone spins about its vertical axis at 0.5 rad/s in every state.
            base.rotation.Y += (float) ((0.5f * elapsedTimeSeconds));
            return this.UpdateDroneCommon(elapsedTimeSeconds, ref position);
        }

        /// <summary>
        /// Clients show the interpolated position and share the damage and explosion logic with the
        /// host.
        /// </summary>
        private bool UpdateDroneRemote(float elapsedTimeSeconds)
        {
            this.UpdatePositionSmooth();
            return this.UpdateDroneCommon(elapsedTimeSeconds, ref this.displayState.position);
        }

        /// <summary>
        /// The smoke trail runs only once the drone has been hit. When destroyed it explodes with
        /// radius 7 and damage 300, ends, and returns true for removal.
        /// </summary>
        private bool UpdateDroneCommon(float elapsedTimeSeconds, ref Vector3 dronePos)
        {
            if (this.itemHit > 0)
            {
                this.trailEmitter.Update(elapsedTimeSeconds, ref dronePos);
                if (this.itemHit == 2)
                {
                    this.timeToLive = 0.001f;
                    SvParticleEffect.RunParticleEffect(PARTICLEEFFECT.EXPLOSION, ref this.position);
                    SvParticleEffect.RunParticleEffect(PARTICLEEFFECT.EXPLOSIONSMOKE, ref this.position, NorroFenMapBase.windDirection, 0.3f);
                    SvParticleEffect.RunParticleEffect(PARTICLEEFFECT.DIRT, ref this.position);
                    SvSoundPlayList.PlaySoundEffektPlayList("explosion1", 2f, position);
                    this.CheckExplosion(this.collision, 1.2f, 7f, 300);
                    this.EndDrone();
                    return true;
                }
            }
            this.MoveItemPosition(dronePos);
            return false;
        }

        /// <summary>
        /// Damage lowers itemHP. Below 50 the trail emits faster, showing heavy damage; at 0 or
        /// below the drone is destroyed and the shooter gets the drone kill.
        /// </summary>
        public bool ObjectHitByBulletCallBackDrone(object playerObject, int bulletType, byte hitPoint, ref short hitPlayerId, short bulletDamage)
        {
            if (this.itemHit < 3)
            {
                this.itemHP -= bulletDamage;
                this.itemHit = 1;
                if ((playerObject != null) && (playerObject is NorroFenPlayer))
                {
                    this.pickedPlayerId = ((NorroFenPlayer) playerObject).playerId;
                }
                if (this.itemHP <= 0)
                {
                    this.itemHit = 2;
                    if ((playerObject != null) && (playerObject is NorroFenPlayer))
                    {
                        ((NorroFenPlayer) playerObject).DroneDestoyed();
                    }
                }
                else if (this.itemHP < 50)
                {
                    this.trailEmitter.SetNewEmitterSpeed(20f);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Stops the drone's particle effect and frees a drone slot.
        /// </summary>
        private void EndDrone()
        {
            this.particelEffect.Stop(this.particelEffectSequenceId);
            gemItemDroneCounter-=(short)(1);
        }

        /// <summary>
        /// The host stops at 10 birds; clients always create. A scale of 0 picks a random 0.7 to
        /// 1.1. Collision is shrunk to 70%, and the crow call timer starts at 5 to 19 s. The first
        /// bird loads the shared wing skeleton from its model's Tag.
        /// </summary>
        public static SvGemItem AddGemItemBlackBird(SvGemItem rootBlackBird, Vector3 relativePos, float scale, bool createSubBirds)
        {
            if ((gemItemBlackBirdCounter < 10) || !SvNetworkSession.IsHost())
            {
                gemItemBlackBirdCounter = (short)(gemItemBlackBirdCounter + 1);
                Vector3 startPos = Vector3.Zero;
                if (scale == 0f)
                {
                    scale = 0.7f + (((float) NorroFenLib.random.NextDouble()) * 0.4f);
                }
                SvGemItem gemItem;
                // AddGemItem takes the same lock again inside; C# locks can be re-entered by the
                // same thread.
                lock (gemItemList)
                {
                    gemItem = AddGemItem(MODELITEM.BLACKBIRD, ref startPos, 0f, 0f, 0f, scale, 0f);
                    if (animationSkinBirdData == null)
                    {
                        animationSkinBirdData = gemItem.model.Tag as SkinningData;
                        animationBirdPlayer = new AnimationPlayer(animationSkinBirdData);
                        animationBirdPlayer.StartClip();
                        animationBirdPlayer.UpdateWorldTransforms(Matrix.Identity, animationBirdPlayer.boneTransforms);
                        animationBirdPlayer.UpdateSkinTransforms();
                        leftWingBoneIndex = animationSkinBirdData.BoneIndices["Left_Wing"];
                        rightWingBoneIndex = animationSkinBirdData.BoneIndices["Right_Wing"];
                    }
                    // Each bird gets its own skeleton and render copy, so wing poses of different
                    // birds do not overwrite each other.
                    gemItem.skeletonMatrix = new Matrix[animationBirdPlayer.GetSkinTransforms().Length];
                    animationBirdPlayer.GetSkinTransforms().CopyTo(gemItem.skeletonMatrix, 0);
                    gemItem.skeletonRenderMatrix = new Matrix[gemItem.skeletonMatrix.Length];
                    gemItem.skeletonMatrix.CopyTo(gemItem.skeletonRenderMatrix, 0);
                    gemItem.rotateAfterMoveVector = true;
                    if (SvNetworkSession.IsHost())
                    {
                        // A root bird gets a new circular track with a radius of the larger map
                        // side plus gemItemAddRadius, at height 15 above the centre. A follower
                        // copies its parent's track shifted by relativePos, so the flock keeps
                        // formation.
                        if (rootBlackBird == null)
                        {
                            gemItem.hostItem = null;
                            gemItem.gemItemTrack = new SvTrackPoints();
                            gemItem.gemItemTrack.CreateBlackBirdTrack((float) (Math.Max(NorroFenMapBase.mapDepth, NorroFenMapBase.mapWidth) + SvGemItem.gemItemAddRadius), 15f + SvGemItem.gemItemAddMapHeightCenter.Y, 10);
                            gemItem.gemItemTrack.GetFirstTrackPointAndMoveVector(ref startPos, ref gemItem.itemMoveVector, ref gemItem.itemUpVector);
                        }
                        else
                        {
                            gemItem.hostItem = rootBlackBird;
                            gemItem.gemItemTrack = new SvTrackPoints();
                            gemItem.gemItemTrack.CopyTrackWidthRelativePos(rootBlackBird.gemItemTrack, relativePos);
                            gemItem.gemItemTrack.GetFirstTrackPointAndMoveVector(ref startPos, ref gemItem.itemMoveVector, ref gemItem.itemUpVector);
                        }
                        gemItem.MoveItemPosition(startPos);
                        gemItem.moveSpeed = 5f;
                    }
                }
                gemItem.animAngle = ((float) NorroFenLib.random.NextDouble()) * 3.1415926535897931f;
                gemItem.animTimer = 5f + NorroFenLib.random.Next(15);
                gemItem.ReScaleColBoxesAmount(0.7f);
                gemItem.animState = 0;
                gemItem.updateNetwork = true;
                gemItem.timeToLive = 200f;
                // A root bird on the host spawns four followers: two hang off the root, and the
                // second follower then becomes the parent of two more. In that case the method
                // returns that second follower rather than the root.
                if ((SvNetworkSession.IsHost() && createSubBirds) && (rootBlackBird == null))
                {
                    SvGemItem.AddGemItemBlackBird(gemItem, SvGemItem.blackBird1RelativPos * (1f + ((float) NorroFenLib.random.NextDouble())), 0f, false);
                    gemItem = SvGemItem.AddGemItemBlackBird(gemItem, SvGemItem.blackBird2RelativPos * (1f + ((float) NorroFenLib.random.NextDouble())), 0f, false);
                    SvGemItem.AddGemItemBlackBird(gemItem, SvGemItem.blackBird1RelativPos * (1f + ((float) NorroFenLib.random.NextDouble())), 0f, false);
                    SvGemItem.AddGemItemBlackBird(gemItem, SvGemItem.blackBird2RelativPos * (1f + ((float) NorroFenLib.random.NextDouble())), 0f, false);
                }
                return gemItem;
            }
            return null;
        }

        /// <summary>
        /// Host states: 0 follows the track and moves on to 2 when the track ends; 2 counts still
        /// frames and waits 3 s before ending; 10, after a hit, drops to the ground.
        /// </summary>
        private bool UpdateBlackBirdHost(float elapsedTimeSeconds, NorroFenMap mapGame)
        {
            Vector3 position = this.position;
            this.updateNetwork = true;
            switch (this.animState)
            {
                case 0:
                    if (this.gemItemTrack == null)
                    {
                        return false;
                    }
                    if (this.gemItemTrack.GetNextTrackPoint(ref position, this.moveSpeed * elapsedTimeSeconds, ref this.itemMoveVector, ref this.itemUpVector))
                    {
                        this.animTimer = 3f;
                        this.animState = 2;
                    }
                    break;

                case 2:
                    // The still-frame count stops at 17 (0x11), where client interpolation snaps
                    // within one frame.
                    if (this.framesMoveZero < 0x11)
                    {
                        this.framesMoveZero = (byte) (this.framesMoveZero + 1);
                    }
                    this.animTimer -= elapsedTimeSeconds;
                    if (this.animTimer < 0f)
                    {
                        this.EndBlackBird();
                        return true;
                    }
                    break;

                // Falling: horizontal drift shrinks by 5% per frame while descending, the
                // direction gains 1 per second of downward pull, and the up vector rolls by pi/200
                // every frame. On reaching the ground the bird waits 0.5 s in state 2.
                case 0x0a:

                    if (this.itemMoveVector.Y < 0f)
                    {
                        this.itemMoveVector.X *= 0.95f;
                        this.itemMoveVector.Z *= 0.95f;
                    }
                    this.itemMoveVector.Y -= 1f * elapsedTimeSeconds;
                    this.animAngle = 0.015707964f;
                    this.itemUpVector = Vector3.TransformNormal(this.itemUpVector, Matrix.CreateRotationZ(this.animAngle));
                    position += (this.itemMoveVector * this.moveSpeed) * elapsedTimeSeconds;
                    if (position.Y < 0f)
                    {
                        position.Y = 0f;
                        this.animTimer = 0.5f;
                        this.animState = 2;
                    }
                    break;
            }
            return this.UpdateBlackBirdCommon(elapsedTimeSeconds, ref position);
        }

        private bool UpdateBlackBirdRemote(float elapsedTimeSeconds)
        {
            this.UpdatePositionSmooth();
            return this.UpdateBlackBirdCommon(elapsedTimeSeconds, ref this.displayState.position);
        }

        /// <summary>
        /// Shared by host and client. State 0 flaps the wings, bobs the body and plays occasional
        /// crow calls; states 2 and 10 just move and keep the bounds in place.
        /// </summary>
        private bool UpdateBlackBirdCommon(float elapsedTimeSeconds, ref Vector3 birdPos)
        {
            switch (this.animState)
            {
                case 0:
                    // Flap speed is 8/scale rad/s, so smaller birds flap faster: at scale 0.8 that
                    // is 10 rad/s, about 1.6 beats per second.
                    this.animAngle += elapsedTimeSeconds * (8f / this.scale);
                    float wingSin = (float) Math.Sin((double)this.animAngle);
                    // Each wing swings by sin(phase) times 0.6·pi/4, about ±27 degrees, in
                    // opposite directions, applied on top of the shared bind pose.
                    this.leftWingTransform = Matrix.CreateRotationZ((float)((wingSin * 0.7853981633974483) * 0.6));
                    this.rightWingTransform = Matrix.CreateRotationZ((float)(-(wingSin * 0.7853981633974483) * 0.6));
                    this.skeletonMatrix[leftWingBoneIndex] = this.leftWingTransform *animationBirdPlayer.GetSkinTransforms()[leftWingBoneIndex];
                    this.skeletonMatrix[rightWingBoneIndex] = (this.rightWingTransform * animationBirdPlayer.GetSkinTransforms()[rightWingBoneIndex]);
                    birdPos.Y += wingSin * 0.1f;
                    this.MoveItemPosition(birdPos);
                    this.AdjustColAndDrawBoxes();
                    position.Y =(float)( position.Y -(wingSin * 0.1f));
                    // After a call the next one comes in 15 to 34 s.
                    this.animTimer -= elapsedTimeSeconds;
                    if (animTimer < 0f)
                    {
                        SvSoundPlayList.PlaySoundEffektPlayList("crow");
                        this.animTimer = 15f + NorroFenLib.random.Next(20);
                    }
                    break;

                case 2:
                case 0x0a:
                    this.MoveItemPosition(birdPos);
                    this.AdjustColAndDrawBoxes();
                    break;
            }
            return false;
        }

        /// <summary>
        /// Any hit above 3 damage kills the bird while it is alive (itemHit below 2). The shooter
        /// is credited, a bullet adds a dirt puff, and the bird switches to the falling state
        /// instead of exploding.
        /// </summary>
        public  bool ObjectHitByBulletCallBackBlackBird(object playerObject, int bulletType, byte hitPoint, ref short hitPlayerId, short bulletDamage)
        {
            if ((this.itemHit < 2) && (bulletDamage > 3))
            {
                if ((playerObject != null) && (playerObject is NorroFenPlayer))
                {
                    this.pickedPlayerId = ((NorroFenPlayer) playerObject).playerId;
                    ((NorroFenPlayer) playerObject).BlackBirdDestoyed();
                }
                if (bulletType == (int)MODELITEM.BULLET)
                {
                    SvParticleEffect.RunParticleEffect(PARTICLEEFFECT.DIRT, ref this.position, this.itemMoveVector * this.moveSpeed * 0.5f, 0f);
                }
                this.itemHit = 2;
                this.animState = 10;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Schedules removal and frees a bird slot.
        /// </summary>
        private void EndBlackBird()
        {
            this.timeToLive = 0.01f;
            gemItemBlackBirdCounter-=(short)( 1);
        }

        /// <summary>
        /// The host allows 1 drone plane. On the host it orbits a track of radius 100 plus
        /// gemItemAddRadius around the centre, and its drop countdown is 25 + gemItemAddRadius/5 +
        /// 0 to 10 s. Example: with an added radius of 50 the bomb drops after 35 to 45 s.
        /// </summary>
        public static SvGemItem AddGemItemDronePlane(short bombItem1Id)
        {
            if ((gemItemDronePlaneCounter >= 1) && SvNetworkSession.IsHost())
            {
                return null;
            }
            gemItemDronePlaneCounter+= 1;
            Vector3 startPos = Vector3.Zero;
            SvGemItem item = AddGemItem(MODELITEM.DRONEPLANE, ref startPos, 0f, 0f, 0f, 1f, 0f);
            item.timeToLive = 200f;
            item.rotateAfterMoveVector = true;
            if (SvNetworkSession.IsHost())
            {
                item.hostItem = null;
                lock (gemItemList)
                {
                    item.gemItemTrack = new SvTrackPoints();
                    item.gemItemTrack.CreateDronePlaneTrack(100f + SvGemItem.gemItemAddRadius, ref  gemItemAddMapHeightCenter, 40f, 10f, 10);
                    item.gemItemTrack.GetFirstTrackPointAndMoveVector(ref startPos, ref item.itemMoveVector, ref item.itemUpVector);
                }
                item.MoveItemPosition(startPos);
                item.moveSpeed = 5f;
                item.bombDropLengthSquared = 25f + (gemItemAddRadius / item.moveSpeed) + (((float) NorroFenLib.random.NextDouble()) * 10f);
            }
            item.particelEffect = SvParticleEffect.RunParticleEffect(PARTICLEEFFECT.PROJECTILE, ref startPos);
            item.trailEmitter = new ParticleEmitter(item.particelEffect.particleSystem, 10f, startPos);
            item.particelEffectSequenceId = item.particelEffect.sequenceIdentity;
            item.animState = 0;
            item.updateNetwork = true;
            // The host always attaches a bomb. A client attaches one only when the host named a
            // bomb id: it reuses an existing item with that id or creates one, and in both cases
            // gives it that id. The bomb is shrunk to 80% for hits while attached.
            if (SvNetworkSession.IsHost() || (bombItem1Id != 0))
            {
                if (bombItem1Id != 0)
                {
                    item.bombItem1 = GetGemItemFromListByGemItemId(bombItem1Id);
                }
                if (item.bombItem1 == null)
                {
                    item.bombItem1 = AddGemItemPlaneBomb(ref startPos, ref item.itemMoveVector, 0.8f);
                    item.bombItem1.rotation = Vector3.Zero;
                    item.bombItem1.hostItem = item;
                    item.bombItem1.ReScaleColBoxesAmount(0.8f);
                }
                if (bombItem1Id != 0)
                {
                    item.bombItem1.gemItemId = bombItem1Id;
                }
            }
            return item;
        }

        /// <summary>
        /// Host states: 0 flies the track carrying the bomb and counts down to the drop; 1 flies on
        /// empty; reaching the track end sets 2, which ends plane and bomb in the common step; 10
        /// is the shot-down dive until the terrain is hit.
        /// </summary>
        private bool UpdateDronePlaneHost(float elapsedTimeSeconds, NorroFenMap mapGame)
        {
            Vector3 position = this.position;
            this.updateNetwork = true;
            switch (this.animState)
            {
                case 0:
                    if (this.gemItemTrack == null)
                    {
                        return false;
                    }
                    if (this.gemItemTrack.GetNextTrackPoint(ref position, this.moveSpeed * elapsedTimeSeconds, ref this.itemMoveVector, ref this.itemUpVector))
                    {
                        this.animState = 2;
                    }
                    this.MoveItemPosition(position);
                    this.AdjustColAndDrawBoxes();
                    this.bombItem1.MoveBombAfterPlane(ref this.itemMoveVector, ref this.itemUpVector, ref bomb1RelativPosDronePlane, ref position);
                    this.bombItem1.moveSpeed = this.moveSpeed;
                    if (this.bombDropLengthSquared > 0f)
                    {
                        this.bombDropLengthSquared -= elapsedTimeSeconds;
                        if (this.bombDropLengthSquared < 0f)
                        {
                            // The bomb leaves at 90% of the plane's speed along the plane's
                            // heading.
                            this.bombItem1.DropBombFromPlane(this.moveSpeed * 0.9f, 0f);
                            this.animState = 1;
                        }
                    }
                    break;

                case 1:
                    if (this.gemItemTrack == null)
                    {
                        return false;
                    }
                    if (this.gemItemTrack.GetNextTrackPoint(ref position, this.moveSpeed * elapsedTimeSeconds, ref this.itemMoveVector, ref this.itemUpVector))
                    {
                        this.animState = 2;
                    }
                    this.MoveItemPosition(position);
                    this.AdjustColAndDrawBoxes();
                    break;

                // Dive: speed grows by 1/s once heading down, the nose drops 0.2 per second, and
                // the up vector rolls 6 degrees per frame. Going below the terrain sets itemHit 3
                // for the crash.
                case 0x0a:
                    if (this.itemMoveVector.Y < 0f)
                    {
                        this.moveSpeed += 1f * elapsedTimeSeconds;
                    }
                    this.itemMoveVector.Y -= 0.2f * elapsedTimeSeconds;
                    this.animAngle = 0.10471976f;
                    this.itemUpVector = Vector3.TransformNormal(this.itemUpVector, Matrix.CreateRotationZ(this.animAngle));
                    position += (this.itemMoveVector * this.moveSpeed) * elapsedTimeSeconds;
                    if (position.Y < mapGame.mapTerrain.GetClippedHeightAt(position.X, position.Y, 1f))
                    {
                        this.itemHit = 3;
                    }
                    this.MoveItemPosition(position);
                    this.AdjustColAndDrawBoxes();
                    break;
            }
            return this.UpdateDronePlaneCommon(elapsedTimeSeconds, ref position);
        }

        /// <summary>
        /// Clients follow the interpolated position and keep the bomb attached while the host
        /// reports state 0.
        /// </summary>
        private bool UpdateDronePlaneRemote(float elapsedTimeSeconds)
        {
            this.UpdatePositionSmooth();
            this.MoveItemPosition(this.displayState.position);
            this.AdjustColAndDrawBoxes();
            switch (this.animState)
            {
                case 0:
                    this.bombItem1.MoveBombAfterPlane(ref this.itemMoveVector, ref this.itemUpVector, ref bomb1RelativPosDronePlane, ref this.position);
                    this.bombItem1.moveSpeed = this.moveSpeed;
                    break;
            }
            return this.UpdateDronePlaneCommon(elapsedTimeSeconds, ref this.displayState.position);
        }

        /// <summary>
        /// State 2 ends plane and bomb at the track end. itemHit 1 plays the shot-down effects once
        /// and switches to the dive. itemHit 3 is the crash explosion with radius 5 and damage 300.
        /// </summary>
        private bool UpdateDronePlaneCommon(float elapsedTimeSeconds, ref Vector3 planePos)
        {
            switch (this.animState)
            {
                case 2:
                    this.EndDronePlane();
                    this.bombItem1.EndPlaneBomb();
                    return true;

                case 0:
                    break;

                case 0x0a:
                    this.trailEmitter.Update(elapsedTimeSeconds, ref planePos);
                    break;

                default:
                    break;
            }
            if (this.itemHit == 1)
            {
                SvParticleEffect.RunParticleEffect(PARTICLEEFFECT.EXPLOSION, ref this.position, (this.itemMoveVector * this.moveSpeed) * 0.5f, 0f);
                SvParticleEffect.RunParticleEffect(PARTICLEEFFECT.EXPLOSIONSMOKE, ref this.position, (this.itemMoveVector * this.moveSpeed) * 0.79f , 0.3f);
                SvParticleEffect.RunParticleEffect(PARTICLEEFFECT.LARGEDIRT, ref this.position, (this.itemMoveVector * this.moveSpeed) * 0.5f, 0f);
                SvSoundPlayList.PlaySoundEffektPlayList("explosion_medium3");
                this.itemHit = 2;
                this.animState = 10;
                return false;
            }
            if (this.itemHit == 3)
            {
                SvParticleEffect.RunParticleEffect(PARTICLEEFFECT.LARGEEXPLOSION, ref this.position);
                SvParticleEffect.RunParticleEffect(PARTICLEEFFECT.LARGEEXPLOSIONSMOKE, ref this.position, NorroFenMapBase.windDirection, 0.3f);
                SvParticleEffect.RunParticleEffect(PARTICLEEFFECT.LARGEDIRT, ref this.position);
                SvSoundPlayList.PlaySoundEffektPlayList("explosion_medium3");
                this.CheckExplosion(this.collision, 1.5f, 5f, 300);
                this.EndDronePlane();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only an untouched plane (itemHit 0) reacts, and only to hits above 100 damage; lighter
        /// fire has no effect.
        /// </summary>
        public bool ObjectHitByBulletCallBackDronePlane(object playerObject, int bulletType, byte hitPoint, ref short hitPlayerId, short bulletDamage)
        {
            if ((this.itemHit < 1) && (bulletDamage > 100))
            {
                if ((playerObject != null) && (playerObject is NorroFenPlayer))
                {
                    this.pickedPlayerId = ((NorroFenPlayer) playerObject).playerId;
                    ((NorroFenPlayer) playerObject).DronePlaneDestoyed();
                }
                this.itemHit = 1;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Schedules removal and frees the drone plane slot.
        /// </summary>
        private void EndDronePlane()
        {
            this.timeToLive = 0.01f;
            gemItemDronePlaneCounter-=(short)(1);
        }

        /// <summary>
        /// The host allows 2 jets, the wingman included. A lead jet gets a new track and a drop
        /// radius of 30 to 60 units, stored squared. A wingman copies the lead's track offset by
        /// rootJetPlaneRelativPos; its drop radius stays 0, so it never drops its bombs. Jets fly
        /// at 100 and start invisible.
        /// </summary>
        public static SvGemItem AddGemItemJetPlane(short rootJetPlaneId, short bombItem1Id, short bombItem2Id, bool createSubJet)
        {
            if ((gemItemJetPlaneCounter < 2) || !SvNetworkSession.IsHost())
            {
                gemItemJetPlaneCounter+= 1;
                Vector3 startPos = Vector3.Zero;
                SvGemItem item = AddGemItem(MODELITEM.JETPLANE, ref startPos, 1.5707964f, 0f, 0f, 1f, 0f);
                item.timeToLive = 200f;
                item.rotateAfterMoveVector = true;
                if (SvNetworkSession.IsHost())
                {
                    if (rootJetPlaneId == 0)
                    {
                        item.hostItem = null;
                        lock (gemItemList)
                        {
                            item.gemItemTrack = new SvTrackPoints();
                            item.gemItemTrack.CreateJetPlaneTrack(400f, 400f, ref gemItemAddMapHeightCenter, 20f, 100f, MathHelper.ToRadians(5f), 10);
                            item.gemItemTrack.GetFirstTrackPointAndMoveVector(ref startPos, ref item.itemMoveVector, ref item.itemUpVector);
                        }
                        item.bombDropLengthSquared = (30f + (((float) NorroFenLib.random.NextDouble()) * 30f));
                        item.bombDropLengthSquared *= item.bombDropLengthSquared;
                    }
                    else
                    {
                        item.hostItem = GetGemItemFromListByGemItemId(rootJetPlaneId);
                        lock (gemItemList)
                        {
                            item.gemItemTrack = new SvTrackPoints();
                            item.gemItemTrack.CopyTrackWidthRelativePos(item.hostItem.gemItemTrack, rootJetPlaneRelativPos);
                            item.gemItemTrack.GetFirstTrackPointAndMoveVector(ref startPos, ref item.itemMoveVector, ref item.itemUpVector);
                        }
                    }
                    item.MoveItemPosition(startPos);
                    item.moveSpeed = 100f;
                    item.ObjectVisible = false;
                }
                item.particelEffect = SvParticleEffect.RunParticleEffect(PARTICLEEFFECT.PROJECTILE, ref startPos);
                item.trailEmitter = new ParticleEmitter(item.particelEffect.particleSystem, 10f, startPos);
                item.particelEffectSequenceId = item.particelEffect.sequenceIdentity;
                item.animState = 0;
                item.updateNetwork = true;
                if (SvNetworkSession.IsHost() || (bombItem1Id != 0))
                {
                    if (bombItem1Id != 0)
                    {
                        item.bombItem1 = GetGemItemFromListByGemItemId(bombItem1Id);
                    }
                    if (item.bombItem1 == null)
                    {
                        item.bombItem1 = AddGemItemPlaneBomb(ref startPos, ref item.itemMoveVector, 1f);
                        item.bombItem1.rotation = Vector3.Zero;
                        item.bombItem1.hostItem = item;
                        item.bombItem1.ReScaleColBoxesAmount(2f);
                    }
                    if (bombItem1Id != 0)
                    {
                        item.bombItem1.gemItemId = bombItem1Id;
                    }
                }
                if (SvNetworkSession.IsHost() || (bombItem2Id != 0))
                {
                    if (bombItem2Id != 0)
                    {
                        item.bombItem2 = GetGemItemFromListByGemItemId(bombItem2Id);
                    }
                    if (item.bombItem2 == null)
                    {
                        item.bombItem2 = AddGemItemPlaneBomb(ref startPos, ref item.itemMoveVector, 1f);
                        item.bombItem2.rotation = Vector3.Zero;
                        item.bombItem2.hostItem = item;
                        item.bombItem2.ReScaleColBoxesAmount(2f);
                    }
                    if (bombItem2Id != 0)
                    {
                        item.bombItem2.gemItemId = bombItem2Id;
                    }
                }
                // A lead jet created on the host with createSubJet spawns its wingman straight
                // away, passing its own id as the parent.
                if ((SvNetworkSession.IsHost() && createSubJet) && (rootJetPlaneId == 0))
                {
                    SvGemItem.AddGemItemJetPlane(item.gemItemId, 0, 0, false);
                }
                return item;
            }
            return null;
        }

        /// <summary>
        /// Host sequence: 0 plays a siren (lead only); 10 s later the lead starts the jet sound; 1
        /// s later the wingman starts its own; 4.5 s later the jet becomes visible. So about 15.5 s
        /// pass between spawn and flyover. State 4 flies the track carrying bombs, 5 flies on after
        /// the drop, 6 waits 5 s after the track ends, 7 is the shot-down dive.
        /// </summary>
        private bool UpdateJetPlaneHost(float elapsedTimeSeconds, NorroFenMap mapGame)
        {
            Vector3 position = this.position;
            switch (this.animState)
            {
                case 0:
                    if (this.hostItem == null)
                    {
                        SvSoundPlayList.PlaySoundEffektPlayList("siren");
                    }
                    this.animTimer = 10f;
                    this.animState = 1;
                    this.updateNetwork = true;
                    break;

                case 1:
                    this.animTimer -= elapsedTimeSeconds;
                    if (this.animTimer < 0f)
                    {
                        if (this.hostItem == null)
                        {
                            this.soundEffekt = SvSoundPlayList.PlaySoundEffektPlayList("jetsound");
                        }
                        this.animTimer = 1f;
                        this.animState = 2;
                        this.updateNetwork = true;
                    }
                    break;

                case 2:
                    this.animTimer -= elapsedTimeSeconds;
                    if (this.animTimer < 0f)
                    {
                        if (this.hostItem != null)
                        {
                            SvSoundPlayList.PlaySoundEffektPlayList("jetsound");
                        }
                        this.animTimer = 4.5f;
                        this.animState = 3;
                        this.updateNetwork = true;
                    }
                    break;

                case 3:
                    this.animTimer -= elapsedTimeSeconds;
                    if (this.animTimer < 0f)
                    {
                        this.animTimer = 4f;
                        this.animState = 4;
                        base.ObjectVisible = true;
                        this.updateNetwork = true;
                    }
                    break;

                case 4:
                    if (this.gemItemTrack == null)
                    {
                        return false;
                    }
                    if (this.gemItemTrack.GetNextTrackPoint(ref position, this.moveSpeed * elapsedTimeSeconds, ref this.itemMoveVector, ref this.itemUpVector))
                    {
                        base.ObjectVisible = false;
                        this.animTimer = 5f;
                        this.animState = 6;
                    }
                    this.MoveItemPosition(position);
                    this.AdjustColAndDrawBoxes();
                    this.updateNetwork = true;
                    this.bombItem1.MoveBombAfterPlane(ref this.itemMoveVector, ref this.itemUpVector, ref bomb1RelativPosJetPlane, ref position);
                    this.bombItem1.moveSpeed = this.moveSpeed;
                    this.bombItem2.MoveBombAfterPlane(ref this.itemMoveVector, ref this.itemUpVector, ref bomb2RelativPosJetPlane, ref position);
                    this.bombItem2.moveSpeed = this.moveSpeed;
                    // The drop test uses horizontal distance only. Example: a drop radius of 40
                    // (1600 squared) triggers at offset (30, _, 25), since 900 + 625 = 1525.
                    Vector3 fromDropCenter = position - gemItemAddMapHeightCenter;
                    fromDropCenter.Y = 0f;
                    if ((this.bombDropLengthSquared > 0f) && (fromDropCenter.LengthSquared() < this.bombDropLengthSquared))
                    {
                        // The two bombs leave at different speeds, 95% and 78%, the second with a
                        // small upward push, so they separate in the air.
                        this.bombItem1.DropBombFromPlane(this.moveSpeed * 0.95f, 0f);
                        this.bombItem2.DropBombFromPlane(this.moveSpeed * 0.78f, 0.1f);
                        this.animState = 5;
                    }
                    break;

                case 5:
                    if (this.gemItemTrack == null)
                    {
                        return false;
                    }
                    if (this.gemItemTrack.GetNextTrackPoint(ref position, this.moveSpeed * elapsedTimeSeconds, ref this.itemMoveVector, ref this.itemUpVector))
                    {
                        base.ObjectVisible = false;
                        this.animTimer = 5f;
                        this.animState = 6;
                    }
                    this.MoveItemPosition(position);
                    this.AdjustColAndDrawBoxes();
                    this.updateNetwork = true;
                    break;

                case 6:
                    this.animTimer -= elapsedTimeSeconds;
                    if (this.animTimer < 0f)
                    {
                        this.EndJetPlane();
                        this.bombItem1.EndPlaneBomb();
                        this.bombItem2.EndPlaneBomb();
                        this.updateNetwork = true;
                        return true;
                    }
                    break;

                // The dive brakes by 15/s down to 10, pitches down and rolls 6 degrees per frame.
                // It crashes when the height goes below 0.
                case 7:
                    this.moveSpeed -= 15f * elapsedTimeSeconds;
                    if (this.moveSpeed < 10f)
                    {
                        this.moveSpeed = 10f;
                    }
                    this.itemMoveVector.Y -= 0.1f * elapsedTimeSeconds;
                    this.animAngle = 0.10471976f;
                    this.itemUpVector = Vector3.TransformNormal(this.itemUpVector, Matrix.CreateRotationZ(this.animAngle));
                    position += (this.itemMoveVector * this.moveSpeed) * elapsedTimeSeconds;
                    if (position.Y < 0f)
                    {
                        this.itemHit = 3;
                    }
                    this.MoveItemPosition(position);
                    this.AdjustColAndDrawBoxes();
                    this.updateNetwork = true;
                    break;
            }
            return this.UpdateJetPlaneCommon(elapsedTimeSeconds, ref position);
        }

        /// <summary>
        /// Clients follow the interpolated pose and repeat the host's sound cues once per state
        /// change, detected through animPrevState, which RemoteItemUpdate sets on every packet.
        /// </summary>
        private bool UpdateJetPlaneRemote(float elapsedTimeSeconds)
        {
            this.UpdatePositionSmooth();
            this.MoveItemPosition(this.displayState.position);
            this.AdjustColAndDrawBoxes();
            switch (this.animState)
            {
                case 1:
                    if (this.animPrevState == 0)
                    {
                        if (this.hostItem == null)
                        {
                            SvSoundPlayList.PlaySoundEffektPlayList("siren");
                        }
                        this.animPrevState = this.animState;
                    }
                    break;

                case 2:
                    if (this.animPrevState == 1)
                    {
                        if (this.hostItem == null)
                        {
                            this.soundEffekt = SvSoundPlayList.PlaySoundEffektPlayList("jetsound");
                        }
                        this.animPrevState = this.animState;
                    }
                    break;

                case 3:
                    if (this.animPrevState == 2)
                    {
                        if (this.hostItem != null)
                        {
                            this.soundEffekt = SvSoundPlayList.PlaySoundEffektPlayList("jetsound");
                        }
                        this.animPrevState = this.animState;
                    }
                    break;

                case 4:
                    this.bombItem1.MoveBombAfterPlane(ref this.itemMoveVector, ref this.itemUpVector, ref bomb1RelativPosJetPlane, ref this.displayState.position);
                    this.bombItem1.moveSpeed = this.moveSpeed;
                    this.bombItem2.MoveBombAfterPlane(ref this.itemMoveVector, ref this.itemUpVector, ref bomb2RelativPosJetPlane, ref this.displayState.position);
                    this.bombItem2.moveSpeed = this.moveSpeed;
                    break;

                case 0:
                    break;


                case 5:
                    break;

                case 6:
                    break;

                case 7:
                    break;
            }
            return this.UpdateJetPlaneCommon(elapsedTimeSeconds, ref this.displayState.position);
        }

        /// <summary>
        /// The trail runs while flying (states 4, 5) and in the dive (7). itemHit 1 plays a large
        /// explosion and starts the dive; itemHit 3 is the crash with radius 10 and damage 1000.
        /// </summary>
        private bool UpdateJetPlaneCommon(float elapsedTimeSeconds, ref Vector3 planePos)
        {
            switch (this.animState)
            {
                case 4: 
                    base.ObjectVisible = true;
                    this.trailEmitter.Update(elapsedTimeSeconds, ref planePos);
                    break;

                case 5:
                    this.trailEmitter.Update(elapsedTimeSeconds, ref planePos);
                    break;

                case 0x07:
                    this.trailEmitter.Update(elapsedTimeSeconds, ref planePos);
                    break;

                case 0:
                    break;


                case 1:
                    break;

                case 3:
                    break;

                default:
                    break;
            }
            if (this.itemHit == 1)
            {
                SvParticleEffect.RunParticleEffect(PARTICLEEFFECT.LARGEEXPLOSION, ref this.position, (this.itemMoveVector * this.moveSpeed) * 0.5f, 0f);
                SvParticleEffect.RunParticleEffect(PARTICLEEFFECT.LARGEEXPLOSIONSMOKE, ref this.position, (this.itemMoveVector * this.moveSpeed) * 0.79f, 0.3f);
                SvParticleEffect.RunParticleEffect(PARTICLEEFFECT.LARGEDIRT, ref this.position, (this.itemMoveVector * this.moveSpeed) * 0.5f, 0f);
                SvSoundPlayList.PlaySoundEffektPlayList("explosion_large1");
                this.itemHit = 2;
                this.animState = 7;
                return false;
            }
            if (this.itemHit == 3)
            {
                SvParticleEffect.RunParticleEffect(PARTICLEEFFECT.LARGEEXPLOSION, ref this.position);
                SvParticleEffect.RunParticleEffect(PARTICLEEFFECT.LARGEEXPLOSIONSMOKE, ref this.position, NorroFenMapBase.windDirection, 0.3f);
                SvParticleEffect.RunParticleEffect(PARTICLEEFFECT.LARGEDIRT, ref this.position);
                SvSoundPlayList.PlaySoundEffektPlayList("explosion_large1");
                this.CheckExplosion(this.collision, 1.5f, 10f, 1000);
                this.EndJetPlane();
                return true;
            }
            return false;
        }

        /// <summary>
        /// As with the drone plane, only an untouched jet reacts, and only to hits above 100
        /// damage.
        /// </summary>
        public bool ObjectHitByBulletCallBackJetPlane(object playerObject, int bulletType, byte hitPoint, ref short hitPlayerId, short bulletDamage)
        {
            if ((this.itemHit < 1) && (bulletDamage > 100))
            {
                if ((playerObject != null) && (playerObject is NorroFenPlayer))
                {
                    this.pickedPlayerId = ((NorroFenPlayer) playerObject).playerId;
                    ((NorroFenPlayer) playerObject).JetPlaneDestoyed();
                }
                this.itemHit = 1;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Schedules removal and frees a jet slot.
        /// </summary>
        private void EndJetPlane()
        {
            this.timeToLive = 0.01f;
            gemItemJetPlaneCounter-=(short)( 1);
        }

        /// <summary>
        /// The host allows 5 bombs. A new bomb waits attached (state 0) with the plane's heading;
        /// hardness 1 is passed to the collision set-up.
        /// </summary>
        public static SvGemItem AddGemItemPlaneBomb(ref Vector3 position, ref Vector3 moveVector, float scale)
        {
            if ((gemItemPlaneBombCounter < 5) || !SvNetworkSession.IsHost())
            {
                gemItemPlaneBombCounter = (short)( gemItemPlaneBombCounter + 1);
                SvGemItem item = AddGemItem(MODELITEM.PLANEBOMB, ref position, 0f, 0f, 0f, scale, 1f);
                item.timeToLive = 200f;
                item.animState = 0;
                item.rotateAfterMoveVector = true;
                item.moveSpeed = 10f;
                item.itemMoveVector = moveVector;
                item.updateNetwork = true;
                return item;
            }
            return null;
        }

        /// <summary>
        /// Builds the bomb's world matrix: scale, a turn to face the other way, the offset in the
        /// plane's local frame, then the plane's own world transform with an up vector derived from
        /// itemUpVector. Example: for the jet, bomb 1 hangs 2.5 to the side, 0.4 below and 7 along
        /// the plane's axis. position itself is set to the plane's position.
        /// </summary>
        private void MoveBombAfterPlane(ref Vector3 itemMoveVector, ref Vector3 itemUpVector, ref Vector3 relativePos, ref Vector3 planePos)
        {
            this.itemMoveVector = itemMoveVector;
            this.position = planePos;
            this.worldMatrix = Matrix.CreateScale(this.scaleVector) * Matrix.CreateWorld(Vector3.Zero, Vector3.Forward * -1f, Vector3.Up);
            this.worldMatrix *= Matrix.CreateTranslation(relativePos);
            this.worldMatrix *= Matrix.CreateWorld(planePos, itemMoveVector, Vector3.TransformNormal(itemUpVector, Matrix.CreateWorld(Vector3.Zero, itemMoveVector, Vector3.Up)));
            this.AdjustColAndDrawBoxes();
        }

        /// <summary>
        /// Shrinks the collision sphere and rebuilds its box, remembering the old radius. Example:
        /// radius 4 at 0.5 becomes 2, and 4 is stored. A second call stores the already shrunk
        /// radius as the original.
        /// </summary>
        private void ReScaleColBoxesAmount(float amount)
        {
            this.colRadiusOrigin = this.collision.boundingSphere.Radius;
            this.collision.boundingSphere.Radius *= amount;
            BoundingBox.CreateFromSphere(ref this.collision.boundingSphere, out this.collision.boundingBox);
        }

        /// <summary>
        /// Sets an absolute radius and stores the previous one, but only when it actually changes.
        /// </summary>
        private void ReScaleColBoxesRadius(float radius)
        {
            if (this.collision.boundingSphere.Radius != radius)
            {
                this.colRadiusOrigin = this.collision.boundingSphere.Radius;
                this.collision.boundingSphere.Radius = radius;
                BoundingBox.CreateFromSphere(ref this.collision.boundingSphere, out this.collision.boundingBox);
            }
        }

        /// <summary>
        /// With collisionAdjustVector, spheres sit at the normalized travel direction times X, plus
        /// Y upward. Example: the alien offset (-2, 1, 0) while flying along +X puts the sphere 2
        /// units behind and 1 above. Otherwise the current sphere centres are transformed through
        /// worldMatrix.
        /// </summary>
        private void AdjustColAndDrawBoxes()
        {
            if (this.collisionAdjustVector)
            {
                Vector3 collisionOffset = this.itemMoveVector;
                collisionOffset.Normalize();
                collisionOffset *= this.itemCollisionAdjustVector.X;
                collisionOffset.Y = collisionOffset.Y + this.itemCollisionAdjustVector.Y;
                this.collision.SetRelativePosition(ref this.position, ref collisionOffset);
                this.drawBoundingSphere.Center = this.position + collisionOffset;
                BoundingBox.CreateFromSphere(ref this.drawBoundingSphere, out this.drawBoundingBox);
            }
            else
            {
                Vector3.Transform(ref this.collision.boundingSphere.Center, ref this.worldMatrix, out this.collision.boundingSphere.Center);
                BoundingBox.CreateFromSphere(ref this.collision.boundingSphere, out this.collision.boundingBox);
                Vector3.Transform(ref this.drawBoundingSphere.Center, ref this.worldMatrix, out this.drawBoundingSphere.Center);
                BoundingBox.CreateFromSphere(ref this.drawBoundingSphere, out this.drawBoundingBox);
            }
        }

        /// <summary>
        /// Turns the bomb into a projectile: state 1, and itemMoveVector becomes the velocity.
        /// Example: heading (1, 0, 0) at speed 78 with a push of 0.1 gives (78, 0.1, 0). It also
        /// restores the collision radius and starts the drop sound, tracked in 3D.
        /// </summary>
        private void DropBombFromPlane(float moveSpeed, float moveSpeedY)
        {
            this.animState = 1;
            this.moveSpeed = moveSpeed;
            this.itemMoveVector *= moveSpeed;
            this.itemMoveVector.Y += moveSpeedY;
            this.itemPrevMoveVector = this.itemMoveVector;
            Vector3.Transform(ref this.position, ref this.worldMatrix, out this.position);
            if (this.colRadiusOrigin > 0f)
            {
                this.collision.boundingSphere.Radius = this.colRadiusOrigin;
                BoundingBox.CreateFromSphere(ref this.collision.boundingSphere, out this.collision.boundingBox);
            }
            this.soundEffekt = SvSoundPlayList.PlaySoundEffektPlayList("dropbomb", 2f, position);
            if (this.soundEffekt != null)
            {
                this.soundEffectTimer = 0.25f;
            }
        }

        /// <summary>
        /// A falling bomb gets gravity of 9.82 per second squared and per-frame drag of 3% sideways
        /// and 1% vertically, then casts a ray along this frame's step. On contact it stops 0.005
        /// short of the hit point and explodes; below height 0 it explodes where it is.
        /// </summary>
        private bool UpdatePlaneBombHost(float elapsedTimeSeconds, NorroFenMap mapGame)
        {
            this.updateNetwork = true;
            switch (this.animState)
            {
                case 0:
                    break;

                case 1:
                    this.itemMoveVector.Y -= 9.82f * elapsedTimeSeconds ;
                    this.itemMoveVector.X =(float) ((this.itemMoveVector.X * this.airFriction));
                    this.itemMoveVector.Z =(float)  ((this.itemMoveVector.Z * this.airFriction));
                    this.itemMoveVector.Y= (float)((this.itemMoveVector.Y * 0.99f));
                    {
                        Vector3 moveVector = this.itemMoveVector * elapsedTimeSeconds;
                        if (this.CheckCollision(mapGame, ref this.position, ref moveVector))
                        {
                            moveVector.Normalize();
                            moveVector = moveVector * (collResult.distance - 0.005f);
                            this.position = this.position + moveVector;
                            this.itemHit = 2; 
                        }
                        else if (this.position.Y < 0f)
                        {
                            this.itemHit = 2;
                        }
                        else
                        {
                            this.position = this.position + moveVector;
                        }
                    }
                    break;

                default:
                    break;
            }
            // A bomb shot while still attached is released so it explodes here. Its plane is
            // marked as shot down, and any sibling bomb that is still intact is set to explode on
            // its own update.
            if ((this.itemHit == 2) && (this.animState == 0))
            {
                this.DropBombFromPlane(this.moveSpeed, 0f);
                if ((this.hostItem != null) && (this.hostItem.itemHit == 0))
                {
                    this.hostItem.itemHit = 1;
                }
                if ((this.hostItem != null) && (this.hostItem.bombItem1 != null) && (this.hostItem.bombItem1.itemHit == 0))
                {
                    this.hostItem.bombItem1.itemHit = 2;
                }
                if ((this.hostItem != null) && (this.hostItem.bombItem2 != null) && (this.hostItem.bombItem2.itemHit == 0))
                {
                    this.hostItem.bombItem2.itemHit = 2;
                }
            }
            return this.UpdatePlaneBombCommon(elapsedTimeSeconds);
        }

        /// <summary>
        /// On clients the first frame in state 1 plays the drop sound and restores the collision
        /// radius once; zeroing the saved radius keeps later frames from doing it again.
        /// </summary>
        private bool UpdatePlaneBombRemote(float elapsedTimeSeconds)
        {
            switch (this.animState)
            {
                case 0:
                    this.itemPrevMoveVector = this.itemMoveVector;
                    break;

                case 1:
                    if (this.animPrevState == 0)
                    {
                        this.soundEffekt = SvSoundPlayList.PlaySoundEffektPlayList("dropbomb", 2f, position);
                        if (this.soundEffekt != null)
                        {
                            this.soundEffectTimer = 0.25f;
                        }
                        this.animPrevState = this.animState;
                    }
                    this.UpdatePositionSmooth();
                    if (this.colRadiusOrigin > 0f)
                    {
                        this.collision.boundingSphere.Radius = this.colRadiusOrigin;
                        BoundingBox.CreateFromSphere(ref this.collision.boundingSphere, out this.collision.boundingBox);
                        this.colRadiusOrigin = 0f;
                    }
                    this.position = this.displayState.position;
                    break;
            }
            return this.UpdatePlaneBombCommon(elapsedTimeSeconds);
        }

        /// <summary>
        /// While falling, the model turns halfway toward the current velocity each frame, so sharp
        /// changes show as a short swing. A destroyed bomb explodes with radius 8 and damage 1000
        /// and ends.
        /// </summary>
        private bool UpdatePlaneBombCommon(float elapsedTimeSeconds)
        {
            switch (this.animState)
            {
                case 0:
                    break;

                case 1:
                    this.itemPrevMoveVector = Vector3.Lerp(this.itemPrevMoveVector, this.itemMoveVector, 0.5f);
                    this.worldMatrix = Matrix.CreateScale(this.scaleVector) * Matrix.CreateWorld(Vector3.Zero, Vector3.Forward * -1f, Vector3.Up);
                    this.worldMatrix *= Matrix.CreateWorld(this.position, this.itemPrevMoveVector, Vector3.Up);
                    this.AdjustColAndDrawBoxes();
                    break;
            }
            if (this.soundEffekt != null)
            {
                this.soundEffectTimer -= elapsedTimeSeconds;
                if (this.soundEffectTimer < 0f)
                {
                    this.soundEffectTimer = 0.25f;
                    this.soundEffekt.SetSound3DPos(ref this.position);
                }
            }
            if (this.itemHit == 2)
            {
                this.timeToLive = 0.001f;
                SvParticleEffect.RunParticleEffect(PARTICLEEFFECT.LARGEEXPLOSION, ref this.position);
                SvParticleEffect.RunParticleEffect(PARTICLEEFFECT.LARGEEXPLOSIONSMOKE, ref this.position, NorroFenMapBase.windDirection, 0.3f);
                SvParticleEffect.RunParticleEffect(PARTICLEEFFECT.LARGEDIRT, ref this.position);
                SvSoundPlayList.PlaySoundEffektPlayList("explosion_medium1");
                this.CheckExplosion(this.collision, 1.5f, 8f, 1000);
                this.EndPlaneBomb();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Casts a ray as long as moveVector from movePosition against the map. After a hit,
        /// callers use collResult.distance to place the item just before the contact.
        /// </summary>
        public bool CheckCollision(NorroFenMap mapGame, ref Vector3 movePosition, ref Vector3 moveVector)
        {
            collResult.InitForCollisionCheck(moveVector.Length());
            collResult.hardness = 0f;
            Vector3 moveRay = moveVector;
            moveRay.Normalize();
            moveRay = moveRay * collResult.distance;
            return NorroFenCollisionObject.CheckRayWithCollision(ref movePosition, ref moveRay, mapGame, collResult);
        }

        /// <summary>
        /// A hit above 9 damage destroys the bomb. If it is still attached to a plane, the shooter
        /// gets credit for the plane; a loose bomb earns a bomb kill.
        /// </summary>
        public bool ObjectHitByBulletCallBackPlaneBomb(object playerObject, int bulletType, byte hitPoint, ref short hitPlayerId, short bulletDamage)
        {
            if ((this.itemHit < 3) && (bulletDamage > 9))
            {
                if ((playerObject != null) && (playerObject is NorroFenPlayer))
                {
                    if ((this.animState == 0) && (this.hostItem != null))
                    {
                        this.hostItem.pickedPlayerId = ((NorroFenPlayer) playerObject).playerId;
                        switch (this.hostItem.gemItemType)
                        {
                            case MODELITEM.DRONEPLANE:
                                ((NorroFenPlayer) playerObject).DronePlaneDestoyed();
                                break;

                            case MODELITEM.JETPLANE:
                                ((NorroFenPlayer) playerObject).JetPlaneDestoyed();
                                break;
                        }
                    }
                    else
                    {
                        this.pickedPlayerId = ((NorroFenPlayer) playerObject).playerId;
                        ((NorroFenPlayer) playerObject).PlaneBombDestoyed();
                    }
                }
                this.itemHit = 2;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Frees a bomb slot, schedules removal and stops the drop sound if it is still playing.
        /// </summary>
        private void EndPlaneBomb()
        {
            this.timeToLive = 0.01f;
            gemItemPlaneBombCounter-=(short)(1);
            if (this.soundEffekt != null)
            {
                this.soundEffekt.StopSound();
                this.soundEffekt = null;
            }
        }

        /// <summary>
        /// On the host each model is lifted and tipped so it rests correctly: the bomb and the gold
        /// are raised 0.3 and turned 90 degrees about X in opposite directions, and the jar is
        /// raised 0.1. position is passed by ref, so the caller's vector gets the lift too. Clients
        /// receive positions already adjusted.
        /// </summary>
        public static SvGemItem AddGemItemPickItem(MODELITEM pickItemModel, ref Vector3 position, float rotationY, float scale)
        {
            float rotationX = 0f;
            float rotationZ = 0f;
            if (SvNetworkSession.IsHost())
            {
                switch (pickItemModel)
                {
                    case MODELITEM.PLANEBOMB:
                        position.Y += 0.3f;
                        rotationX = -1.5707964f;
                        break;

                    case MODELITEM.ASTECGOLD_PYRAMID:
                        position.Y += 0.3f;
                        rotationX = 1.5707964f;
                        break;

                    case MODELITEM.ENERYJAR:
                        position.Y += 0.1f;
                        break;
                }
            }
            SvGemItem item = AddGemItem(pickItemModel, ref position, rotationY, rotationX, rotationZ, scale, 0f);
            item.gemItemType = MODELITEM.PICKITEM;
            item.pickItemModelType = pickItemModel;
            // Each pickup pulses its glow over 1.5 to 2 s per half-cycle from a random phase.
            // moveSpeed is seconds per spin: 600 for the bomb, 3 to 4 for the gold, 2 to 3 for the
            // jar.
            switch (pickItemModel)
            {
                case MODELITEM.PLANEBOMB:
                    item.useEmessiveColor = true;
                    item.startGlowColor = new Color(0, 0, 0);
                    item.endGlowColor = new Color(150, 150, 150);
                    item.animState = 1;
                    item.animAngle = ((float) NorroFenLib.random.NextDouble()) * 3.1415926535897931f;
                    item.animTimer = 1.5f + (((float) NorroFenLib.random.NextDouble()) * 0.5f);
                    item.moveSpeed = 600f;
                    break;

                case MODELITEM.ASTECGOLD_PYRAMID:
                    item.useEmessiveColor = true;
                    item.startGlowColor = new Color(0, 0, 0);
                    item.endGlowColor = new Color(150, 40, 40);
                    item.animState = 1;
                    item.animAngle = ((float) NorroFenLib.random.NextDouble()) * 3.1415926535897931f;
                    item.animTimer = 1.5f + (((float) NorroFenLib.random.NextDouble()) * 0.5f);
                    item.moveSpeed = 3f + ((float) NorroFenLib.random.NextDouble());
                    break;

                case MODELITEM.ENERYJAR:
                    item.useEmessiveColor = true;
                    item.startGlowColor = new Color(0, 0, 0);
                    item.endGlowColor = new Color(180, 100, 0xff);
                    item.animState = 1;
                    item.animAngle = ((float) NorroFenLib.random.NextDouble()) * 3.1415926535897931f;
                    item.animTimer = 1.5f + (((float) NorroFenLib.random.NextDouble()) * 0.5f);
                    item.moveSpeed = 2f + ((float) NorroFenLib.random.NextDouble());
                    break;
            }
            item.UpdatePosition();
            // A lifetime of 600000 s (about 167 hours) means pickups stay until someone picks
            // them.
            item.timeToLive = 600000f;
            return item;
        }

        private bool UpdatePickItemHost(float elapsedTimeSeconds)
        {
            return this.UpdatePickItemCommon(elapsedTimeSeconds);
        }

        /// <summary>
        /// Clients place the pickup directly at the host's position, with no interpolation.
        /// </summary>
        private bool UpdatePickItemRemote(float elapsedTimeSeconds)
        {
            this.position = this.displayState.position;
            return this.UpdatePickItemCommon(elapsedTimeSeconds);
        }

        /// <summary>
        /// The glow ramps animAngle from 0 to 1 and back over animTimer seconds per ramp. Example:
        /// animTimer 1.6 at 1/60 s per frame gives steps of about 0.0104, so about 96 frames per
        /// ramp.
        /// </summary>
        private bool UpdatePickItemCommon(float elapsedTimeSeconds)
        {
            if (this.itemHit == 2)
            {
                this.timeToLive = 0.001f;
                return true;
            }
            switch (this.animState)
            {
                case 1:
                    this.animAngle += elapsedTimeSeconds / this.animTimer;
                    if (this.animAngle > 1f)
                    {
                        this.animAngle = 1f;
                        this.animState = 2;
                    }
                    this.emessiveColor = Color.Lerp(this.startGlowColor, this.endGlowColor, this.animAngle).ToVector3();
                    break;

                case 2:
                    this.animAngle -= elapsedTimeSeconds / this.animTimer;
                    if (this.animAngle < 0f)
                    {
                        this.animAngle = 0f;
                        this.animState = 1;
                    }
                    this.emessiveColor = Color.Lerp(this.startGlowColor, this.endGlowColor, this.animAngle).ToVector3();
                    break;
            }
            switch (this.pickItemModelType)
            {
                case MODELITEM.PLANEBOMB:
                    if (this.moveSpeed != 0f)
                    {
                        // Turns 2·pi·dt/moveSpeed radians per frame, which is one full turn every
                        // moveSpeed seconds.
                        this.rotation.Y += ((6.28318548F  * elapsedTimeSeconds) / this.moveSpeed);
                        MathHelper.WrapAngle(this.rotation.Y);
                    }
                    break;

                case MODELITEM.ASTECGOLD_PYRAMID:
                    if (this.moveSpeed != 0f)
                    {
                        this.rotation.Y += ((6.28318548f * elapsedTimeSeconds) / this.moveSpeed);
                        MathHelper.WrapAngle(this.rotation.Y);
                    }
                    break;

                case MODELITEM.ENERYJAR:
                    if (this.moveSpeed != 0f)
                    {
                        this.rotation.Y += ((6.28318548f * elapsedTimeSeconds) / this.moveSpeed);
                        this.scale = MathHelper.WrapAngle(this.rotation.Y);
                    }
                    break;
            }
            base.UpdatePosition();
            return false;
        }

        /// <summary>
        /// Pickups ignore bullets and explosions.
        /// </summary>
        public bool ObjectHitByBulletCallBackPickItem(object playerObject, int bulletType, byte hitPoint, ref short hitPlayerId, short bulletDamage)
        {
            return false;
        }

        /// <summary>
        /// Schedules removal and lowers the pickup counter.
        /// </summary>
        private void EndPickItem()
        {
            this.timeToLive = 0.01f;
            gemItemPickItemCounter-=(short)(1);
        }

        /// <summary>
        /// The host allows 2 big ships. The ship hovers 50 above the terrain height at the origin,
        /// shifted by gemItemAddMapHeightCenter. Its orbit of radius 250 at 0.0188 rad/s takes
        /// about 334 s per lap, and it spins at 0.06 rad/s. Fog tint depends on day or night.
        /// </summary>
        public static SvGemItem AddGemItemSpaceShipBig(NorroFenMap mapGame)
        {
            if ((gemItemSpaceShipBigCounter < 2) || !SvNetworkSession.IsHost())
            {
                gemItemSpaceShipBigCounter+= 1;
                Vector3 position = new Vector3(0f, 50f, 0f);
                if (mapGame != null)
                {
                    position.Y = mapGame.mapTerrain.GetClippedHeightAt(position.X, position.Y, 0f);
                    position.Y += 50f;
                }
                position += gemItemAddMapHeightCenter;
                SvGemItem item = AddGemItem(MODELITEM.SPACESHIP_BIG, ref position, 0f, 0f, 0f, 1f, 0f);
                item.timeToLive = 600f;
                item.itemHP = 0x2710;
                item.itemHit = 0;
                item.animAngle = ((float) NorroFenLib.random.NextDouble()) * 6.28318548f;
                item.trackRadius = 250f;
                item.moveSpeed = 0.0188f;
                item.animExtraTimer = 0.06f;
                item.animExtraSpeed = 3f;
                item.animState = 0;
                item.animTimer = 30f;
                if (mapGame != null)
                {
                    item.useFogEffect = true;
                    item.fogColor = !mapGame.nightSky ? new Color(200, 200, 0xff).ToVector3() : (NorroFenMapBase.ambientColor * 0.2f);
                    item.fogStart = 100f;
                    item.fogEnd = 600f;
                }
                // A zero-time update places the ship on its orbit at once; this also runs on
                // clients. The ship then becomes the reference for alien ships.
                item.UpdateSpaceShipBigHost(0f, mapGame);
                item.UpdatePosition();
                gemItemSpaceShipBig = item;
                return item;
            }
            return null;
        }

        /// <summary>
        /// While animState is below 3, X and Z follow a circle about the world origin and the ship
        /// spins. States 0 and 1 alternate two engine sounds (first after 30 s, then 23 s, then 20
        /// to 24 s). When the mission is complete the descent starts.
        /// </summary>
        private bool UpdateSpaceShipBigHost(float elapsedTimeSeconds, NorroFenMap mapGame)
        {
            Vector3 position = this.position;
            this.updateNetwork = true;
            if (this.animState < 3)
            {
                this.animAngle += this.moveSpeed * elapsedTimeSeconds;
                position.X = ((float) Math.Cos((double) this.animAngle)) * this.trackRadius;
                position.Z = ((float) Math.Sin((double) this.animAngle)) * this.trackRadius;
                MathHelper.WrapAngle(this.animAngle);
                this.rotation.Y = this.rotation.Y + ((float)(this.animExtraTimer * elapsedTimeSeconds));
                MathHelper.WrapAngle(this.rotation.Y);
            }
            switch (this.animState)
            {
                case 0:
                    this.animTimer -= elapsedTimeSeconds;
                    if (this.animTimer < 0f)
                    {
                        SvSoundPlayList.PlaySoundEffektPlayList("spaceshipbig");
                        this.animState = 1;
                        this.animTimer = 23f;
                    }
                    if ((NorroFenPlayer.missionLevel != null) && NorroFenPlayer.missionLevel.MissionLevelSuccessNoExtra())
                    {
                        this.StartSpaceShipBigDown();
                    }
                    break;

                case 1:
                    this.animTimer -= elapsedTimeSeconds;
                    if (this.animTimer < 0f)
                    {
                        SvSoundPlayList.PlaySoundEffektPlayList("spaceshipbig2");
                        this.animState = 0;
                        this.animTimer = 20f + NorroFenLib.random.Next(5);
                    }
                    if ((NorroFenPlayer.missionLevel != null) && NorroFenPlayer.missionLevel.MissionLevelSuccessNoExtra())
                    {
                        this.StartSpaceShipBigDown();
                    }
                    break;

                // Descent: the ship sinks at animExtraSpeed while pitching. Below height 0 the
                // sink speed and spin shrink by 2% per frame and the orbit speed by about 90% per
                // frame. Starting from 2, the speed falls under 0.1 after about 149 frames; then
                // the mission is told and state 3 stops all motion.
                case 2:
                    if (position.Y > 0f)
                    {
                        position.Y = (float)(position.Y - (this.animExtraSpeed * elapsedTimeSeconds));
                        this.rotation.X += this.animExtraTimer * 0.3f * elapsedTimeSeconds;
                    }
                    else if (this.animExtraSpeed > 0.1f)
                    {
                        position.Y = (float)(position.Y -( this.animExtraSpeed * elapsedTimeSeconds));
                        this.rotation.X += this.animExtraTimer * elapsedTimeSeconds;
                        this.animExtraSpeed *= 0.98f;
                        this.animExtraTimer *= 0.98f;
                        this.moveSpeed *= 0.098f;
                    }
                    else
                    {
                        if (NorroFenPlayer.missionLevel != null)
                        {
                            NorroFenPlayer.missionLevel.ItemExtraDone();
                        }
                        this.animState = 3;
                    }
                    break;
            }
            return this.UpdateSpaceShipBigCommon(elapsedTimeSeconds, ref position);
        }

        /// <summary>
        /// Clients repeat the host's sound cues once per change. The down cue also starts a 1 s
        /// delay before the first explosion.
        /// </summary>
        private bool UpdateSpaceShipBigRemote(float elapsedTimeSeconds)
        {
            this.UpdatePositionSmooth();
            switch (this.animState)
            {
                case 0:
                    if (this.animPrevState == 1)
                    {
                        SvSoundPlayList.PlaySoundEffektPlayList("spaceshipbig2");
                        this.animPrevState = this.animState;
                    }
                    break;

                case 1:
                    if (this.animPrevState == 0)
                    {
                        SvSoundPlayList.PlaySoundEffektPlayList("spaceshipbig");
                        this.animPrevState = this.animState;
                    }
                    break;

                case 2:
                    if ((this.animPrevState == 0) || (this.animPrevState == 0))
                    {
                        SvSoundPlayList.PlaySoundEffektPlayList("spaceshipbig_down");
                        this.animPrevState = this.animState;
                        this.animTimer = 1f;
                    }
                    break;
            }
            return this.UpdateSpaceShipBigCommon(elapsedTimeSeconds, ref this.displayState.position);
        }

        /// <summary>
        /// During the descent, explosions go off every 0.3 to 1.3 s at a random point. The offset
        /// (±75 sideways, 0 to 30 up) is added to the ship's position and the sum is halved.
        /// Example: ship (200, 60, 0) with offset (10, 15, -20) gives (105, 37.5, -10), halfway
        /// toward the origin. One of four effect and sound mixes is picked at random.
        /// </summary>
        private bool UpdateSpaceShipBigCommon(float elapsedTimeSeconds, ref Vector3 shipPos)
        {
            switch (this.animState)
            {
                case 2:
                    this.animTimer -= elapsedTimeSeconds;
                    if (this.animTimer < 0f)
                    {
                        this.animTimer = 0.3f + (((float) NorroFenLib.random.NextDouble()) * 1f);
                        Vector3 explosionPosition = Vector3.Zero;
                        explosionPosition.Y += (((float) NorroFenLib.random.NextDouble()) * 30f);

                        explosionPosition.Z += (((float) NorroFenLib.random.NextDouble()) * 150f) - 75f;
                        explosionPosition.X += (((float) NorroFenLib.random.NextDouble()) * 150f) - 75f;
                        explosionPosition += shipPos;
                        explosionPosition *= 0.5f;
                        switch (NorroFenLib.random.Next(4))
                        {
                            case 0:
                                SvParticleEffect.RunParticleEffect(PARTICLEEFFECT.LARGEEXPLOSION, ref explosionPosition);
                                SvParticleEffect.RunParticleEffect(PARTICLEEFFECT.LARGEEXPLOSIONSMOKE, ref explosionPosition, NorroFenMapBase.windDirection, 0.3f);
                                SvSoundPlayList.PlaySoundEffektPlayList("explosion_large1", 2f,explosionPosition);
                                break;

                            case 1:
                                SvParticleEffect.RunParticleEffect(PARTICLEEFFECT.LARGEEXPLOSION, ref explosionPosition);
                                SvParticleEffect.RunParticleEffect(PARTICLEEFFECT.LARGEEXPLOSIONSMOKE, ref explosionPosition, NorroFenMapBase.windDirection, 0.3f);
                                SvSoundPlayList.PlaySoundEffektPlayList("explosion_large2", 2f, explosionPosition);
                                explosionPosition = explosionPosition + new Vector3(-10f, -10f, -10f);
                                SvParticleEffect.RunParticleEffect(PARTICLEEFFECT.EXPLOSION, ref explosionPosition);
                                SvParticleEffect.RunParticleEffect(PARTICLEEFFECT.EXPLOSIONSMOKE, ref  explosionPosition, NorroFenMapBase.windDirection * 0.1f, 0.3f);
                                break;

                            case 2:
                                SvParticleEffect.RunParticleEffect(PARTICLEEFFECT.LARGEEXPLOSION, ref explosionPosition);
                                SvParticleEffect.RunParticleEffect(PARTICLEEFFECT.LARGEEXPLOSIONSMOKE, ref explosionPosition, NorroFenMapBase.windDirection, 0.3f);
                                SvSoundPlayList.PlaySoundEffektPlayList("explosion_medium2", 2f, explosionPosition);
                                break;

                            case 3:
                                SvParticleEffect.RunParticleEffect(PARTICLEEFFECT.EXPLOSION, ref explosionPosition);
                                SvParticleEffect.RunParticleEffect(PARTICLEEFFECT.EXPLOSIONSMOKE, ref explosionPosition, NorroFenMapBase.windDirection * 0.1f, 0.3f);
                                SvSoundPlayList.PlaySoundEffektPlayList("explosion1", 2f, explosionPosition);
                                explosionPosition = explosionPosition + new Vector3(10f, 10f, 10f);
                                SvParticleEffect.RunParticleEffect(PARTICLEEFFECT.EXPLOSION, ref explosionPosition);
                                SvParticleEffect.RunParticleEffect(PARTICLEEFFECT.EXPLOSIONSMOKE, ref explosionPosition, NorroFenMapBase.windDirection * 0.1f, 0.3f);
                                SvSoundPlayList.PlaySoundEffektPlayList("explosion2", 2f, explosionPosition);
                                break;
                        }
                    }
                    break;

                case 0:
                    break;

                case 1:
                    break;

                default:
                    break;
            }
            // A destroyed ship ends and leaves the list; otherwise it moves to the computed
            // position.
            if ((this.itemHit > 0) && (this.itemHit == 2))
            {
                this.timeToLive = 0.001f;
                this.EndSpaceShipBig();
                return true;
            }
            this.MoveItemPosition(shipPos);
            return false;
        }

        /// <summary>
        /// Adds 30 s of mission time, plays the descent sound and sets the slow start values of the
        /// descent.
        /// </summary>
        private void StartSpaceShipBigDown()
        {
            if (NorroFenPlayer.missionLevel != null)
            {
                NorroFenPlayer.missionLevel.addExtraMissionTime = 30f;
            }
            SvSoundPlayList.PlaySoundEffektPlayList("spaceshipbig_down");
            this.animState = 2;
            this.animExtraTimer = 0.02f;
            this.animExtraSpeed = 2f;
            this.animTimer = 4f;
        }

        /// <summary>
        /// True only in state 1, the second half of the sound cycle.
        /// </summary>
        public  bool SpaceShipBigAttch()
        {
            return (this.animState == 1);
        }

        /// <summary>
        /// Every hit while itemHit is below 3 lowers the 10000 hit points, whatever its damage, and
        /// at 0 the shooter gets the kill.
        /// </summary>
        public  bool ObjectHitByBulletCallBackSpaceShipBig(object playerObject, int bulletType, byte hitPoint, ref short hitPlayerId, short bulletDamage)
        {
            if (this.itemHit < 3)
            {
                this.itemHP -= bulletDamage;
                this.itemHit = 1;
                if ((playerObject != null) && (playerObject is NorroFenPlayer))
                {
                    this.pickedPlayerId = ((NorroFenPlayer) playerObject).playerId;
                }
                if (this.itemHP <= 0)
                {
                    this.itemHit = 2;
                    if ((playerObject != null) && (playerObject is NorroFenPlayer))
                    {
                        ((NorroFenPlayer) playerObject).SpaceShipBigDestoyed();
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Frees the slot and clears the static reference, which makes waiting alien ships fall.
        /// </summary>
        private void EndSpaceShipBig()
        {
            gemItemSpaceShipBigCounter-=(short)( 1);
            gemItemSpaceShipBig = null;
        }

        /// <summary>
        /// Creates nothing while no big ship exists, on any machine; the host also stops at 5. Each
        /// ship has 600 HP, a collision sphere offset 2 back and 1 up and shrunk to half, a trail,
        /// fog and a looping engine sound. The host builds its track from the big ship's position
        /// and orbit angle and sets speed to 40.
        /// </summary>
        public static SvGemItem AddGemItemSpaceShipAlien(NorroFenMap mapGame)
        {
            if ((gemItemSpaceShipAlienCounter < 5) || !SvNetworkSession.IsHost())
            {
                if (gemItemSpaceShipBig == null)
                {
                    return null;
                }
                gemItemSpaceShipAlienCounter+= 1;
                Vector3 startPos = Vector3.Zero;
                SvGemItem item = AddGemItem(MODELITEM.SPACESHIP_ALIEN, ref startPos, 0f, 0f, 0f, 1f, 0f);
                item.timeToLive = 1000f;
                item.itemHP = 600;
                item.itemHit = 0;
                item.rotateAfterMoveVector = true;
                item.collisionAdjustVector = true;
                item.itemCollisionAdjustVector = new Vector3(-2f, 1f, 0f);
                if (SvNetworkSession.IsHost())
                {
                    lock (gemItemList)
                    {
                        item.gemItemTrack = new SvTrackPoints();
                        item.gemItemTrack.CreateSpaceShipAlienTrack(ref gemItemSpaceShipBig.position, gemItemSpaceShipBig.animAngle, ref gemItemAddMapHeightCenter, 10f, 40f, 20f, 10);
                        item.gemItemTrack.GetFirstTrackPointAndMoveVector(ref startPos, ref item.itemMoveVector, ref item.itemUpVector);
                    }
                    item.MoveItemPosition(startPos);
                    item.moveSpeed = 40f;
                }
                item.ReScaleColBoxesAmount(0.5f);
                item.particelEffect = SvParticleEffect.RunParticleEffect(PARTICLEEFFECT.PROJECTILE, ref startPos);
                item.trailEmitter = new ParticleEmitter(item.particelEffect.particleSystem, 20f, startPos);
                item.particelEffectSequenceId = item.particelEffect.sequenceIdentity;
                item.animState = 0;
                item.updateNetwork = true;
                if (mapGame != null)
                {
                    item.useFogEffect = true;
                    item.fogColor = mapGame.nightSky ? (NorroFenMapBase.ambientColor * 0.2f) : new Color(200, 200, 0xff).ToVector3();
                    item.fogStart = 100f;
                    item.fogEnd = 400f;
                }
                item.animTimer = 3f;
                item.animParam = 0;
                item.soundEffekt = SvSoundPlayList.PlaySoundEffektPlayListLooped("alienshipengine", 2f, startPos, true);
                if (item.soundEffekt != null)
                {
                    item.soundEffectTimer = 0.25f;
                }
                return item;
            }
            return null;
        }

        /// <summary>
        /// Lifetime is reset to 1000 every host update, so host alien ships never expire by time;
        /// they end by docking or crashing. State 0 flies the track and fires, 1 returns to the big
        /// ship, 10 falls after the big ship is lost or the alien is destroyed.
        /// </summary>
        private bool UpdateSpaceShipAlienHost(float elapsedTimeSeconds, NorroFenMap mapGame)
        {
            Vector3 position = this.position;
            this.updateNetwork = true;
            this.timeToLive = 1000f;
            switch (this.animState)
            {
                case 0:
                    if (this.gemItemTrack == null)
                    {
                        return false;
                    }
                    if ((gemItemSpaceShipBig == null) || (gemItemSpaceShipBig.animState == 2))
                    {
                        this.animState = 10;
                        this.animExtraSpeed = 0.8f + (((float) NorroFenLib.random.NextDouble()) * 0.4f);
                        goto case 10;
                    }
                    if (this.gemItemTrack.GetNextTrackPoint(ref position, this.moveSpeed * elapsedTimeSeconds, ref this.itemMoveVector, ref this.itemUpVector))
                    {
                        this.animState = 1;
                    }
                    // The nose is aimed 0.3 below the travel direction for both drawing and
                    // firing.
                    this.itemRotateVectorAdjust = this.itemMoveVector;
                    this.itemRotateVectorAdjust.Y -= 0.3f;
                    this.rotateAdjustVector = true;
                    // Within 30 units of the centre (900 squared) a ship faster than 16 eases
                    // toward 15 by 1% per frame.
                    if (this.moveSpeed > 16f)
                    {
                        Vector3 toCenter = position - gemItemAddMapHeightCenter;
                        if (toCenter.LengthSquared() < 900f)
                        {
                            this.moveSpeed = MathHelper.Lerp(this.moveSpeed, 15f, 0.01f);
                        }
                    }
                    // Fires twin shots: after the timer runs out one laser leaves one side and 0.3
                    // s later another leaves the other side, then the pause is 3 to 7 s. The first
                    // entry of NorroFenPlayer.playerList is passed to FireNewBulletShot; no shot
                    // is fired if that list is empty or its first entry is not a NorroFenPlayer.
                    this.animTimer -= elapsedTimeSeconds;
                    if (this.animTimer < 0f)
                    {
                        if (this.animParam == 0)
                        {
                            this.animParam = 1;
                            this.animTimer = 0.3f;
                        }
                        else
                        {
                            this.animParam = 0;
                            this.animTimer = 3f + NorroFenLib.random.Next(5);
                        }
                        if (((NorroFenPlayer.playerList != null) && (NorroFenPlayer.playerList.Count > 0)) && (NorroFenPlayer.playerList[0] is NorroFenPlayer))
                        {
                            NorroFenPlayer player = NorroFenPlayer.playerList[0] as NorroFenPlayer;
                            // Shot velocity is the tilted nose times 40, with 10 more downward,
                            // offset 0.5 to either side of the hull.
                            Vector3 shotVector = this.itemRotateVectorAdjust * 40f;
                            shotVector.Y -= 10f;
                            Vector3 sideVector = Vector3.Cross(this.itemMoveVector, Vector3.Down);
                            sideVector.Normalize();
                            Vector3 shotPos = position;
                            if (this.animParam == 0)
                            {
                                shotPos += sideVector * 0.5f;
                            }
                            else
                            {
                                shotPos -= sideVector * 0.5f;
                            }
                            SvBulletShot.FireNewBulletShot(MODELITEM.LASERBEAM, ref shotPos, 0f, 0f, 1, 0f, 200, player, player.playerId, 0, ref shotVector, 0f, 1f, 0);
                            SvSoundPlayList.PlaySoundEffektPlayList("alienlasershoot", 2f, shotPos);
                        }
                    }
                    this.MoveItemPosition(position);
                    this.AdjustColAndDrawBoxes();
                    break;

                // Steers back to the big ship, turning 2% toward it per frame and easing speed
                // toward 40. Within 10 units (100 squared) it docks: state 2, and the common step
                // ends it.
                case 1:
                    if ((gemItemSpaceShipBig == null) || (gemItemSpaceShipBig.animState == 2))
                    {
                        this.animState = 10;
                        this.animExtraSpeed = 0.8f + (((float) NorroFenLib.random.NextDouble()) * 0.4f);
                        goto case 10;
                    }
                    Vector3 shipDirection = gemItemSpaceShipBig.position;
                    shipDirection.Y += 0f;
                    shipDirection = shipDirection - position;
                    if (shipDirection.LengthSquared() < 100f)
                    {
                        this.animState = 2;
                    }
                    else
                    {
                        shipDirection.Normalize();
                        this.itemMoveVector = Vector3.Lerp(this.itemMoveVector, shipDirection, 0.02f);
                        if (this.moveSpeed < 39f)
                        {
                            this.moveSpeed = MathHelper.Lerp(this.moveSpeed, 40f, 0.05f);
                        }
                        position += (this.itemMoveVector * this.moveSpeed) * elapsedTimeSeconds;
                        this.itemRotateVectorAdjust = Vector3.Lerp(this.itemRotateVectorAdjust, this.itemMoveVector, 0.05f);
                        this.MoveItemPosition(position);
                        this.AdjustColAndDrawBoxes();
                    }
                    break;

                // Falls like a downed plane, with a random 0.8 to 1.2 strength per ship. The ray
                // check stops the ship just short of contact and sets itemHit 3, as does going
                // below height 0.
                case 10:
                    if (this.itemMoveVector.Y < 0f)
                    {
                        this.moveSpeed += (1f * this.animExtraSpeed) * elapsedTimeSeconds;
                    }
                    this.itemMoveVector.Y -= (0.2f * this.animExtraSpeed) * elapsedTimeSeconds;
                    this.animAngle = 0.1047198f;
                    this.itemUpVector = Vector3.TransformNormal(this.itemUpVector, Matrix.CreateRotationZ(this.animAngle));
                    {
                        Vector3 moveVector = (this.itemMoveVector * this.moveSpeed) * elapsedTimeSeconds;
                        if (this.CheckCollision(mapGame, ref position, ref moveVector))
                        {
                            moveVector.Normalize();
                            moveVector = moveVector * (collResult.distance - 0.005f);
                            position = position + moveVector;
                            this.itemHit = 3;
                        }
                        else if (position.Y < 0f)
                        {
                            this.itemHit = 3;
                        }
                        else
                        {
                            position = position + moveVector;
                        }
                    }
                    this.MoveItemPosition(position);
                    this.AdjustColAndDrawBoxes();
                    break;
            }
            return this.UpdateSpaceShipAlienCommon(elapsedTimeSeconds, ref position);
        }

        /// <summary>
        /// Clients show the interpolated pose; effects and ending come from the common step, driven
        /// by the host's state.
        /// </summary>
        private bool UpdateSpaceShipAlienRemote(float elapsedTimeSeconds)
        {
            this.UpdatePositionSmooth();
            this.MoveItemPosition(this.displayState.position);
            this.AdjustColAndDrawBoxes();
            return this.UpdateSpaceShipAlienCommon(elapsedTimeSeconds, ref this.displayState.position);
        }

        /// <summary>
        /// The trail is drawn 1 above the ship and only under a daytime sky. State 2 (docked) ends
        /// the ship.
        /// </summary>
        private bool UpdateSpaceShipAlienCommon(float elapsedTimeSeconds, ref Vector3 shipPos)
        {
            Vector3 trailPos = shipPos;
            trailPos.Y += 1f;
            switch (this.animState)
            {
                case 0:
                    if (!NorroFenMap.gameMap.nightSky)
                    {
                        this.trailEmitter.Update(elapsedTimeSeconds, ref trailPos);
                    }
                    break;

                case 1:
                    if (!NorroFenMap.gameMap.nightSky)
                    {
                        this.trailEmitter.Update(elapsedTimeSeconds, ref trailPos);
                    }
                    break;

                case 2:
                    this.EndSpaceShipAlien();
                    return true;

                case 10:
                    if (!NorroFenMap.gameMap.nightSky)
                    {
                        this.trailEmitter.Update(elapsedTimeSeconds, ref trailPos);
                    }
                    break;
            }
            switch (this.itemHit)
            {
                // A hit shows sparks once, then a 0.2 s pause before itemHit goes back to 0; hits
                // during the pause add no new sparks.
                case 1:
                    if (this.animExtraTimer == 0f)
                    {
                        SvParticleEffect.RunParticleEffect(PARTICLEEFFECT.EXPLOSION, ref this.position, this.itemMoveVector * this.moveSpeed * 0.5f, 0f);
                        SvParticleEffect.RunParticleEffect(PARTICLEEFFECT.LARGEDIRT, ref this.position, this.itemMoveVector * this.moveSpeed * 0.5f, 0f);
                        this.animExtraTimer = 0.2f;
                    }
                    else if (this.animExtraTimer > 0f)
                    {
                        this.animExtraTimer -= elapsedTimeSeconds;
                        if (this.animExtraTimer <= 0f)
                        {
                            this.animExtraTimer = 0f;
                            this.itemHit = 0;
                        }
                    }
                    break;

                // Destruction plays an explosion once, stops the engine and switches to the fall,
                // which later ends in the crash with radius 5 and damage 300.
                case 2:
                    if (this.animState < 10)
                    {
                        SvParticleEffect.RunParticleEffect(PARTICLEEFFECT.EXPLOSION, ref this.position, this.itemMoveVector * this.moveSpeed * 0.5f, 0f);
                        SvParticleEffect.RunParticleEffect(PARTICLEEFFECT.EXPLOSIONSMOKE, ref this.position, this.itemMoveVector * this.moveSpeed * 0.79f, 0.3f);
                        SvParticleEffect.RunParticleEffect(PARTICLEEFFECT.LARGEDIRT, ref this.position, this.itemMoveVector * this.moveSpeed * 0.5f, 0f);
                        SvSoundPlayList.PlaySoundEffektPlayList("explosion_medium3");
                        if (this.soundEffekt != null)
                        {
                            this.soundEffekt.StopSound();
                            this.soundEffekt = null;
                        }
                        this.animState = 10;
                        this.animExtraSpeed = 0.8f + (((float) NorroFenLib.random.NextDouble()) * 0.4f);
                    }
                    break;

                case 3:
                    SvParticleEffect.RunParticleEffect(PARTICLEEFFECT.LARGEEXPLOSION, ref this.position);
                    SvParticleEffect.RunParticleEffect(PARTICLEEFFECT.LARGEEXPLOSIONSMOKE, ref this.position, NorroFenMapBase.windDirection, 0.3f);
                    SvParticleEffect.RunParticleEffect(PARTICLEEFFECT.LARGEDIRT, ref this.position);
                    SvSoundPlayList.PlaySoundEffektPlayList("explosion_medium3");
                    this.CheckExplosion(this.collision, 1.5f, 5f, 300);
                    this.EndSpaceShipAlien();
                    return true;
            }
            if (this.soundEffekt != null)
            {
                this.soundEffectTimer -= elapsedTimeSeconds;
                if (this.soundEffectTimer < 0f)
                {
                    this.soundEffectTimer = 0.25f;
                    this.soundEffekt.SetSound3DPos(ref shipPos);
                }
            }
            return false;
        }

        /// <summary>
        /// Laser beams, the aliens' own weapon, and hits under 15 damage have no effect, so alien
        /// ships cannot shoot each other down.
        /// </summary>
        public  bool ObjectHitByBulletCallBackSpaceShipAlien(object playerObject, int bulletType, byte hitPoint, ref short hitPlayerId, short bulletDamage)
        {
            if ((bulletType == (int)MODELITEM.LASERBEAM) || (bulletDamage < 15))
            {
                return false;
            }
            if (this.itemHit < 2)
            {
                this.itemHP -= bulletDamage;
                this.itemHit = 1;
                if ((playerObject != null) && (playerObject is NorroFenPlayer))
                {
                    this.pickedPlayerId = ((NorroFenPlayer) playerObject).playerId;
                }
                if (this.itemHP <= 0)
                {
                    this.itemHit = 2;
                    if ((playerObject != null) && (playerObject is NorroFenPlayer))
                    {
                        ((NorroFenPlayer) playerObject).SpaceShipAlienDestoyed();
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Stops the engine sound if still running and frees an alien slot.
        /// </summary>
        private void EndSpaceShipAlien()
        {
            if (this.soundEffekt != null)
            {
                this.soundEffekt.StopSound();
                this.soundEffekt = null;
            }
            gemItemSpaceShipAlienCounter-=(short)(1);
        }

        /// <summary>
        /// Uses the item's collision sphere centre as the blast point, so offset spheres such as
        /// the alien's explode at the offset.
        /// </summary>
        public void CheckExplosion(NorroFenCollisionObject explodingColObject, float explosionTime, float damageRadius, short damage)
        {
            CheckExplosionStatic(this, this.gemItemType, ref explodingColObject.boundingSphere.Center, explodingColObject, explosionTime, damageRadius, damage);
        }

        /// <summary>
        /// Damages players and, on the host, items within damageRadius that an unblocked ray from
        /// the blast reaches. Damage falls off linearly: radius 5, damage 400 at distance 2 gives a
        /// factor of 0.6 and 240 damage. The exploding object's own collision is skipped.
        /// </summary>
        public static void CheckExplosionStatic(object hitObject, MODELITEM modelItem, ref Vector3 explosionPos, NorroFenCollisionObject explodingColObject, float explosionTime, float damageRadius, short damage)
        {
            float radiusSquared = damageRadius * damageRadius;
            short hitPlayerId = -1;
            CollisionResult collResult = new CollisionResult(0f);
            Vector3 toTarget;
            foreach (NorroFenPlayer player in NorroFenPlayer.playerList)
            {
                if ((player.playerState != PLAYERSTATE.NONE) && (player.collision != explodingColObject))
                {
                    toTarget = player.collision.boundingSphere.Center - explosionPos;
                    float distanceSquared = toTarget.LengthSquared();
                    if (distanceSquared < radiusSquared)
                    {
                        float distance = toTarget.Length();
                        collResult.InitForCollisionCheck(distance);
                        collResult.collMask = 3;
                        if (NorroFenCollisionObject.CheckRayWithCollision(ref explosionPos, ref toTarget, (NorroFenMap) NorroFenMap.gameMap, collResult) && (collResult.hitPlayer && (collResult.hitObject == player)))
                        {
                            float damageFactor = 1f - MathHelper.Clamp(distance / damageRadius, 0f, 1f);
                            player.ObjectHitByBulletCallBack(hitObject, (int) modelItem, 0, ref hitPlayerId, (short) (damage * damageFactor));
                        }
                    }
                    // Every local player in play gets a camera shake scaled by the squared
                    // distances, even outside the damage radius.
                    if (player.playerType == PLAYERTYPE.LOCAL)
                    {
                        player.ExplosionShake(explosionTime, radiusSquared, distanceSquared);
                    }
                }
            }
            // Only the host applies blast damage to items. Handlers receive bulletType 0, which
            // the grenade handler treats as a blast and answers by shortening its fuse.
            if (SvNetworkSession.IsHost())
            {
                foreach (SvGemItem item in gemItemList)
                {
                    if (item.collision != explodingColObject)
                    {
                        toTarget = item.collision.boundingSphere.Center - explosionPos;
                        if (toTarget.LengthSquared() < radiusSquared)
                        {
                            float distance = toTarget.Length();
                            collResult.InitForCollisionCheck(distance);
                            collResult.collMask = 3;
                            if (NorroFenCollisionObject.CheckRayWithCollision(ref explosionPos, ref toTarget, (NorroFenMap) NorroFenMap.gameMap, collResult) && (collResult.hitPlayer && (collResult.hitObject == item)))
                            {
                                float damageFactor = 1f - MathHelper.Clamp(distance / damageRadius, 0f, 1f);
                                switch (item.gemItemType)
                                {
                                    case MODELITEM.THROWAXE:
                                        item.ObjectHitByBulletCallBackThrowAxe(hitObject, 0, 0, ref hitPlayerId, (short) (damage * damageFactor));
                                        break;

                                    case MODELITEM.GRENADE:
                                        item.ObjectHitByBulletCallBackGrenade(hitObject, 0, 0, ref hitPlayerId, (short) (damage * damageFactor));
                                        break;

                                    case MODELITEM.AMMOBOX:
                                        item.ObjectHitByBulletCallBackAmmoBox(hitObject, 0, 0, ref hitPlayerId, (short) (damage * damageFactor));
                                        break;

                                    case MODELITEM.DRONE:
                                        item.ObjectHitByBulletCallBackDrone(hitObject, 0, 0, ref hitPlayerId, (short) (damage * damageFactor));
                                        break;

                                    case MODELITEM.BLACKBIRD:
                                        item.ObjectHitByBulletCallBackBlackBird(hitObject, 0, 0, ref hitPlayerId, (short) (damage * damageFactor));
                                        break;

                                    case MODELITEM.DRONEPLANE:
                                        item.ObjectHitByBulletCallBackDronePlane(hitObject, 0, 0, ref hitPlayerId, (short) (damage * damageFactor));
                                        break;

                                    case MODELITEM.JETPLANE:
                                        item.ObjectHitByBulletCallBackJetPlane(hitObject, 0, 0, ref hitPlayerId, (short) (damage * damageFactor));
                                        break;

                                    case MODELITEM.PLANEBOMB:
                                        item.ObjectHitByBulletCallBackPlaneBomb(hitObject, 0, 0, ref hitPlayerId, (short) (damage * damageFactor));
                                        break;

                                    case MODELITEM.PICKITEM:
                                        item.ObjectHitByBulletCallBackPickItem(hitObject, 0, 0, ref hitPlayerId, (short) (damage * damageFactor));
                                        break;

                                    case MODELITEM.SPACESHIP_BIG:
                                        item.ObjectHitByBulletCallBackSpaceShipBig(hitObject, 0, 0, ref hitPlayerId, (short) (damage * damageFactor));
                                        break;

                                    case MODELITEM.SPACESHIP_ALIEN:
                                        item.ObjectHitByBulletCallBackSpaceShipAlien(hitObject, 0, 0, ref hitPlayerId, (short) (damage * damageFactor));
                                        break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Moves smoothPos from 1 toward 0 by 1/(18 - framesMoveZero) per call: 18 frames normally,
        /// a single frame at 17. Until it reaches 0 the shown state is a blend of the newest and
        /// previous snapshots; then it snaps to the newest. Rotation and vectors are copied to the
        /// item; the position stays in displayState for the caller.
        /// </summary>
        public void UpdatePositionSmooth()
        {
            this.smoothPos -= 1f / (framesBetweenPackets - this.framesMoveZero);
            if (this.smoothPos > 0f)
            {
                this.displayState.position = Vector3.Lerp(this.simulationState.position, this.previousState.position, this.smoothPos);
                this.displayState.rotation = Vector3.Lerp(this.simulationState.rotation, this.previousState.rotation, this.smoothPos);
                this.displayState.moveVector = Vector3.Lerp(this.simulationState.moveVector, this.previousState.moveVector, this.smoothPos);
                this.displayState.upVector = Vector3.Lerp(this.simulationState.upVector, this.previousState.upVector, this.smoothPos);
            }
            else
            {
                this.displayState = this.simulationState;
                this.smoothPos = 0f;
            }
            this.rotation = this.displayState.rotation;
            this.itemMoveVector = this.displayState.moveVector;
            this.itemUpVector = this.displayState.upVector;
        }

        /// <summary>
        /// Linear search by id under the list lock. Id 0 and unknown ids give null.
        /// </summary>
        public static SvGemItem GetGemItemFromListByGemItemId(short gemItemId)
        {
            if (gemItemId == 0)
            {
                return null;
            }
            lock (gemItemList)
            {
                foreach (SvGemItem item in gemItemList)
                {
                    if (item.gemItemId == gemItemId)
                    {
                        return item;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// No more often than every 0.3 s (or at once after the delay was zeroed): queues flagged
        /// items, avoiding duplicates, then writes a single WORLD_ITEMS packet with every queued
        /// record. The packet is reliable if any record is ADDED, PICKED or REMOVED, and in-order
        /// but unreliable otherwise.
        /// </summary>
        public static void SendGemItemUpdatePacket(float elapsedTimeSeconds)
        {
            if (SvNetworkSession.networkSession != null)
            {
                if (updateNetworkDelay > 0f)
                {
                    updateNetworkDelay -= elapsedTimeSeconds;
                }
                if (updateNetworkDelay <= 0f)
                {
                    updateNetworkDelay = 0.3f;
                    lock (gemItemList)
                    {
                        foreach (SvGemItem item in gemItemList)
                        {
                            if (item.updateNetwork)
                            {
                                if (gemItemNetworkList.IndexOf(item) == -1)
                                {
                                    gemItemNetworkList.Add(item);
                                }
                                item.updateNetwork = false;
                            }
                        }
                    }
                    bool reliable = false;
                    lock (gemItemNetworkList)
                    {
                        if (gemItemNetworkList.Count > 0)
                        {
                            packetWriter.Position = 0;
                            packetWriter.Write((byte) PACKETTYPES.WORLD_ITEMS);
                            packetWriter.Write((short) gemItemNetworkList.Count);
                            // Each record starts with the state byte and the id;
                            // ReceiveGemItemUpdatePacket reads the fields in exactly this order
                            // and per-kind layout.
                            foreach (SvGemItem networkItem in gemItemNetworkList)
                            {
                                packetWriter.Write((byte) networkItem.gemItemState);
                                packetWriter.Write(networkItem.gemItemId);
                                switch (networkItem.gemItemState)
                                {
                                    case GEMITEMSTATE.ADDED:
                                        packetWriter.Write((short) networkItem.gemItemType);
                                        packetWriter.Write(networkItem.position);
                                        packetWriter.Write(networkItem.rotation);
                                        packetWriter.Write(networkItem.itemMoveVector);
                                        packetWriter.Write(networkItem.itemUpVector);
                                        packetWriter.Write((short) ((networkItem.hostItem == null) ? 0 : networkItem.hostItem.gemItemId));
                                        switch (networkItem.gemItemType)
                                        {
                                            case MODELITEM.THROWAXE:
                                                packetWriter.Write(networkItem.pickedPlayerId);
                                                packetWriter.Write(networkItem.bulletId);
                                                break;

                                            case MODELITEM.GRENADE:
                                                packetWriter.Write(networkItem.explodeTime);
                                                packetWriter.Write(networkItem.pickedPlayerId);
                                                packetWriter.Write(networkItem.bulletId);
                                                break;

                                            case MODELITEM.AMMOBOX:
                                                packetWriter.Write(networkItem.combinedBulletCount);
                                                break;

                                            case MODELITEM.BLACKBIRD:
                                                packetWriter.Write(networkItem.scale);
                                                break;

                                            case MODELITEM.DRONEPLANE:
                                                packetWriter.Write((short) ((networkItem.bombItem1 == null) ? 0 : networkItem.bombItem1.gemItemId));
                                                break;

                                            case MODELITEM.JETPLANE:
                                                packetWriter.Write((short) ((networkItem.bombItem1 == null) ? 0 : networkItem.bombItem1.gemItemId));
                                                packetWriter.Write((short) ((networkItem.bombItem2 == null) ? 0 : networkItem.bombItem2.gemItemId));
                                                break;

                                            case MODELITEM.PLANEBOMB:
                                                packetWriter.Write(networkItem.scale);
                                                break;

                                            case MODELITEM.PICKITEM:
                                                packetWriter.Write((short) networkItem.pickItemModelType);
                                                packetWriter.Write(networkItem.scale);
                                                break;
                                        }
                                        // After its first ADDED record an item sends ACTIVE
                                        // updates from then on.
                                        networkItem.gemItemState = GEMITEMSTATE.ACTIVE;
                                        reliable = true;
                                        break;

                                    case GEMITEMSTATE.ACTIVE:
                                        packetWriter.Write(networkItem.position);
                                        packetWriter.Write(networkItem.rotation);
                                        packetWriter.Write(networkItem.itemMoveVector);
                                        packetWriter.Write(networkItem.itemUpVector);
                                        packetWriter.Write(networkItem.framesMoveZero);
                                        packetWriter.Write((byte) networkItem.animState);
                                        packetWriter.Write((byte) networkItem.itemHit);
                                        packetWriter.Write(networkItem.pickedPlayerId);
                                        // Stop frames and kill credit are cleared after sending,
                                        // so clients apply each one once.
                                        networkItem.framesMoveZero = 0;
                                        networkItem.pickedPlayerId = -1;
                                        break;

                                    case GEMITEMSTATE.PICKED:
                                        packetWriter.Write(networkItem.pickedPlayerId);
                                        packetWriter.Write(networkItem.explodeTime);
                                        reliable = true;
                                        break;

                                    case GEMITEMSTATE.REMOVED:
                                        packetWriter.Write(networkItem.position);
                                        packetWriter.Write((byte) networkItem.itemHit);
                                        packetWriter.Write(networkItem.pickedPlayerId);
                                        networkItem.pickedPlayerId = -1;
                                        reliable = true;
                                        break;
                                }
                            }
                            SvNetworkSession.networkSession.LocalGamers[0].SendData(packetWriter, reliable ? SendDataOptions.ReliableInOrder : SendDataOptions.InOrder);
                            gemItemNetworkList.Clear();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies a host batch, ignoring packets from this machine. Extra fields for ADDED are
        /// read even when the item already exists, so the reader stays lined up with the next
        /// record. Creation on a client skips the host's population caps.
        /// </summary>
        public static void ReceiveGemItemUpdatePacket(PacketReader packetReader, NetworkGamer sender, NorroFenMap mapGame)
        {
            if ((sender != null) && !sender.IsLocal)
            {
                float scale = 0f;
                short bulletCount = 0;
                short bombItem1Id = 0;
                short bombItem2Id = 0;
                float explodeTime = 0f;
                short pickedPlayerId = 0;
                byte bulletId = 0;
                MODELITEM pickItemModel = MODELITEM.NONE;
                int itemCount = packetReader.ReadInt16();
                for (int j = 0; j < itemCount; j++)
                {
                    GEMITEMSTATE itemState = (GEMITEMSTATE) packetReader.ReadByte();
                    short gemItemId = packetReader.ReadInt16();
                    switch (itemState)
                    {
                        case GEMITEMSTATE.ADDED:
                        {
                            MODELITEM modeltype = (MODELITEM) packetReader.ReadInt16();
                            Vector3 itemPosition = packetReader.ReadVector3();
                            Vector3 rotation = packetReader.ReadVector3();
                            Vector3 moveVector = packetReader.ReadVector3();
                            Vector3 upVector = packetReader.ReadVector3();
                            short hostItemId = packetReader.ReadInt16();
                            SvGemItem item = GetGemItemFromListByGemItemId(gemItemId);
                            switch (modeltype)
                            {
                                case MODELITEM.THROWAXE:
                                    pickedPlayerId = packetReader.ReadInt16();
                                    bulletId = packetReader.ReadByte();
                                    if (item == null)
                                    {
                                        item = AddGemItemThrowAxe(ref itemPosition, ref rotation, pickedPlayerId, bulletId);
                                        SvBulletShot.FindAndEraseBullet(pickedPlayerId, bulletId, ref itemPosition, ref rotation);
                                    }
                                    break;

                                case MODELITEM.GRENADE:
                                    explodeTime = packetReader.ReadSingle();
                                    pickedPlayerId = packetReader.ReadInt16();
                                    bulletId = packetReader.ReadByte();
                                    if (item == null)
                                    {
                                        item = AddGemItemGrenade(ref itemPosition, ref rotation, explodeTime, pickedPlayerId, bulletId);
                                        SvBulletShot.FindAndEraseBullet(pickedPlayerId, bulletId, ref itemPosition, ref rotation);
                                    }
                                    break;

                                case MODELITEM.AMMOBOX:
                                    bulletCount = packetReader.ReadInt16();
                                    if (item == null)
                                    {
                                        item = AddGemItemAmmoBox(ref itemPosition, rotation.Y, bulletCount);
                                    }
                                    break;

                                case MODELITEM.DRONE:
                                    if (item == null)
                                    {
                                        item = AddGemItemDrone(null);
                                    }
                                    break;

                                case MODELITEM.BLACKBIRD:
                                    scale = packetReader.ReadSingle();
                                    if (item == null)
                                    {
                                        item = AddGemItemBlackBird(null, Vector3.Zero, scale, false);
                                    }
                                    break;

                                case MODELITEM.DRONEPLANE:
                                    bombItem1Id = packetReader.ReadInt16();
                                    if (item == null)
                                    {
                                        item = AddGemItemDronePlane(bombItem1Id);
                                    }
                                    break;

                                case MODELITEM.JETPLANE:
                                    bombItem1Id = packetReader.ReadInt16();
                                    bombItem2Id = packetReader.ReadInt16();
                                    if (item == null)
                                    {
                                        item = AddGemItemJetPlane(hostItemId, bombItem1Id, bombItem2Id, false);
                                    }
                                    break;

                                case MODELITEM.PLANEBOMB:
                                    scale = packetReader.ReadSingle();
                                    if (item == null)
                                    {
                                        item = AddGemItemPlaneBomb(ref itemPosition, ref rotation, scale);
                                    }
                                    break;

                                case MODELITEM.PICKITEM:
                                    pickItemModel = (MODELITEM) packetReader.ReadInt16();
                                    scale = packetReader.ReadSingle();
                                    if (item == null)
                                    {
                                        item = AddGemItemPickItem(pickItemModel, ref itemPosition, rotation.Y, scale);
                                    }
                                    break;

                                case MODELITEM.SPACESHIP_BIG:
                                    if (item == null)
                                    {
                                        item = AddGemItemSpaceShipBig(mapGame);
                                    }
                                    break;

                                case MODELITEM.SPACESHIP_ALIEN:
                                    if (item == null)
                                    {
                                        item = AddGemItemSpaceShipAlien(mapGame);
                                    }
                                    break;
                            }
                            // Creation can fail (an empty ammo box, an alien ship with no big
                            // ship); its fields have already been read, so skipping keeps the
                            // stream in step.
                            if (item == null)
                            {
                                continue;
                            }
                            item.gemItemId = gemItemId;
                            // Zeroing position first makes MoveItemPosition see a change and shift
                            // the bounds by the whole received position.
                            item.position = Vector3.Zero;
                            item.rotation = rotation;
                            item.itemMoveVector = moveVector;
                            item.itemUpVector = upVector;
                            item.simulationState.position = itemPosition;
                            item.simulationState.rotation = rotation;
                            item.simulationState.moveVector = moveVector;
                            item.simulationState.upVector = upVector;
                            item.previousState = item.simulationState;
                            item.displayState = item.simulationState;
                            item.hostItem = GetGemItemFromListByGemItemId(hostItemId);
                            item.MoveItemPosition(itemPosition);
                            item.AdjustColAndDrawBoxes();
                            continue;
                        }
                        case GEMITEMSTATE.ACTIVE:
                        {
                            Vector3 position = packetReader.ReadVector3();
                            Vector3 theRotation = packetReader.ReadVector3();
                            Vector3 theMoveVector = packetReader.ReadVector3();
                            Vector3 theUpVector = packetReader.ReadVector3();
                            byte framesMoveZero = packetReader.ReadByte();
                            byte animState = packetReader.ReadByte();
                            short itemHit = packetReader.ReadByte();
                            short playerHitId = packetReader.ReadInt16();
                            RemoteItemUpdate(gemItemId, ref position, ref theRotation, ref theMoveVector, ref theUpVector, framesMoveZero, animState, itemHit, playerHitId);
                            break;
                        }
                        case GEMITEMSTATE.PICKED:
                            pickedPlayerId = packetReader.ReadInt16();
                            explodeTime = packetReader.ReadSingle();
                            RemoteGemItemPicked(gemItemId, pickedPlayerId, explodeTime);
                            break;

                        case GEMITEMSTATE.REMOVED:
                        {
                            Vector3 itemPosition = packetReader.ReadVector3();
                            short itemHit = packetReader.ReadByte();
                            short playerHitId = packetReader.ReadInt16();
                            RemoteGemItemRemove(gemItemId, ref itemPosition, itemHit, playerHitId);
                            break;
                        }
                    }
                }
                // Items picked in this batch are removed only after all records are read.
                lock (gemItemList)
                {
                    foreach (SvGemItem item in gemItemEraseList)
                    {
                        gemItemList.Remove(item);
                    }
                    gemItemEraseList.Clear();
                }
            }
        }

        /// <summary>
        /// Starts a new interpolation from what is on screen now, not from the last packet, so
        /// items do not jump. The previous animState is kept for sound cues. When a hit credit
        /// names a local player, that player receives the kill for birds and planes and the hit
        /// notice for any kind.
        /// </summary>
        public static void RemoteItemUpdate(short gemItemId, ref Vector3 position, ref Vector3 rotation, ref Vector3 moveVector, ref Vector3 upVector, byte framesMoveZero, int animState, short itemHit, short pickedPlayerId)
        {
            SvGemItem item = GetGemItemFromListByGemItemId(gemItemId);
            if (item != null)
            {
                item.previousState = item.displayState;
                item.smoothPos = 1f;
                item.simulationState.position = position;
                item.simulationState.rotation = rotation;
                item.simulationState.moveVector = moveVector;
                item.simulationState.upVector = upVector;
                item.framesMoveZero = framesMoveZero;
                item.animPrevState = item.animState;
                item.animState = animState;
                item.itemHit = itemHit;
                if ((itemHit > 0) && (pickedPlayerId >= 0))
                {
                    NorroFenPlayer player = NorroFenPlayer.GetPlayerFromListByPlayerId(pickedPlayerId);
                    if ((player != null) && (player.playerType == PLAYERTYPE.LOCAL))
                    {
                        switch (item.gemItemType)
                        {
                            case MODELITEM.BLACKBIRD:
                                player.BlackBirdDestoyed();
                                break;

                            case MODELITEM.DRONEPLANE:
                                player.DronePlaneDestoyed();
                                break;

                            case MODELITEM.JETPLANE:
                                player.JetPlaneDestoyed();
                                break;
                        }
                        player.BulletOwnerHitObjectCallBack(item, 0, 0, 0);
                    }
                }
            }
        }

        /// <summary>
        /// The item is granted only while still ACTIVE, so a repeated PICKED record for the same
        /// item grants nothing the second time. The item is then marked picked and queued for
        /// removal at the end of the batch.
        /// </summary>
        public static void RemoteGemItemPicked(short gemItemId, short playerPickedId, float explodeTime)
        {
            SvGemItem item = GetGemItemFromListByGemItemId(gemItemId);
            if (item != null)
            {
                if (item.gemItemState == GEMITEMSTATE.ACTIVE)
                {
                    NorroFenPlayer player = NorroFenPlayer.GetPlayerFromListByPlayerId(playerPickedId);
                    if (player != null)
                    {
                        switch (item.gemItemType)
                        {
                            case MODELITEM.THROWAXE:
                                player.AddExtraWeaponPicked(WEAPONITEM.WEAPON_HAND_THROWAXE, 0f);
                                break;

                            case MODELITEM.AMMOBOX:
                                player.AddAmmoPicked(item.combinedBulletCount);
                                break;

                            case MODELITEM.GRENADE:
                                player.AddExtraWeaponPicked(WEAPONITEM.WEAPON_HAND_GRENADE, explodeTime);
                                break;

                            case MODELITEM.PICKITEM:
                                player.AddPickItem(item.pickItemModelType);
                                break;
                        }
                    }
                }
                item.GemItemPicked(playerPickedId);
                gemItemEraseList.Add(item);
            }
        }

        /// <summary>
        /// Snaps to the final position (framesMoveZero 17 means a single-frame blend) and stores
        /// the final status. removeRemote lets ListUpdate run one more update, which plays the
        /// explosion, before removal. A local player named in the credit gets the kill and hit
        /// notice.
        /// </summary>
        public static void RemoteGemItemRemove(short gemItemId, ref Vector3 position, short itemHit, short pickedPlayerId)
        {
            SvGemItem item = GetGemItemFromListByGemItemId(gemItemId);
            if (item != null)
            {
                item.simulationState.position = position;
                item.smoothPos = 0f;
                item.framesMoveZero = 0x11;
                item.itemHit = itemHit;
                item.removeRemote = true;
                if ((item.gemItemState == GEMITEMSTATE.ACTIVE) && (pickedPlayerId >= 0))
                {
                    NorroFenPlayer player = NorroFenPlayer.GetPlayerFromListByPlayerId(pickedPlayerId);
                    if ((player != null) && (player.playerType == PLAYERTYPE.LOCAL))
                    {
                        switch (item.gemItemType)
                        {
                            case MODELITEM.GRENADE:
                                player.BulletOwnerHitObjectCallBack(item, 0, 0, 0);
                                return;

                            case MODELITEM.AMMOBOX:
                                player.BulletOwnerHitObjectCallBack(item, 0, 0, 0);
                                return;

                            case MODELITEM.DRONE:
                                player.DroneDestoyed();
                                player.BulletOwnerHitObjectCallBack(item, 0, 0, 0);
                                return;

                            case MODELITEM.BLACKBIRD:
                                player.BlackBirdDestoyed();
                                player.BulletOwnerHitObjectCallBack(item, 0, 0, 0);
                                return;

                            case MODELITEM.DRONEPLANE:
                                player.DronePlaneDestoyed();
                                player.BulletOwnerHitObjectCallBack(item, 0, 0, 0);
                                return;

                            case MODELITEM.JETPLANE:
                                player.JetPlaneDestoyed();
                                player.BulletOwnerHitObjectCallBack(item, 0, 0, 0);
                                return;

                            case MODELITEM.PLANEBOMB:
                                player.PlaneBombDestoyed();
                                player.BulletOwnerHitObjectCallBack(item, 0, 0, 0);
                                return;

                            case MODELITEM.SPACESHIP_BIG:
                                player.SpaceShipBigDestoyed();
                                player.BulletOwnerHitObjectCallBack(item, 0, 0, 0);
                                return;

                            case MODELITEM.SPACESHIP_ALIEN:
                                player.SpaceShipAlienDestoyed();
                                player.BulletOwnerHitObjectCallBack(item, 0, 0, 0);
                                return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates an axe, grenade or ammo box announced by another machine's player, and erases
        /// the flying bullet it replaces. Nothing happens for unknown player ids. If this runs on
        /// the host, AddGemItem queues the new item, so the other clients hear of it through the
        /// next batch.
        /// </summary>
        public static void AddRemoteGemItem(PacketReader packetReader, NetworkGamer sender)
        {
            if ((sender != null) && !sender.IsLocal)
            {
                MODELITEM modeltype = (MODELITEM) packetReader.ReadInt16();
                short playerId = packetReader.ReadInt16();
                Vector3 itemPosition = packetReader.ReadVector3();
                NorroFenPlayer player = NorroFenPlayer.GetPlayerFromListByPlayerId(playerId);
                if (player != null)
                {
                    switch (modeltype)
                    {
                        case MODELITEM.THROWAXE:
                        {
                            Vector3 axeRotation = packetReader.ReadVector3();
                            byte bulletId = packetReader.ReadByte();
                            AddGemItemThrowAxe(ref itemPosition, ref axeRotation, playerId, bulletId);
                            SvBulletShot.FindAndEraseBullet(playerId, bulletId, ref itemPosition, ref axeRotation);
                            break;
                        }
                        case MODELITEM.GRENADE:
                        {
                            Vector3 grenadeRotation = packetReader.ReadVector3();
                            float explodeTime = packetReader.ReadSingle();
                            byte grenadeBulletId = packetReader.ReadByte();
                            AddGemItemGrenade(ref itemPosition, ref grenadeRotation, explodeTime, playerId, grenadeBulletId);
                            SvBulletShot.FindAndEraseBullet(playerId, grenadeBulletId, ref itemPosition, ref grenadeRotation);
                            break;
                        }
                        case MODELITEM.AMMOBOX:
                        {
                            float rotationY = packetReader.ReadSingle();
                            short combinedBulletCount = packetReader.ReadInt16();
                            AddGemItemAmmoBox(ref itemPosition, rotationY, combinedBulletCount);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sends a reliable request to the host only: pickType 0 asks to pick, 1 reports a hit.
        /// Fields are byte, item id, player id, bullet type and damage as shorts, with the hit
        /// point as a byte, in the order CheckRemotePickingItem reads them.
        /// </summary>
        public void SendPlayerRequestPickGemItem(byte pickType, short playerId, short bulletType, byte hitPoint, short bulletDamage)
        {
            if (SvNetworkSession.networkSession != null)
            {
                packetWriter.Position = 0;
                packetWriter.Write((byte) PACKETTYPES.ITEM_PICK);
                packetWriter.Write(pickType);
                packetWriter.Write(this.gemItemId);
                packetWriter.Write(playerId);
                packetWriter.Write(bulletType);
                packetWriter.Write(hitPoint);
                packetWriter.Write(bulletDamage);
                SvNetworkSession.networkSession.LocalGamers[0].SendData(packetWriter, SendDataOptions.Reliable, SvNetworkSession.networkSession.Host);
            }
        }

        /// <summary>
        /// Host handler for client requests, and only for items still ACTIVE. Picks grant the item
        /// to the named player if known, remove it at once and queue PICKED. Hits run the kind's
        /// handler with that player and queue the item. Any change zeroes the send delay so clients
        /// hear of it at once. Axe hits and pickup hits are ignored.
        /// </summary>
        public static void CheckRemotePickingItem(PacketReader packetReader, NetworkGamer sender)
        {
            byte pickType = packetReader.ReadByte();
            short gameItemId = packetReader.ReadInt16();
            short playerId = packetReader.ReadInt16();
            short bulletType = packetReader.ReadInt16();
            byte hitPoint = packetReader.ReadByte();
            short bulletDamage = packetReader.ReadInt16();
            SvGemItem item = GetGemItemFromListByGemItemId(gameItemId);
            if ((item != null) && (item.gemItemState == GEMITEMSTATE.ACTIVE))
            {
                NorroFenPlayer player = NorroFenPlayer.GetPlayerFromListByPlayerId(playerId);
                short hitPlayerId = 0;
                bool updated = false;
                switch (item.gemItemType)
                {
                    case MODELITEM.THROWAXE:
                        if (pickType == 0)
                        {
                            if (player != null)
                            {
                                player.AddExtraWeaponPicked(WEAPONITEM.WEAPON_HAND_THROWAXE, 0f);
                            }
                            item.GemItemPicked(playerId);
                            lock (gemItemList)
                            {
                                gemItemList.Remove(item);
                            }
                            lock (gemItemNetworkList)
                            {
                                gemItemNetworkList.Add(item);
                            }
                            updated = true;
                        }
                        break;

                    case MODELITEM.GRENADE:
                        if (pickType == 0)
                        {
                            if (player != null)
                            {
                                // The client sent the fuse in tenths through the damage field;
                                // multiplying by 0.1 turns 23 back into 2.3 s.
                                player.AddExtraWeaponPicked(WEAPONITEM.WEAPON_HAND_GRENADE, bulletDamage * 0.1f);
                            }
                            item.GemItemPicked(playerId);
                            lock (gemItemList)
                            {
                                gemItemList.Remove(item);
                            }
                            lock (gemItemNetworkList)
                            {
                                gemItemNetworkList.Add(item);
                            }
                            updated = true;
                        }
                        else if ((pickType == 1) && item.ObjectHitByBulletCallBackGrenade(player, bulletType, hitPoint, ref hitPlayerId, bulletDamage))
                        {
                            lock (gemItemNetworkList)
                            {
                                gemItemNetworkList.Add(item);
                            }
                            updated = true;
                        }
                        break;

                    case MODELITEM.AMMOBOX:
                        if (pickType == 0)
                        {
                            if (player != null)
                            {
                                player.AddAmmoPicked(item.combinedBulletCount);
                            }
                            item.GemItemPicked(playerId);
                            lock (gemItemList)
                            {
                                gemItemList.Remove(item);
                            }
                            lock (gemItemNetworkList)
                            {
                                gemItemNetworkList.Add(item);
                            }
                            updated = true;
                        }
                        else if ((pickType == 1) && item.ObjectHitByBulletCallBackAmmoBox(player, bulletType, hitPoint, ref hitPlayerId, bulletDamage))
                        {
                            lock (gemItemNetworkList)
                            {
                                gemItemNetworkList.Add(item);
                            }
                            updated = true;
                        }
                        break;

                    case MODELITEM.DRONE:
                        if ((pickType == 1) && item.ObjectHitByBulletCallBackDrone(player, bulletType, hitPoint, ref hitPlayerId, bulletDamage))
                        {
                            lock (gemItemNetworkList)
                            {
                                gemItemNetworkList.Add(item);
                            }
                            updated = true;
                        }
                        break;

                    case MODELITEM.BLACKBIRD:
                        if ((pickType == 1) && item.ObjectHitByBulletCallBackBlackBird(player, bulletType, hitPoint, ref hitPlayerId, bulletDamage))
                        {
                            lock (gemItemNetworkList)
                            {
                                gemItemNetworkList.Add(item);
                            }
                            updated = true;
                        }
                        break;

                    case MODELITEM.DRONEPLANE:
                        if ((pickType == 1) && item.ObjectHitByBulletCallBackDronePlane(player, bulletType, hitPoint, ref hitPlayerId, bulletDamage))
                        {
                            lock (gemItemNetworkList)
                            {
                                gemItemNetworkList.Add(item);
                            }
                            updated = true;
                        }
                        break;

                    case MODELITEM.JETPLANE:
                        if ((pickType == 1) && item.ObjectHitByBulletCallBackJetPlane(player, bulletType, hitPoint, ref hitPlayerId, bulletDamage))
                        {
                            lock (gemItemNetworkList)
                            {
                                gemItemNetworkList.Add(item);
                            }
                            updated = true;
                        }
                        break;

                    case MODELITEM.PLANEBOMB:
                        if ((pickType == 1) && item.ObjectHitByBulletCallBackPlaneBomb(player, bulletType, hitPoint, ref hitPlayerId, bulletDamage))
                        {
                            lock (gemItemNetworkList)
                            {
                                gemItemNetworkList.Add(item);
                            }
                            updated = true;
                        }
                        break;

                    case MODELITEM.PICKITEM:
                        if (pickType == 0)
                        {
                            if (player != null)
                            {
                                player.AddPickItem(item.pickItemModelType);
                            }
                            item.GemItemPicked(playerId);
                            lock (gemItemList)
                            {
                                gemItemList.Remove(item);
                            }
                            lock (gemItemNetworkList)
                            {
                                gemItemNetworkList.Add(item);
                            }
                            updated = true;
                        }
                        break;

                    case MODELITEM.SPACESHIP_BIG:
                        if ((pickType == 1) && item.ObjectHitByBulletCallBackSpaceShipBig(player, bulletType, hitPoint, ref hitPlayerId, bulletDamage))
                        {
                            lock (gemItemNetworkList)
                            {
                                gemItemNetworkList.Add(item);
                            }
                            updated = true;
                        }
                        break;

                    case MODELITEM.SPACESHIP_ALIEN:
                        if ((pickType == 1) && item.ObjectHitByBulletCallBackSpaceShipAlien(player, bulletType, hitPoint, ref hitPlayerId, bulletDamage))
                        {
                            lock (gemItemNetworkList)
                            {
                                gemItemNetworkList.Add(item);
                            }
                            updated = true;
                        }
                        break;
                }
                if (updated)
                {
                    updateNetworkDelay = 0f;
                }
            }
        }

        /// <summary>
        /// Writes the whole list as a WORLD_SERVER_ITEMS snapshot, reliably, to one receiver or to
        /// everyone. Here the type comes before the id, unlike in batch records. With hostMigrate
        /// every item also carries its track, so a new host can go on flying it.
        /// </summary>
        public static void SendGemItemUpdateAllPacket(NetworkGamer receiver, bool hostMigrate)
        {
            lock (gemItemList)
            {
                packetWriter.Position = 0;
                packetWriter.Write((byte) PACKETTYPES.WORLD_SERVER_ITEMS);
                packetWriter.Write((short) gemItemList.Count);
                packetWriter.Write(hostMigrate ? ((byte) 1) : ((byte) 0));
                foreach (SvGemItem item in gemItemList)
                {
                    packetWriter.Write((short) item.gemItemType);
                    packetWriter.Write(item.gemItemId);
                    packetWriter.Write((byte) item.gemItemState);
                    packetWriter.Write((byte) item.animState);
                    packetWriter.Write((byte) item.itemHit);
                    packetWriter.Write(item.moveSpeed);
                    packetWriter.Write(item.position);
                    packetWriter.Write(item.rotation);
                    packetWriter.Write(item.itemMoveVector);
                    packetWriter.Write(item.itemUpVector);
                    packetWriter.Write((short) ((item.hostItem == null) ? 0 : item.hostItem.gemItemId));
                    if (hostMigrate)
                    {
                        SvTrackPoints.SendTrackPoints(packetWriter, item.gemItemTrack);
                    }
                    switch (item.gemItemType)
                    {
                        case MODELITEM.THROWAXE:
                            packetWriter.Write(item.pickedPlayerId);
                            packetWriter.Write(item.bulletId);
                            break;

                        case MODELITEM.GRENADE:
                            packetWriter.Write(item.explodeTime);
                            packetWriter.Write(item.pickedPlayerId);
                            packetWriter.Write(item.bulletId);
                            break;

                        case MODELITEM.AMMOBOX:
                            packetWriter.Write(item.combinedBulletCount);
                            break;

                        case MODELITEM.BLACKBIRD:
                            packetWriter.Write(item.scale);
                            break;

                        case MODELITEM.DRONEPLANE:
                            packetWriter.Write((short) ((item.bombItem1 == null) ? 0 : item.bombItem1.gemItemId));
                            break;

                        case MODELITEM.JETPLANE:
                            packetWriter.Write((short) ((item.bombItem1 == null) ? 0 : item.bombItem1.gemItemId));
                            packetWriter.Write((short) ((item.bombItem2 == null) ? 0 : item.bombItem2.gemItemId));
                            break;

                        case MODELITEM.PLANEBOMB:
                            packetWriter.Write(item.scale);
                            break;

                        case MODELITEM.PICKITEM:
                            packetWriter.Write((short) item.pickItemModelType);
                            packetWriter.Write(item.scale);
                            break;
                    }
                }
                if (receiver != null)
                {
                    SvNetworkSession.networkSession.LocalGamers[0].SendData(packetWriter, SendDataOptions.Reliable, receiver);
                }
                else
                {
                    SvNetworkSession.networkSession.LocalGamers[0].SendData(packetWriter, SendDataOptions.Reliable);
                }
            }
        }

        /// <summary>
        /// Replaces the local world: unregisters and clears all items, resets counters, then
        /// rebuilds each item from the snapshot. Planes come before their bombs in the list, so a
        /// plane first creates its bomb under the sent id and the bomb's own record then reuses it.
        /// Parents also precede children, so hostItem lookups succeed.
        /// </summary>
        public static void ReceiveGemItemUpdateAllPacket(PacketReader packetReader, NetworkGamer sender, NorroFenMap mapGame)
        {
            lock (gemItemList)
            {
                foreach (SvGemItem item in gemItemList)
                {
                    item.RemoveMoveObjectCollision();
                }
                gemItemList.Clear();
                gemItemSpaceShipBig = null;
                gemItemDroneCounter = 0;
                gemItemBlackBirdCounter = 0;
                gemItemDronePlaneCounter = 0;
                gemItemJetPlaneCounter = 0;
                gemItemPlaneBombCounter = 0;
                gemItemPickItemCounter = 0;
                gemItemSpaceShipBigCounter = 0;
                gemItemSpaceShipAlienCounter = 0;
                float scale = 0f;
                short bulletCount = 0;
                short bombItem1Id = 0;
                short bombItem2Id = 0;
                float explodeTime = 0f;
                short pickedPlayerId = 0;
                byte bulletId = 0;
                MODELITEM pickItemModel = MODELITEM.NONE;
                int itemCount = packetReader.ReadInt16();
                bool hostMigrate = packetReader.ReadByte() == 1;
                for (int i = 0; i < itemCount; i++)
                {
                    MODELITEM modeltype = (MODELITEM) packetReader.ReadInt16();
                    short gemItemId = packetReader.ReadInt16();
                    GEMITEMSTATE itemState = (GEMITEMSTATE) packetReader.ReadByte();
                    int animState = packetReader.ReadByte();
                    short itemHit = packetReader.ReadByte();
                    float moveSpeed = packetReader.ReadSingle();
                    Vector3 itemPosition = packetReader.ReadVector3();
                    Vector3 rotation = packetReader.ReadVector3();
                    Vector3 moveVector = packetReader.ReadVector3();
                    Vector3 upVector = packetReader.ReadVector3();
                    short hostItemId = packetReader.ReadInt16();
                    SvTrackPoints track = null;
                    if (hostMigrate)
                    {
                        track = SvTrackPoints.ReceiveTrackPoints(packetReader);
                    }
                    SvGemItem item = GetGemItemFromListByGemItemId(gemItemId);
                    switch (modeltype)
                    {
                        case MODELITEM.THROWAXE:
                            pickedPlayerId = packetReader.ReadInt16();
                            bulletId = packetReader.ReadByte();
                            if (item == null)
                            {
                                item = AddGemItemThrowAxe(ref itemPosition, ref rotation, pickedPlayerId, bulletId);
                            }
                            break;

                        case MODELITEM.GRENADE:
                            explodeTime = packetReader.ReadSingle();
                            pickedPlayerId = packetReader.ReadInt16();
                            bulletId = packetReader.ReadByte();
                            item = AddGemItemGrenade(ref itemPosition, ref rotation, explodeTime, pickedPlayerId, bulletId);
                            break;

                        case MODELITEM.AMMOBOX:
                            bulletCount = packetReader.ReadInt16();
                            if (item == null)
                            {
                                item = AddGemItemAmmoBox(ref itemPosition, rotation.Y, bulletCount);
                            }
                            break;

                        case MODELITEM.DRONE:
                            if (item == null)
                            {
                                item = AddGemItemDrone(null);
                            }
                            break;

                        case MODELITEM.BLACKBIRD:
                            scale = packetReader.ReadSingle();
                            if (item == null)
                            {
                                item = AddGemItemBlackBird(null, Vector3.Zero, scale, false);
                            }
                            break;

                        case MODELITEM.DRONEPLANE:
                            bombItem1Id = packetReader.ReadInt16();
                            if (item == null)
                            {
                                item = AddGemItemDronePlane(bombItem1Id);
                            }
                            break;

                        case MODELITEM.JETPLANE:
                            bombItem1Id = packetReader.ReadInt16();
                            bombItem2Id = packetReader.ReadInt16();
                            if (item == null)
                            {
                                item = AddGemItemJetPlane(hostItemId, bombItem1Id, bombItem2Id, false);
                            }
                            break;

                        case MODELITEM.PLANEBOMB:
                            scale = packetReader.ReadSingle();
                            if (item == null)
                            {
                                item = AddGemItemPlaneBomb(ref itemPosition, ref rotation, scale);
                            }
                            break;

                        case MODELITEM.PICKITEM:
                            pickItemModel = (MODELITEM) packetReader.ReadInt16();
                            scale = packetReader.ReadSingle();
                            if (item == null)
                            {
                                item = AddGemItemPickItem(pickItemModel, ref itemPosition, rotation.Y, scale);
                            }
                            break;

                        case MODELITEM.SPACESHIP_BIG:
                            if (item == null)
                            {
                                item = AddGemItemSpaceShipBig(mapGame);
                            }
                            break;

                        case MODELITEM.SPACESHIP_ALIEN:
                            if (item == null)
                            {
                                item = AddGemItemSpaceShipAlien(mapGame);
                            }
                            break;
                    }
                    if (item != null)
                    {
                        item.gemItemId = gemItemId;
                        item.gemItemState = itemState;
                        item.animPrevState = item.animState;
                        item.animState = animState;
                        item.itemHit = itemHit;
                        item.moveSpeed = moveSpeed;
                        item.itemMoveVector = moveVector;
                        item.itemUpVector = upVector;
                        item.simulationState.position = itemPosition;
                        item.simulationState.rotation = rotation;
                        item.simulationState.moveVector = moveVector;
                        item.simulationState.upVector = upVector;
                        item.previousState = item.simulationState;
                        item.displayState = item.simulationState;
                        item.combinedBulletCount = bulletCount;
                        item.hostItem = GetGemItemFromListByGemItemId(hostItemId);
                        item.gemItemTrack = track;
                        item.MoveItemPosition(itemPosition);
                        item.AdjustColAndDrawBoxes();
                    }
                }
                // After a migration snapshot the session is marked as migrated and any pending
                // outgoing records are discarded.
                if (hostMigrate)
                {
                    SvNetworkSession.hostMigrateSuccess = true;
                    lock (gemItemNetworkList)
                    {
                        gemItemNetworkList.Clear();
                    }
                }
            }
        }

        /// <summary>
        /// Schedules all items to expire: ammo boxes after 5 s, everything else on the next tick.
        /// Only the host counts lifetimes down, so End methods and removal happen there.
        /// </summary>
        public static void RemoveAllItems()
        {
            foreach (SvGemItem item in gemItemList)
            {
                switch (item.gemItemType)
                {
                    case MODELITEM.THROWAXE:
                        item.timeToLive = 0.01f;
                        break;

                    case MODELITEM.GRENADE:
                        item.timeToLive = 0.01f;
                        break;

                    case MODELITEM.AMMOBOX:
                        item.timeToLive = 5f;
                        break;

                    case MODELITEM.DRONE:
                        item.timeToLive = 0.01f;
                        break;

                    case MODELITEM.BLACKBIRD:
                        item.timeToLive = 0.01f;
                        break;

                    case MODELITEM.DRONEPLANE:
                        item.timeToLive = 0.01f;
                        break;

                    case MODELITEM.JETPLANE:
                        item.timeToLive = 0.01f;
                        break;

                    case MODELITEM.PLANEBOMB:
                        item.timeToLive = 0.01f;
                        break;

                    case MODELITEM.PICKITEM:
                        item.timeToLive = 0.01f;
                        break;

                    case MODELITEM.SPACESHIP_BIG:
                        item.timeToLive = 0.01f;
                        break;

                    case MODELITEM.SPACESHIP_ALIEN:
                        item.timeToLive = 0.01f;
                        break;
                }
            }
        }

        /// <summary>
        /// Master list of live items. Methods lock it while iterating or changing it, and several
        /// of them nest the gemItemNetworkList lock inside.
        /// </summary>
        public static List<SvGemItem> gemItemList = new List<SvGemItem>();
    }
}
