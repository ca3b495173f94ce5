/*
 * Defines the player object used for local players, bots and mission enemies, and also holds a
 * network gamer reference. The constructor builds the model, the pistol weapon, the collision
 * status, one animation player per clip and the two crossed quads of the muzzle flash. The
 * skinning data and HUD textures are static and shared by every player, and the skinning data must
 * be loaded before any player is constructed. SetProfileData copies persisted settings and then
 * clamps them, and GetProfileData writes a subset of them back. SetViewPortForPlayer works out HUD
 * positions from the safe area, but only once contentLoadStage reaches 1. InitGameStart resets the
 * shared per-match state.
 */
namespace NorroFenPlayLibrary
{
    #region Using Statements
    using System;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Audio;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.GamerServices;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;
    using Microsoft.Xna.Framework.Net;
    using Microsoft.Xna.Framework.Storage;
    using System.Collections.Generic;
    using SkinnedModel;
    using System.Text;
    using LanveLio;
    #endregion
    /** 
     * @brief	The NorroFenPlayer Type class
     *
     * Game player class for handle all player update and render.
    */
    public partial class NorroFenPlayer : NorroFenObject
    {
        #region Constructor
        //-------------------------------------------------------------------------------------------
        //	NorroFenPlayer()
        //-------------------------------------------------------------------------------------------
        // @brief	Create player, load character model, animations and weapon.
        //-------------------------------------------------------------------------------------------
        public NorroFenPlayer(ContentManager content, NetworkGamer networkGamer, PLAYERTYPE playerType, bool first, short playerId, short parentId, string playerName, int playerIndex)
        {
            // Identity is stored first. playerId also picks the default skin below, and parentId
            // places the player in the id ranges given by the PARENT_ID constants.
            this.networkGamer = networkGamer;
            this.playerType = playerType;
            this.playerId = playerId;
            this.parentId = parentId;
            // A new builder made from the given name replaces the capacity-30 builder from the
            // field initializer.
            this.playerName = new StringBuilder(playerName);
            this.playerIndex = playerIndex;

            // Only a LOCAL player with a real controller slot gets an input object. For bots,
            // enemies, and a local player passed index -1, playerInput stays null, so any code
            // that reads it must check for null.
            if (playerIndex != -1 && playerType == PLAYERTYPE.LOCAL)
                playerInput = new NorroFenInput((PlayerIndex)playerIndex);

            // These are the defaults for a fresh player. SetProfileData or
            // SetProfileDataMissionEnemy overwrite them later.
            playerRank = 0;

            playerOverAllScore = 0;
            playerOverAllKills = 0;
            playerOverAllDeaths = 0;

            // This goes through the setter so the scope, aim and normal turn rates are worked out
            // from 1 instead of staying at zero.
            SetPlayerRotationSensitivity(1);
            playerUpDownInvert = false;
            playerVibration = true;

            // The default skin cycles through eight values by id; for example, id 13 gives 5. A C#
            // remainder keeps the sign of the dividend, so a negative id gives a negative value,
            // such as -3 % 8 = -3.
            playerSkinType = playerId % 8;

            // The collision ellipsoid is scaled by 1.6 on both horizontal axes, reusing the eye
            // height constant, and by 1.01 vertically.
            collScaleMatrix = new Vector3(PLAYER_EYE, 1.01f, PLAYER_EYE);

            // bots and enemies get a slightly different body size
            float playerScale = 1.53f;
            // NextDouble lies in [0,1), so the offset lies in [-0.05, 0.05) and a bot or enemy
            // gets a scale in [1.48, 1.58). Local players keep exactly 1.53.
            if (playerType == PLAYERTYPE.BOT || playerType == PLAYERTYPE.ENEMY)
                playerScale += (float)NorroFenLib.random.NextDouble() * 0.1f - 0.05f;

            // Position and rotation start at zero, and the shared character model is scaled
            // uniformly by playerScale.
            InitGameObject(content, "character2", "character2/character", Vector3.Zero, Vector3.Zero,
                           Vector3.One * playerScale, GAMEOBJECT_TYPE.SKINNED, -1, 0.1f, 16f);

            // Only the player created with first set starts IDLE; every other player starts in
            // NONE.
            playerState = first ? PLAYERSTATE.IDLE : PLAYERSTATE.NONE;
            inGameMenu = PLAYERMENU.PLAY;
            playerEyeHeight = PLAYER_EYE;

            if (playerType == PLAYERTYPE.LOCAL)
            {
                // A local player starts with the full device viewport, the title safe area as its
                // HUD area, a 65 degree field of view and unit HUD scale. Because
                // SetViewPortForPlayer is public, other layouts can set it again later.
                SetViewPortForPlayer(NorroFenLib.device.Viewport.Bounds, NorroFenLib.titleSafeArea,
                                     NorroFenLib.device.Viewport.AspectRatio, MathHelper.ToRadians(65), Vector2.One);
            }

            // Every player starts with the pistol selected.
            playerWeapon = new SvWeapon(this);
            playerWeapon.ChangeWeapon(WEAPONITEM.WEAPON_PISTOL, true);

            // Links this player's collision status to the object's collision field, which it holds
            // as the moving object.
            collisionStatus = new SvEllipsoidColStatus();
            collisionStatus.movingObject = collision;

            // animation players
            AnimationClip clip;

            // Each animation kind gets its own AnimationPlayer per player, built from static
            // SkinningData shared by all players. That static data must already be loaded, or this
            // dereference fails. Each clip is looked up under the key "Take 001" and started at
            // once.
            animationIdlePlayer = new AnimationPlayer(animationSkinIdleData);
            clip = animationSkinIdleData.AnimationClips["Take 001"];
            animationIdlePlayer.StartClip(clip);

            animationWalkPlayer = new AnimationPlayer(animationSkinWalkData);
            clip = animationSkinWalkData.AnimationClips["Take 001"];
            animationWalkPlayer.StartClip(clip);

            animationRunPlayer = new AnimationPlayer(animationSkinRunData);
            clip = animationSkinRunData.AnimationClips["Take 001"];
            animationRunPlayer.StartClip(clip);

            animationDeadPlayer = new AnimationPlayer(animationSkinDeadData);
            clip = animationSkinDeadData.AnimationClips["Take 001"];
            animationDeadPlayer.StartClip(clip);

            animationDeadHsPlayer = new AnimationPlayer(animationSkinDeadHsData);
            clip = animationSkinDeadHsData.AnimationClips["Take 001"];
            animationDeadHsPlayer.StartClip(clip);

            // The idle pose seeds both skeleton arrays. CopyTo fills skeletonRenderMatrix, a
            // separate array of the same length, so the render copy can change independently of
            // the working copy.
            skeletonMatrix = animationIdlePlayer.GetSkinTransforms();
            skeletonRenderMatrix = new Matrix[skeletonMatrix.Length];
            skeletonMatrix.CopyTo(skeletonRenderMatrix, 0);

            // There is one slot per bind-pose bone of the idle rig.
            boneTransforms = new Matrix[animationSkinIdleData.BindPose.Count];

            // bullet flash, two crossed billboards
            flashBillBoards = new NorroFenBillboardItem[2];
            // Two quads, each with four vertices and six indices (two triangles), give 8 vertices
            // and 12 indices.
            flashBillboardVertices = new VertexGameBillboard[8];
            flashBillboardIndices = new int[12];

            for (int i = 0; i < flashBillBoards.Length; i++)
            {
                // Both quads are turned 90 degrees about Z and then -45 or +45 degrees about X, so
                // they cross each other and the flash shows from more than one side.
                float crossAngle = (i == 0) ? -MathHelper.PiOver4 : MathHelper.PiOver4;

                flashBillBoards[i].position = Vector3.Zero;
                flashBillBoards[i].rotation = new Vector3(crossAngle, 0, MathHelper.PiOver2);
                flashBillBoards[i].scale = Vector3.One;
                // After the factor of 100, the corners span x from -10 to 10 and y from 0 to 30.
                // Each quad is therefore 20 wide and 30 long, and starts at its own origin.
                flashBillBoards[i].corner1 = new Vector2(-0.1f, 0) * 100;
                flashBillBoards[i].corner2 = new Vector2(0.1f, 0) * 100;
                flashBillBoards[i].corner3 = new Vector2(0.1f, 0.3f) * 100;
                flashBillBoards[i].corner4 = new Vector2(-0.1f, 0.3f) * 100;

                // Fills the shared vertex and index arrays for quad i. This has to finish before
                // the buffers below are created from those arrays.
                NorroFenBillboard.CalcBillboardVertex(i, ref flashBillBoards[i], ref flashBillboardVertices, ref flashBillboardIndices);
            }

            // The filled arrays are uploaded once into write-only buffers. The index buffer uses
            // int elements to match flashBillboardIndices.
            flashBillboardVertexBuffer = new VertexBuffer(NorroFenLib.device, VertexGameBillboard.VertexDeclaration,
                                                          flashBillboardVertices.Length, BufferUsage.WriteOnly);
            flashBillboardVertexBuffer.SetData<VertexGameBillboard>(flashBillboardVertices);

            flashBillboardIndexBuffer = new IndexBuffer(NorroFenLib.device, typeof(int),
                                                        flashBillboardIndices.Length, BufferUsage.WriteOnly);
            flashBillboardIndexBuffer.SetData<int>(flashBillboardIndices);

            // Each player has its own BasicEffect for drawing the flash.
            flashEffect = new BasicEffect(NorroFenLib.device);
        }
        #endregion
        #region Public Methods
        //-------------------------------------------------------------------------------------------
        //	InitGameStart()
        //-------------------------------------------------------------------------------------------
        // @brief	Init game start common info.
        //-------------------------------------------------------------------------------------------
        public static void		InitGameStart()
        {
            // This method is static and shared by all players. It creates the hit feed on first
            // use, empties it, and clears both top-score slots so a new match starts without old
            // entries. updateTopScores is left unchanged.
            if (hitFeed == null) hitFeed = new List<NorroFenHitInfo>();
            hitFeed.Clear();
            topScorePlayer = null;	
            secondScorePlayer = null;	
        }
        //-------------------------------------------------------------------------------------------
        //	SetProfileData()
        //-------------------------------------------------------------------------------------------
        // @brief	Set player profile data.
        //-------------------------------------------------------------------------------------------
        public void				SetProfileData(SvProfileData profile)
        {
            // Values are copied unchecked first and corrected afterwards, since the stored profile
            // may hold out-of-range numbers.
            playerRank = profile.playerRank;

            playerMedals = profile.playerMedals;
            playerOverAllScore = profile.playerOverAllScore;
            playerOverAllKills = profile.playerOverAllKills;
            playerOverAllDeaths = profile.playerOverAllDeaths;

            // Going through the setter keeps the turn rates in step with the profile value. If the
            // range check below rejects the value, the setter runs again with 1.
            SetPlayerRotationSensitivity(profile.playerRotationSensitivity);
            playerUpDownInvert = profile.playerUpDownInvert;
            playerVibration = profile.playerVibration;

            playerSkinType = profile.playerSkinType;

            // A cast from int to an enum accepts any number, so only the switches below keep these
            // values to real primary and secondary weapons.
            playerLastPrimaryWeapon = (WEAPONITEM)profile.playerLastPrimaryWeapon;
            playerLastSecondaryWeapon = (WEAPONITEM)profile.playerLastSecondaryWeapon;

            // Rank must lie in 0..25; for example, 30 or -1 becomes 0.
            if (playerRank < 0 || playerRank > 25) playerRank = 0;

            // Sensitivity outside 0.5..2 resets to 1, and the reset also recalculates all three
            // turn rates. For example, 2.5 becomes 1.
            if (playerRotationSensitivity < 0.5f || playerRotationSensitivity > 2) SetPlayerRotationSensitivity(1);

            // The skin must be an index below GetPlayerSkinCount(); anything else falls back to
            // skin 0.
            if (playerSkinType < 0 || playerSkinType > GetPlayerSkinCount() - 1) playerSkinType = 0;

            // Only these six weapons count as primary. Any other value, including a secondary
            // weapon such as the pistol, becomes the shotgun.
            switch (playerLastPrimaryWeapon)
            {
                case WEAPONITEM.WEAPON_SHOTGUN:
                case WEAPONITEM.WEAPON_SNIPER:
                case WEAPONITEM.WEAPON_RIFLE:
                case WEAPONITEM.WEAPON_HECATE:
                case WEAPONITEM.WEAPON_BMCR:
                case WEAPONITEM.WEAPON_L96:
                    break;
                default:
                    playerLastPrimaryWeapon = WEAPONITEM.WEAPON_SHOTGUN;
                    break;
            }

            // Only the pistol and revolver are valid secondaries; for example, a stored rifle
            // becomes the pistol.
            switch (playerLastSecondaryWeapon)
            {
                case WEAPONITEM.WEAPON_PISTOL:
                case WEAPONITEM.WEAPON_REVOLVER:
                    break;
                default:
                    playerLastSecondaryWeapon = WEAPONITEM.WEAPON_PISTOL;
                    break;
            }

            
        }
        //-------------------------------------------------------------------------------------------
        //	SetProfileDataMissionEnemy()
        //-------------------------------------------------------------------------------------------
        // @brief	Set player profile data.
        //-------------------------------------------------------------------------------------------
        public void SetProfileDataMissionEnemy(short mapIndexNumber, bool bossCharacter)
        {
            // Mission enemies ignore any profile. They get zero stats, sensitivity 1 and no
            // vibration, and then a skin and weapons chosen by map index.
            playerRank = 0;

            playerOverAllScore = 0;
            playerOverAllKills = 0;
            playerOverAllDeaths = 0;

            SetPlayerRotationSensitivity(1);
            playerUpDownInvert = false;
            playerVibration = false;

            // Map 0, map 5 without the boss flag, and every unlisted map use skin 8 with rifle and
            // pistol. Map 4 uses skin 9 with the same weapons. Only map 5 with bossCharacter gives
            // skin 10, BMCR and revolver, a 1.9 uniform scale and the boss flag.
            switch (mapIndexNumber)
            {
                case 0:
                    playerSkinType = 8;
                    playerLastPrimaryWeapon = WEAPONITEM.WEAPON_RIFLE;
                    playerLastSecondaryWeapon = WEAPONITEM.WEAPON_PISTOL;
                    break;
                case 4:
                    playerSkinType = 9;
                    playerLastPrimaryWeapon = WEAPONITEM.WEAPON_RIFLE;
                    playerLastSecondaryWeapon = WEAPONITEM.WEAPON_PISTOL;
                    break;
                case 5:
                    if (bossCharacter)
                    {
                        playerSkinType = 10;
                        playerLastPrimaryWeapon = WEAPONITEM.WEAPON_BMCR;
                        playerLastSecondaryWeapon = WEAPONITEM.WEAPON_REVOLVER;
                        // Replaces the uniform scale of about 1.53 that the constructor gave.
                        Scale = Vector3.One * 1.9f;
                        enemyBoss = true;
                    }
                    else
                    {
                        playerSkinType = 8;
                        playerLastPrimaryWeapon = WEAPONITEM.WEAPON_RIFLE;
                        playerLastSecondaryWeapon = WEAPONITEM.WEAPON_PISTOL;
                    }
                    break;
                default:
                    playerSkinType = 8;
                    playerLastPrimaryWeapon = WEAPONITEM.WEAPON_RIFLE;
                    playerLastSecondaryWeapon = WEAPONITEM.WEAPON_PISTOL;
                    break;
            }
            // This method only ever sets enemyBoss, never clears it, so a player already flagged
            // keeps 500 HP even for a non-boss map. Other players get 100, and HP starts full
            // either way.
            if (enemyBoss)
            {
                playerMaxHP = 500;
                playerHP = playerMaxHP;
            }
            else
            {
                playerMaxHP = 100;
                playerHP = playerMaxHP;
            }
        }
        //-------------------------------------------------------------------------------------------
        //	GetProfileData()
        //-------------------------------------------------------------------------------------------
        // @brief	Get player profile data.
        //-------------------------------------------------------------------------------------------
        public void				GetProfileData(SvProfileData profile)
        {
            // Only rank, medals, the overall stats, sensitivity and the two last weapons are
            // written. Invert, vibration and skin type are left as the profile already holds them.
            // Weapons are stored as their int enum values, which SetProfileData casts back and
            // validates.
            profile.playerRank = playerRank;

            profile.playerMedals = playerMedals;
            profile.playerOverAllScore = playerOverAllScore;
            profile.playerOverAllKills = playerOverAllKills;
            profile.playerOverAllDeaths = playerOverAllDeaths;

            profile.playerRotationSensitivity = playerRotationSensitivity;

            profile.playerLastPrimaryWeapon = (int)playerLastPrimaryWeapon;
            profile.playerLastSecondaryWeapon = (int)playerLastSecondaryWeapon;
        }
        //-------------------------------------------------------------------------------------------
        //	SetViewPortForPlayer()
        //-------------------------------------------------------------------------------------------
        // @brief	Set player viewport when render.
        //-------------------------------------------------------------------------------------------
        public void				SetViewPortForPlayer(Rectangle viewPort, Rectangle safeScreenArea, float aspectRation, float viewAngle, Vector2 viewPortScale)
        {
            // Each call also resets the current field of view to the new base angle, which drops
            // any change made to cameraFieldOfViewAngle.
            viewPortRect = viewPort;
            viewPortHUD = safeScreenArea;
            cameraAspectRation = aspectRation;
            cameraFOVbase = viewAngle;
            cameraFieldOfViewAngle = cameraFOVbase;
            this.viewPortScale = viewPortScale;

            // This is the centre of the safe HUD area, using integer halves. For example, a safe
            // area at X 64 with width 1152 gives x = 64 + 576 = 640.
            viewPortCenter = new Vector2((viewPortHUD.X + (viewPortHUD.Width / 2)),
                                        (viewPortHUD.Y + (viewPortHUD.Height / 2)));

            // Everything below reads static HUD textures, so it runs only once contentLoadStage is
            // at least 1. Before that, these positions keep their defaults and both menus stay
            // unset, so the method has to be called again after loading to fill them.
            if (contentLoadStage >= 1)
            {
                // Integer centre of the scope texture, taking 152 pixels off its height before
                // halving.
                sniperScopeCenter = new Vector2(sniperScope.Width / 2, (sniperScope.Height - 152) / 2);

                // With unit scale, the rank badge sits 350 pixels right of and 100 pixels below
                // the safe area's top left. The X offsets are scaled, but the trailing 50 on Y is
                // not.
                rankTexturePos = new Vector2(viewPortHUD.X + 50 * viewPortScale.X + 300 * viewPortScale.X,
                                             viewPortHUD.Y + 50 * viewPortScale.Y + 50);
                rankTextureCenter = new Vector2(rankGlow.Width / 2, rankGlow.Height / 2);
                // The medal sits half the glow width, scaled, to the right of the badge and 10
                // pixels lower.
                rankMedalTexturePos = rankTexturePos +
                                      new Vector2((rankGlow.Width * 0.5f) * viewPortScale.X, 10);

                // The bottom panels are anchored to the bottom-left and bottom-right corners of
                // the safe area by subtracting their scaled size. The right panel is placed as if
                // it were 3 pixels shorter, so it sits 3 scaled pixels lower.
                leftBottomHudPos = new Vector2(viewPortHUD.X,
                                               viewPortHUD.Y + viewPortHUD.Height - leftBottomHud.Height * viewPortScale.Y);
                rightBottomHudPos = new Vector2(viewPortHUD.X + viewPortHUD.Width - rightBottomHud.Width * viewPortScale.X,
                                                viewPortHUD.Y + viewPortHUD.Height - (rightBottomHud.Height - 3) * viewPortScale.Y);
                // The compass, hit score and added-ammo positions are fixed offsets, scaled by
                // viewPortScale, from the left panel, the view centre (120 up) and the right panel
                // respectively.
                compassHudPos = leftBottomHudPos +
                                new Vector2(101, 107) * viewPortScale;
                compassHudCenter = new Vector2(compassHud.Width / 2, compassHud.Height / 2);

                hitScoreHudPos = viewPortCenter +
                                 new Vector2(0, -120) * viewPortScale;

                addAmmoHudPos = rightBottomHudPos +
                                new Vector2(160, -10) * viewPortScale;

                // Both menus are rebuilt on every call from the full viewport, not the safe area.
                playerGameMenu = new SvPlayerGameMenu(viewPort, viewPortScale);
                playerScoreMenu = new SvPlayerScoreMenu(viewPort, viewPortScale);
            }
        }
        #endregion
        #region Private Methods
        //-------------------------------------------------------------------------------------------
        //	SetPlayerRotationSensitivity()
        //-------------------------------------------------------------------------------------------
        // @brief	Update player sensitivity with player value.
        //-------------------------------------------------------------------------------------------
        private void SetPlayerRotationSensitivity(float sensitivity)
        {
            // The three derived rates are linear in sensitivity across the accepted 0.5..2 range.
            // At 0.5, scope is 0.12 and aim 0.24 times LEFTRIGHT_SESITIVITY, and normal is 0.8. At
            // 1 they are about 0.167, 0.36 and 1.55. At 2 they are 0.26, 0.6 and 3.05. The normal
            // rate does not use the constant.
            playerRotationSensitivity = sensitivity;
            playerRotationSensitivityScope = LEFTRIGHT_SESITIVITY * (0.6f + (sensitivity - 0.5f) * 0.6999999f / 1.5f) * 0.2f;
            playerRotationSensitivityAim = LEFTRIGHT_SESITIVITY * (0.8f + (sensitivity - 0.5f) * 1.2f / 1.5f) * 0.3f;
            playerRotationSensitivityNormal = 0.8f + (sensitivity - 0.5f) * 1.5f;
        }

        #endregion
        #region Public Field
        /// <summary>
        /// Both ids are overwritten by the constructor arguments.
        /// </summary>
        public short playerId = -1;
        public short parentId = PARENT_ID_NULL;

        /// <summary>
        /// This capacity-30 builder is replaced in the constructor by one built from the given
        /// name.
        /// </summary>
        public StringBuilder playerName = new StringBuilder(30);

        public byte teamId = 0;

        public Vector3 playerInputSpeed = Vector3.Zero;
      
        public Vector3 playerPos = Vector3.Zero;
        public Vector3 playerSpeed = Vector3.Zero;
        public Vector3 playerHead = Vector3.Zero;

        /// <summary>
        /// Starts IDLE for the player created with first set, and NONE otherwise.
        /// </summary>
        public PLAYERSTATE playerState;
        public PLAYERTYPE playerType;

        /// <summary>
        /// Set only by SetProfileDataMissionEnemy for the map 5 boss, where it selects 500 max HP.
        /// </summary>
        public bool enemyBoss;

        public int playerIndex;
        /// <summary>
        /// Null unless the player is LOCAL with an index other than -1.
        /// </summary>
        public NorroFenInput playerInput;

        public bool joinFromLobby;

        public bool IsWon;
        private PLAYERDEAD deadCause;

        // botAI
        private float botAttackCheck = 5;
        private float botAttackRange = 5;
        private float botAimLength = 3;
        private CollisionResult botAttackCollResult = new CollisionResult(0);

        private Vector3 remoteSpawnPoint = Vector3.Zero;

        // playerData
        public int playerMaxHP;
        /// <summary>
        /// Mission enemies set this to 100, or to 500 as boss. HP starts equal to the maximum.
        /// </summary>
        public int playerHP;
        public int playerAddHP;
        public long playerScore;
        public long playerKills;
        public long playerDeaths;

        // User stat
        public int playerRank;

        public int playerMedals;
        public long playerOverAllScore;
        public long playerOverAllKills;
        public long playerOverAllDeaths;

        // setting
        private float playerRotationSensitivity;
        private float playerRotationSensitivityNormal;
        private float playerRotationSensitivityScope;
        private float playerRotationSensitivityAim;

        public bool playerUpDownInvert;
        public bool playerVibration;

        /// <summary>
        /// Defaults to playerId % 8. Profile values outside the skin count fall back to 0, and
        /// mission enemies use 8, 9 or 10.
        /// </summary>
        public int playerSkinType;

        /// <summary>
        /// Checked by SetProfileData. The primary must be one of six weapons, with the shotgun as
        /// fallback; the secondary must be the pistol or revolver, with the pistol as fallback.
        /// </summary>
        public WEAPONITEM playerLastPrimaryWeapon;
        public WEAPONITEM playerLastSecondaryWeapon;

        // bot levels as the menu shows them: Friendly (no score), Easy, Normal, Hard, Very Hard
        public const short BOT_LEVEL_HIDE = 0;
        public const short BOT_LEVEL_PACIFIST = 1;
        public const short BOT_LEVEL_NORMAL = 2;
        public const short BOT_LEVEL_ENEMY_HARD = 3;
        public const short BOT_LEVEL_ENEMY_SNIPER = 4;

        // player id ranges: gamers and their local subscribers below 2048, then bots, then enemies
        public const short PARENT_ID_NULL = -1;
        public const short PARENT_ID_BOT = 2048;
        public const short PARENT_ID_ENEMY = 4096;

        // lobby change byte: 0 adds or updates the player at the receiver
        public const byte PLAYER_LOBBY_INFORMED_GAMER_JOINED = 0;

        // hit height (0..100) of a close-range hit: body
        public enum HitType : byte
        {
            HitType_Hit = 50
        }

        // hit feed
        public const int HIT_FEED_TIME_SHOW = 8000;
        public const float HIT_FEED_TIME_FADE = 0.5f;
        /// <summary>
        /// Shared by all players, created on first use and cleared by InitGameStart.
        /// </summary>
        public static List<NorroFenHitInfo> hitFeed;

        // top score
        private static bool updateTopScores = false;
        /// <summary>
        /// InitGameStart clears both slots at match start.
        /// </summary>
        private static NorroFenPlayer topScorePlayer = null;
        private static NorroFenPlayer secondScorePlayer = null;

        // game Menu
        public PLAYERMENU inGameMenu;
        /// <summary>
        /// Null until SetViewPortForPlayer runs with contentLoadStage at least 1; the same holds
        /// for playerScoreMenu.
        /// </summary>
        private SvPlayerGameMenu playerGameMenu;
        public SvPlayerScoreMenu playerScoreMenu;

        // Player input
        private Vector2 playerMoveInput;
        private Vector2 playerViewInput;

        public float cameraLeftRightAngle;
        public float cameraUpDownAngle;
        public float cameraRoleAngle;
        #region Player Phyisic property

        // physically based for player

        private const float WALK_SPEED = 3.5f;
        private const float SPRINT_SPEED = 5.0f;

        private const float JUMP_SPEED = 5.2f;

        private const float FALL_HARD_DOTANGLE = 0.2f;

        private const float SLIDE_ROOF_DOTANGLE = 1.2f;
        private const float SLIDE_WALL_DOTANGLE = 0.9f;

        private const float SLIDESTART_EDGE_DOTANGLE = 0.2f;
        private const float SLIDESTART_DOTANGLE = 0.26f;
        private const float SLIDEEND_DOTANGLE = 0.24f;

        /// <summary>
        /// The eye height, also reused as the horizontal scale of the collision ellipsoid.
        /// </summary>
        private const float PLAYER_EYE = 1.6f;

        /// <summary>
        /// Set to PLAYER_EYE in the constructor.
        /// </summary>
        private float playerEyeHeight;

        private float explosionShakeTime, explosionShakeTimer, explosionShakeAmplitude, explosionShakeAmount;
        private Vector2 expolisonShakeOrg;
        public Vector2 expolisonShakePos;
        private Vector2 expolisonShakeDest;

        private float jumpSpeed;
        private float jumpYawAngle;
        private float jumpSloapSpeedDecrease;
        private float jumpTiredSpeedDecrease;
        private bool jumpRunning;

        private int stillCount;
        private int stuckCount;

        private float respawnTime;

        #endregion

        // For score in teamPlay

        public bool showSelectTeamPlayerCameraView;
        public NorroFenPlayer selectedTeamPlayerCameraView;

        private float spawnShowVisibleDelay;

        public float gameOverShowDelay;
        private string gameOverText;

        #region Weapon for moving
        private int selectWeaponAtStart;

        public WEAPONITEM nextPrimaryValidWeapon;
        public WEAPONITEM primaryValidWeapon = WEAPONITEM.WEAPON_SHOTGUN;

        public WEAPONITEM nextSecondaryValidWeapon;
        public WEAPONITEM secondaryValidWeapon = WEAPONITEM.WEAPON_PISTOL;

        private float runAnglePosition = 0;

        public Vector3 runVectorAdjust = Vector3.Zero;

        private float idleAngleSpeed = 4;
        private float idleAngleAmplitude = 0.02f;
        private float idleAnglePosition;

        public Vector3 idleVectorAdjust = Vector3.Zero;
        #endregion

        #region Left Right motion for weapons

        private bool leftMoveMoved;
        private float leftRightPosSaved;

        /// <summary>use for playing sound</summary>
        private int soundStepIndex;

        // collision status
        private SvEllipsoidColStatus collisionStatus;
        #endregion

        #region BotAI specific
        // BotAI specific -----

        public static GAMETYPE settingTypeOfGame;

        public static SvMissionLevel missionLevel;

        private int botAction;
        private Vector3 botMoveDirection;
        private Vector3 botAimDirection;

        private int botSlowCheckCounter;
        private bool leftGroundSensor;
        private bool rightGroundSensor;

        private float botMoveTime;
        private float botRunningTime;

        private float botAttackDistance;
        private float botAttackForward;
        private float botAttackSide;
        private float botFireTime;

        private NorroFenPlayer botAttackPlayer;
        #endregion

        #region Client Predict
        public PlayerPredictState simulationState;
        private PlayerPredictState previousState;
        private PlayerPredictState displayState;

        private const int framesBetweenPackets = 6;
        private float smoothPos;
        private float remoteSpawnLeftRightAngle;
        #endregion

        #region Animation

        // animation for skin matrix setup
        private AnimationPlayer animationCurrPlayer;
        private AnimationPlayer animationPrevPlayer;
        private float animationBlendTime;
        private float animationBlendLerp;

        private float animationTime;
        private float animationWalkRunTime;
        private float animationWalkRunLerp;
        private float animationDeathRoleSpeed;



        /// <summary>
        /// AnimationPlayer fields belong to each player, while the Model and SkinningData fields
        /// are static, so every player plays its own copy of the same shared clips.
        /// </summary>
        private AnimationPlayer animationIdlePlayer;
        private static Model animationIdleModel;
        private static SkinningData animationSkinIdleData;

        private AnimationPlayer animationWalkPlayer;
        private static Model animationWalkModel;
        private static SkinningData animationSkinWalkData;
        private static Matrix[] boneRifleTransforms;

        private AnimationPlayer animationRunPlayer;
        private static Model animationRunModel;
        private static SkinningData animationSkinRunData;

        private AnimationPlayer animationDeadPlayer;
        private static Model animationDeadModel;
        private static SkinningData animationSkinDeadData;

        private AnimationPlayer animationDeadHsPlayer;
        private static Model animationDeadHsModel;
        private static SkinningData animationSkinDeadHsData;

        private static Model animationPistolPoseModel;
        private static SkinningData animationSkinPistolPoseData;
        private static Matrix[] bonePistolTransforms;

        private static Model animationJumpPoseModel;
        private static SkinningData animationSkinJumpPoseData;
        private static Matrix[] boneJumpTransforms;

        // Skeleton matrix
        // this matrix have to match with player animation and resign to render
        private Matrix[] boneTransforms;

        private float headRotation;
        private Matrix headTransform;
        private Matrix rightArmTransform;
        private Matrix leftArmTransform;

        private Matrix chestTransform;

        private static int baseHumanBoneIndex;

        private static int rightLegThighBoneIndex;
        private static int rightLegCalfBoneIndex;
        private static int rightLegFootBoneIndex;
        private static int leftLegThighBoneIndex;
        private static int leftLegCalfBoneIndex;
        private static int leftLegFootBoneIndex;

        private static int chestBone1Index;
        private static int chestBone2Index;
        private static int chestBone3Index;
        private static int chestBone4Index;
        private static int chestBone5Index;

        private static int neckBone1Index;
        private static int neckBone2Index;
        private static int headBoneIndex;

        private static int rightCollarBoneIndex;
        private static int rightUpperArmBoneIndex;
        private static int rightForeArmBoneIndex;
        private static int rightHandBoneIndex;

        private static int leftCollarBoneIndex;
        private static int leftUpperArmBoneIndex;
        private static int leftForeArmBoneIndex;
        private static int leftHandBoneIndex;

        public Matrix	weaponWorldMatrix;
        public Matrix	weaponWorldRenderMatrix;

        // bullet Flash
        private NorroFenBillboardItem[] flashBillBoards;
        /// <summary>
        /// Flash geometry of 8 vertices and 12 indices for the two crossed quads, uploaded once in
        /// the constructor to the buffers below.
        /// </summary>
        private VertexGameBillboard[] flashBillboardVertices;
        private int[] flashBillboardIndices;
        private VertexBuffer flashBillboardVertexBuffer;
        private IndexBuffer flashBillboardIndexBuffer;
        private BasicEffect flashEffect;
        public Matrix flashWorldMatrix;
        public Matrix flashWorldRenderMatrix;
        #endregion

        public Vector3 cameraLookAtFront;
        public Matrix cameraView;

        public float thirdPersonPosition;

        /// <summary>
        /// Defaults to 65 degrees; SetViewPortForPlayer overwrites it with its viewAngle argument.
        /// </summary>
        public float cameraFOVbase = MathHelper.ToRadians(65);
        /// <summary>
        /// Reset to cameraFOVbase every time the viewport is set.
        /// </summary>
        public float cameraFieldOfViewAngle;
        public float cameraAspectRation;

        public NorroFenPlayerRenderData drawingData;
        public Matrix projectionMatrix;
        private float currentFieldOfViewAngle;

        #region Networking Field

        public NetworkGamer networkGamer;

        public Vector3 playerEye = Vector3.Zero;
        public Vector3 player3DEye = Vector3.Zero;

        public bool updateNetworkFull;
        public bool updateLobbyFirst;

        private RollingAverage clockDelta = new RollingAverage(100);
        private PacketWriter packetWriter = new PacketWriter();

        #endregion

        #region Resource

        public static Model playerModel;
        private static Texture2D[] playerModelSkin;

        /// <summary>
        /// Created in the constructor with the pistol selected.
        /// </summary>
        public SvWeapon playerWeapon;
        #endregion

        #region HUD
        //-------------------------------------------------------------------------------------------
        //	Weapon Hud
        //-------------------------------------------------------------------------------------------

        private static Texture2D weaponCrossHairV;
        private static Texture2D weaponCrossHairH;
        private static Color crossHairHudColor;

        // view port in pixel
        private Rectangle viewPortRect;
        private Rectangle viewPortHUD;	// save viewport HUD area without safe area

        // view port center
        private Vector2 viewPortCenter;

        // relative viewport for support various resolution

        private Vector2 viewPortScale;

        // zoom texture
        private static Texture2D sniperScope;
        private static Texture2D sniperScopeAdvanced;
        private static Texture2D sniperScopeL96;
        /// <summary>
        /// Computed in SetViewPortForPlayer, and only once contentLoadStage reaches 1.
        /// </summary>
        private Vector2			sniperScopeCenter;
        private static Texture2D frontFlash;

        private static Texture2D hitMark;
        private float hitmarkShow;

        // damaged
        private static Texture2D damagedHud;
        private float damagedShow;

        #region Hud interface
        //-------------------------------------------------------------------------------------------
        //	Interface Hud
        //-------------------------------------------------------------------------------------------

        public bool zoomWeaponActive;
        private bool fineAimWeaponActive;

        private static SpriteFont hudFont;

        //
        // user stat hud
        //
        private float rankShow;
        private int rankShowMedal;
        private string rankText = "";
        private string rankUnlockText = "";

        private Texture2D rankTexture;
        /// <summary>
        /// The badge position, its centre and the medal position all come from SetViewPortForPlayer
        /// once the HUD textures are loaded.
        /// </summary>
        private Vector2 rankTexturePos;
        private Vector2 rankTextureCenter;

        private Vector2 rankTextPos;

        private Texture2D rankMedalTexture;
        private Vector2 rankMedalTexturePos;

        private static Texture2D rankGlow;

        //
        // player interface hud bottom
        //
        private static Texture2D leftBottomHud;
        private static Texture2D rightBottomHud;

        /// <summary>
        /// Both panel positions are anchored to the safe-area corners in SetViewPortForPlayer.
        /// </summary>
        private Vector2 leftBottomHudPos;
        private Vector2 rightBottomHudPos;

        // compass
        private static Texture2D compassHud;

        private float compassAngle;
        /// <summary>
        /// Placed at a scaled offset of (101, 107) from the left bottom panel, and rotated about
        /// the texture's integer centre.
        /// </summary>
        private Vector2 compassHudPos;
        private Vector2 compassHudCenter;

        //
        // player global heading hud
        //

        private static Color joinLeftHudColor;
        private static Color playerHudColor;
        private static Color victimHudColor;

        private static Texture2D hitFeedHeadShoot;
        private static Texture2D hitFeedThrowAxe;
        private static Texture2D hitFeedGrenade;
        private static Texture2D hitFeedSkullDeath;

        private static Texture2D throwAxeHud;
        private static Texture2D grenadeHud;

        private float hitScoreShow;

        private long hitScoreStreekValue;
        private string hitScoreText;

        private bool hitScoreNoReal;

        private static Color playerHudHitScoreColor;
        private static Color playerHudHitScoreNoRealColor;

        /// <summary>
        /// 120 scaled pixels above viewPortCenter.
        /// </summary>
        private Vector2 hitScoreHudPos;


        // added ammo
        private float addAmmoShow;
        private string addAmmoText;

        /// <summary>
        /// Placed at a scaled offset of (160, -10) from the right bottom panel.
        /// </summary>
        private Vector2 addAmmoHudPos;

        #endregion
        #endregion

        private Matrix textureMatrix;

        #region Item Render
        //-------------------------------------------------------------------------------------------
        //	Item Pickup Render Function
        //-------------------------------------------------------------------------------------------
        public MODELITEM ItemToPick;
        private float pickedItemExplodeTime;
        #endregion

        private static Texture2D loadingColor;
        private static Color[] loadingColors;
        private static Texture2D itemPlaneBombHud;
        private static Texture2D itemEnergyJarHud;
        private static Texture2D itemAztecGoldHud;
        private static Texture2D itemEnemyHud;

        private SvText3DTexture tagName3DTexture;

        #endregion
    }
}
