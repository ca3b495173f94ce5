/*
 * Handles one player's death, movement and look direction, and rendering. SetPlayearDead,
 * MovePlayerPosition and UpdatePlayerView change the live state: position, eye and head, look
 * direction and weapon placement. CopyRenderData then copies that state under lockRenderData into
 * drawingData and the *Render matrices. UpdateCameraView, UpdateProjectionMatrix and the Draw*
 * methods read only those copies, so drawing sees one consistent frame even while live state
 * changes. The static LoadContent fills the shared skins, animation poses, bone indices and HUD
 * textures in stages, and it must reach the needed stage before any player is drawn or
 * GetPlayerSkinCount is called.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;
using LanveLio;
using SkinnedModel;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework.GamerServices;
using System.Diagnostics.Contracts;


namespace NorroFenPlayLibrary
{
    /// <summary>
    /// The player is drawn with this object
    /// </summary>
    public partial class NorroFenPlayer:NorroFenObject
    {
        /// <summary>
        /// Kill player and resolve what should happens
        /// </summary>
        /// <param name="deadCause">PLAYERDEAD cause</param>
        private void SetPlayearDead(PLAYERDEAD deadCause) {
            
            // stop if in jumping mode
            if (playerState != PLAYERSTATE.JUMP)
            {
                // A player killed mid-jump keeps its current speed. Every other death stops the
                // player in place.
                playerSpeed = Vector3.Zero;
            }

            // Two separate death counters are raised by one for each death. Nothing here resets
            // either of them.
            playerDeaths += 1;
            playerOverAllDeaths += 1;
            playerState = PLAYERSTATE.DEAD;
            // These steps mark the player dead and flag a full network update. They also switch
            // off the player's collision object and drop any pending item pickup.
            updateNetworkFull = true;
            collision.objectActive = false;
            ItemToPick = MODELITEM.NONE;

            this.deadCause = deadCause;


           
            // update game mission mode
            if(playerType==PLAYERTYPE.ENEMY && SvNetworkSession.IsHost())
            {
                if (enemyBoss)
                {
                    missionLevel.EnemyBossKilled();

                }
                else
                {
                    missionLevel.EnemyKilled();
                }
            }


            // reset animation
            animationTime = 0f;

            // blend animation from current to dead animation
            animationPrevPlayer = animationCurrPlayer;
            // A headshot death plays its own clip. Every other death cause, including a fall, uses
            // the generic death clip.
            animationCurrPlayer = deadCause == PLAYERDEAD.KILLED_HEADSHOOT ? animationDeadHsPlayer : animationDeadPlayer;

            // Blending starts from the clip that was playing, with the lerp at 0. It reaches the
            // death clip over 0.5 seconds.
            animationBlendTime = 0.5f;
            animationBlendLerp = 0f;
            // Next(2) returns 0 or 1, so about half of deaths get a roll speed of -2 and the rest
            // get +2.
            if (NorroFenLib.random.Next(2) == 0)
            {
                animationDeathRoleSpeed = -2f;
            }
            else
            {
                animationDeathRoleSpeed = 2f;
            }
            // The respawn countdown restarts at 2.5 on every death, even if one was already
            // running.
            respawnTime = 2.5f;
            
        }


        /// <summary>
        /// Calc movement direction angle using speed x/z
        /// </summary>
        /// <param name="speed">object speed</param>
        /// <param name="currentAngle">currentAngle not change</param>
        /// <returns></returns>
        private float CalcRotationFromDirection(Vector3 speed,float currentAngle) {

            // Atan2(0, 0) would return 0 and snap the facing to +Z. A player with no horizontal
            // speed keeps its current angle instead.
            if (speed.X == 0f && speed.Z == 0f)
            {
                return currentAngle;
            }
            else
            {
                // The angle is measured from +Z toward +X and ignores Y. For example, speed
                // (1,0,0) gives π/2, (0,0,1) gives 0, and (0,0,-1) gives π.
                return (float)Math.Atan2((double)speed.X, speed.Z);
            }
        }


        /// <summary>
        /// create a random map vector3
        /// </summary>
        /// <param name="radius">random from center point within this radius (0 for full map)</param>
        /// <returns></returns>
        private Vector3 GetRandomMapPosition(float radius)
        {

            Vector3 newPosition;

            // Radius 0 picks from the central 80% of the map on each axis, centred on the origin.
            // NextDouble is in [0,1), so for a map width of 100, X = r*80 - 40 falls in [-40, 40).
            // Y is always 0 here.
            if (radius == 0f)
            {
                newPosition = new Vector3(
                    (float)(NorroFenLib.random.NextDouble()) * NorroFenMapBase.mapWidth * 0.8f - NorroFenMapBase.mapWidth * 0.4f,
                    0,
                    (float)(NorroFenLib.random.NextDouble()) * NorroFenMapBase.mapDepth * 0.8f - NorroFenMapBase.mapDepth * 0.4f
                    );
            }
            else
            {

                // Each axis is drawn separately from [-radius, radius) around the player. The area
                // is a square, so a corner point can be up to radius*√2 away. The Y offset is 0,
                // so the result keeps playerPos.Y.
                newPosition = new Vector3(
                    (float)(NorroFenLib.random.NextDouble()) * 2f * radius - radius,
                    0,
                    (float)(NorroFenLib.random.NextDouble()) * 2f * radius - radius) + playerPos;
            }

            // Neither branch checks the result against walls or terrain height.
            return newPosition;

        }


        /// <summary>
        /// Available player skins
        /// </summary>
        /// <returns>Number of skins</returns>
        public static int GetPlayerSkinCount()
        {
            // LoadContent fills 11 skins, and the last three (rebel, zombie, boss) are not
            // counted, so this returns 8. It fails if LoadContent has not yet run stage 0.
            return playerModelSkin.Length - 3;
        }

        /// <summary>
        /// create a random direction vector
        /// </summary>
        /// <returns>Random direction in x,z directions</returns>
        private Vector3 GetRandomDirection()
        {

            // Each component falls in [-1, 1). The vector is then normalised so the direction has
            // length 1 on the XZ plane.
            Vector3 random = new Vector3(
                (float)(NorroFenLib.random.NextDouble()) * 2f - 1f,
                0,
                (float)(NorroFenLib.random.NextDouble()) * 2f - 1f
            );
            random.Normalize();
            return random;
        }


        /// <summary>
        /// Player is In Lobby ready for start.
        /// </summary>
        public bool IsReady { get { return playerState == PLAYERSTATE.LOBBY_READY ? true : false; } set { playerState = value ? PLAYERSTATE.LOBBY_READY : PLAYERSTATE.LOBBY; } }

        /// <summary>
        /// Move player to position (only Local Player)
        /// </summary>
        /// <param name="newPosition">New player position</param>
        public void MovePlayerPosition(Vector3 newPosition)
        {
            // The move steps run only when the target differs from the current position. A
            // repeated identical position goes to the still counter instead.
            if (playerPos != newPosition)
            {
                playerPos = newPosition;
                // newPosition is passed by ref, and the field position gets its value after this
                // call. playerPos keeps the requested value.
                collision.MoveToPosition(ref newPosition);
                position = newPosition;
                // This must follow the playerPos update. The ear placement below reads playerHead
                // and cameraLookAtFront, which this call recomputes.
                UpdatePlayerView();

                // A local player who is watching a teammate's camera is skipped here. In that case
                // CopyRenderData places the ear at the teammate instead.
                if (playerType == PLAYERTYPE.LOCAL && !showSelectTeamPlayerCameraView)
                {
                    SvSoundPlayList.SetEarPosition(playerIndex, playerHead, cameraLookAtFront);
                }

                if (playerState != PLAYERSTATE.DEAD)
                {
                    // Dropping below Y = -10 kills the player by falling. The DEAD check stops the
                    // kill from repeating on later moves while the body keeps falling.
                    if (playerPos.Y < -10f)
                    {
                        SetPlayearDead(PLAYERDEAD.FALL);
                        DeathAddHitFeedInfo(MODELITEM.NONE, null, 0);
                    }

                }


                // Any real movement clears both the still and stuck counters.
                stillCount = 0;
                stuckCount = 0;
            }
            else
            {
                // Unmoved calls raise stillCount 1 to 5, and the sixth wraps it to 3. It then
                // cycles 4, 5, 3 and never holds 6, so 3 or more means at least three still calls
                // in a row.
                if (stillCount < 6)
                {
                    stillCount += 1;

                    if (stillCount == 6)
                    {
                        // reset still counter to 3
                        stillCount = 3;
                    }

                }
            }
        }


        /// <summary>
        /// Move player height on map (Only local player)
        /// </summary>
        /// <param name="Y">New player height on map</param>
        public void MoveRelativeHeight(float Y)
        {
            // Only the vertical difference is passed on. For example, at Y = 2 with a target of 5,
            // the delta is (0,3,0). MoveRelative gets playerPos and the delta by ref, and Position
            // takes playerPos as it stands after that call.
            Vector3 newPosition = new Vector3(0, Y - playerPos.Y, 0);
            collision.MoveRelative(ref playerPos, ref newPosition);
            Position = playerPos;
        }

        /// <summary>
        /// Update player view for player, player head, player eye and camera view
        /// </summary>
        public void UpdatePlayerView()
        {

            // For the local player, eye, head and weapon placement are written under
            // lockRenderData because CopyRenderData reads them under the same lock. Other players
            // update without the lock. Both branches put the eye at playerEyeHeight above the feet
            // and put the head at the eye.
            if (playerType == PLAYERTYPE.LOCAL)
            {
                lock (lockRenderData)
                {
                    playerEye = playerPos;
                    playerEye.Y += playerEyeHeight;
                    playerHead = playerEye;
                    playerWeapon.UpdateWeaponPositionToPlayer(ref expolisonShakePos);
                }
            }
            else
            {
                playerEye = playerPos;
                playerEye.Y += playerEyeHeight;
                playerHead = playerEye;
            }


            // The look direction is cameraViewReference rotated by the left/right angle as yaw and
            // the up/down angle as pitch, with no roll. It is normalised because it serves as the
            // ear's facing.
            cameraLookAtFront = Vector3.Transform(cameraViewReference, Matrix.CreateFromYawPitchRoll(cameraLeftRightAngle, cameraUpDownAngle, 0));
            cameraLookAtFront.Normalize();

            // The model's yaw is the camera yaw turned by half a turn (π radians).
            RotationY = cameraLeftRightAngle + (float)(Math.PI);

        }

        /// <summary>
        /// Copy player draw data to render this player.
        /// </summary>
        public void CopyRenderData()
        {
            // All render fields are copied in one locked block, so anyone reading them under
            // lockRenderData never sees one frame's eye with another frame's matrices.
            lock (lockRenderData)
            {

                // While spectating a teammate, eye and camera angles come from that teammate and
                // the ear is placed at the teammate's head. The cast fails if the view object is
                // not a NorroFenPlayer.
                if (selectedTeamPlayerCameraView != null)
                {
                    drawingData.playerEye = selectedTeamPlayerCameraView.playerEye;
                    drawingData.cameraLeftRightAngle = selectedTeamPlayerCameraView.cameraLeftRightAngle;
                    drawingData.cameraUpDownAngle = selectedTeamPlayerCameraView.cameraUpDownAngle;
                    drawingData.cameraRoleAngle = selectedTeamPlayerCameraView.cameraRoleAngle;
                    drawingData.teamPlayerCameraView = (NorroFenPlayer)selectedTeamPlayerCameraView;

                    SvSoundPlayList.SetEarPosition(playerIndex, selectedTeamPlayerCameraView.playerHead, selectedTeamPlayerCameraView.cameraLookAtFront);

                }
                else
                {
                    drawingData.playerEye = playerEye;
                    drawingData.cameraLeftRightAngle = cameraLeftRightAngle;
                    drawingData.cameraUpDownAngle = cameraUpDownAngle;
                    drawingData.cameraRoleAngle = cameraRoleAngle;
                    drawingData.teamPlayerCameraView = null;
                }

                // Field of view and the body and weapon matrices always come from this player,
                // even while spectating.
                drawingData.cameraFieldOfViewAngle = cameraFieldOfViewAngle;
                worldRenderMatrix = worldMatrix;


                if (skeletonRenderMatrix != null)
                {
                    // The skeleton is copied element by element into the separate render array.
                    // Later writes to skeletonMatrix therefore don't alter what is drawn. The
                    // render array must be at least as long as skeletonMatrix.
                    skeletonMatrix.CopyTo(skeletonRenderMatrix, 0);
                }

                // Matrix is a struct, so these assignments take copies.
                weaponWorldRenderMatrix = weaponWorldMatrix;
                flashWorldRenderMatrix = flashWorldMatrix;

                playerWeapon.CopyRenderData();
            }


        }

        /// <summary>
        /// Copy weapon animation after change weapon
        /// </summary>
        public void CopyRenderDataWeaponChange()
        {
           
            if (skeletonMatrix != null)
            {
                // The weapon's own animation matrix is applied first, then the right-hand bone,
                // then the player's world matrix (row-vector order). The result is built outside
                // the lock, and only the render copy is written under it. A new weapon therefore
                // shows straight away rather than at the next CopyRenderData.
                weaponWorldMatrix = playerWeapon.weaponData.weaponAnimMatrix * skeletonMatrix[rightHandBoneIndex];
                weaponWorldMatrix *= worldMatrix;
                lock (lockRenderData)
                {
                    weaponWorldRenderMatrix = weaponWorldMatrix;
                }
            }
          
        }

        /// <summary>
        /// Update player camera view
        /// </summary>
        /// <param name="camera3Dadjust"></param>
        public void UpdateCameraView(ref Vector3 camera3Dadjust)
        {

            // Only local players own a camera. Other players keep whatever cameraView they had.
            if (playerType != PLAYERTYPE.LOCAL)
            {
                return;
            }
            // set eye view height as player eye position
            Vector3 eyePosition = drawingData.playerEye;

            Matrix cameraRotateMatrix;
            // In third person the eye moves thirdPersonPosition along world +Z, since a Y rotation
            // of 0 is identity. It also rises half as much, so a value of 4 adds (0,2,4). The
            // pitch is then fixed at -30 degrees and the player's angles are ignored.
            if (thirdPersonPosition != 0f)
            {
                // change postion and rotation
                eyePosition += Vector3.Transform(new Vector3(0, 0, 1) * thirdPersonPosition, Matrix.CreateRotationY(0f));
                eyePosition.Y += thirdPersonPosition / 2f;

                cameraRotateMatrix = Matrix.CreateRotationX(MathHelper.ToRadians(-30f));
            }
            else
            {

                // With zero roll, pitch followed by yaw gives the same rotation as the quaternion
                // path, which applies roll, then pitch, then yaw. The quaternion is only needed
                // when roll is non-zero.
                if (drawingData.cameraRoleAngle == 0)
                {
                    cameraRotateMatrix = Matrix.CreateRotationX(drawingData.cameraUpDownAngle) * Matrix.CreateRotationY(drawingData.cameraLeftRightAngle);
                }
                else
                {
                    cameraRotateMatrix = Matrix.CreateFromQuaternion(
                        Quaternion.CreateFromYawPitchRoll(
                        drawingData.cameraLeftRightAngle,
                        drawingData.cameraUpDownAngle,
                        drawingData.cameraRoleAngle));
                }

            }
            
            // In camera space the view looks down -Z with +Y up, and both are turned by the same
            // rotation.
            Vector3 cameraRelivePosition = new Vector3(0f, 0f, -1f);
            Vector3 cameraImaginaryUp = new Vector3(0f, 1f, 0f);

            // create rotated position by rotate matrix in origin
            Vector3 cameraCenterVector = Vector3.Transform(camera3Dadjust, cameraRotateMatrix);
            Vector3 cameraPosition = eyePosition + cameraCenterVector;
            Vector3 rotatedPlayerPosition = Vector3.Transform(cameraRelivePosition, cameraRotateMatrix);
            Vector3 lookAtPosition = cameraPosition + rotatedPlayerPosition;
            Vector3 cameraUpVector = Vector3.Transform(cameraImaginaryUp, cameraRotateMatrix);


            this.cameraView = Matrix.CreateLookAt(cameraPosition, lookAtPosition, cameraUpVector);

        }

        /// <summary>
        /// Update projection matrix if camera Fild of View change
        /// </summary>
        public void UpdateProjectionMatrix()
        {

            // The projection is rebuilt only when the copied field of view differs from the cached
            // one. Aspect ratio or clip changes alone don't trigger a rebuild.
            if (drawingData.cameraFieldOfViewAngle != currentFieldOfViewAngle)
            {
                currentFieldOfViewAngle = drawingData.cameraFieldOfViewAngle;
                // currentFieldOfViewAngle is updated first, so the same angle on the next frame
                // skips the rebuild.
                projectionMatrix = Matrix.CreatePerspectiveFieldOfView(currentFieldOfViewAngle, cameraAspectRation, nearClip, farClip);
            }

        }

        /// <summary>
        /// Load store player meshes, animations
        /// </summary>
        /// <param name="content"></param>
        public static void LoadContent(ContentManager content,int loadStage)
        {



            // preload player animations

            if (contentLoadStage < 0 && contentLoadStage < loadStage)
            {

                // load player content
                playerModel = NorroFenLib.LoadModelThreadSafe(content, "Models/character2/character");
                // The order of this array matters. playerSkinType indexes it directly, and
                // GetPlayerSkinCount assumes the last three entries are the special skins.
                playerModelSkin = new Texture2D[11];
                playerModelSkin[0] = NorroFenLib.LoadTextureThreadSafe(content, "Models/character2/skins/blue");
                playerModelSkin[1] = NorroFenLib.LoadTextureThreadSafe(content, "Models/character2/skins/yellow");
                playerModelSkin[2] = NorroFenLib.LoadTextureThreadSafe(content, "Models/character2/skins/green");
                playerModelSkin[3] = NorroFenLib.LoadTextureThreadSafe(content, "Models/character2/skins/red");
                playerModelSkin[4] = NorroFenLib.LoadTextureThreadSafe(content, "Models/character2/skins/blue_color");
                playerModelSkin[5] = NorroFenLib.LoadTextureThreadSafe(content, "Models/character2/skins/yellow_color");
                playerModelSkin[6] = NorroFenLib.LoadTextureThreadSafe(content, "Models/character2/skins/green_color");
                playerModelSkin[7] = NorroFenLib.LoadTextureThreadSafe(content, "Models/character2/skins/red_color");
                playerModelSkin[8] = NorroFenLib.LoadTextureThreadSafe(content, "Models/character2/skins/rebel");
                playerModelSkin[9] = NorroFenLib.LoadTextureThreadSafe(content, "Models/character2/skins/zombie");
                playerModelSkin[10] = NorroFenLib.LoadTextureThreadSafe(content, "Models/character2/skins/boss");


                animationIdleModel = NorroFenLib.LoadModelThreadSafe(content, "Models/character2/animations/idle");

                // Look up the bone transform data.
                animationSkinIdleData = animationIdleModel.Tag as SkinningData;
                // Each animation model carries its SkinningData in Tag, and its clip is looked up
                // as "Take 001". RemoveHeaderClip gets 500 ms and the bind pose for every clip
                // loaded here.
                AnimationClip clipIdle = animationSkinIdleData.AnimationClips["Take 001"];
                clipIdle.RemoveHeaderClip(new TimeSpan(0, 0, 0, 0, 500), animationSkinIdleData.BindPose);

                // Load the initial sample animation.
                animationWalkModel = NorroFenLib.LoadModelThreadSafe(content, "Models/character2/animations/walk");

                // Look up the bone transform data.
                animationSkinWalkData = animationWalkModel.Tag as SkinningData;
                AnimationClip clipWalk = animationSkinWalkData.AnimationClips["Take 001"];
                clipWalk.RemoveHeaderClip(new TimeSpan(0, 0, 0, 0, 500), animationSkinWalkData.BindPose);
                // Only the walk clip is also passed to RemoveEndClip, with 1000 ms.
                clipWalk.RemoveEndClip(new TimeSpan(0, 0, 0, 0, 1000));

                // A temporary AnimationPlayer starts the walk clip, and its first bone transforms
                // are kept as the fixed rifle pose. The array is sized from the bind pose count.
                AnimationPlayer tempAnimationPlay = new AnimationPlayer(animationSkinWalkData);
                clipWalk = animationSkinWalkData.AnimationClips["Take 001"];
                tempAnimationPlay.StartClip(clipWalk);
                boneRifleTransforms = new Matrix[animationSkinWalkData.BindPose.Count];
                tempAnimationPlay.GetBoneTransforms().CopyTo(boneRifleTransforms, 0);

            


                animationRunModel = NorroFenLib.LoadModelThreadSafe(content, "Models/character2/animations/run");

                // Look up the bone transform data.
                animationSkinRunData = animationRunModel.Tag as SkinningData;
                AnimationClip clipRun = animationSkinRunData.AnimationClips["Take 001"];
                clipRun.RemoveHeaderClip(new TimeSpan(0, 0, 0, 0, 500), animationSkinRunData.BindPose);


                animationDeadModel = NorroFenLib.LoadModelThreadSafe(content, "Models/character2/animations/death");

                // Look up the bone transform data.
                animationSkinDeadData = animationDeadModel.Tag as SkinningData;
                AnimationClip clipDead = animationSkinDeadData.AnimationClips["Take 001"];
                clipDead.RemoveHeaderClip(new TimeSpan(0, 0, 0, 0, 500), animationSkinDeadData.BindPose);

                animationDeadHsModel = NorroFenLib.LoadModelThreadSafe(content, "Models/character2/animations/death_hs");

                // Look up the bone transform data.
                animationSkinDeadHsData = animationDeadHsModel.Tag as SkinningData;
                AnimationClip clipDeadHs = animationSkinDeadHsData.AnimationClips["Take 001"];
                clipDeadHs.RemoveHeaderClip(new TimeSpan(0, 0, 0, 0, 500), animationSkinDeadHsData.BindPose);

                animationPistolPoseModel = NorroFenLib.LoadModelThreadSafe(content, "Models/character2/animations/pistolpose");

                // Look up the bone transform data.
                animationSkinPistolPoseData = animationPistolPoseModel.Tag as SkinningData;
                AnimationClip clipPistol = animationSkinPistolPoseData.AnimationClips["Take 001"];
                clipPistol.RemoveHeaderClip(new TimeSpan(0, 0, 0, 0, 500), animationSkinPistolPoseData.BindPose);

                // The pistol pose is captured the same way from the start of its trimmed clip.
                AnimationPlayer tempAnimationPlay2 = new AnimationPlayer(animationSkinPistolPoseData);
                clipPistol = animationSkinPistolPoseData.AnimationClips["Take 001"];
                tempAnimationPlay2.StartClip(clipPistol);
                bonePistolTransforms = new Matrix[animationSkinPistolPoseData.BindPose.Count];
                tempAnimationPlay2.GetBoneTransforms().CopyTo(bonePistolTransforms, 0);


                animationJumpPoseModel = NorroFenLib.LoadModelThreadSafe(content, "Models/character2/animations/jumppose");

                // Look up the bone transform data.
                animationSkinJumpPoseData = animationJumpPoseModel.Tag as SkinningData;
                AnimationClip clipJump = animationSkinJumpPoseData.AnimationClips["Take 001"];
                clipJump.RemoveHeaderClip(new TimeSpan(0, 0, 0, 0, 500), animationSkinJumpPoseData.BindPose);

                // The jump pose is captured the same way.
                AnimationPlayer tempAnimationPlay3 = new AnimationPlayer(animationSkinJumpPoseData);
                clipJump = animationSkinJumpPoseData.AnimationClips["Take 001"];
                tempAnimationPlay3.StartClip(clipJump);
                boneJumpTransforms = new Matrix[animationSkinJumpPoseData.BindPose.Count];
                tempAnimationPlay3.GetBoneTransforms().CopyTo(boneJumpTransforms, 0);
                
                
               

                // Look up the boneindex just once
                baseHumanBoneIndex = animationSkinWalkData.BoneIndices["Base Human"];

                // All bone indices come from the walk rig but are used with every clip's matrices,
                // so all the animation models must share one bone order.
                rightLegThighBoneIndex = animationSkinWalkData.BoneIndices["Base HumanRThigh"];
                rightLegCalfBoneIndex = animationSkinWalkData.BoneIndices["Base HumanRCalf"];
                rightLegFootBoneIndex = animationSkinWalkData.BoneIndices["Base HumanRFoot"];
                leftLegThighBoneIndex = animationSkinWalkData.BoneIndices["Base HumanLThigh"];
                leftLegCalfBoneIndex = animationSkinWalkData.BoneIndices["Base HumanLCalf"];
                leftLegFootBoneIndex = animationSkinWalkData.BoneIndices["Base HumanLFoot"];

                chestBone1Index = animationSkinWalkData.BoneIndices["Base HumanSpine1"];
                chestBone2Index = animationSkinWalkData.BoneIndices["Base HumanSpine2"];
                chestBone3Index = animationSkinWalkData.BoneIndices["Base HumanSpine3"];
                chestBone4Index = animationSkinWalkData.BoneIndices["Base HumanSpine4"];
                chestBone5Index = animationSkinWalkData.BoneIndices["Base HumanRibcage"];

                neckBone1Index = animationSkinWalkData.BoneIndices["Base HumanNeck1"];
                neckBone2Index = animationSkinWalkData.BoneIndices["Base HumanNeck2"];
                headBoneIndex = animationSkinWalkData.BoneIndices["Base HumanHead"];

                leftCollarBoneIndex = animationSkinWalkData.BoneIndices["Base HumanLCollarbone"];
                leftUpperArmBoneIndex = animationSkinWalkData.BoneIndices["Base HumanLUpperarm"];
                leftForeArmBoneIndex = animationSkinWalkData.BoneIndices["Base HumanLForearm"];
                leftHandBoneIndex = animationSkinWalkData.BoneIndices["Base HumanLPalm"];

                rightCollarBoneIndex = animationSkinWalkData.BoneIndices["Base HumanRCollarbone"];
                rightUpperArmBoneIndex = animationSkinWalkData.BoneIndices["Base HumanRUpperarm"];
                rightForeArmBoneIndex = animationSkinWalkData.BoneIndices["Base HumanRForearm"];
                rightHandBoneIndex = animationSkinWalkData.BoneIndices["Base HumanRPalm"];

                
                // Stage 0 is now done, so later calls skip the model and animation loading above.
                contentLoadStage = 0;
            }


            // Stage 1 needs stage 0 first. From -1, a call with loadStage 0 runs only the block
            // above, and a later call with 1 runs this block. A single call with 1 runs both.
            if (contentLoadStage < 1 && contentLoadStage < loadStage)
            {
               
                frontFlash = NorroFenLib.LoadTextureThreadSafe(content, "Hud/frontFlash");
                hitMark = NorroFenLib.LoadTextureThreadSafe(content, "Hud/hitmark");
                leftBottomHud = NorroFenLib.LoadTextureThreadSafe(content, "Hud/leftbottom");
                rightBottomHud = NorroFenLib.LoadTextureThreadSafe(content, "Hud/rightbottom");
                compassHud = NorroFenLib.LoadTextureThreadSafe(content, "Hud/compass");
                hudFont = NorroFenLib.LoadSpriteFontThreadSafe(content, "Font/small_font");
                rankGlow = NorroFenLib.LoadTextureThreadSafe(content, "Hud/glowgold");

                damagedHud = NorroFenLib.LoadTextureThreadSafe(content, "Hud/damaged");
                hitFeedHeadShoot = NorroFenLib.LoadTextureThreadSafe(content, "Misc/headshotfeed");
                hitFeedSkullDeath = NorroFenLib.LoadTextureThreadSafe(content, "Misc/skulldeathfeed");
                hitFeedThrowAxe = NorroFenLib.LoadTextureThreadSafe(content, "Misc/snap_throwaxe");
                hitFeedGrenade = NorroFenLib.LoadTextureThreadSafe(content, "Misc/snap_grenade");
                
                throwAxeHud = NorroFenLib.LoadTextureThreadSafe(content, "Hud/throwaxe");
                grenadeHud = NorroFenLib.LoadTextureThreadSafe(content, "Hud/grenade");
                itemPlaneBombHud = NorroFenLib.LoadTextureThreadSafe(content, "Hud/planebomb");

                itemEnergyJarHud = NorroFenLib.LoadTextureThreadSafe(content, "Hud/energyjar");
                itemAztecGoldHud = NorroFenLib.LoadTextureThreadSafe(content, "Hud/aztecgold");
                itemEnemyHud = NorroFenLib.LoadTextureThreadSafe(content, "Hud/enemy");

                loadingColor = NorroFenLib.LoadTextureThreadSafe(content, "Hud/loadingColor");
                // The loading-colour texture is read back to the CPU, with one Color entry per
                // pixel column of its width.
                loadingColors = new Color[loadingColor.Width];
                loadingColor.GetData(loadingColors);

                weaponCrossHairV=NorroFenLib.LoadTextureThreadSafe(content, "Hud/crosshair_v");
                weaponCrossHairH=NorroFenLib.LoadTextureThreadSafe(content, "Hud/crosshair_h");

                sniperScopeAdvanced = NorroFenLib.LoadTextureThreadSafe(content, "Hud/scope_advanced");
                sniperScopeL96 = NorroFenLib.LoadTextureThreadSafe(content, "Hud/scope_L96");
                sniperScope = NorroFenLib.LoadTextureThreadSafe(content, "Hud/scope");

                // Once stage 1 is reached, further calls with loadStage 1 load nothing.
                contentLoadStage = 1;
            }


            // These HUD colours are outside both stage checks, so they are reset on every call.
            crossHairHudColor = new Color(255, 255, 255, 255);
            joinLeftHudColor = Color.LightGray;
            
            playerHudColor = Color.ForestGreen;
            victimHudColor = Color.SandyBrown;
            playerHudHitScoreColor = new Color(255, 255, 30, 255);
            playerHudHitScoreNoRealColor = Color.LightGray;
          
        }


        /// <summary>
        /// Draw pleyer object 
        /// </summary>
        /// <param name="currentViewMatrix"></param>
        /// <param name="currentProjection"></param>
        public void DrawPlayerObject(ref Matrix currentViewMatrix, ref Matrix currentProjection)
        {

            // The object's Position is synced to playerPos before drawing.
            Position = playerPos;
          
            ((SkinnedEffect)model.Meshes[0].Effects[0]).Texture = playerModelSkin[playerSkinType];

            // The body is drawn with the matrix copied under the lock, not the live worldMatrix.
            DrawGameObject(ref worldRenderMatrix, ref currentViewMatrix, ref currentProjection);

            // The weapon is drawn only when the body is visible and the weapon has an animated
            // object, using the locked copy of its matrix.
            if (ObjectVisible && playerWeapon.weaponData.weaponAnimObject!=null)
            {
                playerWeapon.weaponData.weaponAnimObject.DrawGameObject(ref weaponWorldRenderMatrix, ref currentViewMatrix, ref currentProjection);
            }

        }

        /// <summary>
        /// Draw player name 3d text overhead
        /// </summary>
        /// <param name="currentViewMatrix"></param>
        /// <param name="currentProjection"></param>
        /// <param name="viewRotation"></param>
        public void DrawPlayerName3dTexture(ref Matrix currentViewMatrix, ref Matrix currentProjection,float viewRotation) {
            // The overhead name is placed at the copied eye position and turned by viewRotation.
            if (tagName3DTexture != null)
            {
                tagName3DTexture.Draw(ref drawingData.playerEye, viewRotation, ref currentViewMatrix, ref currentProjection);
            }
        }

        /// <summary>
        /// Draw local player object(only in third person view, i.e. with other gamers)
        /// </summary>
        /// <param name="currentViewMatrix"></param>
        /// <param name="currentProjection"></param>
        public void DrawLocalPlayerObject(ref Matrix currentViewMatrix, ref Matrix currentProjection)
        {
            // The local player's own body is drawn only in third person. In first person the
            // camera sits at the eye, inside the body.
            if (thirdPersonPosition != 0f)
            {
                DrawPlayerObject(ref currentViewMatrix, ref currentProjection);
            }
        }


        /// <summary>
        /// Draw player object alpha part
        /// </summary>
        /// <param name="currentViewMatrix"></param>
        /// <param name="currentProjection"></param>
        /// <param name="cameraPosition"></param>
        public void DrawPlayerObjectAlpha(ref Matrix currentViewMatrix, ref Matrix currentProjection,ref Vector3 cameraPosition)
        {
            // A flash state of 0 means no muzzle flash, so no device state is touched.
            if (playerWeapon.flashAnimState == 0f)
            {
                return;
            }

            // Culling is turned off so the flash billboard shows from either side, and it is
            // alpha-blended at half of flashAnimAlpha. Both states are put back to opaque and
            // counter-clockwise culling at the end.
            NorroFenLib.device.RasterizerState = RasterizerState.CullNone;
            NorroFenLib.device.BlendState = BlendState.AlphaBlend;

            flashEffect.Texture = playerWeapon.weaponData.weaponFlashAnimTexture;
            flashEffect.TextureEnabled = true;
            flashEffect.EmissiveColor = Vector3.One;
            flashEffect.Alpha = playerWeapon.flashAnimAlpha*0.5f;

            flashEffect.World = flashWorldRenderMatrix;
            flashEffect.View = currentViewMatrix;
            flashEffect.Projection = currentProjection;

            flashEffect.CurrentTechnique.Passes[0].Apply();
            NorroFenLib.device.Indices = flashBillboardIndexBuffer;
            NorroFenLib.device.SetVertexBuffer(flashBillboardVertexBuffer);
            // The triangle count is the index count divided by 3 because the buffer is drawn as a
            // plain triangle list.
            NorroFenLib.device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, flashBillboardVertexBuffer.VertexCount, 0, flashBillboardIndexBuffer.IndexCount / 3);

            NorroFenLib.device.BlendState = BlendState.Opaque;
            NorroFenLib.device.RasterizerState = RasterizerState.CullCounterClockwise;
        }

        /// <summary>
        /// Draw local player alpha only with second person and other gamer
        /// </summary>
        /// <param name="currentViewMatrix"></param>
        /// <param name="currentProjection"></param>
        /// <param name="cameraPosition"></param>
        public void DrawLocalPlayerObjectAlpha(ref Matrix currentViewMatrix, ref Matrix currentProjection, ref Vector3 cameraPosition)
        {
            if (thirdPersonPosition != 0f)
            {
                DrawPlayerObjectAlpha(ref currentViewMatrix, ref currentProjection, ref cameraPosition);
            }

        }

        /// <summary>
        /// Draw a visible weapon
        /// </summary>
        public void DrawLocalPlayerHudGameObject(SpriteBatch spriteBatch, ref Matrix currentViewMatrix, ref Matrix currentProjection)
        {
            // In third person the muzzle flash and the weapon are drawn as 3D objects, so this
            // screen-space pass is skipped entirely.
            if (thirdPersonPosition != 0f)
            {
                return;
            }

            // The 2D flash shows only while the flash state is between 0 and 2.2. With a zoomable
            // scope in use, it sits 100 units below centre (times viewPortScale) at five times the
            // scale. Otherwise it sits at the weapon's flashPosShoot offset.
            if (playerWeapon.flashAnimState > 0f && playerWeapon.flashAnimState < 2.2f)
            {
                spriteBatch.Begin();
                if (playerWeapon.ScopeZoomAble() && zoomWeaponActive)
                {
                    spriteBatch.Draw(frontFlash, viewPortCenter + new Vector2(0f, 100f) * viewPortScale, null, Color.White * playerWeapon.flashAnimAlpha, playerWeapon.flashRotation, new Vector2(frontFlash.Width / 2, frontFlash.Height / 2), viewPortScale * 5f * playerWeapon.flashDrawScale, SpriteEffects.None, 0.0f);
                }
                else
                {
                    spriteBatch.Draw(frontFlash, viewPortCenter + playerWeapon.flashPosShoot * viewPortScale, null, Color.White * playerWeapon.flashAnimAlpha, playerWeapon.flashRotation, new Vector2(frontFlash.Width / 2, frontFlash.Height / 2), viewPortScale * playerWeapon.flashDrawScale, SpriteEffects.None, 0.0f);
                }
                spriteBatch.End();


                // because of overlay of complex 3d meshes and planes, set to this default values
                NorroFenLib.device.BlendState = BlendState.Opaque;
                // SpriteBatch leaves its own blend and depth states on the device, so opaque
                // blending and the default depth test are restored before the 3D weapon is drawn.
                NorroFenLib.device.DepthStencilState = DepthStencilState.Default;
            }


            // Clear the depth buffer so the weapon is drawn on top of the scene
            NorroFenLib.device.Clear(ClearOptions.DepthBuffer, Color.Black, 1.0f, 0);


            // While zoomed, the weapon model is hidden, and only the flash (if any) is drawn on
            // screen.
            if (!zoomWeaponActive)
            {
                playerWeapon.DrawGameObject(ref currentViewMatrix,ref currentProjection);
            }

        }




    }
}
