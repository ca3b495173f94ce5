/*
 * Advances one player by one frame. Update is the full step: it blends input speed into velocity,
 * resolves collisions, derives IDLE, WALK or RUN from horizontal speed, and for a LOCAL player
 * drives view bob, footstep sounds, screen shake, HUD timers and healing. It then updates the
 * weapon, the view and the skeleton. RemoteUpdate eases a display state from previousState toward
 * simulationState, copies it into the player under lockRenderData, and runs the same weapon and
 * skeleton steps. UpdatetLivingState samples and crossfades the idle, walk and run clips, overlays
 * the weapon, jump and aim poses, then builds the skin, weapon and flash matrices.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using SkinnedModel;
using LanveLio;
using System;
using System.Collections.Generic;

namespace NorroFenPlayLibrary
{
    public partial class NorroFenPlayer : NorroFenObject
    {
        /// <summary>
        /// Order matters: velocity and collision first, then state transitions from the resulting
        /// displacement, then cosmetic effects, then weapon and skeleton. The skeleton step
        /// consumes the post-collision moveVector. UpdatePlayerView runs both before and after the
        /// skeleton update.
        /// </summary>
        public void Update(float elapsedTimeSeconds, NorroFenMap mapGame)
        {
            // Check if game over timer triggered.
            if( gameOverShowDelay > 0f )
            {
                // gameOverShowDelay is a countdown. Above 1 the player only slows down. Once it
                // drops below 1, a world in GAMEOVER freezes the player and pins the delay at 1,
                // so this branch runs again every frame. Any other world state clears the delay to
                // 0, and normal movement resumes on the next frame.
                gameOverShowDelay -= elapsedTimeSeconds;
                if ( gameOverShowDelay < 1f )
                {
                    if ( NorroFenPlayWorld.gamePlayWorldState == WORLDSTATE.GAMEOVER )
                    {
                        playerState = PLAYERSTATE.GAMEOVER;
                        playerSpeed = Vector3.Zero;
                        gameOverShowDelay = 1f;
                    }
                    else
                        gameOverShowDelay = 0f;
                }
                else
                {
                    // A Lerp weight of 0.98 removes 98% of the remaining speed each frame, so a
                    // speed of 10 becomes 0.2. Input is cleared so nothing rebuilds speed during
                    // the delay.
                    playerSpeed = Vector3.Lerp(playerSpeed, Vector3.Zero, 0.98f);
                    playerInputSpeed = Vector3.Zero;
                }
            }
            else
            {
                // Each horizontal axis moves 15% of the way toward the input speed per frame. Lerp
                // never reaches zero exactly, so with no input the axis snaps to 0 once it falls
                // under 0.5; without that, WALK could never drop to IDLE. Example with no input: 2
                // becomes 1.7, then 1.445, and so on, until it drops below 0.5 and becomes 0. Y is
                // not touched here.
                playerSpeed.X = (playerInputSpeed.X == 0.0f && Math.Abs(playerSpeed.X) < 0.5f) ?
                    0.0f :
                    MathHelper.Lerp(playerSpeed.X, playerInputSpeed.X, 0.15f);
                playerSpeed.Z = (playerInputSpeed.Z == 0.0f && Math.Abs(playerSpeed.Z) < 0.5f) ?
                    0.0f :
                    MathHelper.Lerp(playerSpeed.Z, playerInputSpeed.Z, 0.15f);

                // Reset tired speed decrease.
                if (playerState != PLAYERSTATE.JUMP && jumpTiredSpeedDecrease < 1f)
                {
                    // Recovers at 1 per 2.5 seconds while not jumping, so a value of 0.6 returns
                    // to 1 after one second. It is capped at 1.
                    jumpTiredSpeedDecrease += elapsedTimeSeconds / 2.5f;
                    if (jumpTiredSpeedDecrease > 1f)
                    {
                        jumpTiredSpeedDecrease = 1f;
                    }
                }
            }

            // moveVector is this frame's displacement. Both it and playerSpeed go by ref into the
            // collision check, so either may come back altered.
            Vector3 moveVector = playerSpeed * elapsedTimeSeconds;
            CheckSphereMoveCollision(elapsedTimeSeconds, mapGame, ref playerSpeed, ref moveVector);

            // Applied after the collision step, so any NaN it produced does not carry into the
            // next frame's lerps.
            NorroFenMath.ResetNanValues(ref playerSpeed);

            // Only horizontal motion counts toward walking and running. The speed comes from the
            // post-collision displacement, so a player pushing into a wall reads as slow. Example:
            // a displacement of 0.1 at dt 0.02 gives 5 units/s, which is RUN.
            Vector3 playerMoveVec = moveVector;
            playerMoveVec.Y = 0.0f; 

            float playerMoveLen = playerMoveVec.Length();
            float playerSpeedLen = playerMoveLen;
            // Guards the division. At dt 0 the speed would read 0.
            if (elapsedTimeSeconds > 0.0f)
                playerSpeedLen /= elapsedTimeSeconds;

            // Transitions are skipped when dt is 0 so a paused frame cannot drop a moving player
            // to IDLE. States other than IDLE, WALK and RUN, such as JUMP, DEAD and GAMEOVER, are
            // left unchanged by this switch.
            if ( elapsedTimeSeconds > 0.0f )
            switch( playerState )
            {
                case PLAYERSTATE.IDLE:
                    // A speed of 4 units/s or more is RUN; anything above zero is WALK.
                    if( playerSpeedLen >= 4f )
                        playerState = PLAYERSTATE.RUN ;
                    else if (playerSpeedLen > 0.0f)
                        playerState = PLAYERSTATE.WALK ;
                    break;
                case PLAYERSTATE.WALK:
                    if( playerSpeedLen <= 0.0f )
                        playerState = PLAYERSTATE.IDLE ;
                    else if( playerSpeedLen >= 4f )
                        playerState = PLAYERSTATE.RUN ;
                    break;
                case PLAYERSTATE.RUN:
                    if (playerSpeedLen <= 0.0f)
                        playerState = PLAYERSTATE.IDLE;
                    else if (playerSpeedLen < 4f)
                        playerState = PLAYERSTATE.WALK;
                    break;
            }

            // Everything in this switch is view motion and sound, and only a LOCAL player runs it.
            if (playerType == PLAYERTYPE.LOCAL)
            switch( playerState )
            {
                case PLAYERSTATE.NONE:
                    break;
                case PLAYERSTATE.IDLE:
                    // The idle sway phase advances with time, wrapped to [-pi, pi]. Cosine gives a
                    // small sideways offset of up to 0.005. Sine gives a vertical offset scaled by
                    // idleAngleAmplitude.
                    idleAnglePosition += 1.5f * idleAngleSpeed * elapsedTimeSeconds;
                    idleAnglePosition = MathHelper.WrapAngle(idleAnglePosition);
                    {
                        float idleAngleAdjustX = (float)Math.Cos(idleAnglePosition) * 0.005f;
                        float idleAngleAdjustY = (float)Math.Sin(idleAnglePosition) * 0.02f * idleAngleAmplitude;
                        idleVectorAdjust = Vector3.Right * idleAngleAdjustX;
                        // Multiplying by the sign of the value makes the vertical offset its
                        // absolute value, so the view only rises and the bob peaks twice per
                        // cycle.
                        idleVectorAdjust += Vector3.Up * idleAngleAdjustY * (float)Math.Sign(idleAngleAdjustY);
                    }
                    // After moving, sway speed and amplitude decay back toward their floor of 1.
                    // The clamps keep both in 1..10, so a speed left at 2.5 by running falls by
                    // 0.07 per second.
                    idleAngleSpeed -= 0.07f * elapsedTimeSeconds;
                    idleAngleAmplitude -= 0.03f * elapsedTimeSeconds;
                    idleAngleSpeed = MathHelper.Clamp(idleAngleSpeed, 1f, 10f);
                    idleAngleAmplitude = MathHelper.Clamp(idleAngleAmplitude, 1f, 10f);

                    break;
                case PLAYERSTATE.WALK:
                case PLAYERSTATE.RUN:
                    {
                        // The bob phase advances by distance travelled, not by time, so the step
                        // rhythm follows ground covered. Walking uses 6 radians per unit and
                        // running 35, so a 0.1 unit run displacement adds 3.5 radians.
                        runAnglePosition += playerMoveLen * ((playerState == PLAYERSTATE.WALK) ? 6f : 35f);
                        runAnglePosition = MathHelper.WrapAngle(runAnglePosition);

                        // Running swings further sideways (0.12) than walking (0.08).
                        float runPositionX = ( playerState == PLAYERSTATE.WALK)? 
                            (float)Math.Cos(runAnglePosition) * 0.08f :
                            (float)Math.Cos(runAnglePosition) * 0.12f ;

                        float runPositionY = (playerState == PLAYERSTATE.WALK) ?
                            (float)Math.Sin(runAnglePosition) * 0.06f :
                            (float)Math.Sin(runAnglePosition) * 0.1f;

                        runVectorAdjust = Vector3.Right * runPositionX;
                        // As with idle sway, the vertical bob is made non-negative, giving two
                        // up-bounces per sideways cycle.
                        runVectorAdjust += Vector3.Up * runPositionY * (float)Math.Sign(runPositionY);

                        // A footstep sound plays each time the sideways bob reverses direction,
                        // which is once per half cycle. leftMoveMoved records the current
                        // direction, and leftRightPosSaved holds last frame's sideways value for
                        // the comparison. concreteStep selects the sample set, and soundStepIndex
                        // selects the sample.
                        if (leftMoveMoved)
                        {
                            if (runPositionX > leftRightPosSaved)
                            {
                                leftMoveMoved = false;
                                if (concreteStep)
                                {
                                    // Indices 0..4 have concrete samples; any other index plays
                                    // nothing.
                                    switch (soundStepIndex)
                                    {
                                        case 0: SvSoundPlayList.PlaySoundEffektPlayList("concrete_step1"); break;
                                        case 1: SvSoundPlayList.PlaySoundEffektPlayList("concrete_step2"); break;
                                        case 2: SvSoundPlayList.PlaySoundEffektPlayList("concrete_step3"); break;
                                        case 3: SvSoundPlayList.PlaySoundEffektPlayList("concrete_step4"); break;
                                        case 4: SvSoundPlayList.PlaySoundEffektPlayList("concrete_step5"); break;
                                    }
                                }
                                else
                                    switch (soundStepIndex)
                                    {
                                        case 0: SvSoundPlayList.PlaySoundEffektPlayList("dirt_step1"); break;
                                        case 1: SvSoundPlayList.PlaySoundEffektPlayList("dirt_step2"); break;
                                        case 2: SvSoundPlayList.PlaySoundEffektPlayList("dirt_step3"); break;
                                        case 3: SvSoundPlayList.PlaySoundEffektPlayList("dirt_step4"); break;
                                    }
                            }
                        }
                        else
                        {
                            if (runPositionX < leftRightPosSaved)
                            {
                                leftMoveMoved = true;
                                if (concreteStep)
                                {
                                    switch (soundStepIndex)
                                    {
                                        case 0: SvSoundPlayList.PlaySoundEffektPlayList("concrete_step1"); break;
                                        case 1: SvSoundPlayList.PlaySoundEffektPlayList("concrete_step2"); break;
                                        case 2: SvSoundPlayList.PlaySoundEffektPlayList("concrete_step3"); break;
                                        case 3: SvSoundPlayList.PlaySoundEffektPlayList("concrete_step4"); break;
                                        case 4: SvSoundPlayList.PlaySoundEffektPlayList("concrete_step5"); break;
                                    }
                                }
                                else
                                    switch (soundStepIndex)
                                    {
                                        case 0: SvSoundPlayList.PlaySoundEffektPlayList("dirt_step1"); break;
                                        case 1: SvSoundPlayList.PlaySoundEffektPlayList("dirt_step2"); break;
                                        case 2: SvSoundPlayList.PlaySoundEffektPlayList("dirt_step3"); break;
                                        case 3: SvSoundPlayList.PlaySoundEffektPlayList("dirt_step4"); break;
                                    }
                            }
                        }
                        // Advance the step sound.
                        soundStepIndex ++ ;
                        // The index advances every walking or running frame, not only when a sound
                        // plays, so which sample sounds depends on the frames between steps. It
                        // wraps after 4 for concrete and after 3 for dirt. If the surface switches
                        // to dirt while the index is 4, no dirt case matches that frame, and the
                        // index then wraps to 0.
                        if (concreteStep)
                        {
                            if (soundStepIndex > 4)
                                soundStepIndex = 0;
                        }
                        else
                        {
                            if (soundStepIndex > 3)
                                soundStepIndex = 0;
                        }

                        // Stored for next frame's direction-reversal test.
                        leftRightPosSaved = runPositionX;

                        // Moving winds the idle sway up, so it starts livelier when the player
                        // stops and then decays. Walking nudges speed and amplitude toward about
                        // 1.7 and 1.3. Running raises them faster, capped at 2.5 and 2.
                        if (playerState == PLAYERSTATE.WALK)
                        {
                            if (idleAngleSpeed < 1.7f)
                                idleAngleSpeed += 0.07f * elapsedTimeSeconds;
                            if (idleAngleAmplitude < 1.3f)
                                idleAngleAmplitude += 0.03f * elapsedTimeSeconds;
                        }
                        else
                        {
                            idleAngleSpeed += 0.15f * elapsedTimeSeconds;
                            idleAngleAmplitude += 0.1f * elapsedTimeSeconds;
                            idleAngleSpeed = MathHelper.Clamp(idleAngleSpeed, 1f, 2.5f);
                            idleAngleAmplitude = MathHelper.Clamp(idleAngleAmplitude, 1f, 2f);
                        }
                    }
                    break;
                case PLAYERSTATE.GAMEOVER: break;
                case PLAYERSTATE.DEAD:

                    // Each frame while dead, the eye height eases 10% toward 0.3 and RemoveWeapon
                    // is called again.
                    playerEyeHeight = MathHelper.Lerp(playerEyeHeight, 0.3f, 0.1f);
                    playerWeapon.RemoveWeapon();
                    break;
            }

            if ( playerType == PLAYERTYPE.LOCAL )
            {
                // Screen shake runs while explosionShakeTimer is positive; when it runs out, the
                // offset is reset to zero. In between, the offset interpolates from
                // expolisonShakeOrg to expolisonShakeDest. explosionShakeAmount rises at 50 per
                // second, so a new target is chosen about every 0.02 seconds.
                if (explosionShakeTimer > 0.0f)
                {
                    explosionShakeTimer -= elapsedTimeSeconds;
                    if (explosionShakeTimer < 0.0f)
                    {
                        explosionShakeTimer = 0.0f;
                        expolisonShakePos = Vector2.Zero;
                    }
                    else
                    {
                        explosionShakeAmount += elapsedTimeSeconds * 50.0f;
                        if (explosionShakeAmount > 1.0f)
                        {
                            expolisonShakePos = expolisonShakeDest;
                            explosionShakeAmount = 0.0f;
                            expolisonShakeOrg = expolisonShakeDest;

                            // Flipping the amplitude sign makes each new target alternate up and
                            // down.
                            explosionShakeAmplitude *= -1.0f;

                            // The shake fades linearly with remaining time. Example: amplitude 1
                            // with half of explosionShakeTime left gives a scale of ±0.5. The
                            // vertical target is then ±0.5, and the horizontal target is random
                            // within ±0.25.
                            float shakeScale = explosionShakeAmplitude * explosionShakeTimer / explosionShakeTime;

                            expolisonShakeDest = new Vector2(
                                ((float)NorroFenLib.random.NextDouble() - 0.5f) * shakeScale,
                                shakeScale);
                        }
                        else
                        {
                            expolisonShakePos = Vector2.Lerp(expolisonShakeOrg, expolisonShakeDest, explosionShakeAmount);
                        }
                    }
                }

                // The two angles are brought within pi of each other by shifting the compass a
                // full turn, so the lerp takes the short way round. Example: compass 3.0 and
                // camera -3.0 differ by 6, so the compass becomes about -3.28 and eases 2% per
                // frame toward -3.0.
                if ( Math.Abs( compassAngle - cameraLeftRightAngle ) > MathHelper.Pi )
                {
                    if (compassAngle < cameraLeftRightAngle)
                        compassAngle += MathHelper.TwoPi;
                    else
                        compassAngle -= MathHelper.TwoPi;
                }
                compassAngle = MathHelper.Lerp(compassAngle, cameraLeftRightAngle, 0.02f);
            
                // A HUD timer is active while positive, and the units differ. hitmarkShow and
                // rankShow count up in milliseconds and clear after 1000 and 4000 ms. hitScoreShow
                // and addAmmoShow count down in seconds. damagedShow counts down in milliseconds.
                if ( hitmarkShow > 0.0f )
                {
                    hitmarkShow += elapsedTimeSeconds * 1000.0f;
                    if (hitmarkShow > 1000.0f)
                    {
                        hitmarkShow = 0.0f; 
                    }
                }
                if (rankShow > 0.0f)
                {
                    rankShow += elapsedTimeSeconds * 1000.0f;
                    if (rankShow > 4000.0f)
                    {
                        rankShow = 0.0f;
                    }
                }
                if ( hitScoreShow > 0f )
                {
                    hitScoreShow -= elapsedTimeSeconds;
                    if ( hitScoreShow < 0f )
                    {
                        hitScoreShow = 0f;
                    }
                }
                if (addAmmoShow > 0.0f)
                {
                    addAmmoShow -= elapsedTimeSeconds;
                    if (addAmmoShow < 0.0f)
                    {
                        addAmmoShow = 0.0f;
                    }
                }
                if (damagedShow > 0.0f)
                {
                    damagedShow -= elapsedTimeSeconds * 1000.0f;
                    if (damagedShow < 0.0f)
                    {
                        damagedShow = 0.0f;
                    }
                }

                // Pending healing moves into HP at 2 per frame, and each step fades the damage
                // overlay by 20%. An overshoot is clamped and discards the rest. Example: HP 95 of
                // 100 with 10 pending gives 97, then 99, then 101 clamped to 100 with pending
                // cleared. If HP is already full, pending healing is dropped and the overlay
                // cleared.
                if (playerAddHP > 0)
                {
                    if (playerHP < playerMaxHP)
                    {
                        playerHP += 2;
                        playerAddHP -= 2;
                        damagedShow = MathHelper.Lerp(damagedShow, 0.0f, 0.2f);
                        if (playerHP >= playerMaxHP)
                        {
                            playerHP = playerMaxHP;
                            playerAddHP = 0;
                        }
                    }
                    else
                    {
                        playerAddHP = 0;
                        damagedShow = 0.0f;
                    }
                }
            }

            // Weapon and vibration updates run for every player type. Vibration runs only when an
            // input object exists.
            playerWeapon.Update(elapsedTimeSeconds);
            if (playerInput != null)
                playerInput.UpdateVibration(elapsedTimeSeconds);

            // Update player view.
            UpdatePlayerView();

            // GAMEOVER leaves the skeleton as it is. DEAD runs the dead-state update with the map.
            // Every other state builds the animated pose from this frame's post-collision
            // displacement. Item pickup is checked for every player type except ENEMY.
            switch (playerState)
            {
                case PLAYERSTATE.GAMEOVER: break;
                case PLAYERSTATE.DEAD :
                    UpdatetDeadState(elapsedTimeSeconds, mapGame);
                    break;
                default :
                    UpdatetLivingState(elapsedTimeSeconds, ref moveVector);
                    if (playerType != PLAYERTYPE.ENEMY)
                        SvGemItem.CheckPickItem(this);
                    break;
            }
            // Update player view.
            UpdatePlayerView();

            // Check if the Extern menu are selected.
            switch (inGameMenu)
            {
                // Only the menu that is currently open is updated; any other value updates
                // neither.
                case PLAYERMENU.START :
                    playerGameMenu.Update(elapsedTimeSeconds);
                    break;
                case PLAYERMENU.SCORE :
                    playerScoreMenu.Update(elapsedTimeSeconds);
                    break;

            }

        }
        /// <summary>
        /// This helper applies a correction to the passed in remote state. The correction
        /// will be smoothly applied until the synchronization is done.
        /// </summary>
        public void RemoteUpdate(float elapsedTimeSeconds, NorroFenMap mapGame)
        {
            // How much of the error should be corrected. 
            smoothPos -= 1.0f / 6.0f;
            // smoothPos is the weight of previousState and falls by 1/6 per call, so the blend
            // toward simulationState takes six calls whatever the frame time. Starting from 1, the
            // weights are 5/6, 4/6, and so on. Once the weight reaches zero, the display state is
            // simply simulationState, and smoothPos is held at 0.
            if (smoothPos > 0)
            {
                this.displayState.playerPos = Vector3.Lerp(this.simulationState.playerPos, this.previousState.playerPos, smoothPos);
                this.displayState.playerSpeed = Vector3.Lerp(this.simulationState.playerSpeed, this.previousState.playerSpeed, smoothPos);

                this.displayState.cameraLeftRightAngle = MathHelper.Lerp(
                    this.simulationState.cameraLeftRightAngle, this.previousState.cameraLeftRightAngle, smoothPos);

                this.displayState.cameraUpDownAngle = MathHelper.Lerp(
                    this.simulationState.cameraUpDownAngle, this.previousState.cameraUpDownAngle, smoothPos);

                this.displayState.playerMoveInput = Vector2.Lerp(this.simulationState.playerMoveInput, this.previousState.playerMoveInput, smoothPos);
                this.displayState.playerViewInput = Vector2.Lerp(this.simulationState.playerViewInput, this.previousState.playerViewInput, smoothPos);

                this.displayState.animAngle = MathHelper.Lerp(this.simulationState.animAngle, this.previousState.animAngle, smoothPos);
                this.displayState.throwAngle = MathHelper.Lerp(this.simulationState.throwAngle, this.previousState.throwAngle, smoothPos);
                this.displayState.stabAngle = MathHelper.Lerp(this.simulationState.stabAngle, this.previousState.stabAngle, smoothPos);
            }
            else
            {
                this.displayState = this.simulationState;
                smoothPos = 0;
            }

            // This local shadows the field. It ends up holding this frame's displacement (speed ×
            // dt), which is what UpdatetLivingState expects as moveVector.
            Vector3 playerSpeed;

            // Lock the display state so it doesn't get overwritten while we're reading it.
            lock (lockRenderData)
            {
                // Position, speed and both camera angles are written while holding lockRenderData,
                // so code taking the same lock sees them as one consistent set.
                MovePlayerPosition(this.displayState.playerPos);
                this.playerSpeed = this.displayState.playerSpeed;
                cameraLeftRightAngle = this.displayState.cameraLeftRightAngle;
                cameraUpDownAngle = this.displayState.cameraUpDownAngle;
            }
            playerViewInput = displayState.playerViewInput;
            playerSpeed = this.playerSpeed * elapsedTimeSeconds;

            // Called with the view input just taken from the display state.
            UpdatePlayerBodyTransforms(ref this.playerViewInput);
            // The network weapon angles are applied before the weapon update and the skeleton
            // step, because the arm bone rotations read them there.
            playerWeapon.animAngle = this.displayState.animAngle;
            playerWeapon.throwAngle = this.displayState.throwAngle;
            playerWeapon.stabAngle = this.displayState.stabAngle;

            playerWeapon.Update(elapsedTimeSeconds);

            switch (playerState)
            {
                case PLAYERSTATE.GAMEOVER: break;
                case PLAYERSTATE.DEAD:
                    // No map is passed here, unlike the local path.
                    UpdatetDeadState(elapsedTimeSeconds, null);
                    break;
                default:
                    // Unlike Update, this path does not recompute playerState from speed and does
                    // not check item pickup.
                    UpdatetLivingState(elapsedTimeSeconds, ref playerSpeed);
                    break;
            }

            // Update player view.
            UpdatePlayerView();
        }

        /// <summary>
        /// Fills boneTransforms from the clip for the current state, crossfades against the
        /// previous clip or the walk/run partner, and overlays the weapon and jump poses. It then
        /// adds head, chest and aiming arm adjustments and produces the skin, weapon and flash
        /// matrices. moveVector must be this frame's displacement, not a velocity.
        /// </summary>
        public void UpdatetLivingState(float elapsedTimeSeconds, ref Vector3 moveVector)
        {
            // IDLE and any unlisted state use the idle clip, JUMP uses the walk clip, and an idle
            // player turning faster than 0.2 also uses the walk clip. In that turning case the
            // clip time is scaled by the turn rate and the walk/run phase is reset.
            AnimationPlayer playerAnimation = animationIdlePlayer;

            float playerMoveSpeed = 1.0f;

            switch (playerState)
            {
                case PLAYERSTATE.RUN:
                    playerAnimation = animationRunPlayer;
                    break;
                case PLAYERSTATE.WALK:
                case PLAYERSTATE.JUMP:
                    playerAnimation = animationWalkPlayer;
                    break;

                case PLAYERSTATE.IDLE:
                    if (Math.Abs(playerViewInput.X) > 0.2f)
                    {
                        playerAnimation = animationWalkPlayer;
                        playerMoveSpeed = Math.Abs(playerViewInput.X);
                        animationWalkRunTime = 0.0f;
                    }
                    break;
            }

            // A clip change starts a 0.1 second crossfade from the old clip. On the first call
            // there is no old clip, so the new clip blends with itself.
            if (animationCurrPlayer != playerAnimation)
            {
                if ( animationCurrPlayer == null )
                    animationPrevPlayer = playerAnimation;
                else
                    animationPrevPlayer = animationCurrPlayer;

                animationCurrPlayer = playerAnimation;
                animationBlendTime = 0.1f;
                animationBlendLerp = 0f;
            }

            switch (playerState)
            {
                case PLAYERSTATE.WALK:
                case PLAYERSTATE.RUN:
                    {
                        // Walk and run share the phase animationWalkRunTime, which stays in [0,
                        // 1). It advances by the displacement length, capped at 0.06, times dt
                        // times 40. Example: at the cap with dt 0.016, it advances 0.0384 per
                        // frame, about 26 frames per cycle. A positive playerMoveInput.Y runs the
                        // cycle in reverse.
                        float playerLocalSpeed = moveVector.Length();
                        if (playerLocalSpeed > 0.0f)
                        {
                            // Seems to have optimum effect.
                            if (playerLocalSpeed > 0.06f)
                                playerLocalSpeed = 0.06f;

                            if (playerMoveInput.Y <= 0.0f)
                            {
                                animationWalkRunTime += playerLocalSpeed * elapsedTimeSeconds * 40f;
                                if (animationWalkRunTime > 1f)
                                    animationWalkRunTime -= 1.0f;
                            }
                            else
                            {
                                animationWalkRunTime -= playerLocalSpeed * elapsedTimeSeconds * 40f;
                                if (animationWalkRunTime < 0f)
                                    animationWalkRunTime += 1.0f;
                            }
                        }

                        // Check if the running animation has to be updated too.
                        if (playerState == PLAYERSTATE.RUN)
                        {
                            // The run clip fills boneTransforms, and the chest gets the running
                            // adjustment. While the walk/run crossfade is unfinished, the walk
                            // clip is also sampled at the same phase so the blend below reads a
                            // current walk pose.
                            animationRunPlayer.UpdateBoneTransforms(animationWalkRunTime);
                            animationRunPlayer.GetBoneTransforms().CopyTo(boneTransforms, 0);
                            boneTransforms[chestBone1Index] = matrixAdjustRunning * boneTransforms[chestBone1Index];
                            if (animationWalkRunLerp < 1f)
                                animationWalkPlayer.UpdateBoneTransforms(animationWalkRunTime);
                        }
                        else
                        {
                            // Mirror of the running case: the walk clip fills the pose, and the
                            // run clip is kept current while any run weight remains.
                            animationWalkPlayer.UpdateBoneTransforms(animationWalkRunTime);
                            animationWalkPlayer.GetBoneTransforms().CopyTo(boneTransforms, 0);
                            boneTransforms[baseHumanBoneIndex] = matrixAdjustWalk * boneTransforms[baseHumanBoneIndex];
                            if (animationWalkRunLerp > 0f)
                                animationRunPlayer.UpdateBoneTransforms(animationWalkRunTime);
                        }
                    }
                break;
                default:
                    // Other states sample the current clip at animationTime multiplied by
                    // playerMoveSpeed. animationTime wraps every 2 seconds. In JUMP the leg bones
                    // are then replaced by the jump pose.
                    animationCurrPlayer.UpdateBoneTransforms(animationTime * playerMoveSpeed);
                    animationCurrPlayer.GetBoneTransforms().CopyTo(boneTransforms, 0);
                    if (animationCurrPlayer == animationWalkPlayer)
                    {
                        boneTransforms[baseHumanBoneIndex] = matrixAdjustWalk * boneTransforms[baseHumanBoneIndex];
                    }

                if (playerState == PLAYERSTATE.JUMP)
                {
                    UpdateToJumpPoseTransforms(boneTransforms);
                }

                    animationTime += elapsedTimeSeconds;
                    if (animationTime > 2.0f)
                        animationTime -= 2.0f;
                break;
            }

            // Update player to weapon hand pose.
            if (animationCurrPlayer != animationRunPlayer)
                UpdateToPistolPoseTransforms(boneTransforms);

            // Crossfades between walk and run, except when the previous clip was idle, which uses
            // the general crossfade instead. Running raises animationWalkRunLerp at 4 per second,
            // fading out the walk pose in about 0.25 s. Walking lowers it at 6 per second, fading
            // out the run pose in about 0.17 s. The other clip's pose gets the same bone
            // adjustment and weapon pose as the main pose so the two match.
            if (playerState == PLAYERSTATE.RUN && animationPrevPlayer != animationIdlePlayer)
            {
                if (animationWalkRunLerp < 1.0f)
                {
                    animationWalkRunLerp += elapsedTimeSeconds * 4.0f;
                    Matrix[] prevBones = animationWalkPlayer.GetBoneTransforms();
                    prevBones[baseHumanBoneIndex] = matrixAdjustWalk * prevBones[baseHumanBoneIndex];
                    UpdateToPistolPoseTransforms(prevBones);
                    for (int i = 0; i < boneTransforms.Length; i++)
                    {
                        boneTransforms[i] = Matrix.Lerp(
                            prevBones[i], boneTransforms[i], animationWalkRunLerp);
                    }
                    if (animationWalkRunLerp >= 1.0f)
                        animationWalkRunLerp = 1.0f;
                }
            }
            else if (playerState == PLAYERSTATE.WALK && animationPrevPlayer != animationIdlePlayer)
            {
                if (animationWalkRunLerp > 0.0f)
                {
                    // Here a weight of 1 is the full run pose and 0 the full walk pose, the same
                    // meaning as in the running branch.
                    animationWalkRunLerp -= elapsedTimeSeconds * 6.0f;
                    Matrix[] prevBones = animationRunPlayer.GetBoneTransforms();
                    prevBones[chestBone1Index] = matrixAdjustRunning * prevBones[chestBone1Index];

                    for (int i = 0; i < boneTransforms.Length; i++)
                    {
                        boneTransforms[i] = Matrix.Lerp(
                            boneTransforms[i], prevBones[i], animationWalkRunLerp);
                    }
                    if (animationWalkRunLerp <= 0.0f)
                        animationWalkRunLerp = 0.0f;
                }
            }
            else
            {
                if (animationBlendTime > 0)
                {
                    // animationBlendLerp rises by dt divided by the blend time, so 0.1 s means 10
                    // per second. When it reaches 1, animationBlendTime is zeroed, which ends the
                    // crossfade. The previous pose gets the weapon arm pose unless it is the run
                    // clip, matching how the current pose was treated.
                    animationBlendLerp += elapsedTimeSeconds / animationBlendTime;

                    Matrix[] prevBones = animationPrevPlayer.GetBoneTransforms();

                    if (animationPrevPlayer != animationRunPlayer)
                        UpdateToPistolPoseTransforms(prevBones);

                    for (int i = 0; i < boneTransforms.Length; i++)
                    {
                        boneTransforms[i] = Matrix.Lerp(
                            prevBones[i], boneTransforms[i], animationBlendLerp);
                    }
                    if (animationBlendLerp >= 1.0f)
                        animationBlendTime = 0.0f;
                }
            }

            // Add head adjust pose.
            boneTransforms[headBoneIndex] = headTransform * boneTransforms[headBoneIndex];
            // Head and chest adjustments are applied after all blending, so crossfades never
            // dilute them.
            boneTransforms[chestBone1Index] = chestTransform * boneTransforms[chestBone1Index];

            // The combined aim is clamped to -80..85 degrees, then the camera angle is removed.
            // This leaves only the part of the weapon's animAngle that fits inside the clamp.
            // Example: camera 80° plus animAngle 10° clamps to 85°, so 5° remains for the arm.
            float currUpDown = cameraUpDownAngle + playerWeapon.animAngle;
            currUpDown = MathHelper.Clamp(currUpDown, MathHelper.ToRadians(-80.0f), MathHelper.ToRadians(85.0f));

            currUpDown -= cameraUpDownAngle;

            // With the pistol pose, the right upper arm follows aim and stab angle, and a positive
            // stabAngle also bends the forearm and hand. Otherwise the right arm follows aim and
            // throwAngle, and the left upper arm follows aim too.
            if (playerWeapon.pistolPose)
            {
                boneTransforms[rightUpperArmBoneIndex] = rightArmTransform * boneTransforms[rightUpperArmBoneIndex];
                boneTransforms[rightUpperArmBoneIndex] =
                    Matrix.CreateRotationZ(currUpDown * 0.4f + playerWeapon.stabAngle * 0.3f) *
                    Matrix.CreateRotationY(currUpDown * -0.4f + playerWeapon.stabAngle * 0.6f) *
                    boneTransforms[rightUpperArmBoneIndex];
                if (playerWeapon.stabAngle > 0.0f)
                {
                    boneTransforms[rightForeArmBoneIndex] =
                        Matrix.CreateRotationZ(MathHelper.ToRadians(-15.0f) + playerWeapon.stabAngle * 0.8f) *
                        boneTransforms[rightForeArmBoneIndex];

                    boneTransforms[rightHandBoneIndex] =
                        Matrix.CreateRotationX(MathHelper.ToRadians(-120.0f) + playerWeapon.stabAngle * 0.2f) *
                        boneTransforms[rightHandBoneIndex];
                }
            }
            else
            {
                boneTransforms[rightUpperArmBoneIndex] = rightArmTransform * boneTransforms[rightUpperArmBoneIndex];
                boneTransforms[rightUpperArmBoneIndex] =
                    Matrix.CreateRotationZ(currUpDown * 0.4f + playerWeapon.throwAngle) *
                    Matrix.CreateRotationY(currUpDown * 0.2f + playerWeapon.throwAngle * 0.5f) *
                    boneTransforms[rightUpperArmBoneIndex];

                boneTransforms[leftUpperArmBoneIndex] = leftArmTransform * boneTransforms[leftUpperArmBoneIndex];
                boneTransforms[leftUpperArmBoneIndex] =
                    Matrix.CreateRotationZ(currUpDown * 0.4f) *
                    boneTransforms[leftUpperArmBoneIndex];
            }

            // Walking uses matrixAdjustWalk as the root transform; every other state uses
            // identity. Skin transforms are then rebuilt from the resulting world transforms.
            if (playerState == PLAYERSTATE.WALK)
                animationCurrPlayer.UpdateWorldTransforms(matrixAdjustWalk, boneTransforms);
            else
                animationCurrPlayer.UpdateWorldTransforms(Matrix.Identity, boneTransforms);
            animationCurrPlayer.UpdateSkinTransforms();
            skeletonMatrix = animationCurrPlayer.GetSkinTransforms();

            // The weapon hangs from the right hand's skin transform and is then placed in the
            // world. The muzzle flash is positioned relative to the weapon.
            weaponWorldMatrix = playerWeapon.weaponData.weaponAnimMatrix * skeletonMatrix[rightHandBoneIndex];
            weaponWorldMatrix *= worldMatrix;

            flashWorldMatrix = playerWeapon.weaponData.weaponFlashAnimMatrix * weaponWorldMatrix;
        }

        /// <summary>
        /// Replaces the arm chain of both sides (collar, upper arm, forearm, hand) with a stored
        /// weapon pose, discarding the clip's arm motion. With the pistol pose every bone comes
        /// from the pistol set. Otherwise the collars come from the pistol set and the rest from
        /// the rifle set.
        /// </summary>
        private void UpdateToPistolPoseTransforms(Matrix[] bones)
        {
            if (playerWeapon.pistolPose)
            {
                bones[leftCollarBoneIndex] = bonePistolTransforms[leftCollarBoneIndex];
                bones[leftUpperArmBoneIndex] = bonePistolTransforms[leftUpperArmBoneIndex];
                bones[leftForeArmBoneIndex] = bonePistolTransforms[leftForeArmBoneIndex];
                bones[leftHandBoneIndex] = bonePistolTransforms[leftHandBoneIndex];

                bones[rightCollarBoneIndex] = bonePistolTransforms[rightCollarBoneIndex];
                bones[rightUpperArmBoneIndex] = bonePistolTransforms[rightUpperArmBoneIndex];
                bones[rightForeArmBoneIndex] = bonePistolTransforms[rightForeArmBoneIndex];
                bones[rightHandBoneIndex] = bonePistolTransforms[rightHandBoneIndex];
            }
            else
            {
                bones[leftCollarBoneIndex] = bonePistolTransforms[leftCollarBoneIndex];
                bones[leftUpperArmBoneIndex] = boneRifleTransforms[leftUpperArmBoneIndex];
                bones[leftForeArmBoneIndex] = boneRifleTransforms[leftForeArmBoneIndex];
                bones[leftHandBoneIndex] = boneRifleTransforms[leftHandBoneIndex];

                bones[rightCollarBoneIndex] = bonePistolTransforms[rightCollarBoneIndex];
                bones[rightUpperArmBoneIndex] = boneRifleTransforms[rightUpperArmBoneIndex];
                bones[rightForeArmBoneIndex] = boneRifleTransforms[rightForeArmBoneIndex];
                bones[rightHandBoneIndex] = boneRifleTransforms[rightHandBoneIndex];
            }
        }

        /// <summary>
        /// Replaces thigh, calf and foot on both legs with the stored jump pose; every other bone
        /// keeps its clip value.
        /// </summary>
        private void UpdateToJumpPoseTransforms(Matrix[] bones)
        {
            bones[rightLegThighBoneIndex] = boneJumpTransforms[rightLegThighBoneIndex];
            bones[rightLegCalfBoneIndex] = boneJumpTransforms[rightLegCalfBoneIndex];
            bones[rightLegFootBoneIndex] = boneJumpTransforms[rightLegFootBoneIndex];

            bones[leftLegThighBoneIndex] = boneJumpTransforms[leftLegThighBoneIndex];
            bones[leftLegCalfBoneIndex] = boneJumpTransforms[leftLegCalfBoneIndex];
            bones[leftLegFootBoneIndex] = boneJumpTransforms[leftLegFootBoneIndex];
        }
    }
}
