/*
 * Manages one player's held weapon: a static catalogue of weapon definitions and skin textures
 * loaded in stages, per-weapon ammo counters, and a per-frame animation state machine for
 * reloading, switching, recoil, running, throwing and knife stabbing. Action methods such as
 * FireWeapon, FireExtraWeapon, ReloadWeapon and ChangeWeapon check the current state and then set
 * animState plus pending counts or a pending weapon. Update advances the angles each frame and
 * applies the pending reload or weapon swap when the weapon reaches the bottom of its lowered
 * pose. UpdateWeaponPositionToPlayer turns the angles, scope blend and kick into the HUD model's
 * transform, CopyRenderData snapshots it, and DrawGameObject renders the snapshot with the chosen
 * skin. Ammo, fullness and per-player skin arrays are all indexed by the weapon enum value minus
 * one.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using SkinnedModel;

using LanveLio;

namespace NorroFenPlayLibrary
{
    /// <summary>
    /// One instance per player: static members hold the shared catalogue and skin textures, and
    /// instance members hold that player's ammo, animation state and HUD model.
    /// </summary>
    public class SvWeapon 
    {
        // turn async content load on or off
        private static int contentLoadStage = -1;

        // static info of all weapons available
        public static List<WeaponData> weaponList = new List<WeaponData>();


        // weapon status/animation variables
        public WEAPONITEM weaponNumber = WEAPONITEM.WEAPON_NONE;
        /// <summary>
        /// Owning player, whose eye position, camera angles, run state and player type this class
        /// reads and in places writes (recoil lift, explosion shake, HP when a grenade goes off in
        /// hand).
        /// </summary>
        private NorroFenPlayer playerOwner;
        public NorroFenObject playerHudWeaponObject;
        public NorroFenObject playerHudWeaponAddObject = null;
        /// <summary>
        /// Definition of the weapon currently in hand; it stays null until ChangeWeapon or
        /// SetChangedWeapon assigns one, and most methods dereference it, so a weapon must be
        /// selected before Update, FireWeapon or drawing.
        /// </summary>
        public WeaponData weaponData;            // extra weapon data, that may override certain values from real weapon
        /// <summary>
        /// Definition of the throwable or knife started by FireExtraWeapon; its bullet, cluster,
        /// precision and vibration values drive the release shot while weaponData may already point
        /// at the hand model.
        /// </summary>
        public WeaponData weaponExtraData;

        public string showHudSelectedWeapon = "";
        public string showHudAmmoLeft = "";
        /// <summary>
        /// Current magazine per weapon slot, indexed by (int)WEAPONITEM - 1; for throwables and the
        /// knife this is the carried count.
        /// </summary>
        public int[] bulletLoadedCount;
        /// <summary>
        /// Spare rounds per slot; ReloadWeapon plans how many move into the magazine, and Update
        /// moves them at the bottom of RELOAD_DOWN.
        /// </summary>
        public int[] bulletSpareCount;
        /// <summary>
        /// Set when a slot reaches its maximum through pickup or renewal; cleared when an extra
        /// item is thrown or a reload starts. Read by GetAmmoFull and GetExtraWeaponFull.
        /// </summary>
        public bool[] bulletsFull;
        /// <summary>
        /// Chosen by UpdateTypeOfWeapon: true for secondary weapons and the knife.
        /// </summary>
        public bool pistolPose = false;

        /// <summary>
        /// Animation states. IDLE is the state in which reloading, removing or an animated switch
        /// may start; FireWeapon with trigger 1 and FireExtraWeapon also accept SHOOT_DOWN.
        /// </summary>
        public enum ANIMSTATE
        {
            IDLE,
            RELOAD_DOWN,
            RELOAD_BACK,
            SHOOT_UP,
            SHOOT_DOWN,
            RUN_DOWN,
            RUN_BACK,
            THROW_DOWN,
            THROW_UP,
            /// <summary>
            /// Held wind-up after THROW_UP; FireExtraWeapon leaves it when called with the trigger
            /// released.
            /// </summary>
            THROW_READY,
            THROW_SHOOT,
            STAB_LEFT,
            STAB_BACK,
        }

        /// <summary>
        /// Seconds left before the next shot may fire; set to fireSpeedRate on each shot and
        /// counted down at the start of every FireWeapon call, even while running.
        /// </summary>
        private float shootSpeedTimeOut = 0;
        private ANIMSTATE animState = ANIMSTATE.IDLE;

        /// <summary>
        /// Pitch offset in radians added to the HUD weapon: negative lowers it (reload, run,
        /// throw), positive raises it (shot recoil).
        /// </summary>
        public float animAngle = 0;
        public float throwAngle = 0;
        public float stabAngle = 0;

        /// <summary>
        /// -60 degrees is about -1.047 rad; at reloadAnimSpeed 4 rad/s lowering or raising takes
        /// about 0.26 s. Update clamps animAngle to exactly this value, which lets ChangeWeapon
        /// test it with ==.
        /// </summary>
        private static float reloadMaxAngle = MathHelper.ToRadians(-60);
        private static float reloadAnimSpeed = 4;

        private static float shootAnimSpeedUp = 4f;
        private static float shootAnimSpeedDown = 3f;

        private static float throwAnimSpeedUp = 6f;
        private static float throwAnimSpeedShoot = 10f;

        private static float stabAnimSpeed = 5f;

        /// <summary>
        /// Seconds to hold before moving on; reused for the reload time, the 0.5 s switch pause and
        /// the 0.1 s throw follow-through.
        /// </summary>
        private float reloadWait = 0;
        /// <summary>
        /// Weapon swapped in by SetChangedWeapon when the lowering animation bottoms out;
        /// WEAPON_NONE means the bottom applies the pending reload counts instead.
        /// </summary>
        private WEAPONITEM reloadChangeWeapon = WEAPONITEM.WEAPON_NONE;

        /// <summary>
        /// Rounds to add to the magazine and subtract from spare, computed by ReloadWeapon and
        /// applied by Update only at the bottom of the reload animation.
        /// </summary>
        private int reloadReloadBulletCount = 0;
        private int reloadRemoveBulletCount = 0;

        /// <summary>
        /// Running lowers the weapon to -15 degrees at 4 rad/s, about 0.065 s.
        /// </summary>
        private static float runMaxAngle = MathHelper.ToRadians(-15);
        private static float runAnimSpeed = 4;

        /// <summary>
        /// THROW_UP raises throwAngle to 120 degrees (about 2.09 rad) at 6 rad/s, about 0.35 s.
        /// </summary>
        private static float throwMaxAngle = MathHelper.ToRadians(120);
        private static float stabStartAngle = MathHelper.ToRadians(40);
        /// <summary>
        /// STAB_LEFT grows stabAngle to 60 degrees at 5 rad/s, about 0.21 s; stabStartAngle and
        /// stabFactorAngle shape the knife offset in UpdateWeaponPositionToPlayer.
        /// </summary>
        private static float stabMaxAngle = MathHelper.ToRadians(60);
        private static float stabFactorAngle = 2.25f;

        /// <summary>
        /// Handle to the local player's reload sound, kept so ChangeWeapon can stop it when a
        /// switch interrupts the reload.
        /// </summary>
        private NorroFenSound reloadSound = null;

        /// <summary>
        /// Recoil push in Z, grown in SHOOT_UP up to animMaxKickPos; added to the HUD model offset
        /// and, halved, to the eye height.
        /// </summary>
        private Vector3 animKickPos = Vector3.Zero;
        /// <summary>
        /// Vertical kick for the scope view and muzzle flash, held between 0 and 100 and returned
        /// by ScopeKickAdjust.
        /// </summary>
        private Vector2 sniperKickAdjust = Vector2.Zero;

        /// <summary>
        /// Smoothed copies of the camera angles that the HUD model follows with a lag; the diff is
        /// how far the model trails the camera in yaw and shifts the flash sideways.
        /// </summary>
        private float weaponHudUpDownAngle;
        private float weaponHudLeftRightAngle;
        private float weaponHudLeftRightAngleDiff;

        /// <summary>
        /// Only one of these flags drives animScopeMove at a time; starting with scopeWeaponOff
        /// true makes the first Update clamp animScopeMove to 0 and clear the flag.
        /// </summary>
        private bool scopeWeaponOn = false;
        private bool scopeWeaponOff = true;
        private float animScopeSpeed = 7f;
        /// <summary>
        /// Scope blend from 0 (hip) to 1 (fully scoped); it selects precision, hides the crosshair
        /// above 0.7 and lerps HUD and flash positions.
        /// </summary>
        private float animScopeMove = 0;

        /// <summary>
        /// 0 means no flash; otherwise an elapsed-time counter started at 0.1 that Update drives
        /// through a grow phase and a fade phase.
        /// </summary>
        public float flashAnimState = 0;
        public float flashAnimScale = 0;
        public float flashDrawScale = 0;
        public float flashAnimAlpha = 0;
        /// <summary>
        /// Flash anchor lerped between the weapon's normal and scoped positions on each positioning
        /// call; flashPosShoot freezes it, plus kick and yaw lag, when a flash starts.
        /// </summary>
        public Vector2 flashRelPos = Vector2.Zero;
        public Vector2 flashPosShoot = Vector2.Zero;
        public float flashRotation = 0;

        /// <summary>
        /// Shared skin textures stored as pairs: the white variant at an even index and the colour
        /// variant at the next odd index.
        /// </summary>
        private static Texture2D[] weaponModelSkins;
        /// <summary>
        /// Per-player skin for each weapon slot, filled by SetWeaponSkins; weaponPlayerSkin is the
        /// entry for the weapon in hand and is applied at draw time.
        /// </summary>
        Texture2D[] weaponPlayerSkins;
        Texture2D weaponPlayerSkin;

        /// <summary>
        /// Set by RemoveWeapon to hold the weapon at the bottom of RELOAD_DOWN without counting
        /// reloadWait; cleared by ChangeWeapon.
        /// </summary>
        public bool stayDown = false;
        /// <summary>
        /// Grenade fuse in seconds while held; FireExtraWeapon counts it down during the throw
        /// states and passes the remainder to the thrown projectile.
        /// </summary>
        public float explodeTime = 0;
        /// <summary>
        /// Weapon to restore after a throw or stab, or WEAPON_NONE when no swap took place at the
        /// start of the throw.
        /// </summary>
        public WEAPONITEM prevWeaponNumberThrow;

        /// <summary>
        /// Arrays get 11 slots to match the enum-minus-one indexing. SetWeaponSkins reads the
        /// static weaponModelSkins, so LoadContent must have created that array before any SvWeapon
        /// is built, or the constructor throws; the default skins are the white variants.
        /// </summary>
        public SvWeapon(NorroFenPlayer player)
        {
            playerOwner = player;
            ClearAnimStates();

            bulletLoadedCount = new int[11];
            bulletSpareCount = new int[11];
            bulletsFull = new bool[11];

            playerHudWeaponObject = new NorroFenObject();
            playerHudWeaponAddObject = null;

            showHudSelectedWeapon = "";
            showHudAmmoLeft = "";

            weaponPlayerSkins = new Texture2D[11];
            SetWeaponSkins(false);
        }
        /// <summary>
        /// Staged loader: a call with loadStage 0 builds the weapon catalogue and skin array, and a
        /// call with loadStage 1 or more also loads the twenty skin textures, so calling with 0 and
        /// then 1 spreads the work over two calls while a single call with 1 does both.
        /// </summary>
        public static void LoadContent(ContentManager content, int loadStage)
        {
            // background load queue for all weapon stuff
            if (contentLoadStage < 0 && contentLoadStage < loadStage)
            {
                // Clearing keeps entries from being added twice if the list already holds items.
                if (weaponList.Count > 0)
                {
                    weaponList.Clear();
                }
                // Order matters: this pistol entry is weaponList[0], the fallback ChangeWeapon
                // uses when a requested weapon is not in the catalogue.
                weaponList.Add(new WeaponData(content, WEAPONITEM.WEAPON_PISTOL, WEAPONTYPE.SECONDARY, "Broomhandle", 0, 
                    "weapons/pistol/pistolStatic", "misc/snap_pistol_broomhandle", new Vector3(0.1f, -0.00f, -0.05f), new Vector3(-0.13f, -0.00f, 0.15f),
                    Vector3.Zero, "", "",
                    1.0f, Vector3.Zero, Vector3.Zero,
                    "pistol_shot", "pistol_reload", 0.5f, 0.8f, MODELITEM.BULLET, true,
                    0, 5, 25, 10, 1, 0f, 0.04f, 0.025f, 10f, 0.1f,
                    new Vector2(100f, 18f), new Vector2(0, 10),
                    0.7f, "weapons/lowres/pistol/pistol_lowres", 3.07f, new Vector3(-131.799f, 183.901f, 9.5f), new Vector3(2.5918f, 5.0897f, -1.6862f), "Billboard/sideFlash",
                    0.7f, new Vector3(-40, 8, -0.5f), Vector3.Zero, 0.1f, 0.3f, 0.3f));

                weaponList.Add(new WeaponData(content, WEAPONITEM.WEAPON_REVOLVER, WEAPONTYPE.SECONDARY, "Highway Patrol", 20, 
                    "weapons/revolver/Revolver_GameReady", "misc/snap_revolver", new Vector3(0.2f, -0.00f, -0.05f), new Vector3(-0.13f, -0.00f, 0.15f),
                    Vector3.Zero, "", "",
                    1.0f, Vector3.Zero, Vector3.Zero,
                    "revolver_shot", "revolver_reload", 1.9f, 1.0f, MODELITEM.BULLET, true,
                    0, 5, 10, 30, 1, 0f, 0.04f, 0.03f, 10f, 0.1f,
                    new Vector2(175f, 18f), new Vector2(0, 5),
                    0.7f, "weapons/lowres/revolver/revolver_lowres", 3.07f, new Vector3(-131.799f, 183.901f, 9.5f), new Vector3(2.5918f, 5.0897f, -1.6862f), "Billboard/sideFlash",
                    0.7f, new Vector3(-38, 8, -0.5f), Vector3.Zero, 0.1f, 0.3f, 0.3f));

                weaponList.Add(new WeaponData(content, WEAPONITEM.WEAPON_SHOTGUN, WEAPONTYPE.PRIMARY, "Bulldozer", 0,
                    "weapons/shotgun/shotgunStatic", "misc/snap_shotgun_bulldozer", new Vector3(0.05f, -0.00f, 0.1f), new Vector3(-0.135f, 0.02f, 0.2f),
                    Vector3.Zero, "", "",
                    1.0f, Vector3.Zero, Vector3.Zero,
                    "shotgun_shot", "shotgun_reload", 2.5f, 1.0f, MODELITEM.BULLET, true,
                    0, 10, 90, 5, 5, 0f, 0.1f, 0.05f, 10f, 0.1f,
                    new Vector2(87f, 27f), new Vector2(0, 15),
                    1.5f, "weapons/lowres/shotgun/shotgun_lowres", 3.75f, new Vector3(-137.399f, 90.199f, 48.60f), new Vector3(2.9618f, 4.9697f, -1.7762f), "Billboard/sideFlash",
                    1.5f, new Vector3(-3, 1f, 0), Vector3.Zero, 0.2f, 1f, 0.0f));

                weaponList.Add(new WeaponData(content, WEAPONITEM.WEAPON_RIFLE, WEAPONTYPE.PRIMARY, "Tommy Gun", 1,
                    "weapons/rifle/rifleStatic", "misc/snap_rifle_tommy gun", new Vector3(0.05f, -0.00f, 0.1f), new Vector3(-0.142f, 0.02f, 0.15f),
                    Vector3.Zero, "", "",
                    1.0f, Vector3.Zero, Vector3.Zero,
                    "rifle_shot", "rifle_reload", 2.5f, 0.9f, MODELITEM.BULLET, true,
                    0, 30, 90, 15, 1, 0.1f, 0.05f, 0.01f, 10f, 0.1f,
                    new Vector2(80f, 25f), new Vector2(0, 10),
                    1.0f, "weapons/lowres/rifle/rifle_lowres", 3.17f, new Vector3(-128.798f, 62.299f, 54.7f), new Vector3(3.1018f, 5.0897f, -1.6862f), "Billboard/sideFlash",
                    1f, new Vector3(-16, 0, 0), Vector3.Zero, 0.15f, 0.8f, 0.2f));

                weaponList.Add(new WeaponData(content, WEAPONITEM.WEAPON_SNIPER, WEAPONTYPE.PRIMARY, "Sharp Shooter", 5,
                    "weapons/sniper/sniper2", "misc/snap_sniper_sharpshooter", new Vector3(0.00f, -0.00f, -0.05f), new Vector3(-0.168f, 0.03f, 0.05f),
                    Vector3.Zero, "", "",
                    1.0f, Vector3.Zero, Vector3.Zero,
                    "sniper_shot", "sniper_reload", 0.3f, 0.9f, MODELITEM.BULLET, true,
                    1, 1, 25, 35, 1, 0f, 0.06f, 0.005f, 10f, 0.1f,
                    new Vector2(73f, 35f), new Vector2(0, 10),
                    1.0f, "weapons/lowres/sniper/sniper_lowres", 3.17f, new Vector3(-127.798f, 90.799f, 54.7f), new Vector3(3.1018f, 5.0897f, -1.6862f), "Billboard/sideFlash",
                    1.0f, new Vector3(-28, 0.0f, 0.5f), Vector3.Zero, 0.15f, 1f, 0.3f));

                weaponList.Add(new WeaponData(content, WEAPONITEM.WEAPON_HECATE, WEAPONTYPE.PRIMARY, "Hecate", 15,
                    "weapons/sniperH/Hectate_GameReady", "misc/snap_hecate", new Vector3(0.00f, -0.00f, -0.05f), new Vector3(-0.22f, 0.01f, 0.05f),
                    Vector3.Zero, "", "",
                    1.0f, Vector3.Zero, Vector3.Zero,
                    "hecate_shot", "hecate_reload", 0.5f, 1.5f, MODELITEM.BULLET, true,
                    2, 1, 25, 50, 1, 0f, 0.06f, 0.005f, 10f, 0.1f,
                    new Vector2(73f, 35f), new Vector2(0, 10),
                    1.0f, "weapons/lowres/sniperH/hecate_lowres", 9.0401f, new Vector3(-127.598f, 80.299f, 54.7f), new Vector3(3.1018f, 5.0897f, -1.6862f), "Billboard/sideFlash",
                    0.5f, new Vector3(-20, 0.0f, 0.5f), Vector3.Zero, 0.15f, 1f, 0.3f));

                weaponList.Add(new WeaponData(content, WEAPONITEM.WEAPON_BMCR, WEAPONTYPE.PRIMARY, "BMCR", 10,
                    "weapons/bmcr/BMCR_GameReady", "misc/snap_bmcr", new Vector3(0.06f, -0.00f, 0.1f), new Vector3(-0.142f, 0.02f, 0.15f),
                    Vector3.Zero, "", "",
                    1.0f, Vector3.Zero, Vector3.Zero,
                    "bmcr_shot", "bmcr_reload", 1.0f, 2.0f, MODELITEM.BULLET, true,
                    0, 30, 120, 20, 1, 0.1f, 0.04f, 0.01f, 10f, 0.1f,
                    new Vector2(80f, 25f), new Vector2(0, 10),
                    1.0f, "weapons/lowres/bmcr/bmcr_lowres", 4.07f, new Vector3(-127.798f, 63.799f, 54.7f), new Vector3(3.1018f, 5.0897f, -1.6862f), "Billboard/sideFlash",
                    1.0f, new Vector3(-3, -1f, 0.0f), Vector3.Zero, 0.15f, 1f, 0.3f));

                weaponList.Add(new WeaponData(content, WEAPONITEM.WEAPON_L96, WEAPONTYPE.PRIMARY, "L96", 25,
                    "weapons/sniperL96/L96_GameReady", "misc/snap_l96", new Vector3(0.00f, 0.00f, 0.05f), new Vector3(-0.22f, 0.005f, 0.21f),
                    Vector3.Zero, "", "",
                    1.0f, Vector3.Zero, Vector3.Zero,
                    "l96_shot", "l96_reload", 0.2f, 1.5f, MODELITEM.BULLET, true,
                    3, 1, 25, 50, 1, 0f, 0.06f, 0.005f, 10f, 0.1f,
                    new Vector2(73f, 35f), new Vector2(0, 10),
                    1.1f, "weapons/lowres/sniperL96/L96_lowres", 3.05f, new Vector3(-124.398f, 88.099f, 51.1f), new Vector3(3.1018f, 5.0897f, -1.6862f), "Billboard/sideFlash",
                    1.0f, new Vector3(-30, 0.0f, 0f), Vector3.Zero, 0.15f, 1f, 0.3f));

                // The throwaxe and grenade both use the throwhand model and name a separate
                // thrown-item model and joint; being EXTRA, they are refilled by
                // RenewAllExtraWeaponAmmo and listed only in EXTRA menus.
                weaponList.Add(new WeaponData(content, WEAPONITEM.WEAPON_HAND_THROWAXE, WEAPONTYPE.EXTRA, "Throwaxe", 0,
                    "weapons/hand/throwhand", "misc/snap_throwaxe", new Vector3(0.155f, 0.013f, 0.159f), new Vector3(0.155f, 0.013f, 0.159f),
                    new Vector3(0, 60, 0), "weapons/axe/throwaxe", "Joint.4",
                    1.15f, new Vector3(-185.5f, 119.9f, -55.0f), new Vector3(0.561f, 2.024f, -0.559f), "throw", "", 0.5f, 0.8f, MODELITEM.THROWAXE, false,
                    0, 3, 0, 35, 1, 0f, 0.005f, 0.005f, 0f, 0f,
                    Vector2.Zero, Vector2.Zero,
                    0.0f, "weapons/axe/throwaxe", 0.83f, new Vector3(-130.7987f, 163.0008f, 69.5999f), new Vector3(4.1818f, 4.9697f, -1.5562f), "",
                    0, Vector3.Zero, Vector3.Zero, 0, 0, 0));

                weaponList.Add(new WeaponData(content, WEAPONITEM.WEAPON_HAND_GRENADE, WEAPONTYPE.EXTRA, "Grenade", 0,
                    "weapons/hand/throwhand", "misc/snap_grenade", new Vector3(0.155f, 0.013f, 0.159f), new Vector3(0.155f, 0.013f, 0.159f),
                    new Vector3(0, 60, 0), "weapons/grenade/grenade", "Joint.4",
                    1.40f, new Vector3(-177.0f, 42.0f, -6.0f), new Vector3(-0.843f, 0, -0.411f), "throw", "", 0.5f, 0.8f, MODELITEM.GRENADE, false,
                    0, 2, 0, 0, 1, 0f, 0.005f, 0.005f, 0f, 0f,
                    Vector2.Zero, Vector2.Zero,
                    0.0f, "weapons/grenade/grenade", 1.13f, new Vector3(-133.3989f, 175.0015f, 16.5f), new Vector3(2.5918f, 5.0897f, -1.6862f), "",
                    0, Vector3.Zero, Vector3.Zero, 0, 0, 0));

                // MODELITEM.KNIFE is the bullet type that the stab branch of Update passes on to
                // CheckStabHit.
                weaponList.Add(new WeaponData(content, WEAPONITEM.WEAPON_HAND_KNIFE, WEAPONTYPE.EXTRA, "Knife", 0,
                    "weapons/hand_knife/hand_knife", "misc/snap_knife", new Vector3(0.00f, -0.38f, 0.5f), new Vector3(0, -0.259f, 0.5f),
                    Vector3.Zero, "", "",
                    1.0f, Vector3.Zero, Vector3.Zero,
                    "throw", "", 0.5f, 0.8f, MODELITEM.KNIFE, false,
                    0, -1, 0, 8, 1, 0f, 0.0f, 0.00f, 0f, 0f,
                    Vector2.Zero, Vector2.Zero,
                    0.0f, "weapons/knife/knife", 0.83f, new Vector3(-132.9f, 179.8f, 2.5f), new Vector3(4.4418f, 4.9697f, -0.2962f), "",
                    0, Vector3.Zero, Vector3.Zero, 0, 0, 0));

                // Twenty slots: ten skin families, each with a white and a colour texture; grenade
                // and throwaxe share the HAND pair.
                weaponModelSkins = new Texture2D[20];

                contentLoadStage = 0;
            }

            if (contentLoadStage < 1 && contentLoadStage < loadStage)
            {
                // Load weapon skins, to later switch mesh texture
                weaponModelSkins[0] = NorroFenLib.LoadTextureThreadSafe(content, "Models/weapons/skins/PISTOL_White");
                weaponModelSkins[1] = NorroFenLib.LoadTextureThreadSafe(content, "Models/weapons/skins/PISTOL_Color");

                weaponModelSkins[2] = NorroFenLib.LoadTextureThreadSafe(content, "Models/weapons/skins/REVOLVER_White");
                weaponModelSkins[3] = NorroFenLib.LoadTextureThreadSafe(content, "Models/weapons/skins/REVOLVER_Color");

                weaponModelSkins[4] = NorroFenLib.LoadTextureThreadSafe(content, "Models/weapons/skins/SHOOTGUN_White");
                weaponModelSkins[5] = NorroFenLib.LoadTextureThreadSafe(content, "Models/weapons/skins/SHOOTGUN_Color");

                weaponModelSkins[6] = NorroFenLib.LoadTextureThreadSafe(content, "Models/weapons/skins/RIFLE_White");
                weaponModelSkins[7] = NorroFenLib.LoadTextureThreadSafe(content, "Models/weapons/skins/RIFLE_Color");

                weaponModelSkins[8] = NorroFenLib.LoadTextureThreadSafe(content, "Models/weapons/skins/SNIPER_White");
                weaponModelSkins[9] = NorroFenLib.LoadTextureThreadSafe(content, "Models/weapons/skins/SNIPER_Color");

                weaponModelSkins[10] = NorroFenLib.LoadTextureThreadSafe(content, "Models/weapons/skins/HECATE_White");
                weaponModelSkins[11] = NorroFenLib.LoadTextureThreadSafe(content, "Models/weapons/skins/HECATE_Color");

                weaponModelSkins[12] = NorroFenLib.LoadTextureThreadSafe(content, "Models/weapons/skins/BMCR_White");
                weaponModelSkins[13] = NorroFenLib.LoadTextureThreadSafe(content, "Models/weapons/skins/BMCR_Color");

                weaponModelSkins[14] = NorroFenLib.LoadTextureThreadSafe(content, "Models/weapons/skins/HAND_White");
                weaponModelSkins[15] = NorroFenLib.LoadTextureThreadSafe(content, "Models/weapons/skins/HAND_Color");

                weaponModelSkins[16] = NorroFenLib.LoadTextureThreadSafe(content, "Models/weapons/skins/KNIFE_White");
                weaponModelSkins[17] = NorroFenLib.LoadTextureThreadSafe(content, "Models/weapons/skins/KNIFE_Color");

                weaponModelSkins[18] = NorroFenLib.LoadTextureThreadSafe(content, "Models/weapons/skins/L96_White");
                weaponModelSkins[19] = NorroFenLib.LoadTextureThreadSafe(content, "Models/weapons/skins/L96_Color");

                // done background loading
                contentLoadStage = 1;
            }
        }
        /// <summary>
        /// Fills the per-player skin table from the shared pairs, choosing the odd colour index or
        /// the even white index of each family. It does not touch weaponPlayerSkin, so the weapon
        /// already in hand keeps its skin until SetChangedWeapon runs again.
        /// </summary>
        public void SetWeaponSkins(bool colored)
        {
            // get mesh and set skins to weapons
            if (colored)
            {
                weaponPlayerSkins[(int)WEAPONITEM.WEAPON_PISTOL - 1] = weaponModelSkins[1];
                weaponPlayerSkins[(int)WEAPONITEM.WEAPON_REVOLVER - 1] = weaponModelSkins[3];
                weaponPlayerSkins[(int)WEAPONITEM.WEAPON_SHOTGUN - 1] = weaponModelSkins[5];
                weaponPlayerSkins[(int)WEAPONITEM.WEAPON_RIFLE - 1] = weaponModelSkins[7];
                weaponPlayerSkins[(int)WEAPONITEM.WEAPON_SNIPER - 1] = weaponModelSkins[9];
                weaponPlayerSkins[(int)WEAPONITEM.WEAPON_HECATE - 1] = weaponModelSkins[11];
                weaponPlayerSkins[(int)WEAPONITEM.WEAPON_BMCR - 1] = weaponModelSkins[13];
                // Grenade and throwaxe both take the HAND texture because both are drawn with the
                // throwhand model.
                weaponPlayerSkins[(int)WEAPONITEM.WEAPON_HAND_GRENADE - 1] = weaponModelSkins[15];
                weaponPlayerSkins[(int)WEAPONITEM.WEAPON_HAND_THROWAXE - 1] = weaponModelSkins[15];
                weaponPlayerSkins[(int)WEAPONITEM.WEAPON_HAND_KNIFE - 1] = weaponModelSkins[17];
                weaponPlayerSkins[(int)WEAPONITEM.WEAPON_L96 - 1] = weaponModelSkins[19];
            }
            else
            {
                weaponPlayerSkins[(int)WEAPONITEM.WEAPON_PISTOL - 1] = weaponModelSkins[0];
                weaponPlayerSkins[(int)WEAPONITEM.WEAPON_REVOLVER - 1] = weaponModelSkins[2];
                weaponPlayerSkins[(int)WEAPONITEM.WEAPON_SHOTGUN - 1] = weaponModelSkins[4];
                weaponPlayerSkins[(int)WEAPONITEM.WEAPON_RIFLE - 1] = weaponModelSkins[6];
                weaponPlayerSkins[(int)WEAPONITEM.WEAPON_SNIPER - 1] = weaponModelSkins[8];
                weaponPlayerSkins[(int)WEAPONITEM.WEAPON_HECATE - 1] = weaponModelSkins[10];
                weaponPlayerSkins[(int)WEAPONITEM.WEAPON_BMCR - 1] = weaponModelSkins[12];
                weaponPlayerSkins[(int)WEAPONITEM.WEAPON_HAND_GRENADE - 1] = weaponModelSkins[14];
                weaponPlayerSkins[(int)WEAPONITEM.WEAPON_HAND_THROWAXE - 1] = weaponModelSkins[14];
                weaponPlayerSkins[(int)WEAPONITEM.WEAPON_HAND_KNIFE - 1] = weaponModelSkins[16];
                weaponPlayerSkins[(int)WEAPONITEM.WEAPON_L96 - 1] = weaponModelSkins[18];
            }
        }

        /// <summary>
        /// Builds menu entries for every catalogue weapon of the requested type whose menu texture
        /// exists, keyed by the weapon enum value. Locked text is filled only when the rank
        /// requirement is above 0. A modelEnum repeated within one type would make Dictionary.Add
        /// throw.
        /// </summary>
        public static Dictionary<int, MenuSubItem> GetWeaponMenuList(WEAPONTYPE weaponType, float menuTextureScale)
        {
            // create sub menu of loaded weapons
            Dictionary<int, MenuSubItem> menuDir = new Dictionary<int, MenuSubItem>();

            // Holds the lock on weaponList for the whole scan; it only excludes other code that
            // locks the same list.
            lock (weaponList)
            {
                for (int i = 0; i < weaponList.Count; i++)
                {
                    if (weaponList[i].weaponType == weaponType && weaponList[i].weaponTexture != null)
                    {
                        // everything usable
                        MenuSubItem addItem = new MenuSubItem();
                        addItem.menuId = (int)weaponList[i].modelEnum;		// search weapon in list
                        addItem.menuText = weaponList[i].modelDisplayName;
                        addItem.menuTexture = weaponList[i].weaponTexture;
                        addItem.menuTextureScale = menuTextureScale;

                        addItem.locketToRank = weaponList[i].rankLevel;
                        addItem.lockedText = addItem.locketToRank > 0 ? SvRanks.GetUnlockTextFromRank(addItem.locketToRank) : "";

                        menuDir.Add(addItem.menuId, addItem);
                    }
                }
            }

            return menuDir;
        }
        /// <summary>
        /// Returns the rank the current weapon requires when the profile's rank is below it,
        /// otherwise 0; a null profile counts as unlocked. Example: rankLevel 15 and playerRank 10
        /// returns 15.
        /// </summary>
        private int IsWeaponUnlocked(SvProfileData currentProfile)
        {
            // check weapon/rank status
            if (currentProfile != null && currentProfile.playerRank < weaponData.rankLevel)
            {
                // locked, report rank back
                return weaponData.rankLevel;
            }
            // 0=available
            return 0;
        }

        /// <summary>
        /// Zeroes every slot and marks none full; the HUD ammo text is not refreshed here.
        /// </summary>
        public void ClearAllAmmo()
        {
            // no ammo, no weapon
            for (int i = 0; i < bulletLoadedCount.Length; i++)
            {
                bulletLoadedCount[i] = 0;
                bulletSpareCount[i] = 0;
                bulletsFull[i] = false;
            }
        }

        /// <summary>
        /// Refills only EXTRA entries to their defined loaded and spare counts and marks them full;
        /// primary and secondary ammo is untouched.
        /// </summary>
        public void RenewAllExtraWeaponAmmo()
        {
            // check weapon list to fill extra weapons to full ammo
            for (int i = 0; i < weaponList.Count; i++)
            {
                if (weaponList[i].weaponType == WEAPONTYPE.EXTRA)
                {
                    bulletLoadedCount[(int)weaponList[i].modelEnum - 1] = weaponList[i].bulletLoadedCount;
                    bulletSpareCount[(int)weaponList[i].modelEnum - 1] = weaponList[i].bulletSpareCount;
                    bulletsFull[(int)weaponList[i].modelEnum - 1] = true;
                }
            }
        }

        /// <summary>
        /// With renewAmmo false the switch is animated: the weapon lowers, waits 0.5 s, and Update
        /// calls SetChangedWeapon at the bottom. With renewAmmo true the switch happens at once,
        /// refills the new weapon, and falls back to weaponList[0] if the weapon is not in the
        /// catalogue. A weapon held down by RemoveWeapon is first reset to idle so the request can
        /// go on.
        /// </summary>
        public void ChangeWeapon(WEAPONITEM changeToWeapon, bool renewAmmo)
        {
            if (stayDown)
            {
                ClearAnimStates();
                stayDown = false;
            }

            // check states
            if (renewAmmo == false)
            {
                // While a reload sits at the bottom, a first request queues the new weapon and
                // stops the reload sound; a second request cancels the queued switch. In both
                // cases reloadWait restarts at 0.5 s.
                if (animState == ANIMSTATE.RELOAD_DOWN && animAngle == reloadMaxAngle)
                {
                    if (reloadChangeWeapon == WEAPONITEM.WEAPON_NONE)
                    {
                        // weapon change during reload
                        reloadWait = 0.5f;
                        reloadChangeWeapon = changeToWeapon;
                        if (reloadSound != null)
                        {
                            if (reloadSound.SoundPlaying())
                            {
                                // stop sound first
                                reloadSound.StopSound();
                            }
                        }
                    }
                    else
                    {
                        // toggled back
                        reloadWait = 0.5f;
                        reloadChangeWeapon = WEAPONITEM.WEAPON_NONE;
                    }
                    return;
                }
                else if (changeToWeapon == weaponNumber)
                {
                    // weapon is equiped
                    return;
                }
                else
                {
                    // Any other running animation (shooting, throwing, running, raising) blocks an
                    // animated switch.
                    if (animState != ANIMSTATE.IDLE)
                    {
                        // only change weapon while idle
                        return;
                    }
                }
            }

            // WEAPON_LAST steps to the next enum value, wrapping from 12 or more back to the
            // pistol; weaponNumber changes at once while weaponData keeps the old definition until
            // SetChangedWeapon runs.
            if (changeToWeapon == WEAPONITEM.WEAPON_LAST)
            {
                weaponNumber++;

                if ((int)weaponNumber >= 12)
                {
                    weaponNumber = WEAPONITEM.WEAPON_PISTOL;
                }

                // replace requested weapon with next weapon
                changeToWeapon = weaponNumber;

                // keep animState the same, as loaded
                UpdateTypeOfWeapon();
            }

            // check, if weapon pose is compatible
            if (renewAmmo)
            {
                // search weapon in list
                if (!SetChangedWeapon(changeToWeapon, renewAmmo))
                {
                    // weapon doesnt exist, replace with first weapon in list
                    weaponData = weaponList[0];
                    // This fallback sets only weaponData, weaponNumber and the pose; HUD model,
                    // skin and ammo are left as they were.
                    weaponNumber = weaponData.modelEnum;
                    UpdateTypeOfWeapon();
                    return;
                }
            }
            else
            {
                // Angles reset so RELOAD_DOWN starts from level; the queued weapon is swapped in
                // after the 0.5 s wait at the bottom.
                animState = ANIMSTATE.RELOAD_DOWN;
                animAngle = 0f;
                throwAngle = 0f;
                stabAngle = 0;

                // start changing weapon
                reloadWait = 0.5f;
                reloadChangeWeapon = changeToWeapon;
            }
        }

        /// <summary>
        /// Performs the swap by scanning weaponList for the enum. On a match it copies render data
        /// first, copies the catalogue HUD model into this player's HUD object, picks the skin and
        /// attachment, snaps the lagging HUD angles to the camera, optionally refills ammo, updates
        /// pose and HUD text, refreshes a local player's view and flags a full network update.
        /// Returns false with only reloadChangeWeapon changed.
        /// </summary>
        public bool SetChangedWeapon(WEAPONITEM changeToWeapon, bool renewAmmo)
        {
            // Cleared first, so the pending switch is consumed even when the weapon is missing and
            // Update does not retry it.
            reloadChangeWeapon = WEAPONITEM.WEAPON_NONE;

            for (int i = 0; i < weaponList.Count; i++)
            {
                if (weaponList[i].modelEnum == changeToWeapon)
                {
                    weaponNumber = changeToWeapon;
                    weaponData = weaponList[i];
                    playerOwner.CopyRenderDataWeaponChange();   // weapon changed fast, copy now to avoid flickering weapon on screen

                    weaponData.weaponHudObject.ShowCopyTo(playerHudWeaponObject, ref playerHudWeaponObject.position);
                    weaponPlayerSkin = weaponPlayerSkins[(int)weaponNumber - 1];

                    playerHudWeaponAddObject = weaponData.weaponHudAddObject;

                    // set local helper to it's after change value, to have a smooth view turning
                    weaponHudUpDownAngle = playerOwner.cameraUpDownAngle;
                    weaponHudLeftRightAngle = playerOwner.cameraLeftRightAngle;
                    weaponHudLeftRightAngleDiff = 0;

                    if (renewAmmo)
                    {
                        // update actual usage of loaded ammo
                        bulletLoadedCount[(int)weaponNumber - 1] = weaponData.bulletLoadedCount;
                        bulletSpareCount[(int)weaponNumber - 1] = weaponData.bulletSpareCount;

                        // mark bullets full by default
                        bulletsFull[(int)weaponNumber - 1] = true;
                    }

                    UpdateTypeOfWeapon();

                    if (playerOwner.playerType == PLAYERTYPE.LOCAL)
                    {
                        // collition box to weapon related
                        playerOwner.UpdatePlayerView();
                    }

                    // network:
                    playerOwner.updateNetworkFull = true;
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Secondary weapons and the knife use the pistol pose, primaries and other extras do not.
        /// Only primary and secondary weapons refresh the HUD name and ammo text, so selecting an
        /// extra leaves the previous text showing.
        /// </summary>
        private void UpdateTypeOfWeapon()
        {
            // turn pistol animation on/off
            switch (weaponData.weaponType)
            {
                case WEAPONTYPE.PRIMARY:
                    pistolPose = false;
                    UpdateHUDSelectedWeapon();
                    break;

                case WEAPONTYPE.SECONDARY:
                    pistolPose = true;
                    UpdateHUDSelectedWeapon();
                    break;

                default:
                    // extra weapons
                    switch (weaponData.modelEnum)
                    {
                        case WEAPONITEM.WEAPON_HAND_KNIFE:
                            pistolPose = true;
                            break;

                        default:
                            pistolPose = false;
                            break;
                    }
                    break;
            }
        }
        private void UpdateHUDSelectedWeapon()
        {
            // create text to display on screen
            showHudSelectedWeapon = weaponData.modelDisplayName;
            UpdateHUDAmmoLeft();
        }
        private void UpdateHUDAmmoLeft()
        {
            // Text is loaded then spare for the current weapon, e.g. 12 loaded and 40 spare gives
            // 12 / 40.
            showHudAmmoLeft = bulletLoadedCount[(int)weaponNumber - 1].ToString() + " / " + bulletSpareCount[(int)weaponNumber - 1].ToString();
        }
        /// <summary>
        /// Empty only when both magazine and spare are zero; WEAPON_NONE is always reported empty.
        /// </summary>
        public bool IsWeaponEmpty(WEAPONITEM activeWeapon)
        {
            // no ammo loaded, check spare
            if (activeWeapon != WEAPONITEM.WEAPON_NONE)
            {
                if (bulletLoadedCount[(int)activeWeapon - 1] != 0)
                {
                    return false;
                }

                if (bulletSpareCount[(int)activeWeapon - 1] != 0)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// fireTrigger 0 means no trigger; 1 is refused for weapons with fireSpeedRate 0, so those
        /// fire only on other values, and only 2 plays the empty click. Checks run in order:
        /// cooldown tick, running, trigger and bullet type, rate, animation, ammo, cooldown.
        /// Returns true only when a bullet was spawned, with SHOOT_UP started and the cooldown set.
        /// </summary>
        public bool FireWeapon(int fireTrigger, float elapsedTimeSeconds)
        {
            // shoot speed of weapon
            if (shootSpeedTimeOut > 0)
            {
                shootSpeedTimeOut -= elapsedTimeSeconds;
            }

            // Running lowers the weapon into RUN_DOWN and blocks shooting; Update and
            // CheckRunningAnimState bring it back to idle once the run ends.
            if (playerOwner.playerState == PLAYERSTATE.RUN)
            {
                if (animState == ANIMSTATE.IDLE)
                {
                    // set to running,
                    // when run is set to false, back to idle happens, then more actions are possible
                    animState = ANIMSTATE.RUN_DOWN;
                }
                return false;
            }

            // cannot shoot without a bullet type selected
            if (fireTrigger == 0 || weaponData.modelBullet == MODELITEM.LAST) return false;

            // semi-auto weapon cannot do speed shooting
            if (weaponData.fireSpeedRate == 0 && fireTrigger == 1) return false;

            // auto weapon up-down animation only works, if triggering earlier
            if (fireTrigger == 1 && animState == ANIMSTATE.SHOOT_DOWN)
            {
                // auto firing goes too fast here;
                // semi-fires end here;
                // weapon must be flat down, before trigger up-down can be played
            }
            else
            {
                // Trigger 1 may fire again during SHOOT_DOWN, restarting the recoil before the
                // weapon settles; every other non-idle state blocks the shot.
                if (animState != ANIMSTATE.IDLE)
                {
                    // dont shoot while other actions are on screen
                    return false;
                }
            }

            // no ammo is loaded - try to reload
            if (bulletLoadedCount[(int)weaponNumber - 1] == 0)
            {
                // play empty sound, if spare-ammo is zero, and try to reload weapon
                if (bulletSpareCount[(int)weaponNumber - 1] > 0)
                {
                    ReloadWeapon();
                }

                if (fireTrigger == 2 && playerOwner.playerType == PLAYERTYPE.LOCAL)
                {
                    // play an empty-weapon-sound
                    SvSoundPlayList.PlaySoundEffektPlayList("no_ammo");
                }
                return false;
            }

            // repeating weapons before idle-state is reached again
            if (shootSpeedTimeOut > 0)
            {
                return false;
            }

            // decrease counter of loaded ammo, when fireing
            if (bulletLoadedCount[(int)weaponNumber - 1] > 0)
            {
                bulletLoadedCount[(int)weaponNumber - 1]--;
                UpdateHUDAmmoLeft();
            }

            // fire bullet at direction
            Vector3 bulletShootEye = playerOwner.playerEye;
            Vector3 refVector;

            // Remote players' shots play at half volume, and only a local player with vibration on
            // gets controller feedback.
            float weaponSoundAdjust = 1.0f;
            if (playerOwner.playerType == PLAYERTYPE.LOCAL)
            {
                // controller vibration
                if (playerOwner.playerVibration == true)
                {
                    playerOwner.playerInput.SetVibration(weaponData.vibrationLowAmp, weaponData.vibrationHighAmp, (float)weaponData.vibrationTime, true);
                }
            }
            else
            {
                // is network player
                weaponSoundAdjust = 0.5f;
            }

            // create weapon shooting sound
            SvSoundPlayList.PlaySoundEffektPlayList(weaponData.shootSound, weaponData.soundVolume * weaponSoundAdjust, bulletShootEye);

            // add bullet to list of available bullets on map
            refVector = Vector3.Zero;
            // Precision comes from WeaponPrecision, so only a full scope uses the scoped value;
            // the bullet carries owner, player id and weapon number for hit reporting.
            SvBulletShot.FireNewBulletShot(weaponData.modelBullet, ref bulletShootEye,
                playerOwner.cameraLeftRightAngle, playerOwner.cameraUpDownAngle,
                weaponData.clusterCount, WeaponPrecision(), weaponData.bulletDamage,
                playerOwner, playerOwner.playerId, (byte)weaponNumber,
                ref refVector, 0, 1.0f, 0);

            // bending weapon up animation
            animState = ANIMSTATE.SHOOT_UP;

            // view of shooter moves up,down/left,right awards by weapon adjust
            if (animAngle > 0)
            {
                // Camera lift applies only when an earlier recoil is still raised, i.e. firing
                // during SHOOT_DOWN: animAngle 0.3 lifts the view by 0.06 rad, clamped to -80..85
                // degrees.
                playerOwner.cameraUpDownAngle += animAngle * 0.2f;
                playerOwner.cameraUpDownAngle = MathHelper.Clamp(playerOwner.cameraUpDownAngle, MathHelper.ToRadians(-80), MathHelper.ToRadians(85));
                playerOwner.UpdatePlayerView();
            }

            animAngle = 0;
            throwAngle = 0;
            stabAngle = 0;

            // With a fireSpeedRate of 0.1, a held trigger fires at most about ten shots per
            // second.
            shootSpeedTimeOut = weaponData.fireSpeedRate;
            StartShootFlashAnimation();

            return true;
        }
        /// <summary>
        /// Called each frame with the held extra weapon, or WEAPON_NONE when released. Pressing
        /// while idle or in SHOOT_DOWN uses one item, stores its data and starts THROW_DOWN;
        /// holding keeps the throw poised and burns a grenade's fuse; releasing in THROW_READY
        /// launches the projectile. Returns true when an item was thrown or a grenade went off in
        /// hand; pickedItemExplodeTime is reset to 0 whenever a throw starts.
        /// </summary>
        public bool FireExtraWeapon(WEAPONITEM fireExtraWeapon, float elapsedTimeSeconds, ref float pickedItemExplodeTime)
        {
            if (playerOwner.playerState == PLAYERSTATE.RUN)
            {
                // Running acts like a released trigger, so no throw can start while running.
                fireExtraWeapon = WEAPONITEM.WEAPON_NONE;
            }

            // start fireing
            if (fireExtraWeapon != WEAPONITEM.WEAPON_NONE)
            {
                switch (animState)
                {
                    case ANIMSTATE.THROW_DOWN:
                    case ANIMSTATE.THROW_UP:
                    case ANIMSTATE.THROW_READY:
                        // portable weapons, so something extra to check
                        if (explodeTime > 0)
                        {
                            // The fuse runs only in the wind-up states; once it drops below zero
                            // the grenade goes off in the player's hand.
                            explodeTime -= elapsedTimeSeconds;
                            if (explodeTime < 0)
                            {
                                // time to launch gem item into air
                                Vector3 bulletShootEye = Vector3.Transform(playerOwner.playerEye, playerOwner.weaponWorldMatrix);
                                Vector3 bulletShootStart = new Vector3(playerOwner.cameraLeftRightAngle, playerOwner.cameraUpDownAngle, 0);

                                playerOwner.playerHP = 1;       // also mark dead on local send
                                playerOwner.ItemToPick = MODELITEM.LAST;  // no item used

                                // The host spawns the grenade item directly; a client asks through
                                // SendPlayerAddGemItem with the remaining fuse plus 0.002 s.
                                if (SvNetworkSession.IsHost())
                                {
                                    // throw out grenade immediately
                                    SvGemItem.AddGemItemGrenade(ref bulletShootEye, ref bulletShootStart, 0.002f,
                                        playerOwner.playerId, 0 /*unused*/);
                                }
                                else
                                {
                                    playerOwner.SendPlayerAddGemItem(MODELITEM.GRENADE, ref bulletShootEye, ref bulletShootStart,
                                        explodeTime + 0.002f, 0 /*unused*/, 0 /*unused*/);
                                }

                                // switch weapon directly
                                return true;
                            }
                        }
                        break;
                }

                // only check non anim
                if (animState != ANIMSTATE.IDLE && animState != ANIMSTATE.SHOOT_DOWN)
                {
                    // dont trigger while other animations are running
                    return false;
                }

                // render animation every time
                for (int i = 0; i < weaponList.Count; i++)
                {
                    if (weaponList[i].modelEnum == fireExtraWeapon)
                    {
                        // no bullet left
                        if (bulletLoadedCount[(int)fireExtraWeapon - 1] == 0)
                        {
                            return false;
                        }

                        // decrease counter of loaded ammo
                        if (bulletLoadedCount[(int)fireExtraWeapon - 1] > 0)
                        {
                            bulletLoadedCount[(int)fireExtraWeapon - 1]--;
                            bulletsFull[(int)fireExtraWeapon - 1] = false;
                        }

                        weaponExtraData = weaponList[i];

                        animState = ANIMSTATE.THROW_DOWN;
                        animAngle = 0;
                        throwAngle = 0;
                        stabAngle = 0;
                        reloadWait = 0;

                        // Reusing reloadChangeWeapon makes THROW_DOWN swap the hand or knife model
                        // in at the bottom and remember the current weapon in
                        // prevWeaponNumberThrow.
                        reloadChangeWeapon = fireExtraWeapon;   // weapon throwing hands replaced

                        // reset time each time, used portable weapons
                        explodeTime = 0;

                        switch (weaponExtraData.modelEnum)
                        {
                            // A grenade picked up while already ticking keeps its remaining fuse;
                            // otherwise it gets 4 s.
                            case WEAPONITEM.WEAPON_HAND_GRENADE:
                                if (pickedItemExplodeTime > 0)
                                {
                                    explodeTime = pickedItemExplodeTime;
                                }
                                else
                                {
                                    explodeTime = 4f;
                                }
                                break;

                            case WEAPONITEM.WEAPON_HAND_THROWAXE:
                                break;

                            case WEAPONITEM.WEAPON_HAND_KNIFE:
                                break;
                        }

                        // set back, so missed item-time is discarded
                        pickedItemExplodeTime = 0;
                        return false;
                    }
                }
            }
            else
            {
                // released trigger, stop animation
                if (animState == ANIMSTATE.THROW_READY)
                {
                    // named local player shoots some extra animation
                    if (playerOwner.playerType == PLAYERTYPE.LOCAL)
                    {
                        // controller vibration
                        if (playerOwner.playerVibration == true)
                        {
                            playerOwner.playerInput.SetVibration(weaponExtraData.vibrationLowAmp, weaponExtraData.vibrationHighAmp, (float)weaponExtraData.vibrationTime, true);
                        }

                        // create weapon shooting sound
                        SvSoundPlayList.PlaySoundEffektPlayList(weaponData.shootSound);
                    }

                    // The projectile starts 0.2 above the eye, aimed 5 degrees above the camera
                    // pitch and clamped to -90..80 degrees; looking up boosts velocity, e.g. pitch
                    // 0.5 rad gives 1 + 0.05 = 1.05. The remaining fuse goes with it.
                    Vector3 moveVector = Vector3.Zero;
                    Vector3 tempEye = playerOwner.playerEye;
                    tempEye.Y += 0.2f;
                    float shootDirectionLeftRight = playerOwner.cameraLeftRightAngle;
                    float shootDirectionUpDownAngle = playerOwner.cameraUpDownAngle + MathHelper.ToRadians(5f);
                    shootDirectionUpDownAngle = MathHelper.Clamp(shootDirectionUpDownAngle, MathHelper.ToRadians(-90.0f), MathHelper.ToRadians(80.0f));
                    float velocityAdjust = playerOwner.cameraUpDownAngle > 0 ? 1 + playerOwner.cameraUpDownAngle * 0.1f : 1;
                    SvBulletShot.FireNewBulletShot(weaponExtraData.modelBullet, ref tempEye,
                        shootDirectionLeftRight, shootDirectionUpDownAngle,
                        weaponExtraData.clusterCount, weaponExtraData.precisionWeaponUnScoped, weaponExtraData.bulletDamage,
                        playerOwner, playerOwner.playerId, (byte)weaponExtraData.modelEnum,
                        ref moveVector, explodeTime, velocityAdjust, 0);

                    // Clearing the attachment hides the held item now in flight; THROW_SHOOT then
                    // swings the arm down and RELOAD_BACK restores the previous weapon.
                    playerHudWeaponAddObject = null;

                    // animation of shoot model
                    animState = ANIMSTATE.THROW_SHOOT;
                    animAngle = 0f;
                    reloadWait = 0.1f;

                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Starts only when no flash is running, so rapid shots do not restart one mid-fade. The
        /// flash position is the scope-lerped anchor plus sniper kick plus 500 times the HUD yaw
        /// lag, with a random rotation in [0, pi).
        /// </summary>
        public void StartShootFlashAnimation()
        {
            if (flashAnimState == 0)
            {
                flashAnimState = 0.1f;
                flashAnimScale = 0.25f;
                flashDrawScale = weaponData.flashScale * flashAnimScale;
                flashAnimAlpha = 1.0f;
                flashPosShoot = flashRelPos + sniperKickAdjust;
                flashPosShoot.X += weaponHudLeftRightAngleDiff * 500;
                flashRotation = (float)NorroFenLib.random.NextDouble() * MathHelper.Pi;
            }
        }

        /// <summary>
        /// Returns to IDLE with angles and kick offsets zeroed; reloadWait, the pending weapon and
        /// the reload counts are left to the caller.
        /// </summary>
        public void ClearAnimStates()
        {
            animAngle = 0;
            throwAngle = 0;
            stabAngle = 0;

            animKickPos = Vector3.Zero;
            sniperKickAdjust = Vector2.Zero;

            animState = ANIMSTATE.IDLE;
        }


        /////////////////////////////////////////////////////////////////
        // ammo and recum
        /////////////////////////////////////////////////////////////////

        // combine 3 ints into 16 bit int
        public static short CombineBulletsToInt16(int bullets, int throwAxes, int grenades)
        {
            // Packs bullets into bits 0-7, throwAxes into 8-11 and grenades into 12-15; larger
            // values are cut to those widths. Example: 30, 3, 2 gives 30 | 768 | 8192 = 8990. -1
            // becomes all ones in its field, which SplitBulletsFromInt16 reads back as -1.
            return (short)
                  (((ushort)bullets & (ushort)255)
                | (((ushort)throwAxes & (ushort)15) << 8)
                | (((ushort)grenades & (ushort)15) << 12));
        }
        // split 16 bit int into 3 bytes
        public static void SplitBulletsFromInt16(short combinedBullets, ref int bullets, ref int throwAxes, ref int grenades)
        {
            // Reverses the packing, so the largest real counts are 254 and 14, since 255 and 15
            // read back as -1. Masking a negative short with 0xF000 still gives 0..15 after the
            // shift; 8990 splits back into 30, 3, 2.
            bullets = combinedBullets & 0x00FF;     // 000000 00 11111111;
            if (bullets == 255)
            {
                bullets = -1;           // overwrite -1 detection
            }

            throwAxes = (combinedBullets & 0x0F00) >> 8;       // 00001111 0000000;
            if (throwAxes == 15)
            {
                throwAxes = -1;           // overwrite -1 detection
            }

            grenades = (combinedBullets & 0xF000) >> 12;        // 1111 000000000000;
            if (grenades == 15)
            {
                grenades = -1;           // overwrite -1 detection
            }
        }

        /// <summary>
        /// Plans how many rounds move from spare to magazine and starts RELOAD_DOWN; Update applies
        /// the counts at the bottom after realoadTime. Example: magazine 30, loaded 12 and spare 10
        /// needs 18 but moves only 10; with spare 40 it moves 18. Bullet-less weapons and non-idle
        /// states do nothing, and zero spare only plays the empty-magazine sound for a local
        /// player.
        /// </summary>
        public void ReloadWeapon()
        {
            // no ammo on bullet-less weapons
            if (weaponData.modelBullet == MODELITEM.LAST)
            {
                return;
            }

            // check if reload is really needed
            if (animState != ANIMSTATE.IDLE)
            {
                // only reload while idle
                return;
            }
            reloadReloadBulletCount = 0;
            reloadRemoveBulletCount = 0;

            // there is no ammo left for reload, no action
            if (bulletSpareCount[(int)weaponNumber - 1] == 0)
            {
                if (playerOwner.playerType == PLAYERTYPE.LOCAL)
                {
                    // load the empty magasin
                    SvSoundPlayList.PlaySoundEffektPlayList("no_magasin");
                }
                return;
            }

            if (bulletSpareCount[(int)weaponNumber - 1] > 0)
            {
                int loadBullets = weaponData.bulletLoadedCount - bulletLoadedCount[(int)weaponNumber - 1];

                // check, if extra ammo-bullets are needed
                if (loadBullets > bulletSpareCount[(int)weaponNumber - 1])
                {
                    // fill ammo with remaining sparecount
                    reloadReloadBulletCount = bulletSpareCount[(int)weaponNumber - 1];
                    reloadRemoveBulletCount = bulletSpareCount[(int)weaponNumber - 1];
                }
                else
                {
                    // reload magazin with missing bullets without removing some
                    reloadReloadBulletCount = loadBullets;
                    reloadRemoveBulletCount = loadBullets;
                }

                // mark loaded not full
                bulletsFull[(int)weaponNumber - 1] = false;

                // update ammo text now
                UpdateHUDAmmoLeft();
            }
            else
            {
                // Reached only with a negative spare count: plan a full magazine without taking
                // spare rounds.
                reloadReloadBulletCount = weaponData.bulletLoadedCount;
                reloadRemoveBulletCount = 0;
            }

            if (playerOwner.playerType == PLAYERTYPE.LOCAL)
            {
                // load the weapon, if not headless
                if (weaponData.reloadSound != "")
                {
                    // The handle is kept so ChangeWeapon can stop this sound.
                    reloadSound = SvSoundPlayList.PlaySoundEffektPlayList(weaponData.reloadSound);
                }
            }

            animState = ANIMSTATE.RELOAD_DOWN;
            animAngle = 0f;
            throwAngle = 0f;
            stabAngle = 0f;
            // The weapon waits this long at the bottom before the rounds move and it rises again.
            reloadWait = weaponData.realoadTime;
        }

        /// <summary>
        /// Lowers the weapon and holds it down through stayDown without touching ammo or the
        /// pending weapon; the next ChangeWeapon call releases it.
        /// </summary>
        public void RemoveWeapon()
        {
            // no ammo on bullet-less weapons
            if (weaponData.modelBullet == MODELITEM.LAST)
            {
                return;
            }

            // check if remove is needed
            if (animState != ANIMSTATE.IDLE)
            {
                // only remove while idle
                return;
            }

            animState = ANIMSTATE.RELOAD_DOWN;
            animAngle = 0f;
            throwAngle = 0f;
            stabAngle = 0f;
            stayDown = true;
        }

        /// <summary>
        /// Sums magazine and spare of both slots, skipping WEAPON_NONE; e.g. 30+90 and 5+25 gives
        /// 150.
        /// </summary>
        public int GetAmmoLeft(WEAPONITEM weaponPrimaryNumber, WEAPONITEM weaponSecondaryNumber)
        {
            // added check for pistol to prevent GetModel error
            int countAmmo = 0;

            if (weaponPrimaryNumber != WEAPONITEM.WEAPON_NONE)
            {
                countAmmo += bulletLoadedCount[(int)weaponPrimaryNumber - 1];
                countAmmo += bulletSpareCount[(int)weaponPrimaryNumber - 1];
            }

            if (weaponSecondaryNumber != WEAPONITEM.WEAPON_NONE)
            {
                countAmmo += bulletLoadedCount[(int)weaponSecondaryNumber - 1];
                countAmmo += bulletSpareCount[(int)weaponSecondaryNumber - 1];
            }

            return countAmmo;
        }

        /// <summary>
        /// Extra weapons keep their count in the loaded array.
        /// </summary>
        public int GetExtraWeaponLeft(WEAPONITEM weaponNumber)
        {
            // count nades/jars left
            return bulletLoadedCount[(int)weaponNumber - 1];
        }

        /// <summary>
        /// True only when both slots are marked full; both arguments are indexed directly, so
        /// neither may be WEAPON_NONE.
        /// </summary>
        public bool GetAmmoFull(WEAPONITEM weaponPrimaryNumber, WEAPONITEM weaponSecondaryNumber)
        {
            return bulletsFull[(int)weaponPrimaryNumber - 1] == true && bulletsFull[(int)weaponSecondaryNumber - 1] == true;
        }

        public bool GetExtraWeaponFull(WEAPONITEM weaponNumber)
        {
            return bulletsFull[(int)weaponNumber - 1] == true;
        }

        /// <summary>
        /// Adds picked rounds to spare, capped at the catalogue's spare maximum; -1 means a full
        /// spare load. Returns the rounds left over: max 90, spare 80, pick 25 gives 105, spare set
        /// to 90, full marked, 15 returned; a pickup that stays below the cap returns 0. A weapon
        /// missing from the list leaves the maximum at 0.
        /// </summary>
        public int AddAmmoPicked(WEAPONITEM weaponNumber, int bulletCount)
        {
            // add picked ammo to given weapon type
            int SpareCountMax = 0;

            if (weaponNumber > WEAPONITEM.WEAPON_NONE)
            {
                // ammo is always added - whole mag
                for (int i = 0; i < weaponList.Count; i++)
                {
                    if (weaponList[i].modelEnum == weaponNumber)
                    {
                        SpareCountMax = weaponList[i].bulletSpareCount;
                    }
                }

                // if bulletCount is -1, full ammo is needed
                if (bulletCount == -1)
                {
                    bulletCount = SpareCountMax;
                }

                bulletSpareCount[(int)weaponNumber - 1] += bulletCount;
                bulletCount = 0;

                // check if ammo is over max value before adding, return left ammo
                if (bulletSpareCount[(int)weaponNumber - 1] >= SpareCountMax)
                {
                    bulletCount = bulletSpareCount[(int)weaponNumber - 1] - SpareCountMax;
                    bulletSpareCount[(int)weaponNumber - 1] = SpareCountMax;
                    bulletsFull[(int)weaponNumber - 1] = true;
                }

                // update hud anyway
                UpdateHUDAmmoLeft();
            }

            return bulletCount;
        }

        /// <summary>
        /// Same capping as AddAmmoPicked but on an extra weapon's loaded count; when the cap is
        /// reached the overflow is returned, e.g. max 2, held 1, pick 2 gives 3, capped to 2, 1
        /// returned.
        /// </summary>
        public int AddExtraWeaponPicked(WEAPONITEM weaponNumber, int Count)
        {
            // add picked ammo to given weapon type
            int MaxCount = 0;

            if (weaponNumber > WEAPONITEM.WEAPON_NONE)
            {
                // ammo is always added - whole mag
                for (int i = 0; i < weaponList.Count; i++)
                {
                    if (weaponList[i].modelEnum == weaponNumber)
                    {
                        MaxCount = weaponList[i].bulletLoadedCount;
                    }
                }

                // if bulletCount is -1, full ammo is needed
                if (Count == -1)
                {
                    Count = MaxCount;
                }

                bulletLoadedCount[(int)weaponNumber - 1] += Count;

                // check if ammo is over max value before adding, return left ammo
                if (bulletLoadedCount[(int)weaponNumber - 1] >= MaxCount)
                {
                    Count = bulletLoadedCount[(int)weaponNumber - 1] - MaxCount;
                    bulletLoadedCount[(int)weaponNumber - 1] = MaxCount;
                    bulletsFull[(int)weaponNumber - 1] = true;
                }
            }

            return Count;
        }


        /////////////////////////////////////////////////////////////////
        // draw
        /////////////////////////////////////////////////////////////////

        public void Update(float elapsedTimeSeconds)
        {
            // scale and adjust shot flash animation
            if (flashAnimState > 0)
            {
                // Flash scale grows by 0.4 per frame, not per second, until it passes 0.8, then
                // jumps to 1.25 and skips to the fade phase at 0.21, where scale drops 4% and
                // alpha 10% per frame until 0.25 s. At 60 fps: 0.25, 0.65, 1.05, then 1.25, two
                // fade frames, then off.
                flashAnimState += elapsedTimeSeconds;

                if (flashAnimState < 0.2f)
                {
                    // show flash bigger, damping to alpha 1.0
                    if (flashAnimScale < 0.8f)
                    {
                        flashAnimScale += 0.4f;
                    }
                    else
                    {
                        flashAnimScale = 1.25f;
                        flashAnimState = 0.21f;
                    }
                }
                else if (flashAnimState < 0.25)
                {
                    flashAnimScale *= 0.96f;
                    flashAnimAlpha *= 0.9f;
                }
                else
                {
                    flashAnimState = 0;
                }

                flashDrawScale = weaponData.flashScale * flashAnimScale;
            }

            // recoil up/down animations
            switch (animState)
            {
                // The bottom of RELOAD_DOWN is where pending work happens: after reloadWait either
                // the queued weapon is swapped in or the planned reload counts move, then
                // RELOAD_BACK raises the weapon. With stayDown the wait is skipped, so the weapon
                // stays lowered.
                case ANIMSTATE.RELOAD_DOWN:
                    // bending weapon down
                    animAngle -= elapsedTimeSeconds * reloadAnimSpeed;
                    if (animAngle < reloadMaxAngle)
                    {
                        animAngle = reloadMaxAngle;
                        if (!stayDown)
                        {
                            reloadWait -= elapsedTimeSeconds;
                            if (reloadWait <= 0)
                            {
                                reloadWait = 0;

                                animState = ANIMSTATE.RELOAD_BACK;
                                if (reloadChangeWeapon != WEAPONITEM.WEAPON_NONE)
                                {
                                    // trigger changing weapon in the middle of reload down
                                    SetChangedWeapon(reloadChangeWeapon, false);
                                }
                                else
                                {
                                    // reload bullets in the middle of reload down
                                    if (reloadReloadBulletCount > 0)
                                    {
                                        bulletLoadedCount[(int)weaponNumber - 1] += reloadReloadBulletCount;
                                        bulletSpareCount[(int)weaponNumber - 1] -= reloadRemoveBulletCount;

                                        // clear reload, after timeout
                                        reloadReloadBulletCount = 0;
                                        reloadRemoveBulletCount = 0;

                                        // update scope text
                                        UpdateHUDAmmoLeft();
                                    }
                                }
                                // If the player started running meanwhile, RELOAD_BACK becomes
                                // RUN_DOWN.
                                CheckRunningAnimState();
                            }
                        }
                    }
                    break;

                case ANIMSTATE.RELOAD_BACK:
                    // going up again
                    animAngle += elapsedTimeSeconds * reloadAnimSpeed;
                    if (animAngle > 0)
                    {
                        ClearAnimStates();
                        CheckRunningAnimState();
                    }
                    break;

                // Recoil rises at 4 rad/s to the weapon's shootMaxAngle, while the kick grows at
                // half that rate up to animMaxKickPos and the scope kick at 1200 per second up to
                // 100.
                case ANIMSTATE.SHOOT_UP:
                    animAngle += elapsedTimeSeconds * shootAnimSpeedUp;
                    if (animAngle > weaponData.shootMaxAngle)
                    {
                        animAngle = weaponData.shootMaxAngle;
                        animState = ANIMSTATE.SHOOT_DOWN;
                    }
                    animKickPos.Z += elapsedTimeSeconds * shootAnimSpeedUp * 0.5f;
                    if (animKickPos.Z > weaponData.animMaxKickPos)
                    {
                        // hold maximum
                        animKickPos.Z = weaponData.animMaxKickPos;
                    }
                    sniperKickAdjust.Y += elapsedTimeSeconds * shootAnimSpeedUp * 300f;
                    if (sniperKickAdjust.Y > 100)
                    {
                        // hold maximum
                        sniperKickAdjust.Y = 100;
                    }
                    break;

                case ANIMSTATE.SHOOT_DOWN:
                    // Falls back at 3 rad/s while the scope kick drops at 1200 per second. The
                    // state ends only when angle and kick are both exactly 0, then an empty
                    // magazine with spare rounds reloads on its own.
                    animAngle -= elapsedTimeSeconds * shootAnimSpeedDown;
                    if (animAngle < 0)
                    {
                        // hold minimum
                        animAngle = 0;
                    }
                    animKickPos.Z -= elapsedTimeSeconds * shootAnimSpeedDown * 0.5f;
                    if (animKickPos.Z < weaponData.animMaxKickPos)
                    {
                        // hold minimum
                        animKickPos.Z = 0;
                    }

                    sniperKickAdjust.Y -= elapsedTimeSeconds * shootAnimSpeedUp * 300f;
                    if (sniperKickAdjust.Y < 0)
                    {
                        // hold minimum
                        sniperKickAdjust.Y = 0;
                    }

                    if (animAngle == 0 && animKickPos.Z == 0)
                    {
                        // done, exit animation
                        ClearAnimStates();

                        if (bulletLoadedCount[(int)weaponNumber - 1] == 0 &&
                            bulletSpareCount[(int)weaponNumber - 1] > 0)
                        {
                            // auto-reload, when gun was last loaded ammo
                            ReloadWeapon();
                        }
                        CheckRunningAnimState();
                    }
                    break;

                // Lowers to -15 degrees and holds there while running; leaving the run state
                // switches to RUN_BACK.
                case ANIMSTATE.RUN_DOWN:
                    if (playerOwner.playerState == PLAYERSTATE.RUN)
                    {
                        animAngle -= elapsedTimeSeconds * runAnimSpeed;
                        if (animAngle < runMaxAngle)
                        {
                            animAngle = runMaxAngle;
                        }
                    }
                    else
                    {
                        // lift weapon/hand
                        animState = ANIMSTATE.RUN_BACK;
                    }
                    break;

                case ANIMSTATE.RUN_BACK:
                    // going up again
                    animAngle += elapsedTimeSeconds * runAnimSpeed;
                    if (animAngle > 0f)
                    {
                        // done, exit animation
                        ClearAnimStates();
                    }
                    // Runs every frame here, so resuming the run mid-rise drops back to RUN_DOWN.
                    CheckRunningAnimState();
                    break;

                case ANIMSTATE.THROW_DOWN:
                    // Same lowering as a reload; reloadWait is 0 from FireExtraWeapon, so the swap
                    // happens on arrival. The current weapon is remembered for the restore, and a
                    // knife goes to STAB_LEFT with a tiny stabAngle so the stab offset applies
                    // from the first frame.
                    animAngle -= elapsedTimeSeconds * reloadAnimSpeed;
                    if (animAngle < reloadMaxAngle)
                    {
                        animAngle = reloadMaxAngle;

                        reloadWait -= elapsedTimeSeconds;
                        if (reloadWait <= 0)
                        {
                            reloadWait = 0;
                            throwAngle = 0;
                            stabAngle = 0;

                            animState = ANIMSTATE.THROW_UP;
                            if (reloadChangeWeapon != WEAPONITEM.WEAPON_NONE)
                            {
                                prevWeaponNumberThrow = weaponNumber;
                                SetChangedWeapon(reloadChangeWeapon, false);
                            }
                            else
                            {
                                prevWeaponNumberThrow = WEAPONITEM.WEAPON_NONE;
                            }

                            switch (weaponNumber)
                            {
                                case WEAPONITEM.WEAPON_HAND_KNIFE:
                                    animState = ANIMSTATE.STAB_LEFT;
                                    stabAngle = 0.001f;
                                    break;
                            }
                        }
                    }
                    break;

                case ANIMSTATE.THROW_UP:
                    // Raises the arm back to level while throwAngle winds up to 120 degrees;
                    // reaching it enters THROW_READY, which Update never leaves on its own.
                    animAngle += elapsedTimeSeconds * throwAnimSpeedUp;
                    if (animAngle > 0)
                    {
                        animAngle = 0;
                    }

                    throwAngle += elapsedTimeSeconds * throwAnimSpeedUp;
                    if (throwAngle > throwMaxAngle)
                    {
                        throwAngle = throwMaxAngle;
                        animState = ANIMSTATE.THROW_READY;
                    }
                    break;

                case ANIMSTATE.THROW_SHOOT:
                    // Swings down at 10 rad/s, and at the bottom weaponData.weaponAnimObject is
                    // set to null. After throwAngle reaches 0 and the 0.1 s reloadWait passes,
                    // RELOAD_BACK raises the restored previous weapon.
                    animAngle -= elapsedTimeSeconds * throwAnimSpeedShoot;
                    if (animAngle < reloadMaxAngle)
                    {
                        animAngle = reloadMaxAngle;
                        weaponData.weaponAnimObject = null;     // unload gun extra object also
                    }

                    throwAngle -= elapsedTimeSeconds * throwAnimSpeedShoot;
                    if (throwAngle < 0)
                    {
                        throwAngle = 0;

                        reloadWait -= elapsedTimeSeconds;
                        if (reloadWait <= 0)
                        {
                            reloadWait = 0;

                            // done, exit animation
                            animState = ANIMSTATE.RELOAD_BACK;

                            if (prevWeaponNumberThrow != WEAPONITEM.WEAPON_NONE)
                            {
                                SetChangedWeapon(prevWeaponNumberThrow, false);
                            }
                            CheckRunningAnimState();
                        }
                    }
                    break;

                case ANIMSTATE.STAB_LEFT:
                    // Knife thrust: stabAngle grows to 60 degrees, then a local player hears the
                    // strike and CheckStabHit tests a 1.6 radius for 35 damage, once per stab
                    // because the state changes in the same step.
                    animAngle = 0;
                    stabAngle += elapsedTimeSeconds * stabAnimSpeed;
                    if (stabAngle > stabMaxAngle)
                    {
                        stabAngle = stabMaxAngle;
                        animState = ANIMSTATE.STAB_BACK;

                        if (playerOwner.playerType == PLAYERTYPE.LOCAL)
                        {
                            SvSoundPlayList.PlaySoundEffektPlayList(weaponData.shootSound);
                        }
                        CheckStabHit(playerOwner.playerEye, weaponData.modelBullet, 1.6f, 35);
                    }
                    break;

                case ANIMSTATE.STAB_BACK:
                    // Retracts the knife while dipping the arm at three times reload speed; once
                    // stabAngle is 0 and reloadWait has passed, the arm is set to the bottom and
                    // RELOAD_BACK restores the previous weapon.
                    animAngle -= elapsedTimeSeconds * reloadAnimSpeed * 3;
                    if (animAngle < reloadMaxAngle)
                    {
                        animAngle = reloadMaxAngle;
                    }

                    stabAngle -= elapsedTimeSeconds * stabAnimSpeed;
                    if (stabAngle < 0)
                    {
                        stabAngle = 0;
                        animState = ANIMSTATE.STAB_BACK;

                        reloadWait -= elapsedTimeSeconds;
                        if (reloadWait <= 0)
                        {
                            reloadWait = 0;

                            animAngle = reloadMaxAngle;

                            // done, exit animation
                            animState = ANIMSTATE.RELOAD_BACK;

                            if (prevWeaponNumberThrow != WEAPONITEM.WEAPON_NONE)
                            {
                                SetChangedWeapon(prevWeaponNumberThrow, false);
                            }
                            CheckRunningAnimState();
                        }
                    }
                    break;
            }

            //////////////////
            // scope animation
            //////////////////
            if (scopeWeaponOn)
            {
                // The scope blend moves at 7 per second in one direction at a time and clears its
                // flag at the end, about 0.14 s from 0 to 1.
                animScopeMove += elapsedTimeSeconds * animScopeSpeed;
                if (animScopeMove > 1)
                {
                    animScopeMove = 1;
                    scopeWeaponOn = false;
                }
            }
            if (scopeWeaponOff)
            {
                animScopeMove -= elapsedTimeSeconds * animScopeSpeed;
                if (animScopeMove < 0)
                {
                    animScopeMove = 0;
                    scopeWeaponOff = false;
                }
            }
        }

        /// <summary>
        /// While running, finishing states (reload, run back, shoot down, throw shoot) are
        /// redirected to RUN_DOWN; SHOOT_UP and RUN_DOWN carry on, and IDLE and the other throw and
        /// stab states are left alone.
        /// </summary>
        private void CheckRunningAnimState()
        {
            if (playerOwner.playerState == PLAYERSTATE.RUN)
            {
                switch (animState)
                {
                    case ANIMSTATE.SHOOT_UP:
                    case ANIMSTATE.RUN_DOWN:
                        break;

                    case ANIMSTATE.RELOAD_DOWN:
                    case ANIMSTATE.RELOAD_BACK:
                    case ANIMSTATE.RUN_BACK:
                    case ANIMSTATE.SHOOT_DOWN:
                        animState = ANIMSTATE.RUN_DOWN;
                        break;

                    case ANIMSTATE.THROW_SHOOT:
                        animState = ANIMSTATE.RUN_DOWN;
                        break;
                }
            }
        }

        /////////////////////////////////////////////////////////////////
        // effects and extra data on screen
        /////////////////////////////////////////////////////////////////

        public bool ScopeAble()
        {
            return weaponData.scopeAble;
        }

        public void Scope()
        {
            // Calling again while already blending in does nothing.
            if (scopeWeaponOn == false)
            {
                scopeWeaponOff = false;
                scopeWeaponOn = true;
            }
        }

        public void UnScope()
        {
            // Blends out only when some scope blend exists and it is not already blending out.
            if (scopeWeaponOff == false && animScopeMove > 0)
            {
                scopeWeaponOn = false;
                scopeWeaponOff = true;
            }
        }
        public bool ShowCrossHair()
        {
            // hide cross hair when too much animation
            return animScopeMove > 0.7f ? false : true;
        }

        public bool ScopeZoomAble()
        {
            return weaponData.scopeEquiped > 0;
        }
        /// <summary>
        /// Uses the scoped value only once the blend has fully reached 1; otherwise 0.05 is added
        /// to the unscoped value, e.g. 0.01 becomes 0.06.
        /// </summary>
        public float WeaponPrecision()
        {
            // 0=best precision, the smaller the worse
            // 0.03f = minimum, scoped
            if (animScopeMove >= 1)
            {
                return weaponData.precisionWeaponScoped;
            }
            return 0.05f + weaponData.precisionWeaponUnScoped;
        }

        /// <summary>
        /// Scales precision by 1000 and truncates, e.g. 0.06 gives 60.
        /// </summary>
        public int ScopeWidth()
        {
            return (int)(WeaponPrecision() * 1000);
        }

        public Vector2 ScopeKickAdjust()
        {
            return sniperKickAdjust;
        }

        /////////////////////////////////////////////////////////////////
        // kill detection and weapon positioning
        /////////////////////////////////////////////////////////////////
        private void CheckStabHit(Vector3 ShootPos, MODELITEM bulletType, float damageRadius, short damage)
        {
            // bullets are not moving, hit check is done immediately without listing
            // get current shoot position and shoot direction as ray
            float damageRadiusSq = damageRadius * damageRadius;    // faster length compare

            // find hit target and hit position
            short specialInfoShort = -1;
            // Finds the first living other player whose eye lies within damageRadius of ShootPos
            // (1.6 gives 2.56 squared) and within about 45 degrees of the owner's look direction
            // (dot above 0.7), then casts a ray against the map up to that distance. The hit
            // counts only if the ray's result is that player, so walls block it, and at most one
            // player is hit per call.
            Vector3 distanceVector;

            CollisionResult cResult = new CollisionResult(0);

            // check map, if ray crashes into any map collision parts
            foreach (NorroFenPlayer player in NorroFenPlayer.playerList)
            {
                if (player.playerState == PLAYERSTATE.DEAD || player == playerOwner)
                {
                    continue;
                }

                distanceVector = player.playerEye - ShootPos;
                if (distanceVector.LengthSquared() < damageRadiusSq)
                {
                    float distance = distanceVector.Length();   // need this later, maybe sometimes LengthSquared faster
                    distanceVector.Normalize();

                    // dont knife back
                    if (Vector3.Dot(playerOwner.cameraLookAtFront, distanceVector) > 0.7f)
                    {
                        cResult.InitForCollisionCheck(distance);

                        // useful parameters: player.playerEye, dirSpeed
                        if (NorroFenCollisionObject.CheckRayWithCollision(ref ShootPos, ref distanceVector, NorroFenMap.gameMap, cResult) == true)
                        {
                            // The target's callback returns true when the hit kills, which credits
                            // the owner; the hit packet is sent only when a network session
                            // exists.
                            if (cResult.hitPlayer == true && cResult.hitObject == player)
                            {
                                // bullet was hit, inform giver
                                byte hitType = (byte)NorroFenPlayer.HitType.HitType_Hit;
                                if (player.ObjectHitByBulletCallBack(playerOwner, (int)bulletType, (byte)hitType, ref specialInfoShort, damage))
                                {
                                    // shooter dealt kill to target
                                    playerOwner.BulletOwnerHitObjectCallBack(player, (int)bulletType, 0, damage);
                                }
                                if (SvNetworkSession.networkSession != null)
                                {
                                    playerOwner.SendBulletHitPacket(bulletType, playerOwner.playerId, (byte)hitType, specialInfoShort, damage);
                                }
                                return;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Changes the owner's playerEye in place: half the explosion shake before placing the
        /// model, half the kick height, and another 0.2 of the shake at the end. HUD angles chase
        /// the camera with lerp factors 0.15 for pitch and 0.25 for yaw per call; the model's pitch
        /// adds animAngle and throwAngle, and its yaw turns by a fifth of throwAngle.
        /// </summary>
        public void UpdateWeaponPositionToPlayer(ref Vector2 expolisonShakePos)
        {
            playerOwner.playerEye.Y += expolisonShakePos.Y * 0.5f;
            playerOwner.playerEye.X += expolisonShakePos.X * 0.5f;

            // load with camera angle
            weaponHudUpDownAngle = MathHelper.Lerp(weaponHudUpDownAngle, playerOwner.cameraUpDownAngle, 0.15f);

            // make a half way smooth circle lerp movement, if turning to fast
            if (Math.Abs(weaponHudLeftRightAngle - playerOwner.cameraLeftRightAngle) > MathHelper.Pi)
            {
                if (weaponHudLeftRightAngle < playerOwner.cameraLeftRightAngle)
                {
                    weaponHudLeftRightAngle += MathHelper.TwoPi;
                }
                else
                {
                    weaponHudLeftRightAngle -= MathHelper.TwoPi;
                }
            }
            weaponHudLeftRightAngle = MathHelper.Lerp(weaponHudLeftRightAngle, playerOwner.cameraLeftRightAngle, 0.25f);
            weaponHudLeftRightAngleDiff = playerOwner.cameraLeftRightAngle - weaponHudLeftRightAngle;

            // first update weapon to correct position
            playerHudWeaponObject.position = playerOwner.playerEye;
            playerHudWeaponObject.rotation.X = weaponHudUpDownAngle + animAngle + throwAngle;
            playerHudWeaponObject.rotation.Y = weaponHudLeftRightAngle - throwAngle * 0.2f;

            // check, what hand/weapon position is acutally needed: walking, scope, creeping, ...
            Vector3 tempVectorOld = playerOwner.runVectorAdjust + playerOwner.idleVectorAdjust;
            // A full scope keeps 30% of the run and idle sway.
            tempVectorOld *= 1 - animScopeMove * 0.7f;

            playerOwner.playerEye.Y += animKickPos.Z * 0.5f;

            // keep misc position, until view angle changes
            Vector3 tempVector = Vector3.Lerp(weaponData.weaponHudRelPos, weaponData.weaponHudScopePos, animScopeMove) + animKickPos;

            // add knife up/down-left/right-recoil animation
            if (stabAngle > 0)
            {
                // Knife offset from the current stab angle, e.g. stabAngle 0.5 gives Y +
                // sin(1.125) * 0.4, about 0.36.
                tempVector.Y += (float)Math.Sin(stabAngle * stabFactorAngle) * 0.4f;
                tempVector.X += (float)Math.Cos(stabStartAngle + stabAngle) * 0.9f;
                tempVector.Z -= (float)Math.Sin(stabAngle * stabFactorAngle) * 0.3f;
            }

            // misc flash topleft-anchor position
            flashRelPos = Vector2.Lerp(weaponData.flashNormal, weaponData.flashScope, animScopeMove);

            // player hud full position update
            playerHudWeaponObject.UpdatePositionRunning(ref tempVectorOld, ref tempVector, ref weaponData.weaponHudModelAdjust, ref playerOwner.playerEye);
            if (playerHudWeaponAddObject != null)
            {
                // The attachment follows the arm bone: its local matrix, then the bone transform,
                // then the weapon's world matrix, which UpdatePositionRunning must already have
                // set above.
                playerHudWeaponAddObject.worldMatrix = weaponData.weaponAddMatrix * playerHudWeaponObject.model.Bones[weaponData.armBoneIndex].Transform;
                playerHudWeaponAddObject.worldMatrix = playerHudWeaponAddObject.worldMatrix * playerHudWeaponObject.worldMatrix;
            }

            playerOwner.playerEye.Y += expolisonShakePos.Y * 0.2f;
            playerOwner.playerEye.X += expolisonShakePos.X * 0.2f;
        }

        /// <summary>
        /// Snapshots the world matrices into the render matrices that DrawGameObject uses, so
        /// positioning can change worldMatrix without changing what is drawn until the next copy.
        /// </summary>
        public void CopyRenderData()
        {
            playerHudWeaponObject.worldRenderMatrix = playerHudWeaponObject.worldMatrix;
            if (playerHudWeaponAddObject != null)
            {
                playerHudWeaponAddObject.worldRenderMatrix = playerHudWeaponAddObject.worldMatrix;
            }
        }
        /// <summary>
        /// Applies the player's skin only to the first effect of the first mesh, and only for
        /// BasicEffect or SkinnedEffect; other effect types keep their texture. Draws from the
        /// render snapshots, not the live world matrices.
        /// </summary>
        public void DrawGameObject(ref Matrix viewMatrix, ref Matrix projectionMatrix)
        {
            // set skin
            Effect weaponHudEffect = playerHudWeaponObject.model.Meshes[0].Effects[0];
            if (weaponHudEffect is BasicEffect)
            {
                ((BasicEffect)weaponHudEffect).Texture = weaponPlayerSkin;
            }
            else if (weaponHudEffect is SkinnedEffect)
            {
                ((SkinnedEffect)weaponHudEffect).Texture = weaponPlayerSkin;
            }
            playerHudWeaponObject.DrawGameObject(ref playerHudWeaponObject.worldRenderMatrix, ref viewMatrix, ref projectionMatrix);
            if (playerHudWeaponAddObject != null)
            {
                playerHudWeaponAddObject.DrawGameObject(ref playerHudWeaponAddObject.worldRenderMatrix, ref viewMatrix, ref projectionMatrix);
            }
        }
    }
}
