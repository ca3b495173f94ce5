/*
 * Runs one player through a match: resetting before the start, hiding, spawning, the game-over
 * result, ending, releasing references, and routing each frame's input. PlayerReadyToStartGame
 * sets hit points and the pending next primary and secondary weapons. PlayerSpawn then equips
 * those pending weapons, places the player (through GetPlayerSpawnPoint when no position is
 * given), and resets the simulation, display and animation state. HandleInput either drives the
 * start or score menu or passes controller input to gameplay. Weapon choices made in the menu are
 * written back as pending weapons for the next spawn. GameOver and GameEnd finish the match, and
 * GameEnd on the first local player cascades to the others.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using LanveLio;
using NorroFenPlayLibrary;
using SkinnedModel;

namespace NorroFenPlayLibrary
{
    public partial class NorroFenPlayer : NorroFenObject
    {
        /// <summary>
        /// Prepares the player for a new match. Maximum HP depends on player type and game type: a
        /// boss enemy gets 500 and other enemies get 100. Any other player gets 100 in deathmatch
        /// and 1000 in a mission. For a game type not listed, the HP values are left as they were.
        /// </summary>
        public void PlayerReadyToStartGame()
        {
            playerState = PLAYERSTATE.READYTOSTART;
            IsWon = false;
            switch (playerType)
            {
                case PLAYERTYPE.ENEMY:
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
                    break;
                default:
                    switch (settingTypeOfGame)
                    {
                        case GAMETYPE.DEATHMATCH:
                            playerMaxHP = 100;
                            playerHP = playerMaxHP;
                            break;
                        case GAMETYPE.MISSION:
                            playerMaxHP = 1000;
                            playerHP = playerMaxHP;
                            break;
                    }
                    break;
            }

            // Score and counters restart at zero for each match. Weapons are only queued here as
            // next* values. PlayerSpawn equips them and clears the queue.
            playerAddHP = 0;
            playerScore = 0;
            playerKills = 0;
            playerDeaths = 0;
            selectWeaponAtStart = 0;
            // Reuses the weapons the player last picked in the menu, falling back to shotgun and
            // pistol. Resetting the current weapons to NONE means the next spawn takes the queued
            // branch rather than re-equipping an old weapon.
            if (playerLastPrimaryWeapon != WEAPONITEM.WEAPON_NONE)
            {
                nextPrimaryValidWeapon = playerLastPrimaryWeapon;
            }
            else
            {
                nextPrimaryValidWeapon = WEAPONITEM.WEAPON_SHOTGUN;
            }
            primaryValidWeapon = WEAPONITEM.WEAPON_NONE;
            if (playerLastSecondaryWeapon != WEAPONITEM.WEAPON_NONE)
            {
                nextSecondaryValidWeapon = playerLastSecondaryWeapon;
            }
            else
            {
                nextSecondaryValidWeapon = WEAPONITEM.WEAPON_PISTOL;
            }
            secondaryValidWeapon = WEAPONITEM.WEAPON_NONE;
            // Weapon skins are switched on for skin types 4 to 7 inclusive, because the test
            // excludes both 3 and 8.
            playerWeapon.SetWeaponSkins((playerSkinType > 3 && playerSkinType < 8));
            inGameMenu = PLAYERMENU.PLAY;
            hitmarkShow = 0.0f;
            damagedShow = 0.0f;
            zoomWeaponActive = false;
            fineAimWeaponActive = false;
            rankShow = 0.0f;
            hitScoreShow = 0.0f;
            addAmmoShow = 0.0f;
            gameOverShowDelay = 0.0f;
            showSelectTeamPlayerCameraView = false;
            selectedTeamPlayerCameraView = null;
            // Requests a full network update, as PlayerSpawn also does, so the freshly reset
            // values are sent in full.
            updateNetworkFull = true;

            if (playerType == PLAYERTYPE.LOCAL)
            {
                // Only local players get the value 1. HandleInput reads it to open the start menu
                // automatically once, and then sets it to 2.
                selectWeaponAtStart = 1;
            }
        }

        /// <summary>
        /// Only bots and enemies are affected. Their state is cleared, they are hidden, and they
        /// are parked outside play at x 500. Their z is playerId times 5, so each parked player
        /// sits 5 units apart from the next.
        /// </summary>
        public void PlayerHideUntilSpawn()
        {
            switch (playerType)
            {
                case PLAYERTYPE.BOT:
                case PLAYERTYPE.ENEMY:
                    playerState = PLAYERSTATE.NONE;
                    ObjectVisible = false;
                    MovePlayerPosition(new Vector3(500.0f, 1.0f, playerId * 5.0f));
                    break;
            }
        }

        /// <summary>
        /// Spawns the player. When remoteSpawn is false, it also picks weapons, restores HP,
        /// chooses a position and resets the simulation state. Both local and remote spawns reset
        /// visibility timing, HUD timers, animation and body transforms, and a non-remote spawn
        /// also reseeds bot behaviour.
        /// </summary>
        public void PlayerSpawn(NorroFenMap mapGame, Vector3 startPos, float startLeftRightAngle, bool remoteSpawn)
        {

            if (!remoteSpawn)
            {
                if (playerType == PLAYERTYPE.BOT)
                {
                    // Next(5) yields 0 to 4, so a bot gets each of the five primaries with a
                    // chance of one in five, and 0 falls to the shotgun. Next(2) below gives the
                    // revolver or the pistol at even odds.
                    switch (NorroFenLib.random.Next(5))
                    {
                        case 1:
                            nextPrimaryValidWeapon = WEAPONITEM.WEAPON_SNIPER;
                            break;
                        case 2:
                            nextPrimaryValidWeapon = WEAPONITEM.WEAPON_HECATE;
                            break;
                        case 3:
                            nextPrimaryValidWeapon = WEAPONITEM.WEAPON_BMCR;
                            break;
                        case 4:
                            nextPrimaryValidWeapon = WEAPONITEM.WEAPON_L96;
                            break;
                        default:
                            nextPrimaryValidWeapon = WEAPONITEM.WEAPON_SHOTGUN;
                            break;
                    }
                    int bWeapon = NorroFenLib.random.Next(2);
                    if (bWeapon == 1)
                    {
                        nextSecondaryValidWeapon = WEAPONITEM.WEAPON_REVOLVER;
                    }
                    else
                    {
                        nextSecondaryValidWeapon = WEAPONITEM.WEAPON_PISTOL;
                    }
                }
                playerState = PLAYERSTATE.IDLE;
                playerHP = playerMaxHP;
                playerWeapon.ClearAllAmmo();
                playerWeapon.ClearAnimStates();
                // The secondary is equipped before the primary. A queued next* weapon is consumed
                // and cleared, so later respawns take the else branch and re-equip the weapon
                // already confirmed.
                if (nextSecondaryValidWeapon != WEAPONITEM.WEAPON_NONE)
                {
                    playerWeapon.ChangeWeapon(nextSecondaryValidWeapon, true);
                    secondaryValidWeapon = nextSecondaryValidWeapon;
                    nextSecondaryValidWeapon = WEAPONITEM.WEAPON_NONE;
                }
                else
                {
                    playerWeapon.ChangeWeapon(secondaryValidWeapon, true);
                }
                if (nextPrimaryValidWeapon != WEAPONITEM.WEAPON_NONE)
                {
                    playerWeapon.ChangeWeapon(nextPrimaryValidWeapon, true);
                    primaryValidWeapon = nextPrimaryValidWeapon;
                    nextPrimaryValidWeapon = WEAPONITEM.WEAPON_NONE;
                }
                else
                {
                    playerWeapon.ChangeWeapon(primaryValidWeapon, true);
                }

                // Runs after both ChangeWeapon calls, so the extra ammo is renewed for the weapons
                // just equipped.
                playerWeapon.RenewAllExtraWeaponAmmo();

                cameraLeftRightAngle = startLeftRightAngle;
                cameraUpDownAngle = 0.0f;
                cameraRoleAngle = 0.0f;
                playerEyeHeight = PLAYER_EYE;


                // A zero start position means no position was supplied. GetPlayerSpawnPoint may
                // then rewrite cameraLeftRightAngle through ref, which is why the angle is copied
                // into simulationState only afterwards.
                if (startPos == Vector3.Zero)
                {
                    startPos = GetPlayerSpawnPoint(mapGame, ref cameraLeftRightAngle);
                }

                simulationState.playerPos = startPos;
                simulationState.playerSpeed = Vector3.Zero;
                simulationState.cameraLeftRightAngle = cameraLeftRightAngle;
                simulationState.cameraUpDownAngle = cameraUpDownAngle;
                simulationState.playerMoveInput = Vector2.Zero;
                simulationState.playerViewInput = Vector2.Zero;
                simulationState.animAngle = 0;
                simulationState.throwAngle = 0;
                simulationState.stabAngle = 0;
                // Previous, display and simulation states are made identical, so the first frames
                // do not blend from the position held before the spawn.
                previousState = simulationState;
                displayState = simulationState;
                smoothPos = 1.0f;
                playerPos = Vector3.Zero;
                MovePlayerPosition(startPos);
                CopyRenderData();
                // The rank is recomputed from the overall score on each spawn, and the rank badge
                // texture and text follow from it.
                playerRank = SvRanks.GetRankFromScore(playerRank, playerOverAllScore);
                rankTexture = SvRanks.GetTextureFromRank(playerRank, out rankText);
                updateNetworkFull = true;
            }

            // In deathmatch, bots and enemies become visible after 0.2 seconds. Other players are
            // hidden with a 3-second delay, which HandleInput cuts short on the first input.
            // Missions use 0.1 seconds. Other game types keep the previous delay.
            switch (settingTypeOfGame)
            {
                case GAMETYPE.DEATHMATCH:
                    switch (playerType)
                    {
                        case PLAYERTYPE.BOT:
                        case PLAYERTYPE.ENEMY:
                            spawnShowVisibleDelay = 0.2f;
                            break;
                        default:
                            ObjectVisible = false;
                            spawnShowVisibleDelay = 3.0f;
                            break;
                    }
                    break;
                case GAMETYPE.MISSION:
                    spawnShowVisibleDelay = 0.1f;
                    break;
            }
            showSelectTeamPlayerCameraView = false;
            selectedTeamPlayerCameraView = null;
            playerSpeed = Vector3.Zero;
            idleAngleSpeed = 1.0f;
            idleAngleAmplitude = 1.0f;
            damagedShow = 0.0f;
            zoomWeaponActive = false;
            fineAimWeaponActive = false;
            rankShow = 0.0f;
            hitScoreShow = 0.0f;
            addAmmoShow = 0.0f;
            ItemToPick = MODELITEM.NONE;
            deadCause = PLAYERDEAD.ALIVE;

            animationCurrPlayer = null;
            animationPrevPlayer = null;
            animationBlendTime = 0.0f;
            animationBlendLerp = 0.0f;
            animationTime = 0.0f;
            animationWalkRunTime = 0.0f;
            animationWalkRunLerp = 0.0f;
            animationDeathRoleSpeed = 0.0f;
            respawnTime = 0.0f;

            // Each clip is restarted and evaluated at time zero, so every animation player holds a
            // valid pose before its first real update. The skeleton is then copied from the idle
            // pose into the render matrices.
            animationIdlePlayer.StartClip();
            animationIdlePlayer.Update(0.0f, Matrix.Identity);
            animationWalkPlayer.StartClip();
            animationWalkPlayer.Update(0.0f, Matrix.Identity);
            animationRunPlayer.StartClip();
            animationRunPlayer.Update(0.0f, Matrix.Identity);
            animationDeadPlayer.StartClip();
            animationDeadPlayer.Update(0.0f, Matrix.Identity);
            animationDeadHsPlayer.StartClip();
            animationDeadHsPlayer.Update(0.0f, Matrix.Identity);
            skeletonMatrix = animationIdlePlayer.GetSkinTransforms();
            skeletonMatrix.CopyTo(skeletonRenderMatrix, 0);
            headRotation = 0.0f;
            // headRotation is zero here. For a local spawn cameraUpDownAngle was just set to 0, so
            // these become rest poses. A remote spawn keeps the existing pitch and tilts the head,
            // arms and chest to match it.
            headTransform = Matrix.CreateFromYawPitchRoll(0.0f, -headRotation + CHESTROTATE, cameraUpDownAngle * (-0.4f));
            rightArmTransform = Matrix.CreateRotationZ(cameraUpDownAngle * 0.4f);
            leftArmTransform = Matrix.CreateRotationZ(cameraUpDownAngle * 0.4f);
            chestTransform = Matrix.CreateFromYawPitchRoll(0.0f, -CHESTROTATE, cameraUpDownAngle * (-0.1f));

            if (!remoteSpawn)
            {
                //set bot random move direction
                botMoveDirection = Vector3.TransformNormal(Vector3.Forward, Matrix.CreateRotationY(cameraLeftRightAngle));
                // Next(5) adds 0 to 4, so a bot keeps its first random direction for 5 to 9 whole
                // seconds. The direction is the forward vector turned by the spawn yaw.
                botMoveTime = 5.0f + NorroFenLib.random.Next(5);
                botAimDirection = Vector3.Zero;
                if (settingAttackCheck > 0.0f)
                {
                    // NextDouble lies in [0, 1), so the check delay falls between the setting and
                    // twice the setting. For example, 0.5 gives a value from 0.5 up to but not
                    // including 1.0. A setting of zero or less disables the check.
                    botAttackCheck = settingAttackCheck + ((float)NorroFenLib.random.NextDouble() * settingAttackCheck);
                }
                else
                {
                    botAttackCheck = 0.0f;
                }
                // The attack range is randomised between the setting and 1.5 times the setting, so
                // bots do not all engage at the same distance.
                botAttackRange = settingAttackRange + ((float)NorroFenLib.random.NextDouble() * settingAttackRange * 0.5f);
                switch (playerType)
                {
                    case PLAYERTYPE.BOT:
                    case PLAYERTYPE.ENEMY:
                        playerRotationSensitivity = settingRotationSpeed;
                        // Bots and enemies derive all their turn speeds from settingRotationSpeed.
                        // For the normal speed, a setting of 0.5 gives 0.8, and a setting of 2.0
                        // gives 0.8 + 1.5 × 1.5 = 3.05.
                        playerRotationSensitivityScope = LEFTRIGHT_SESITIVITY * (0.6f + (settingRotationSpeed - 0.5f) * 0.6999999f / 1.5f) * 0.2f;
                        playerRotationSensitivityAim = LEFTRIGHT_SESITIVITY * (0.8f + ((settingRotationSpeed - 0.5f) * SLIDE_ROOF_DOTANGLE / 1.5f)) * 0.3f;
                        playerRotationSensitivityNormal = 0.8f + (settingRotationSpeed - 0.5f) * 1.5f;
                        break;
                }
                // A starting counter from 0 to 9 staggers the slow checks across bots.
                botSlowCheckCounter = NorroFenLib.random.Next(10);
            }
        }

        /// <summary>
        /// Picks a random spawn point away from other players and may update the yaw through
        /// cameraLeftRightAngle. The limit on retries is the number of entries in
        /// mapSpawnPlayerPoints.
        /// </summary>
        private Vector3 GetPlayerSpawnPoint(NorroFenMap mapGame, ref float cameraLeftRightAngle)
        {
            int tryPosCap = mapGame.mapSpawnPlayerPoints.Count;

            Vector3 startPos;
            float distCheck;
            switch (settingTypeOfGame)
            {
                case GAMETYPE.DEATHMATCH:
                    // The thresholds are compared with squared distances. So 100 keeps the player
                    // 10 units from opponents in deathmatch, 225 keeps 15 units in missions, and
                    // 25 keeps 5 units in other modes.
                    distCheck = 100.0f;
                    break;
                case GAMETYPE.MISSION:
                    distCheck = 225;
                    break;
                default:
                    distCheck = 25;
                    break;
            }

            bool tryAgain;
            do
            {
                tryAgain = false;
                if (playerType == PLAYERTYPE.ENEMY)
                {
                     // Enemies draw from the enemy spawn set and everyone else from the player
                     // spawn set. A zero result falls back to a random map position lifted 0.1
                     // above the terrain height.
                     startPos = mapGame.mapSpawnRandomEnemyPoints.GetRandomSpawnPosition(ref cameraLeftRightAngle);
                }
                else
                {
                    startPos = mapGame.mapSpawnRandomPlayerPoints.GetRandomSpawnPosition(ref cameraLeftRightAngle);
                }
                if (startPos == Vector3.Zero)
                {
                    startPos = GetRandomMapPosition(0.0f);
                    startPos.Y = mapGame.mapTerrain.GetTerrainHeight(startPos.X, startPos.Z) + 0.1f;
                }
                else
                {
                    startPos.Y += 0.2f;
                }
                // Each rejected spot lowers tryPosCap by one. Once it reaches 1, the distance test
                // is skipped and the next spot drawn is accepted, so the loop ends. With a cap of
                // 1 or less, the first spot is always used.
                if (tryPosCap > 1)
                {
                    foreach (NorroFenPlayer iPlayer in NorroFenPlayer.playerList)
                    {
                        // A player whose teamId is 0, or who is on another team, counts as an
                        // opponent and must be outside distCheck. A teammate only has to be
                        // farther than 0.5 units, because 0.25 is compared with the squared
                        // length.
                        if (iPlayer.teamId == 0 || iPlayer.teamId != teamId)
                        {
                            if ((iPlayer.position - startPos).LengthSquared() < distCheck)
                            {
                                tryPosCap--;
                                tryAgain = true;
                                break;
                            }
                        }
                        else
                        {
                            if ((iPlayer.position - startPos).LengthSquared() < 0.25)
                            {
                                tryPosCap--;
                                tryAgain = true;
                                break;
                            }
                        }
                    }
                }
            }
            while (tryAgain);
            return startPos;
        }

        public void AddMoveObjectCollision()
        {
            // Registers this player with the collision system through callbacks for when it is hit
            // by a bullet and when its own bullet hits something.
            base.AddMoveObjectCollision(this, new ObjectHitByBulletCallBack(ObjectHitByBulletCallBack), new BulletOwnerHitObjectCallBack(BulletOwnerHitObjectCallBack));
        }

        /// <summary>
        /// The whole block runs only while the state is not GAMEOVER. In deathmatch the winner id
        /// is compared with playerId, and in missions with teamId. The result text is shown after a
        /// 4-second delay.
        /// </summary>
        public void GameOver(short winnerId)
        {
            if (playerState != PLAYERSTATE.GAMEOVER)
            {
                showSelectTeamPlayerCameraView = false;
                selectedTeamPlayerCameraView = null;
                switch (settingTypeOfGame)
                {
                    case GAMETYPE.DEATHMATCH:
                        IsWon = playerId == winnerId;
                        gameOverShowDelay = 4.0f;
                        // A losing deathmatch message names the first entry in highScoreList.
                        gameOverText = IsWon ? "Victory" : "Defeated by " + SvHighScoreList.highScoreList[0].playerName;
                        break;
                    case GAMETYPE.MISSION:
                        IsWon = teamId == winnerId;
                        gameOverShowDelay = 4.0f;
                        gameOverText = IsWon ? missionLevel.completeShowText : "Mission failed";
                        if (IsWon)
                        {
                            if (playerType == PLAYERTYPE.LOCAL)
                            {
                                AddScoreBase(missionLevel.successScore);
                                // Medals are combined with a bitwise OR, so the mission's medal is
                                // added without removing medals already earned.
                                playerMedals |= missionLevel.successMedal;
                                rankMedalTexture = SvRanks.GetTextureFromMedal((RANK_MEDALS)missionLevel.successMedal);
                                if (rankMedalTexture != null)
                                {
                                    // A rankShow of exactly 0.1 marks a rank display already
                                    // prepared this round. Otherwise the rank text is built and
                                    // the display started, and the medal index is set in either
                                    // case.
                                    if (rankShow != 0.1f)
                                    {
                                        rankTexture = SvRanks.GetTextureFromRank(playerRank, out rankText);
                                        rankText = "Rank " + playerRank.ToString() + " " + rankText;
                                        rankShow = 0.1f;
                                    }
                                    rankShowMedal = (int)missionLevel.successMedal;
                                }
                            }
                        }
                        break;
                }
                if (playerInput != null)
                {
                    playerInput.StopVibration();
                }
            }
        }

        /// <summary>
        /// Ends the game for this player and stops vibration. When this player is the first local
        /// player, it also ends the game for each other local player, and for bots in missions.
        /// Those calls do not cascade further, because the other players are not
        /// playerLocalList[0].
        /// </summary>
        public void GameEnd()
        {
            playerState = PLAYERSTATE.NONE;
            // The cascade runs under a lock on playerList, so the list is iterated while the lock
            // is held.
            lock(playerList)
            {
                if (playerLocalList.Count > 0 && playerLocalList[0] == this)
                {
                    foreach (NorroFenPlayer hPlayer in playerList)
                    {
                        if (hPlayer != this && hPlayer.playerType == PLAYERTYPE.LOCAL)
                        {
                            hPlayer.GameEnd();
                        }
                        else if (settingTypeOfGame == GAMETYPE.MISSION && hPlayer != this && hPlayer.playerType == PLAYERTYPE.BOT)
                        {
                            hPlayer.GameEnd();
                        }
                    }
                }                    
            }
            if (playerInput != null)
            {
                playerInput.StopVibration();
            }            
        }

        /// <summary>
        /// Removes the player from collision first, then drops its references to input, collision
        /// status, the packet writer, the network gamer and the weapon. Per-frame code that uses
        /// these must not run after cleanup.
        /// </summary>
        public void CleanUp()
        {
            RemoveMoveObjectCollision();
            if (playerInput != null)
            {
                playerInput = null;
            }
            if (collisionStatus != null)
            {
                collisionStatus = null;
            }
            if (packetWriter != null)
            {
                packetWriter = null;
            }
            if (networkGamer != null)
            {
                networkGamer = null;
            }
            if (playerWeapon != null)
            {
                playerWeapon = null;
            }
        }

        /// <summary>
        /// Returns 1 when the player leaves the game, either through Exit in the start menu or
        /// through Continue on the score menu after game over. In every other case it returns 0.
        /// </summary>
        public int HandleInput(float elapsedTimeSeconds)
        {
            switch (inGameMenu)
            {
                case PLAYERMENU.START:
                    float optionValue = 0.0f;
                    switch (playerGameMenu.UpdateGameInput(playerInput, elapsedTimeSeconds, ref optionValue))
                    {
                        case SvPlayerGameMenu.MenuListItemType.Exit:
                            inGameMenu = PLAYERMENU.PLAY;
                            return 1;
                        case SvPlayerGameMenu.MenuListItemType.Continue:
                            inGameMenu = PLAYERMENU.PLAY;
                            break;
                        case SvPlayerGameMenu.MenuListItemType.PrimaryWeapon:
                            // An optionValue of -1 means no weapon was chosen. A chosen weapon is
                            // stored both as the next weapon for the coming spawn and as the last
                            // weapon that PlayerReadyToStartGame reuses next match.
                            if (optionValue != -1.0f)
                            {
                                nextPrimaryValidWeapon = (WEAPONITEM)((int)optionValue);
                                playerLastPrimaryWeapon = nextPrimaryValidWeapon;
                            }
                            break;
                        case SvPlayerGameMenu.MenuListItemType.SecondaryWeapon:
                            if (optionValue != -1.0f)
                            {
                                nextSecondaryValidWeapon = (WEAPONITEM)((int)optionValue);
                                playerLastSecondaryWeapon = nextSecondaryValidWeapon;
                            }
                            break;
                        case SvPlayerGameMenu.MenuListItemType.RotationSensitivity:
                            SetPlayerRotationSensitivity(optionValue);
                            break;
                        case SvPlayerGameMenu.MenuListItemType.ReSpawn:
                            // A respawn request marks the player dead with the RESPAWN cause and
                            // adds a hit-feed entry before returning to play.
                            SetPlayearDead(PLAYERDEAD.RESPAWN);
                            DeathAddHitFeedInfo(MODELITEM.SPAWN, null, 0);
                            inGameMenu = PLAYERMENU.PLAY;
                            return 0;
                    }
                    break;
                case PLAYERMENU.SCORE:
                    SvPlayerScoreMenu.ScoreListItemType listScore = playerScoreMenu.UpdateGameInput(playerInput, elapsedTimeSeconds);
                    if (listScore == SvPlayerScoreMenu.ScoreListItemType.Continue)
                    {
                        if (playerState == PLAYERSTATE.GAMEOVER)
                        {
                            return 1;
                        }
                        inGameMenu = PLAYERMENU.PLAY;
                        return 0;
                    }
                    break;
                default:
                    // The start menu opens on the start button, or once automatically after
                    // PlayerReadyToStartGame. Setting the flag to 2 stops it from reopening every
                    // frame.
                    if (playerInput.GameStart || selectWeaponAtStart == 1)
                    {
                        SvSoundPlayList.PlaySoundEffektPlayList("button_select");
                        if (selectWeaponAtStart == 1)
                        {
                            selectWeaponAtStart = 2;
                        }
                        playerGameMenu.Show(playerRank, SvRanks.GetScoreToNextRank(playerOverAllScore), (int)playerLastPrimaryWeapon, (int)playerLastSecondaryWeapon, playerRotationSensitivity);
                        inGameMenu = PLAYERMENU.START;
                        return 0;
                    }
                    else if (settingTypeOfGame == GAMETYPE.DEATHMATCH && playerInput.GameExit)
                    {
                        SvSoundPlayList.PlaySoundEffektPlayList("button_select");
                        UpdatePlayerHighScores();
                        playerScoreMenu.Show(playerId, false, false);
                        inGameMenu = PLAYERMENU.SCORE;
                        return 0;
                    }

                     
                    playerMoveInput = playerInput.PlayerMoveAcc();
                    playerViewInput = playerInput.PlayerViewSelect();
                    bool isRunning = playerInput.IsPlayerRunning();
                    bool pressedButtonA = playerInput.btPressedButtonA();
                    bool pressedButtonY = playerInput.btPressedButtonY();
                    bool pressedButtonX = playerInput.btPressedButtonX();
                    int fireButton = playerInput.RightTriggerFireButton();
                    float leftTrigger = playerInput.LeftTriggerValue();
                    int buttonAction = 0;
                    int buttonActionCount = 0;
                    // Left bumper, right bumper and right stick click map to actions 1, 2 and 3.
                    // When more than one is pressed in the same frame, the action is cancelled to
                    // 0, although buttonActionCount still records the presses.
                    if (playerInput.LeftBumperPress())
                    {
                        buttonAction = 1;
                        buttonActionCount++;
                    }
                    if (playerInput.RightBumperPress())
                    {
                        buttonAction = 2;
                        buttonActionCount++;
                    }
                    if (playerInput.btPressedRightStick())
                    {
                        buttonAction = 3;
                        buttonActionCount++;
                    }
                    if (buttonActionCount > 1)
                    {
                        buttonAction = 0;
                    }

                    // During the spawn delay, any movement, look, A, fire, left trigger above 0.5
                    // or action press reveals the player at once. It also activates collision,
                    // ends the delay and zeroes vertical speed.
                    if (spawnShowVisibleDelay > 0.0f)
                    {
                        if (playerMoveInput != Vector2.Zero || playerViewInput != Vector2.Zero || pressedButtonA || fireButton != 0 || leftTrigger > 0.5f || buttonActionCount > 0)
                        {
                            ObjectVisible = true;
                            collision.objectActive = true;
                            spawnShowVisibleDelay = 0.0f;
                            playerSpeed.Y = 0;
                        }
                    }
                    HandleInputCommon(ref playerMoveInput, ref playerViewInput, isRunning, pressedButtonA, pressedButtonY, pressedButtonX, fireButton, leftTrigger, buttonAction, elapsedTimeSeconds);
                    return 0;

            }
            return 0;
        }
    }
}
