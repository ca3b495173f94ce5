/*
 * Runs the player's combat side: the per-frame dead state with respawn and death animation, score
 * and rank gains, pickup checks and their effects, sphere collision against the map, and bullet,
 * kill-feed and explosion callbacks. The methods work through shared fields of the partial class,
 * chiefly playerHP, playerState, the speed values, the updateNetworkFull and updateTopScores
 * flags, and the hitFeed list. A lethal hit runs ObjectHitByBulletCallBack, then SetPlayearDead,
 * then AddScoreAndHitFeedInfo or DeathAddHitFeedInfo, which call AddScore on the killer and
 * AddScoreBase for real score. CheckSphereMoveCollision takes speed and move vectors by ref, swaps
 * the requested move for the resolved one, and may kill the player through fall damage.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Net;


using SkinnedModel;

using LanveLio;

namespace NorroFenPlayLibrary
{
    public partial class NorroFenPlayer : NorroFenObject
    {
        /// <summary>
        /// Called each frame while the player is dead. While respawnTime is positive it counts
        /// down, but only when gameOverShowDelay is exactly zero. Once it runs out, the player's
        /// leftover ammo is dropped as an ammo box, boss settings are reset, and PlayerSpawn is
        /// called if playerState is not NONE. If PlayerSpawn is not reached, the death animation,
        /// roll, weapon and flash matrices are updated below on every frame, including during the
        /// countdown.
        /// </summary>
        private void UpdatetDeadState(float elapsedTimeSeconds, NorroFenMap mapGame)
        {
            // handle respawn
            if (mapGame != null)
            {
                if (respawnTime > 0.0f)
                {
                    if (gameOverShowDelay == 0.0f)
                    {
                        // A nonzero gameOverShowDelay freezes the countdown, so the respawn cannot
                        // start while it is set.
                        respawnTime -= elapsedTimeSeconds;
                        // For local players and bots in a mission, respawnTime is reset to 1.0
                        // right after the decrement. It therefore never reaches zero and this path
                        // never respawns them.
                        if (settingTypeOfGame == GAMETYPE.MISSION && (playerType == PLAYERTYPE.LOCAL || playerType == PLAYERTYPE.BOT))
                        {
                            // camera hide mission player for now
                            respawnTime = 1.0f;
                            // The check means the team-player camera view is switched on, and its
                            // selection cleared, only on the first such frame.
                            if (showSelectTeamPlayerCameraView == false)
                            {
                                showSelectTeamPlayerCameraView = true;
                                selectedTeamPlayerCameraView = null;
                            }
                        }
                    }
                }
                else
                {
                    // bulletsIn stays 0 when the death cause is RESPAWN, so that box carries no
                    // ammo.
                    short bulletsIn = 0;
                    if (deadCause != PLAYERDEAD.RESPAWN)
                    {
                        // Packs the remaining ammo of the two valid weapons, the throw-axe count
                        // and the grenade count into one short. SplitBulletsFromInt16 in
                        // AmmoCanBePicked and AddAmmoPicked unpacks it back into three counts.
                        bulletsIn = SvWeapon.CombineBulletsToInt16(playerWeapon.GetAmmoLeft(primaryValidWeapon, secondaryValidWeapon), playerWeapon.GetExtraWeaponLeft(WEAPONITEM.WEAPON_HAND_THROWAXE),
                            playerWeapon.GetExtraWeaponLeft(WEAPONITEM.WEAPON_HAND_GRENADE));
                    }
                    // A boss turns back into a standard soldier before respawning: skin 8, rifle
                    // and pistol, 100 max HP, scale 1.75 and no tag-name texture.
                    if (enemyBoss == true)
                    {
                        enemyBoss = false;
                        playerSkinType = 8;
                        playerLastPrimaryWeapon = WEAPONITEM.WEAPON_RIFLE;
                        playerLastSecondaryWeapon = WEAPONITEM.WEAPON_PISTOL;
                        playerMaxHP = 100;
                        Scale = Vector3.One*1.75f;
                        tagName3DTexture = null;
                    }
                    // The host creates the ammo box directly, even when bulletsIn is 0. A client
                    // only sends a request, and only when there is ammo to carry.
                    if (SvNetworkSession.IsHost())
                    {
                        Vector3 ammoBoxPos=playerPos;
                        // The box is placed 0.05 above the player's position.
                        ammoBoxPos.Y += 0.05f;
                        SvGemItem.AddGemItemAmmoBox(ref ammoBoxPos, cameraLeftRightAngle, bulletsIn);
                        // On a network session a dead bot counts every entry of playerList whose
                        // state is not NONE, itself included. With more than 8 such players, for
                        // example 9, the bot is hidden until it spawns.
                        if (playerType == PLAYERTYPE.BOT && SvNetworkSession.networkSession != null)
                        {
                            int numberPlayerSpawned = 0;
                            foreach (NorroFenPlayer tmpPlayer in playerList)
                            {
                                if (tmpPlayer.playerState != PLAYERSTATE.NONE)
                                {
                                    numberPlayerSpawned++;
                                }
                            }
                            if (numberPlayerSpawned > 8)
                            {
                                PlayerHideUntilSpawn();
                            }
                        }
                    }
                    else
                    {
                        if (bulletsIn != 0)
                        {
                            SendPlayerAddGemItem(MODELITEM.AMMOBOX, ref playerPos, ref playerPos, cameraLeftRightAngle, bulletsIn, 0);
                        }
                    }
                    // Spawns only while the state is not NONE. The remote spawn point and angle
                    // are used once and then reset to zero, so a later death does not reuse them.
                    // The return skips the death animation on the spawn frame.
                    if (playerState != PLAYERSTATE.NONE)
                    {
                        PlayerSpawn(mapGame, remoteSpawnPoint, remoteSpawnLeftRightAngle, false);
                        remoteSpawnPoint = Vector3.Zero;
                        remoteSpawnLeftRightAngle = 0.0f;
                        return;
                    }
                }
            }
            // A headshot death plays its own animation clip.
            animationCurrPlayer = deadCause == PLAYERDEAD.KILLED_HEADSHOOT ? animationDeadHsPlayer : animationDeadPlayer;
            // With no previous clip, the clip blends from itself. Zeroing animationBlendTime also
            // turns off the blend block below.
            if (animationPrevPlayer == null)
            {
                animationPrevPlayer = animationCurrPlayer;
                animationBlendTime = 0.0f;
                animationBlendLerp = 0.0f;
            }
            // The bones are sampled at the current animationTime and then time advances. The copy
            // into boneTransforms lets the blend overwrite entries without touching the clip's own
            // array.
            animationCurrPlayer.UpdateBoneTransformsOnce(animationTime);
            animationCurrPlayer.GetBoneTransforms().CopyTo(boneTransforms, 0);
            animationTime += elapsedTimeSeconds;

            // rotate on the role angle
            if (Math.Abs(cameraRoleAngle) < 1.2707963f)
            {
                // Roll grows at animationDeathRoleSpeed only while its size is under 1.2707963. If
                // a single step jumps past 1.5707963 it is clamped back to ±1.2707963, for example
                // 1.25 plus 0.4 gives 1.65, which clamps to 1.2707963. A step that lands between
                // the two limits stays there and stops further roll.
                cameraRoleAngle += elapsedTimeSeconds * animationDeathRoleSpeed;
                if (Math.Abs(cameraRoleAngle) > 1.5707963f)
                {
                    cameraRoleAngle = MathHelper.Clamp(cameraRoleAngle, -1.2707963f, 1.2707963f);
                }
            }

            //fade updown camera angle back
            if (Math.Abs(cameraUpDownAngle) > 0.1f)
            {
                // Pitch moves 20% toward zero per frame, not per second, until it is within 0.1.
                // For example 1.0 becomes 0.8, then 0.64.
                cameraUpDownAngle = MathHelper.Lerp(cameraUpDownAngle, 0.0f, 0.2f);
            }

            if (animationBlendTime > 0)
            {
                // The blend factor grows by elapsed time divided by animationBlendTime. With a
                // 0.25 s blend at 60 fps it gains about 0.067 per frame and reaches 1 after
                // roughly 15 frames, which then turns blending off.
                animationBlendLerp += elapsedTimeSeconds / animationBlendTime;
                Matrix[] blendPrevTms = animationPrevPlayer.GetBoneTransforms();
                if (animationPrevPlayer != animationRunPlayer)
                {
                    // The previous clip's bones are reposed to the pistol pose unless that clip is
                    // the run animation.
                    UpdateToPistolPoseTransforms(blendPrevTms);
                }
                for (int i = 0; i < boneTransforms.Length; i++)
                {
                    boneTransforms[i] = Matrix.Lerp(blendPrevTms[i], boneTransforms[i], animationBlendLerp);
                }
                if (animationBlendLerp >= 1.0f)
                {
                    animationBlendTime = 0.0f;
                }
            }

            // Bone world matrices use an identity root. The skin transforms are then rebuilt from
            // them so skeletonMatrix matches the blended pose.
            animationCurrPlayer.UpdateWorldTransforms(Matrix.Identity, boneTransforms);
            animationCurrPlayer.UpdateSkinTransforms();

            skeletonMatrix = animationCurrPlayer.GetSkinTransforms();
            // The weapon is attached to the right-hand bone, then scaled, rotated by yaw, pitch
            // and roll, and moved to position. Its height is lowered by animationTime, so the
            // weapon keeps sinking as time since death grows.
            weaponWorldMatrix = playerWeapon.weaponData.weaponAnimMatrix * skeletonMatrix[rightHandBoneIndex];
            weaponWorldMatrix = weaponWorldMatrix * Matrix.CreateScale(scaleVector) * Matrix.CreateFromYawPitchRoll(rotation.Y, rotation.X, rotation.Z) * Matrix.CreateTranslation(position + new Vector3(0, -animationTime, 0));

            // The muzzle-flash matrix is relative to the weapon's final world matrix, so it must
            // be computed after weaponWorldMatrix.
            flashWorldMatrix = playerWeapon.weaponData.weaponFlashAnimMatrix * weaponWorldMatrix;
        }




        /// <summary>
        /// Awards score, kills and the hit popup; in a mission it does nothing. With noRealScore
        /// the score and rank are skipped, but kills still count and the popup still shows. While
        /// the popup timer is still running, values build up into one streak: 50 then 25 within the
        /// window shows "+75" after preText.
        /// </summary>
        public void AddScore(string preText, long scoreValue, bool Kills, bool noRealScore)
        {
            if (settingTypeOfGame == GAMETYPE.MISSION)
            {
                return;
            }
            if (noRealScore == false)
            {
                AddScoreBase(scoreValue);
            }
            if (Kills != false)
            {
                playerKills++;
                playerOverAllKills++;
            }
            // The leaderboard and full network sync flags are raised even when no real score was
            // added.
            updateTopScores = true;
            updateNetworkFull = true;

            if (hitScoreShow > 0.0f)
            {
                hitScoreStreekValue += scoreValue;
                hitScoreShow = hitScoreShowTime;
            }
            else
            {
                hitScoreStreekValue = scoreValue;
                hitScoreShow = hitScoreShowTime;
            }
            hitScoreText = preText + "+" + hitScoreStreekValue.ToString();
            hitScoreNoReal = noRealScore;
        }
        /// <summary>
        /// Adds to the match and overall scores and works out the rank from the overall score. Only
        /// when the rank changes does a local player get the rank-up sound, the rank texture and
        /// text, the unlock text, and the rank display started at 0.1.
        /// </summary>
        private void AddScoreBase(long scoreValue)
        {
            playerScore += scoreValue;
            playerOverAllScore += scoreValue;
            updateTopScores = true;
            updateNetworkFull = true;
            int rankFromScore = SvRanks.GetRankFromScore(playerRank, playerOverAllScore);
            if (rankFromScore != playerRank)
            {
                playerRank = rankFromScore;
                if (playerType == PLAYERTYPE.LOCAL)
                {
                    SvSoundPlayList.PlaySoundEffektPlayList("rankup");
                    rankTexture = SvRanks.GetTextureFromRank(playerRank, out rankText);
                    // GetTextureFromRank gives back the rank's name through rankText, which
                    // becomes the tail of "Rank N name".
                    rankText = "Rank " + playerRank.ToString() + " " + rankText;
                    rankUnlockText = SvRanks.GetUnlockedItemTextFromRank(playerRank);
                    rankShow = 0.1f;
                    rankShowMedal = 0;
                }
            }
        }
        /// <summary>
        /// Unpacks a dropped ammo packet and returns true if any of its three counts is positive
        /// and the matching store is not full. The first count checks the two valid weapons' ammo,
        /// the second the throw axes, the third the grenades. A packet of all zeros always returns
        /// false.
        /// </summary>
        public bool AmmoCanBePicked(short combinedBulletCount)
        {
            int primaryBulletCount = 0;
            int secondaryBulletCount = 0;
            int extraBulletCount = 0;
            SvWeapon.SplitBulletsFromInt16(combinedBulletCount, ref primaryBulletCount, ref secondaryBulletCount, ref extraBulletCount);
            if (primaryBulletCount > 0 && playerWeapon.GetAmmoFull(primaryValidWeapon, secondaryValidWeapon) == false)
            {
                return true;
            }
            if (secondaryBulletCount > 0 && playerWeapon.GetExtraWeaponFull(WEAPONITEM.WEAPON_HAND_THROWAXE) == false)
            {
                return true;
            }
            if (extraBulletCount > 0 && playerWeapon.GetExtraWeaponFull(WEAPONITEM.WEAPON_HAND_GRENADE) == false)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// ItemToPick holds the item currently offered to the player, and MODELITEM.LAST blocks
        /// picking altogether. A new item is only looked at when nothing is pending or the caller
        /// passes NONE; passing NONE reaches the default case and clears the pending item. A
        /// grenade returns true only while the right bumper reports a press. A medkit returns true
        /// only while hurt and with X held. Mission objectives return true at once without being
        /// recorded.
        /// </summary>
        public bool ItemCanBePicked(MODELITEM newItemToPick)
        {
            if (ItemToPick == MODELITEM.LAST)  // not valid ignore
            {
                return false;
            }
            if (newItemToPick == MODELITEM.NONE || ItemToPick == MODELITEM.NONE)
            {
                switch (newItemToPick)
                {
                    case MODELITEM.GRENADE:
                        ItemToPick = newItemToPick;
                        if (playerInput != null && playerInput.btPressedRightBumper() == true)
                        {
                            return true;
                        }
                        break;
                    case MODELITEM.MEDKIT:
                        if (playerHP < playerMaxHP)
                        {
                            ItemToPick = newItemToPick;
                            if (playerInput != null && playerInput.IsPadButtonDown(Buttons.X) == true)
                            {
                                return true;
                            }
                        }
                        break;
                    case MODELITEM.PLANEBOMB:
                    case MODELITEM.ASTECGOLD_PYRAMID:
                    case MODELITEM.ENERYJAR:
                        return true;
                    case MODELITEM.SPACESHIP_BIG:
                    case MODELITEM.SPACESHIP_ALIEN:
                    default:
                        ItemToPick = newItemToPick;
                        break;
                }
            }
            return false;
        }
        /// <summary>
        /// Bullets go first to the weapon in hand, and whatever AddAmmoPicked hands back goes to
        /// the other valid weapon. For example, with 10 free in the held weapon and a packet of 25,
        /// 15 pass to the other one. Axes and grenades are added on their own.
        /// </summary>
        public void AddAmmoPicked(short combinedBulletCount)
        {
            int primaryBulletCount = 0;
            int secondaryBulletCount = 0;
            int extraBulletCount = 0;
            SvWeapon.SplitBulletsFromInt16(combinedBulletCount, ref primaryBulletCount, ref secondaryBulletCount, ref extraBulletCount);
            int bulletsNotAdded;
            if (playerWeapon.weaponNumber == primaryValidWeapon)
            {
                bulletsNotAdded = playerWeapon.AddAmmoPicked(primaryValidWeapon, primaryBulletCount);
                bulletsNotAdded = playerWeapon.AddAmmoPicked(secondaryValidWeapon, bulletsNotAdded);
            }
            else
            {
                bulletsNotAdded = playerWeapon.AddAmmoPicked(secondaryValidWeapon, primaryBulletCount);
                bulletsNotAdded = playerWeapon.AddAmmoPicked(primaryValidWeapon, bulletsNotAdded);
            }
            int axeNotAdded=playerWeapon.AddExtraWeaponPicked(WEAPONITEM.WEAPON_HAND_THROWAXE, secondaryBulletCount);
            int grenadeNotAdded = playerWeapon.AddExtraWeaponPicked(WEAPONITEM.WEAPON_HAND_GRENADE, extraBulletCount);

            if (playerType == PLAYERTYPE.LOCAL)
            {
                // Amounts are taken as the packet count minus the leftover. The equip sound plays
                // if any of the three took something, but the "+N" popup only covers bullets: 25
                // offered with 0 left over shows "+25".
                if (bulletsNotAdded < primaryBulletCount || axeNotAdded < secondaryBulletCount || grenadeNotAdded < extraBulletCount)
                {
                    SvSoundPlayList.PlaySoundEffektPlayList("equip");
                    if (bulletsNotAdded < primaryBulletCount)
                    {
                        addAmmoShow = addAmmoShowTime;
                        addAmmoText = "+";
                        addAmmoText += (primaryBulletCount - bulletsNotAdded).ToString();
                    }
                }
            }
        }
        /// <summary>
        /// Always adds exactly one axe or grenade. explodeTime is only stored for a grenade picked
        /// by the local player. For any other weapon number the popup timer starts but the text is
        /// left unchanged.
        /// </summary>
        public void AddExtraWeaponPicked(WEAPONITEM weaponNumber, float explodeTime)
        {
            playerWeapon.AddExtraWeaponPicked(weaponNumber, 1);
            if (playerType == PLAYERTYPE.LOCAL)
            {
                SvSoundPlayList.PlaySoundEffektPlayList("equip");
                addAmmoShow = addAmmoShowTime;
                switch (weaponNumber)
                {
                    case WEAPONITEM.WEAPON_HAND_THROWAXE:
                        addAmmoText = "Picked Axe";
                        break;
                    case WEAPONITEM.WEAPON_HAND_GRENADE:
                        addAmmoText = "Picked Grenade";
                        pickedItemExplodeTime = explodeTime;
                        break;
                }
            }
        }
         
        public void AddPickItem(MODELITEM pickedItem)
        {
            switch (pickedItem)
            {
                case MODELITEM.MEDKIT:
                    // A medkit at full HP has no effect. Otherwise playerAddHP is set as the heal
                    // target rather than raising playerHP here.
                    if (playerHP < playerMaxHP)
                    {
                        playerAddHP = playerMaxHP;// this will let the model to move directly to the max playerHP
                        if (playerType == PLAYERTYPE.LOCAL)
                        {
                            SvSoundPlayList.PlaySoundEffektPlayList("equip");
                            addAmmoShow = addAmmoShowTime;
                            addAmmoText = "";
                        }
                    }
                    break;
                case MODELITEM.ASTECGOLD_PYRAMID:
                    // Only the host reports mission items to missionLevel.ItemPicked, so the
                    // objective counts once however many instances see the pickup. Every local
                    // player still gets the sound and the message.
                    if (SvNetworkSession.IsHost())
                    {
                        missionLevel.ItemPicked(); 
                    }
                    if (playerType == PLAYERTYPE.LOCAL)
                    {
                        SvSoundPlayList.PlaySoundEffektPlayList("equip");
                        addAmmoShow = addAmmoShowTime;
                        addAmmoText = "Treasure safe";
                    }
                    break;
                case MODELITEM.ENERYJAR:
                    if (SvNetworkSession.IsHost())
                    {
                        missionLevel.ItemPicked(); 
                    }
                    if (playerType == PLAYERTYPE.LOCAL)
                    {
                        SvSoundPlayList.PlaySoundEffektPlayList("equip");
                        addAmmoShow = addAmmoShowTime;
                        addAmmoText = "Energy Jar safe";
                    }
                    break;
                case MODELITEM.PLANEBOMB:
                    if (SvNetworkSession.IsHost())
                    {
                        missionLevel.ItemPicked();
                    }
                    if (playerType == PLAYERTYPE.LOCAL)
                    {
                        SvSoundPlayList.PlaySoundEffektPlayList("equip");
                        addAmmoShow = addAmmoShowTime;
                        addAmmoText = "Bomb disarmed";
                    }
                    break;
            }

        }
        /// <summary>
        /// Like the other destroyed-object rewards below, this only adds score on the local
        /// player's instance. It is not a kill, so playerKills does not change.
        /// </summary>
        public void DroneDestoyed()
        {
            if (playerType == PLAYERTYPE.LOCAL)
            {
                AddScore("DRONE DOWN ", 150L, false, false);
            }
        }
        public void BlackBirdDestoyed()
        {
            if (playerType == PLAYERTYPE.LOCAL)
            {
                AddScore("BIRD DEAD ", 5L, false, false);
            }
        }
        public void DronePlaneDestoyed()
        {
            if (playerType == PLAYERTYPE.LOCAL)
            {
                AddScore("DRONE DOWN ", 300L, false, false);
            }
        }
        public void JetPlaneDestoyed()
        {
            if (playerType == PLAYERTYPE.LOCAL)
            {
                AddScore("JET DOWN ", 1000L, false, false);
            }
        }
        public void PlaneBombDestoyed()
        {
            if (playerType == PLAYERTYPE.LOCAL)
            {
                AddScore("BOMB ELIMINATED ", 300L, false, false);
            }
        }
        public void SpaceShipBigDestoyed()
        {
            if (playerType == PLAYERTYPE.LOCAL)
            {
                AddScore("SPACE CRAFT ELIMINATED ", 1000L, false, false);
            }
        }
        public void SpaceShipAlienDestoyed()
        {
            if (playerType == PLAYERTYPE.LOCAL)
            {
                AddScore("ALIEN KILLED ", 300L, false, false);
            }
        }
        public bool IsPlayerWon(long killLimit)
        {
            // Never true in a mission, and a killLimit of zero or less means there is no limit.
            // With a limit of 20, the 20th kill wins.
            return (settingTypeOfGame != GAMETYPE.MISSION && killLimit > 0L && playerKills >= killLimit);
        }





        // ====================================
        // play collision update
        // ====================================
        public void CheckSphereMoveCollision(float elapsedTimeSeconds, NorroFenMap mapGame, ref Vector3 speedVector, ref Vector3 moveVector)
        {
            // After more than three still frames, collision is skipped. The move is zeroed and the
            // current position is set again.
            if (stillCount > 3)
            {
                moveVector = Vector3.Zero;
                MovePlayerPosition(playerPos);
                return;
            }
            // gravity is this frame's change to vertical speed. It is added to playerSpeed.Y at
            // the end unless a branch below sets it to zero for standing on ground.
            float gravity = -9.82f * elapsedTimeSeconds;

            // Sets up a swept-sphere query starting at the bounding sphere center, moving by the
            // requested moveVector. CheckSphereWithCollision writes back the resolved position and
            // whether a plane was hit, along with its slope and slideupValid.
            collisionStatus.InitForCollisionCheck();
            collisionStatus.eRadius = collision.eRadius;
            collisionStatus.R3Position = collision.boundingSphere.Center;
            collisionStatus.R3Velocity = moveVector;
            collisionStatus.collisionActive = false;
            collisionStatus.maxSloap = 0;
            NorroFenCollisionObject.CheckSphereWithCollision(mapGame, ref collisionStatus);
            // The requested move is replaced by the move actually possible, and NaN parts are
            // reset before the player is moved by it.
            moveVector = collisionStatus.R3Position - collision.boundingSphere.Center;

            NorroFenMath.ResetNanValues(ref moveVector);

            MovePlayerPosition(playerPos + moveVector);

            // If the player is fully blocked while both horizontal speeds are nonzero, stuckCount
            // climbs to 10. After that, jumpSloapSpeedDecrease is held at 1. Any real movement
            // resets the count.
            if (moveVector == Vector3.Zero)
            {
                if (speedVector.X != 0 && speedVector.Z != 0)
                {
                    if (stuckCount < 10)
                    {
                        stuckCount++;
                    }
                    else
                    {
                        jumpSloapSpeedDecrease = 1;
                    }
                }
            }
            else
            {
                stuckCount = 0;
            }
            if (collisionStatus.collisionActive == true) // a wall hit
            {
                // we want sloap that 0.0-2.0 value to work what is the wall(-1 min) -  1(up) - 3(sloap down)(roof) range
                float sloapDotAngle = collisionStatus.planeSloap;
                // Worked values: slope 0 gives acos(1)/(π/2) = 0; slope 0.5 gives (π/3)/(π/2) ≈
                // 0.667; slope 1 gives 1; slope 2 gives 2.
                float normalizedMoveSpeed = (float)(Math.Acos(1.0f - sloapDotAngle)/(Math.PI/2.0)); //remove the y for this function to work

                switch (playerState)
                {
                   case PLAYERSTATE.IDLE:
                   case PLAYERSTATE.WALK:
                   case PLAYERSTATE.RUN:
                           // Hitting a roof while on foot halves horizontal speed and caps falling
                           // speed at -5.
                           if (sloapDotAngle > SLIDE_ROOF_DOTANGLE)
                            {
                                speedVector.X = speedVector.X * 0.5f;
                                speedVector.Z = speedVector.Z * 0.5f;
                                if (speedVector.Y < -5.0f)
                                {
                                    speedVector.Y = -5.0f;
                                }
                            }
                            else if (sloapDotAngle > SLIDE_WALL_DOTANGLE)
                            {
                                // On a wall, jumpSloapSpeedDecrease drops to 0 unless the player
                                // is stuck, and falling is capped at -5.
                                if (stuckCount < 10)
                                {
                                    jumpSloapSpeedDecrease = 0;
                                }
                                if (speedVector.Y < -5.0f)
                                {
                                    speedVector.Y = -5.0f;
                                }
                            }
                            else if (sloapDotAngle > SLIDESTART_DOTANGLE) // when we are in very small walls we should look for ground
                            {
                                // A downward ray looks for the floor under the player. If the
                                // surface it finds gives a slope value under 0.2, the player is
                                // treated as standing: no gravity, no vertical speed, and a slope
                                // value low enough to skip the slide block below.
                                Vector3 pos = playerPos;
                                Vector3 dir = Vector3.Down;
                                CollisionResult result = new CollisionResult(2.0f);
                                if (NorroFenCollisionObject.CheckRayWithCollision(ref pos, ref dir, mapGame, result) == true)
                                {
                                    float dotPlayerY = 1.0f - Vector3.Dot(result.collPlaneNormal, Vector3.Up);
                                    if (dotPlayerY < 0.2f)
                                    {
                                        jumpSloapSpeedDecrease = 1.0f;
                                        gravity = 0.0f;
                                        speedVector.Y = 0;
                                        sloapDotAngle = dotPlayerY;
                                    }
                                }
                                if (sloapDotAngle > SLIDESTART_DOTANGLE)
                                {
                                    // On a steep slope, where normalizedMoveSpeed is above 0.6,
                                    // horizontal speed is zeroed and input speed drops by 40% per
                                    // frame. On a gentler slope, horizontal speed loses up to 30%:
                                    // 0.5 gives ×0.85 and a jump factor of (1-0.5)*0.8 = 0.4.
                                    if (normalizedMoveSpeed > 0.6f)
                                    {
                                        speedVector.X = 0f;
                                        speedVector.Z = 0f;
                                        playerInputSpeed = playerInputSpeed * 0.6f;
                                        if (stuckCount < 10)
                                        {
                                            jumpSloapSpeedDecrease = 0f;
                                        }
                                    }
                                    else
                                    {
                                        speedVector.X = speedVector.X * (1.0f - normalizedMoveSpeed * 0.3f);
                                        speedVector.Z = speedVector.Z * (1.0f - normalizedMoveSpeed * 0.3f);
                                        if (stuckCount < 10)
                                        {
                                            jumpSloapSpeedDecrease = (1.0f - normalizedMoveSpeed) * 0.8f;
                                            if (jumpSloapSpeedDecrease < 0.3f)
                                            {
                                                jumpSloapSpeedDecrease = 0;
                                            }
                                        }
                                    }
                                    if (speedVector.Y < -5.0f)
                                    {
                                        speedVector.Y = -5.0f;
                                    }
                                }
                            }
                            else
                            {
                                // Below SLIDESTART_DOTANGLE the surface counts as ground: no
                                // gravity, no vertical speed, and full jump strength.
                                jumpSloapSpeedDecrease = 1.0f;
                                gravity = 0.0f;
                                speedVector.Y = 0;
                            }
                            // For enemies and bots, both side sensors are cleared each time. When
                            // the plane hit is wall-like but not flat, Up × normal gives the
                            // wall's direction. Horizontal input that is not close to parallel
                            // with it sets the right sensor for a positive dot and the left sensor
                            // otherwise.
                            if (playerType == PLAYERTYPE.ENEMY || playerType == PLAYERTYPE.BOT)
                            {
                                rightGroundSensor = false;
                                leftGroundSensor = false;
                                const float SLIDE_ROOF_STOP_SLOAP = 0.22f; // want to no stop at floor that max 78 degree is allowed
                                if (sloapDotAngle > SLIDE_ROOF_STOP_SLOAP && sloapDotAngle<1.0f) // check hit full wall but not same direction
                                {
                                    if (speedVector != Vector3.Zero)
                                    {
                                        Vector3 crossWall = Vector3.Cross(Vector3.Up, collisionStatus.collPlaneNormal);
                                        crossWall.Normalize();
                                        Vector3 playerNormSpeed = playerInputSpeed;
                                        playerNormSpeed.Y = 0;
                                        playerNormSpeed.Normalize();
                                        float relDot = Vector3.Dot(playerNormSpeed, crossWall);  
                                        if (Math.Abs(relDot) < SLIDE_WALL_DOTANGLE)
                                        {
                                            rightGroundSensor = (relDot > 0.0f);
                                            leftGroundSensor = !rightGroundSensor;
                                        }
                                    }
                                }
                            }
                        break;
                    case PLAYERSTATE.JUMP:
                    case PLAYERSTATE.DEAD:
                        // While rising, hitting a roof stops upward speed and halves horizontal
                        // speed. Extra gravity is taken from the speed here as well as being added
                        // at the end.
                        if (speedVector.Y > 0)
                        {
                            if (sloapDotAngle > SLIDE_ROOF_DOTANGLE)
                            {
                                speedVector.Y = 0;
                                speedVector.X = speedVector.X * 0.5f;
                                speedVector.Z = speedVector.Z * 0.5f;
                            }
                            speedVector.Y = speedVector.Y - 9.82f * elapsedTimeSeconds;
                        }
                        else
                        {
                            if (collisionStatus.slideupValid == true)
                            {
                                if (sloapDotAngle > SLIDE_WALL_DOTANGLE)
                                {
                                    // we are going to slip to the wall so we dont want to stuck to wall
                                    Vector3 pos = playerPos;
                                    Vector3 dir = Vector3.Down;
                                    CollisionResult result = new CollisionResult(0.5f);
                                    if (NorroFenCollisionObject.CheckRayWithCollision(ref pos, ref dir, mapGame, result) == true)
                                    {
                                        float dotPlayerY = 1.0f - Vector3.Dot(result.collPlaneNormal, Vector3.Up);
                                        if (dotPlayerY < 0.2f)
                                        {
                                            sloapDotAngle = dotPlayerY;
                                        }
                                    }
                                }
                            }
                            // On a wall while falling: with slideupValid, horizontal speed is
                            // cleared and vertical speed keeps 99%. In every case falling speed is
                            // capped at -5.
                            if (sloapDotAngle > SLIDE_WALL_DOTANGLE)
                            {
                                // hit a wall
                                if (collisionStatus.slideupValid == true && sloapDotAngle > SLIDE_WALL_DOTANGLE)
                                {
                                    speedVector.Y = speedVector.Y * 0.99f;
                                    speedVector.X = 0f;
                                    speedVector.Z = 0f;
                                }

                                if (speedVector.Y < -5.0f)
                                {
                                    speedVector.Y = -5.0f;
                                }
                            }
                            else if (sloapDotAngle < 0.2f) // down ground check
                            {
                                // to fall down when we move on straight down speed
                                if (spawnShowVisibleDelay == 0.0f)
                                {
                                    // Fall damage applies on landing, outside the spawn delay.
                                    // Faster than -14 kills at once. Between -14 and -10 costs 10
                                    // HP, so at -12 a player with 15 HP keeps 5, while one with 8
                                    // HP dies with the fall cause.
                                    if (speedVector.Y < -14.0f)
                                    {
                                        playerHP = 0;
                                        damagedShow = 2000f;
                                        if (playerType == PLAYERTYPE.LOCAL)
                                        {
                                            SvSoundPlayList.PlaySoundEffektPlayList("hitmark", 1.0f, playerHead);
                                        }
                                        SetPlayearDead(PLAYERDEAD.FALL);
                                        DeathAddHitFeedInfo(MODELITEM.NONE, null, 0);
                                    }
                                    else if (speedVector.Y < -10.0f)
                                    {
                                        playerHP = playerHP - 10;
                                        if (playerHP <= 0)
                                        {
                                            playerHP = 0;
                                            damagedShow = 10000f;
                                            if (playerType == PLAYERTYPE.LOCAL)
                                            {
                                                SvSoundPlayList.PlaySoundEffektPlayList("hitmark", 1.0f, playerHead);
                                            }
                                            SetPlayearDead(PLAYERDEAD.FALL);
                                            DeathAddHitFeedInfo(MODELITEM.NONE, null, 0);
                                        }
                                        else
                                        {
                                            damagedShow = 2000f;
                                            if (playerType == PLAYERTYPE.LOCAL)
                                            {
                                                SvSoundPlayList.PlaySoundEffektPlayList("hitmark", 1.0f, playerHead);
                                            }
                                            updateNetworkFull = true;

                                        }
                                    }
                                }
                                // Landing puts a living player into WALK, stops vertical speed and
                                // gravity, and keeps 80% of horizontal speed.
                                if (playerState != PLAYERSTATE.DEAD)
                                {
                                    playerState = PLAYERSTATE.WALK;
                                }
                                gravity = 0.0f;
                                speedVector.Y = 0;
                                speedVector.X = speedVector.X * 0.8f;
                                speedVector.Z = speedVector.Z * 0.8f;
                            }
                            else
                            {
                                if (playerState != PLAYERSTATE.DEAD)
                                {
                                    playerState = PLAYERSTATE.WALK;
                                }
                                // On a slope between ground and wall, vertical speed is scaled by
                                // normalizedMoveSpeed. A slope of 0.5 keeps about 67% of it.
                                speedVector.Y = speedVector.Y * normalizedMoveSpeed;
                                speedVector.X = speedVector.X * 0.8f;
                                speedVector.Z = speedVector.Z * 0.8f;
                            }
                        }
                       break;
                }
            }
            else
            {
                // all other cases check we are add speed to down with gravity
                switch (playerState)
                {
                    case PLAYERSTATE.JUMP:
                    case PLAYERSTATE.DEAD:
                        break;
                    default:
                        // With no contact, a player on foot only switches to JUMP once falling
                        // faster than 4. Small drops therefore keep the walking state.
                        if (speedVector.Y < -4.0f)
                        {
                            playerState = PLAYERSTATE.JUMP;
                            jumpSloapSpeedDecrease = 0;
                        }
                        break;
                }
            }
            // Gravity is added to playerSpeed.Y, not to the speedVector parameter.
            playerSpeed.Y = playerSpeed.Y + gravity;
        }





        // ======================================
        // hit callback function section
        // ======================================
        public bool ObjectHitByBulletCallBack(object hitObject, int bulletType, byte hitPoint, ref short hitPlayerId, short bulletDamage)
        {
            // A hit is handled on the victim's instance and returns true if it counts. It is
            // ignored when the player is dead with a real death cause, or when the shooter is a
            // player on the same nonzero team. hitPoint acts as a height percentage: above 80
            // deals ×5 damage and scores 50, above 30 deals ×3 and scores 25, and anything else
            // deals ×1 and scores 15. Only MODELITEM.BULLET can make a headshot.
            if (playerState != PLAYERSTATE.DEAD || deadCause == PLAYERDEAD.ALIVE)
            {
                if (teamId != 0)
                {
                    if (hitObject is NorroFenPlayer && teamId == ((NorroFenPlayer)hitObject).teamId)
                    {
                        return false;
                    }
                }

                // hitPlayerId is written back with this victim's id whenever the hit is accepted.
                hitPlayerId = playerId;
                int hitScoreValue;
                bool headShot = false;
                if (hitPoint > 80)
                {
                    bulletDamage = (short)(bulletDamage * 5);
                    hitScoreValue = 50;
                    if (bulletType == (int)MODELITEM.BULLET)
                    {
                        headShot = true;
                    }
                }
                else if (hitPoint > 30)
                {
                    bulletDamage = (short)(bulletDamage * 3);
                    hitScoreValue = 25;
                }
                else
                {
                    bulletDamage = (short)(bulletDamage * 1);
                    hitScoreValue = 15;
                }

                playerHP = playerHP - bulletDamage;
                updateNetworkFull = true;
 
                // The damage flash scales with damage: 12 damage at hitPoint 85 becomes 60, which
                // gives damagedShow 12000.
                damagedShow = bulletDamage *200;
                if (hitObject is NorroFenPlayer && ((NorroFenPlayer)hitObject).playerType == PLAYERTYPE.LOCAL)
                {
                    SvSoundPlayList.PlaySoundEffektPlayList("hitmark", 1.0f, playerHead);
                }

                if (playerHP <= 0)
                {
                    playerHP = 0;
                    if (bulletType == (int)MODELITEM.BULLET)
                    {
                        Vector3 bloodPosShoot = position;
                        // Blood appears at a height of 2 × hitPoint/100 above position, so
                        // hitPoint 90 puts it 1.8 up.
                        bloodPosShoot.Y += 2f * ((float)hitPoint / 100f);
                        if (headShot == true)
                        {
                            SvParticleEffect.RunParticleEffect(PARTICLEEFFECT.BLOODHEAD, ref bloodPosShoot, Vector3.Zero, 0.0f);
                        }
                        else
                        {
                            SvParticleEffect.RunParticleEffect(PARTICLEEFFECT.BLOODHIT, ref bloodPosShoot, Vector3.Zero, 0.0f);
                        }
                    }
                    else if (bulletType == (int)MODELITEM.BULLETPANETRAT)
                    {
                        Vector3 bloodPosShootPanetrat = position;
                        bloodPosShootPanetrat.Y += 2f * ((float)hitPoint / 100f);
                        SvParticleEffect.RunParticleEffect(PARTICLEEFFECT.BLOODHIT, ref bloodPosShootPanetrat, Vector3.Zero, 0.0f);
                    }
                    else if (bulletType == (int)MODELITEM.BULLETMACHINEGUN)
                    {
                        Vector3 bloodPosShotMachinegun = position;
                        bloodPosShotMachinegun.Y += 2f * ((float)hitPoint / 100f);
                        SvParticleEffect.RunParticleEffect(PARTICLEEFFECT.BLOODHIT, ref bloodPosShotMachinegun, Vector3.Zero, 0.0f);
                    }
                    //head shot stats
                    if (headShot == true)
                    {
                        SetPlayearDead(PLAYERDEAD.KILLED_HEADSHOOT);
                    }
                    else
                    {
                        SetPlayearDead(PLAYERDEAD.KILLED);
                    }
                    if (hitObject != null)
                    {
                        if (hitObject is NorroFenPlayer)
                        {
                            if (SvNetworkSession.networkSession != null)
                            {
                                // A remote victim reports the hit as counted but adds no score or
                                // feed entry. Other victims on a session first send the kill
                                // packet.
                                if (playerType == PLAYERTYPE.REMOTE)
                                {
                                    return true; // any other player then the host and the killed player shall not change anything, but really need to returns the true
                                }
                                // send the information for the host
                                SendBulletKilledPacket((MODELITEM)bulletType, ((NorroFenPlayer)hitObject).playerId, hitPoint, playerId, (short)hitScoreValue);
                            }
                            AddScoreAndHitFeedInfo((MODELITEM)bulletType, (NorroFenPlayer)hitObject, hitScoreValue, headShot);
                        }
                        else if (hitObject is SvGemItem)
                        {
                            switch (((SvGemItem)hitObject).gemItemType)
                            {
                                // An ammo box or grenade kill credits 25 points to the player
                                // stored in the item's pickedPlayerId. Any other item is logged as
                                // a plane-bomb death with no killer.
                                case MODELITEM.AMMOBOX: // this is not a weapon really, but to make the add work
                                    DeathAddHitFeedInfo(MODELITEM.AMMOBOX, GetPlayerFromListByPlayerId(((SvGemItem)hitObject).pickedPlayerId), 25);
                                    break;
                                case MODELITEM.GRENADE:
                                    DeathAddHitFeedInfo((MODELITEM)bulletType, GetPlayerFromListByPlayerId(((SvGemItem)hitObject).pickedPlayerId), 25);
                                    break;
                                default:
                                    DeathAddHitFeedInfo(MODELITEM.PLANEBOMB, null, 0);
                                    break;
                            }
                        }

                    }
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Called on the victim, with hitPlayer being the killer. noRealScore is set when
        /// settingAttackCheck is 0, the killer's id is below PARENT_ID_BOT, and the victim is a bot
        /// or has an id at or above it. The killer then gets the kill count but no score. Mission
        /// games stop after the AddScore call.
        /// </summary>
        public void AddScoreAndHitFeedInfo(MODELITEM bulletType, NorroFenPlayer hitPlayer, int killScore, bool headShot)
        {
            // this is to prevent mom that cheat score on there own when using there own weapon
            bool noRealScore = (settingAttackCheck == 0 && hitPlayer.playerId < PARENT_ID_BOT && (playerType == PLAYERTYPE.BOT || playerId >= PARENT_ID_BOT));
            hitPlayer.AddScore("", killScore, true, noRealScore);
            if (settingTypeOfGame == GAMETYPE.MISSION)
            {
                return;
            }

            // add damage information to the feed
            NorroFenHitInfo newGameHitFeed;
            newGameHitFeed.timeCreated = Environment.TickCount;
            newGameHitFeed.typeOfFeed = 0;
            newGameHitFeed.feedPlayer = hitPlayer.playerName.ToString();

            if (bulletType == MODELITEM.THROWAXE)
            {
                newGameHitFeed.feedWeaponTexture = hitFeedThrowAxe;
            }
            else
            {
                // The feed icon is the killer's current weapon texture unless the kill was a throw
                // axe.
                newGameHitFeed.feedWeaponTexture = (hitPlayer.playerWeapon != null) ? hitPlayer.playerWeapon.weaponData.weaponTexture : null;
            }
            newGameHitFeed.feedVictim = playerName.ToString();
            newGameHitFeed.headShot = headShot;
            newGameHitFeed.noRealScore = noRealScore;
            newGameHitFeed.alpha = 1.0f;
            lock (hitFeed)
            {
                // The newest entry goes in at index 0, under a lock on hitFeed.
                hitFeed.Insert(0, newGameHitFeed);
            }
        }
        /// <summary>
        /// Records deaths not caused by a direct player bullet, such as falls, explosions and
        /// items. A self-kill clears the killer, so nobody scores and the feed shows an empty
        /// killer name. A networked local player sends the kill packet with the killer's id, or 0
        /// when there is none, even in a mission.
        /// </summary>
        public void DeathAddHitFeedInfo(MODELITEM bulletType, NorroFenPlayer hitPlayer, int killScore)
        {
            bool noRealScore = false;
            if (hitPlayer == this)
            {
                hitPlayer = null;
            }
            if (SvNetworkSession.networkSession != null && playerType == PLAYERTYPE.LOCAL)
            {
                if (hitPlayer != null)
                {
                    SendBulletKilledPacket(bulletType, hitPlayer.playerId, 0, playerId, (short)killScore);
                }
                else
                {
                    SendBulletKilledPacket(bulletType, 0, 0, playerId, (short)killScore);
                }
            }
            if (settingTypeOfGame == GAMETYPE.MISSION)
            {
                return;
            }
            // Score is only awarded with a positive killScore and a known killer, and the
            // noRealScore rule matches AddScoreAndHitFeedInfo.
            if (killScore > 0 && hitPlayer!=null)
            {
                // this is to prevent mom that cheat score on there own when using there own weapon
                noRealScore = (settingAttackCheck == 0 && hitPlayer.playerId < PARENT_ID_BOT && (playerType == PLAYERTYPE.BOT || playerId >= PARENT_ID_BOT));
                hitPlayer.AddScore("", killScore, true, noRealScore);
            }

            // add damage information to the feed
            NorroFenHitInfo newGameHitFeed;
            newGameHitFeed.timeCreated = Environment.TickCount;
            newGameHitFeed.typeOfFeed = 0;
            if (hitPlayer != null)
            {
                newGameHitFeed.feedPlayer = hitPlayer.playerName.ToString();
            }
            else
            {
                newGameHitFeed.feedPlayer = "";
            }
            // A grenade death shows the grenade icon; every other cause shows the skull.
            if (bulletType == MODELITEM.GRENADE)
            {
                newGameHitFeed.feedWeaponTexture = hitFeedGrenade;
            }
            else
            {
                newGameHitFeed.feedWeaponTexture = hitFeedSkullDeath;
            }

            newGameHitFeed.feedVictim = playerName.ToString();
            newGameHitFeed.headShot = false;
            newGameHitFeed.noRealScore = noRealScore;
            newGameHitFeed.alpha = 1.0f;
            lock (hitFeed)
            {
                hitFeed.Insert(0, newGameHitFeed);
            }
        }
        /// <summary>
        /// Called on the shooter's instance. It starts the hit marker at 0.01 for hits on players
        /// while the shooter is not dead, and for hits on items. Null targets and other object
        /// types are ignored.
        /// </summary>
        public void BulletOwnerHitObjectCallBack(object moveObject, int bulletType, byte hitPoint, short bulletDamage)
        {
            if (moveObject == null)
            {
                return;
            }
            if (moveObject is NorroFenPlayer)
            {
                if (playerState != PLAYERSTATE.DEAD)
                {
                    hitmarkShow = 0.01f;
                }
            }
            else if (moveObject is SvGemItem)
            {
                hitmarkShow = 0.01f;
            }
        }












        public void ExplosionShake(float explosionTime, float damageRadiusSqr, float distanceSqr)
        {
            // Only the local player shakes, and only within 4 times the damage radius, which is 16
            // times its square.
            if (playerType == PLAYERTYPE.LOCAL && distanceSqr < (damageRadiusSqr*16))
            {
                //pixel power direction for hard jerk one time - we need normalized power
                float perCentPower = 1.0f-(float)Math.Sqrt((double)distanceSqr/(damageRadiusSqr * 16));
                explosionShakeTime = explosionTime;
                explosionShakeTimer = explosionShakeTime;
                explosionShakeAmplitude = 0.12f * perCentPower;
                explosionShakeAmount = 0.0f;
                expolisonShakeOrg = Vector2.Zero;
                expolisonShakePos = Vector2.Zero;
                // The shake target is random sideways within ±amplitude/2 and at full amplitude
                // vertically. It starts from zero and runs for explosionTime.
                expolisonShakeDest = new Vector2((float)(NorroFenLib.random.NextDouble() - 0.5) * explosionShakeAmplitude, explosionShakeAmplitude);

                // Play a huge rumble when an expolision is close by
                if (playerVibration == true)
                {
                    // Vibration scales with the same power, giving motors 0.7 and 0.3 at point
                    // blank, and lasts explosionTime.
                    playerInput.SetVibration(0.7f * perCentPower, 0.3f * perCentPower, explosionTime, true);
                }
            }
        }
    }
}
