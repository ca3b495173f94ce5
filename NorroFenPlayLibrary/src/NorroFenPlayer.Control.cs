/*
 * Produces one frame of player control, either from bot decisions or from supplied input.
 * HandleBotAI turns the bot's state fields (botAction, botMoveDirection, timers and target) into
 * the same move, view, fire, zoom and weapon values a controller would give, then hands them to
 * HandleInputCommon. HandleInputCommon applies those values to ground and air movement, jumping,
 * weapon switching and firing, scope and field of view, and the camera angles under
 * lockRenderData, then updates the body pose matrices and the view. StaticUpdate fades the newest
 * hit feed entry and, when flagged, finds the two best players using CheckTopPlayer;
 * MainThreadUpdate rebuilds the 3D name tags in mission games. botSlowCheckCounter runs from 10
 * down to 0 and then restarts, so the weapon check and the obstacle sensor each run on one frame
 * in eleven.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;
using LanveLio;

namespace NorroFenPlayLibrary
{
public partial class NorroFenPlayer : NorroFenObject
	{
#region  Bot AI

		//------------------------------------------------------------------------------------------
		public void HandleBotAI( float elapsedTimeSeconds )
		{
			// All inputs start neutral each frame, and whatever the state handling below leaves in
			// them is passed on to HandleInputCommon.
			Vector2 playerMoveInput = Vector2.Zero;
			Vector2 playerViewInput = Vector2.Zero;

			bool   running = false;
			bool   jump = false;
			bool   changeWeapon = false;
			bool   reloadWeapon = false;
			int    fireButton = 0;
			float  zoomValue = 0;
			int    fireExtraWeapon = 0;

			// NONE, JUMP, SLID and DEAD return at once, so for them HandleInputCommon, the NaN
			// reset and the counter step are all skipped. Other states without a case here still
			// reach HandleInputCommon, with neutral inputs.
			switch ( this.playerState )
			{
				case PLAYERSTATE.NONE:
				case PLAYERSTATE.JUMP:
				case PLAYERSTATE.SLID:
				case PLAYERSTATE.DEAD:
					// no Action
					return;

				case PLAYERSTATE.IDLE:
				case PLAYERSTATE.WALK:
				case PLAYERSTATE.RUN:
					// botSlowCheckCounter equals 1 on one frame of each 11-frame cycle, so the
					// ammo and weapon checks below run on that frame only.
					if ( botSlowCheckCounter == 1 )
					{
						if ( settingTypeOfGame == GAMETYPE.MISSION && SvGemItem.gemItemSpaceShipBig != null )
						{
                        	if ( SvGemItem.gemItemSpaceShipBig.animState == 3 )
							{
								settingAttackCheck = 0;
							}
						}

						// When the primary is empty, botAction is set to 4 if the secondary is
						// empty too, or to 3 if it still has ammo. Either way the current target
						// is dropped.
						if ( playerWeapon.IsWeaponEmpty( primaryValidWeapon ) )
						{
							if ( primaryValidWeapon == playerWeapon.weaponNumber )
							{
								if ( playerWeapon.IsWeaponEmpty( secondaryValidWeapon ) )
								{
									// no valid weapon anymore
									botAction = 4;
									this.botAttackPlayer = null;
								}
								else
								{
									// weapon has no ammo, change to secondary weapon
									changeWeapon = true;
									botAction = 3;
									this.botAttackPlayer = null;
								}
							}
							else
							{
								if ( playerWeapon.IsWeaponEmpty( secondaryValidWeapon ) )
								{
									// no valid weapon anymore
									botAction = 4;
									this.botAttackPlayer = null;
								}
								else
								{
									// has valid weapon, wait
									botAction = 3;
									this.botAttackPlayer = null;
								}
							}
						}
						else if (botAction >= 3)
						{
							botAction = 0;
						}

						// HandleInputCommon toggles between primary and secondary, so a change
						// requested while any other weapon is held selects the primary.
						if ( primaryValidWeapon != playerWeapon.weaponNumber )
						{
							changeWeapon = true;
						}
					}
					botMoveTime -= elapsedTimeSeconds;
					// One draw in 0..999 per frame drives several rare actions by range. For
					// example, 1..9 gives a 9/1000 chance of a new direction, 101..104 a 4/1000
					// chance of running, and 201..203 a 3/1000 chance of jumping. Setting it to 0
					// later in the frame suppresses all of these.
					int botLuckyByte = NorroFenLib.random.Next(1000);
					if ( botAction == 0 || botAction >= 3 )
					{
						// A new wander direction is picked when botMoveTime runs out, at random
						// (9/1000), or more often (59/1000) once stillCount is above 5. The new
						// direction is held for 5..9 seconds, since Next(5) yields 0..4.
						if ( botMoveTime < 0 || (botLuckyByte > 0 && botLuckyByte < 10) || (stillCount > 5 && botLuckyByte > 0 && botLuckyByte < 60) )
						{
							botMoveDirection = GetRandomDirection();
							botMoveTime = 5 + (float)NorroFenLib.random.Next(5);
						}
					}
					else
					{
						// When the target has died, the bot returns to wandering and its fire
						// timer is cleared.
						if ( botAttackPlayer != null && botAttackPlayer.playerState == PLAYERSTATE.DEAD )
						{
							botAttackPlayer = null;

							botAction = 0;
							botFireTime = 0;
						}
						if ( botAttackPlayer != null )
						{
							// botMoveDirection is not normalized yet, so LengthSquared is the
							// squared distance to the target. botAimDirection takes the raw vector
							// before the normalize below.
							botMoveDirection = botAttackPlayer.playerPos - this.playerPos;
							botAimDirection = botMoveDirection;
							float checkDistance = botMoveDirection.LengthSquared();

							if ( botAttackForward < 0 )
							{
								if ( checkDistance < botAttackDistance * botAttackDistance )
								{
									this.botAttackDistance = 2 + (float)NorroFenLib.random.NextDouble() * (botAttackRange - 2);
									this.botAttackSide = (float)NorroFenLib.random.NextDouble() - 0.5f;

									if ( checkDistance < botAttackDistance * botAttackDistance )
									{
										this.botAttackForward *= -1;
									}
								}
							}
							else
							{
								// While backing off inside the distance, new values are rolled,
								// and the bot advances again if it now lies beyond the new
								// distance.
								if ( checkDistance < botAttackDistance * botAttackDistance )
								{
									this.botAttackDistance = 2 + (float)NorroFenLib.random.NextDouble() * (botAttackRange - 2);
									this.botAttackSide = (float)NorroFenLib.random.NextDouble() - 0.5f;
									if ( checkDistance > botAttackDistance * botAttackDistance )
									{
										this.botAttackForward *= -1;
									}
								}
							}
						
							botMoveDirection.Normalize();
						}
					}

					// The Y of the cross product of the flattened facing and target vectors gives
					// the turn side and size, and the dot product gives how aligned they are. For
					// example, with cross -0.3 and the target ahead, the turn input is 0.6. A
					// target behind (dot < 0) gets a full-rate turn.
					if ( botMoveDirection != Vector3.Zero )
					{
						float  angleCross = Vector3.Cross( new Vector3(this.cameraLookAtFront.X, 0, this.cameraLookAtFront.Z), new Vector3(botMoveDirection.X, 0, botMoveDirection.Z) ).Y;
						float  angleCos = Vector3.Dot( this.cameraLookAtFront, botMoveDirection );

						if ( angleCross < 0 )
						{
							if (angleCos < 0)
							{
								playerViewInput.X = 1.0f;
							}
							else
							{
								playerViewInput.X = 1.0f * -angleCross * 2;
								playerViewInput.X = MathHelper.Clamp( playerViewInput.X, 0.0f, 1.0f );
							}
						}
						else if ( angleCross > 0 )
						{
							if (angleCos < 0)
							{
								playerViewInput.X = -1.0f;
							}
							else
							{
								playerViewInput.X = -1.0f * angleCross * 2;
								playerViewInput.X = MathHelper.Clamp( playerViewInput.X, -1.0f, 0.0f );
							}
						}

						// Pitch input stays zero while the two Y components differ by at most 0.1,
						// and otherwise is full-rate up or down.
						if ( Math.Abs( this.cameraLookAtFront.Y - botMoveDirection.Y ) > 0.1f )
						{
							if ( this.cameraLookAtFront.Y < botMoveDirection.Y )
							{
								playerViewInput.Y = -1.0f;
							}
							else
							{
								playerViewInput.Y = 1.0f;
							}
						}

						// Movement and firing happen only when the target is well in front (dot >
						// 0.75). Between 0.30 and 0.75 the bot only walks and strafes, and below
						// 0.30 it only turns.
						if ( angleCos > 0.75f )
						{
							switch ( this.botAction )
							{
							// Wandering and no-ammo bots damp turning to 20%, walk straight ahead,
							// and let BotSensorCheck steer round obstacles.
							case 0:
							case 3:
							case 4:
								playerViewInput *= 0.2f;
								playerMoveInput.Y = -1.0f;

								//check ground sensor
								BotSensorCheck();
								break;
							case 1:
								// Once aligned above 0.95, the bot fires for 1..3 seconds and
								// moves to botAction 2. Otherwise botAimLength counts down, and
								// when it runs out the bot fires anyway for 1..1.1 seconds and
								// strafes by botAttackSide.
								if ( angleCos > 0.95f )
								{
									this.botFireTime = 1 + (float)NorroFenLib.random.NextDouble() * 2;
									fireButton = 2;
									botLuckyByte = 0;

									this.botAction = 2;

									playerViewInput *= 0.2f;
								}
								else
								{
									botAimLength -= elapsedTimeSeconds;
									if ( botAimLength < 0)
									{
										this.botFireTime = 1 + (float)NorroFenLib.random.NextDouble() * 0.1f;
										fireButton = 2;
										botLuckyByte = 0;

										this.botAction = 2;
										playerMoveInput.X = botAttackSide;
									}
									else
									{
										playerViewInput *= 0.8f;
									}
								}
								// A target steeply above (Y > 0.5 on the normalized vector) while
								// advancing shortens botAttackDistance by 1..3.
								playerMoveInput.Y = botAttackForward;
								if ( botMoveDirection.Y > 0.5f && botAttackForward < 0 )
								{
									botAttackDistance -= 1 + (float)NorroFenLib.random.NextDouble() * 2;
								}
								break;
							case 2:
								if ( angleCos > 0.95f )
								{
									playerViewInput *= 0.2f;
								}
								else
								{
									playerViewInput *= 0.8f;
								}
								playerMoveInput.Y = botAttackForward;
								if ( botMoveDirection.Y > 0.5f && botAttackForward < 0 )
								{
									botAttackDistance -= 1 + (float)NorroFenLib.random.NextDouble() * 2;
								}
								break;
							}
						}
						else if ( angleCos > 0.30f )
						{
							// Moderately off-axis, forward input is clamp(dot + 0.5, 0, 1); for
							// example, a dot of 0.4 gives 0.9. Zeroing botSlowCheckCounter makes
							// it wrap to 10 at the end of this frame, which restarts the
							// slow-check cycle.
							playerMoveInput.Y = - MathHelper.Clamp( angleCos + 0.5f, 0, 1 );
							playerMoveInput.X = botAttackSide;
							if ( botMoveDirection.Y > 0.5f )
							{
								botAttackDistance -= 1 + (float)NorroFenLib.random.NextDouble() * 2;
							}

							botSlowCheckCounter = 0;
						}
					}

					// Running is only allowed while wandering or out of ammo. Once started, it
					// lasts botRunningTime = 0..6 seconds, counted down on later frames.
					if ( botAction == 0 || botAction >= 3 )
					{
						if ( !running && botLuckyByte > 100 && botLuckyByte < 105 )
						{
							running = true;
							botRunningTime = NorroFenLib.random.Next(7);
						}
						else if ( botRunningTime > 0 )
						{
							botRunningTime -= elapsedTimeSeconds;
							running = true;
						}
					}
					else
					{
						running = false;
					}

					// Values 201..203 give a 3/1000 jump chance per frame.
					if ( botLuckyByte > 200 && botLuckyByte < 204 )
					{
						jump = true;
					}
					// This is an else-if chain, so at most one branch acts per frame. A lucky
					// value in an earlier range skips the botFireTime countdown for that frame.
					if ( botLuckyByte > 300 && botLuckyByte < 305 )
					{
						zoomValue = settingScope ? 1 : 0;
					}
					else if ( botLuckyByte > 310 && botLuckyByte < 312 )
					{
						// Reload is requested only on the value 311, a 1/1000 chance.
						if ( settingAttackCheck > 0 )
						{
							reloadWeapon = true;
						}
					}
					else if ( botLuckyByte > 320 && botLuckyByte < 322 && botAttackPlayer != null )
					{
						if ( settingAttackCheck > 0 )
						{
							changeWeapon = true;
						}
					}
					else if ( botLuckyByte > 330 && botLuckyByte < 335 )
					{
						if ( settingAttackCheck > 0 )
						{
							fireExtraWeapon = 1;
						}
					}
					else if ( botFireTime == 0 && botLuckyByte > 400 && botLuckyByte < 404 )
					{
						// An idle bot fires at random for 0..1 seconds on values 401..403.
						if ( settingAttackCheck > 0 )
						{
							this.botFireTime = (float) NorroFenLib.random.NextDouble();
							fireButton = 2;
							zoomValue = settingScope ? 1 : 0;
						}
					}
					else if ( botFireTime > 0 )
					{
						// When the timer passes zero, botAction goes back to 0, which also
						// re-enables target scanning.
						botFireTime -= elapsedTimeSeconds;
						if ( botFireTime < 0 )
						{
							botFireTime = 0;
							botAction = 0;
						}
						else
						{
							// For weapons with a fireSpeedRate, the trigger is pulsed during the
							// first two tenths of each remaining second. For example, botFireTime
							// 1.15 gives 11 % 10 = 1, so it fires, while 1.35 gives 3, so it does
							// not. The first pulse sends 2 and later ones send 1.
							if (playerWeapon.weaponData.fireSpeedRate == 0)
							{
								// not auto fire
								fireButton = 2;
								zoomValue = settingScope ? 1 : 0;
							}
							else
							{
								if ( ((int)(botFireTime * 10) % 10) < 2 )
								{
									fireButton = ( fireButton == 0 ) ? 2 : 1;
								}
								zoomValue = settingScope ? 1 : 0;
							}
						}
					}

					// Attack other player
					if ( botAction == 0 && botAttackCheck > 0 )
					{
						// botAttackCheck counts down between scans and is reset to
						// settingAttackCheck after each scan, whether or not a target was found.
						botAttackCheck -= elapsedTimeSeconds;
						if ( botAttackCheck <= 0 )
						{	// check for sight as attack target
							int forMax = playerList.Count;

							// in mission, only bot can be attacked
							if ( settingTypeOfGame == GAMETYPE.MISSION )
							{
								// In mission games only the first four entries of playerList are
								// candidates.
								forMax = 4;
							}
							else
							{
								// With probability settingHuntPlayers, the scan leaves out as many
								// entries at the end of playerList as there are bots in
								// playerBotList. A negative result falls back to the whole list.
								if ( settingHuntPlayers > 0 && NorroFenLib.random.NextDouble() < settingHuntPlayers )
								{
									forMax -= playerBotList.Count;
								}
								if ( forMax < 0 )
								{
									forMax = playerList.Count;
								}
							}
							// Starting at a random index and wrapping round visits each of the
							// forMax entries once, so earlier list entries are not preferred.
							int randomStartIndex = NorroFenLib.random.Next(forMax);

							for ( int i = 0; i < forMax; ++i )
							{
								NorroFenPlayer player = playerList[randomStartIndex];
								if ( player != this && player.ObjectVisible )
								{
									// A teamId of 0 makes every other player a valid target.
									if ( teamId == 0 || teamId != player.teamId )
									{
										// The range test uses squared lengths. A ray is then cast
										// toward the player, and the target is accepted only if
										// the collision hit reports that very player.
										Vector3 posDirection = player.collision.boundingSphere.Center - this.collision.boundingSphere.Center;
										if ( posDirection.LengthSquared() < botAttackRange * botAttackRange )
										{
											botAttackCollResult.InitForCollisionCheck( posDirection.Length() );
											if ( NorroFenCollisionObject.CheckRayWithCollision(ref this.collision.boundingSphere.Center, ref posDirection, NorroFenMap.gameMap, botAttackCollResult) )
											{
												if ( botAttackCollResult.hitPlayer && botAttackCollResult.hitObject == player )
												{
													this.botAttackPlayer = player;

													// Attack values for a new target: distance
													// 2..botAttackRange; forward speed between
													// -settingAttackSpeed and -1 (for example, 0.4 gives
													// -0.4..-1.0); side -0.5..0.5; aim time
													// settingAimLength up to 1.5 times that.
													this.botAttackDistance = 2 + (float)NorroFenLib.random.NextDouble() * (botAttackRange - 2);
													this.botAttackForward = -(settingAttackSpeed + (float)NorroFenLib.random.NextDouble() * (1 - settingAttackSpeed));
													this.botAttackSide = (float)NorroFenLib.random.NextDouble() - 0.5f;
													this.botAimLength = settingAimLength + (float)NorroFenLib.random.NextDouble() * settingAimLength * 0.5f;
													botMoveDirection = posDirection;
													botMoveDirection.Normalize();

													// new target found
													botAction = 1;
													break;
												}
											}
										}
									}
								}

								++randomStartIndex;
								if ( randomStartIndex >= forMax )
								{
									randomStartIndex = 0;
								}
							}
							botAttackCheck = settingAttackCheck;
						}
					}
					break;
			}

			HandleInputCommon( ref playerMoveInput, ref playerViewInput,
								running, jump, changeWeapon, reloadWeapon, 
								fireButton, zoomValue, fireExtraWeapon, elapsedTimeSeconds );

			// NaN components left in playerSpeed after movement are cleared here.
			NorroFenMath.ResetNanValues( ref playerSpeed );
			// The counter runs 10, 9, …, 0, and on the frame it reaches -1 it is reset to 10,
			// which gives an 11-frame cycle.
			botSlowCheckCounter--;
			if ( botSlowCheckCounter < 0 )
			{
				botSlowCheckCounter = 10;
			}
		}
		//------------------------------------------------------------------------------------------
		void BotSensorCheck()
		{
			// This acts only when botSlowCheckCounter is 0. It casts two 1.5-unit rays, starting
			// 0.5 above the feet and turned by matrixLeft20 and matrixRight20 from
			// botMoveDirection, and turns the bot away from whatever they hit.
			if ( botSlowCheckCounter == 0 )
			{
				float rayLength = 1.5f;
				float height = 0.5f;
				Vector3 rayDirection1 = Vector3.TransformNormal( botMoveDirection, matrixLeft20 ) * rayLength;
				Vector3 rayDirection2 = Vector3.TransformNormal( botMoveDirection, matrixRight20 ) * rayLength;
				Vector3 rayPos = this.playerPos;
				rayPos.Y = rayPos.Y + height;
				rayDirection1.Y = rayPos.Y;
				rayDirection2.Y = rayPos.Y;

				CollisionResult result1 = new CollisionResult(rayLength);
				bool isCollided1 = NorroFenCollisionObject.CheckRayWithCollision( ref rayPos, ref rayDirection1, NorroFenMap.gameMap, result1);
				float distance1 = result1.distance;
				Vector3 collPlaneNormal1 = result1.collPlaneNormal;

				CollisionResult result2 = new CollisionResult(rayLength);
				bool isCollided2 = NorroFenCollisionObject.CheckRayWithCollision( ref rayPos, ref rayDirection2, NorroFenMap.gameMap, result2);
				float distance2 = result2.distance;
				Vector3 collPlaneNormal2 = result2.collPlaneNormal;

				// If both rays hit, the bot turns with matrixRight120 or matrixLeft120 away from
				// the nearer hit. Equal distances reverse its direction. The added botMoveTime
				// holds the new heading for longer before the wander timer replaces it.
				if ( isCollided1 && isCollided2 )
				{
					if ( distance1 < distance2 )
					{
						botMoveDirection = Vector3.TransformNormal( botMoveDirection, matrixRight120 );
						botMoveTime += 2;
					}
					else if ( distance1 > distance2 )
					{
						botMoveDirection = Vector3.TransformNormal( botMoveDirection, matrixLeft120 );
						botMoveTime += 2;
					}
					else
					{
						botMoveDirection *= -1;
						botMoveTime += 5;
					}
				}
				else
				{
					// The ground sensors take precedence over a single ray hit and turn the bot by
					// the 40 matrices.
					if ( leftGroundSensor )
					{
						botMoveDirection = Vector3.TransformNormal( botMoveDirection, matrixLeft40 );
						botMoveTime += 2;
					}
					else if ( rightGroundSensor )
					{
						botMoveDirection = Vector3.TransformNormal( botMoveDirection, matrixRight40 );
						botMoveTime += 2;
					}
					else
					{
						// A single hit turns the bot away from that side: a left-ray hit uses
						// matrixRight40, a right-ray hit uses matrixLeft40.
						if ( isCollided1 )
						{
							botMoveDirection = Vector3.TransformNormal( botMoveDirection, matrixRight40 );
							botMoveTime += 2;
						}
						else if ( isCollided2 )
						{
							botMoveDirection = Vector3.TransformNormal( botMoveDirection, matrixLeft40 );
							botMoveTime += 2;
						}
					}
				}
			}
		}
#endregion Bot AI

#region Input Control
		/// <summary>
		/// speed and currentViewState are scaled and used in place; speed is a stick vector with Y
		/// negative for forward. The zoom thresholds below are 0.1 for scope, 0.2 for fine aim and
		/// 0.5 for zoom.
		/// </summary>
		public void HandleInputCommon( ref Vector2 speed, ref Vector2 currentViewState,
						bool running, bool jump, bool changeWeapon, bool reloadWeapon, 
						int fireButton, float zoomValue, int fireExtraWeapon, float elapsedTimeSeconds )
        {
			// While the spawn delay counts down, firing is cancelled and both speed vectors are
			// zeroed before the state handling runs. When the delay passes zero, the player
			// becomes visible and collidable with no vertical speed.
			if ( spawnShowVisibleDelay > 0 )
			{
				spawnShowVisibleDelay -= elapsedTimeSeconds;
				if ( spawnShowVisibleDelay < 0 )
				{
					this.ObjectVisible = true;
					this.collision.objectActive = true;
					spawnShowVisibleDelay = 0;
					playerSpeed.Y = 0;
				}
				else
				{
					fireButton = 0;
					fireExtraWeapon = 0;

					playerInputSpeed = Vector3.Zero;
					playerSpeed = Vector3.Zero;
				}
			}

			float  normalFOV;
			switch(this.playerState)
			{
				// A dead or finished player gets no movement. The right bumper cycles the
				// spectated teammate, and the early return skips weapons, zoom and camera.
				case PLAYERSTATE.GAMEOVER:
				case PLAYERSTATE.DEAD:
					playerInputSpeed = Vector3.Zero;

					if (showSelectTeamPlayerCameraView && playerInput != null && playerInput.btPressedRightBumper())
					{
						if ( selectedTeamPlayerCameraView == null )
						{
							foreach( NorroFenPlayer player in playerList )
							{
								if ( player != this && player.teamId == this.teamId && teamId != 0 )
								{
									selectedTeamPlayerCameraView = player;
									break;
								}
							}
						}
						else
						{
							// Walking the list clears the current teammate when it is reached, and
							// the null branch then picks the next teammate after it. If none
							// follows, the view returns to the player's own head, which resets the
							// ear position.
							foreach( NorroFenPlayer player in playerList )
							{
								if ( selectedTeamPlayerCameraView == null )
								{
									if ( player != this && player.teamId == this.teamId && teamId != 0 )
									{
										selectedTeamPlayerCameraView = player;
										break;
									}
								}
								else
								{
									if ( player == selectedTeamPlayerCameraView )
									{
										selectedTeamPlayerCameraView = null;
										SvSoundPlayList.SetEarPosition( playerIndex, playerHead, cameraLookAtFront );
									}
								}
							}
						}
					}
					return;
					
				case PLAYERSTATE.IDLE:
				case PLAYERSTATE.WALK:
				case PLAYERSTATE.RUN:
					// The unscaled input length is taken before scaling because the jump formula
					// subtracts it.
					float inputRunLengthSpeed = speed.Length();
					if ( speed != Vector2.Zero )
					{
						// Backward input (Y > 0) never uses the run multiplier of 5.
						if ( !running || speed.Y > 0 )
						{
							speed = speed * WALK_SPEED;
						}
						else
						{
							speed = speed * 5.0f;
						}
					}

					// Jumping needs jumpSloapSpeedDecrease > 0, and the jump zeroes it. Vertical
					// speed is JUMP_SPEED × slope factor × tired factor − input length ×
					// SLIDE_ROOF_DOTANGLE, floored at 0. The tired factor shrinks by
					// SLIDE_WALL_DOTANGLE with each jump but never drops below 0.30.
					if ( jump && jumpSloapSpeedDecrease > 0 )
					{
						// dont save or check for gravity, save on low, increase again
						stillCount = 0;
						// Y is zeroed first so that jumpSpeed measures horizontal speed only.
						playerSpeed.Y = 0;

						// save value for direction change and dot sloap reflection speed decrease
						jumpSpeed = playerSpeed.Length();
						jumpYawAngle = cameraLeftRightAngle;
						jumpRunning = playerState == PLAYERSTATE.RUN;

						playerSpeed.Y = JUMP_SPEED * jumpSloapSpeedDecrease * jumpTiredSpeedDecrease - inputRunLengthSpeed * SLIDE_ROOF_DOTANGLE;
						if (playerSpeed.Y < 0)
						{
							playerSpeed.Y = 0;
						}

						jumpSloapSpeedDecrease = 0;
						jumpTiredSpeedDecrease *= SLIDE_WALL_DOTANGLE;
						if ( jumpTiredSpeedDecrease < 0.30f )
						{
							jumpTiredSpeedDecrease = 0.30f;
						}

						playerState = PLAYERSTATE.JUMP;
					}
					else
					{
						// The world input speed is rebuilt only when the stick value changed.
						// Stick X becomes strafe and stick Y becomes Z, rotated by the camera yaw.
						if ( playerInputSpeed.X != speed.X || playerInputSpeed.Z != speed.Y )
						{
							playerInputSpeed.X = speed.X;
							playerInputSpeed.Z = speed.Y;
							playerInputSpeed = Vector3.Transform ( playerInputSpeed, Matrix.CreateRotationY(cameraLeftRightAngle) );
						}
					}
					break;

				case PLAYERSTATE.JUMP:
					// Air control scales input by 0.105, halves backward input, and rotates by the
					// yaw at take-off, not the current yaw. It is added to the existing horizontal
					// speed and capped at 5 after a running jump, or at WALK_SPEED otherwise.
					if ( speed != Vector2.Zero )
					{
						// influence of jump direction control
						speed = speed * 0.105f;

						Vector3 jumpControl = new Vector3(speed.X, 0, speed.Y * 0.5f );		// backward slow by 50%
						jumpControl = Vector3.Transform ( jumpControl, Matrix.CreateRotationY(jumpYawAngle) );
						jumpControl.X += playerInputSpeed.X;
						jumpControl.Z += playerInputSpeed.Z;
						if ( jumpControl != Vector3.Zero )
						{
							playerInputSpeed.X = jumpControl.X;
							playerInputSpeed.Z = jumpControl.Z;
							
							float jumpLength = playerInputSpeed.Length();
							if ( jumpRunning )
							{
								// max speed 5
								if ( jumpLength > 5.0f )
								{
									playerInputSpeed.Normalize();
									playerInputSpeed *= 5.0f;
								}
							}
							else
							{
								if ( jumpLength > WALK_SPEED )
								{
									playerInputSpeed.Normalize();
									playerInputSpeed *= WALK_SPEED;
								}
							}
						}
					}

					// When stuck for more than 9 counts in the air, input is cleared and jumping
					// re-enabled, and the frame is handled as grounded. If jump is also set, the
					// IDLE branch can start a new jump.
					if ( stuckCount > 9 )
					{
						speed = Vector2.Zero;
						jumpSloapSpeedDecrease = 1;
						goto case PLAYERSTATE.IDLE;
					}
					break;
			}

			// Switch weapon for temporary start
			if ( selectWeaponAtStart == 2 )
			{
				// Queued start weapons are applied once, secondary first, so the primary gets the
				// last ChangeWeapon call.
				selectWeaponAtStart = 0;

				if ( nextSecondaryValidWeapon != WEAPONITEM.WEAPON_NONE )
				{
					this.playerWeapon.ChangeWeapon( this.nextSecondaryValidWeapon, true );
					this.secondaryValidWeapon = nextSecondaryValidWeapon;
					this.nextSecondaryValidWeapon = WEAPONITEM.WEAPON_NONE;
				}

				if ( nextPrimaryValidWeapon != WEAPONITEM.WEAPON_NONE )
				{
					this.playerWeapon.ChangeWeapon( this.nextPrimaryValidWeapon, true );
					this.primaryValidWeapon = nextPrimaryValidWeapon;
					this.nextPrimaryValidWeapon = WEAPONITEM.WEAPON_NONE;
				}
			}

			// A change toggles between primary and secondary and flags a full network update.
			// Reload is attempted only when there is no change this frame and no zoom.
			if ( changeWeapon )
			{
				if ( this.playerWeapon.weaponNumber == this.primaryValidWeapon )
				{
					this.playerWeapon.ChangeWeapon( this.secondaryValidWeapon, false );
				}
				else
				{
					this.playerWeapon.ChangeWeapon( this.primaryValidWeapon, false );
				}

				this.updateNetworkFull = true;
			}
			else if ( !zoomWeaponActive && reloadWeapon )
			{
				this.playerWeapon.ReloadWeapon();
			}

			this.playerWeapon.FireWeapon( fireButton, elapsedTimeSeconds );
			// Extra weapons are only used while the main trigger is released. Value 2 does nothing
			// when the item to pick is a grenade, and any unlisted value passes WEAPON_NONE.
			if ( fireButton == 0 )
			{
				switch ( fireExtraWeapon )
				{
					case 1:
						this.playerWeapon.FireExtraWeapon( WEAPONITEM.WEAPON_HAND_THROWAXE, elapsedTimeSeconds, ref pickedItemExplodeTime );
						break;
					case 2:
						if (ItemToPick == MODELITEM.GRENADE)	// using hand grenade as item is prior
						{
							break;
						}
						else
						{
							this.playerWeapon.FireExtraWeapon( WEAPONITEM.WEAPON_HAND_GRENADE, elapsedTimeSeconds, ref pickedItemExplodeTime );
						}
						break;
					case 3:
						this.playerWeapon.FireExtraWeapon( WEAPONITEM.WEAPON_HAND_KNIFE, elapsedTimeSeconds, ref pickedItemExplodeTime );
						break;
					default:
						this.playerWeapon.FireExtraWeapon( WEAPONITEM.WEAPON_NONE, elapsedTimeSeconds, ref pickedItemExplodeTime );
						break;
				}
			}

		//Aim and scope and run states
            this.fineAimWeaponActive = (zoomValue > 0.2f && playerState != PLAYERSTATE.RUN);

			// Running disables scope, fine aim and zoom; the bot passes zoom values of only 0 or
			// 1.
			if ( this.playerWeapon.ScopeAble() )
			{
				if ( playerState != PLAYERSTATE.RUN && zoomValue > 0.1f )
				{
					this.playerWeapon.Scope();
				}
				else
				{
					this.playerWeapon.UnScope();
				}
			}

			normalFOV = cameraFOVbase;
			if (this.playerWeapon.ScopeZoomAble())
			{
				if ( playerState != PLAYERSTATE.RUN && zoomValue > 0.5f )
				{
					// zoomValue is reused as the target field of view, a quarter of cameraFOVbase;
					// for example, a base of 1.0 gives 0.25. The current field of view moves 30%
					// of the way there each frame.
					zoomValue = cameraFOVbase - 1.0f * (cameraFOVbase * 0.75f);
					cameraFieldOfViewAngle = MathHelper.Lerp( cameraFieldOfViewAngle, zoomValue, 0.3f );
					zoomWeaponActive = true;
				}
				else
				{
					// Zooming out widens the view by 5 degrees per frame and clamps it at
					// cameraFOVbase.
					if (cameraFieldOfViewAngle < normalFOV)
					{
						cameraFieldOfViewAngle += MathHelper.ToRadians(5);
						if ( cameraFieldOfViewAngle > normalFOV )
						{
							cameraFieldOfViewAngle = normalFOV;
						}
						zoomWeaponActive = false;
					}
				}
			}
			else
			{
				cameraFieldOfViewAngle = normalFOV;
				zoomWeaponActive = false;
			}
			
			if ( currentViewState != Vector2.Zero )
			{
				// The angles are changed under lockRenderData. Yaw is wrapped to -π..π and pitch
				// clamped to -80..85 degrees.
				lock (lockRenderData)
				{
					if (fineAimWeaponActive)
					{
						if( playerWeapon.ScopeZoomAble() )
						{
							cameraLeftRightAngle += -currentViewState.X * playerRotationSensitivityScope * elapsedTimeSeconds;
							cameraUpDownAngle += (playerUpDownInvert ? currentViewState.Y :  -currentViewState.Y) * playerRotationSensitivityScope * elapsedTimeSeconds;
						}
						else
						{
							cameraLeftRightAngle += -currentViewState.X * playerRotationSensitivityAim * elapsedTimeSeconds;
							cameraUpDownAngle += (playerUpDownInvert ? currentViewState.Y :  -currentViewState.Y) * playerRotationSensitivityAim * elapsedTimeSeconds * 0.7f;
						}
					}
					else
					{
						cameraLeftRightAngle += -currentViewState.X * LEFTRIGHT_SESITIVITY * playerRotationSensitivityNormal * elapsedTimeSeconds;
						cameraUpDownAngle += (playerUpDownInvert ? currentViewState.Y :  -currentViewState.Y) * UPDOWN_SENSITIVITY * elapsedTimeSeconds;
					}

					cameraLeftRightAngle = MathHelper.WrapAngle(cameraLeftRightAngle);
					cameraUpDownAngle = MathHelper.Clamp(cameraUpDownAngle, MathHelper.ToRadians(-80.0f), MathHelper.ToRadians(85.0f));
				}
			}

			UpdatePlayerBodyTransforms(ref currentViewState);
			UpdatePlayerView();
        }

		/// <summary>
		/// The head turn eases 10% per frame toward stick X and snaps to 0 inside ±0.05 once
		/// released. For example, 0.06 → 0.054 → 0.0486 → 0.
		/// </summary>
		private void UpdatePlayerBodyTransforms(ref Vector2 currentViewState)
        {
			//only left right turn possible

			if (currentViewState != Vector2.Zero)
			{
				headRotation = MathHelper.Lerp (headRotation, currentViewState.X, 0.1f);
            }
			else
			{
				if (headRotation != 0)
				{
					headRotation = MathHelper.Lerp (headRotation, 0, 0.1f);
					if (headRotation > 0)
					{
						if (headRotation < 0.05f)
						{
							headRotation = 0;
						}
					}
					else if (headRotation > -0.05f)
					{
						headRotation = 0;
					}
				}
			}
			
			// The head and chest transforms are opposite CHESTROTATE offsets, with the head's also
			// shifted by the turn, and they roll with the camera pitch at -0.4 and -0.1.
			headTransform = Matrix.CreateFromYawPitchRoll(0, -headRotation + CHESTROTATE, cameraUpDownAngle * -0.4f);
			chestTransform = Matrix.CreateFromYawPitchRoll(0, -CHESTROTATE, cameraUpDownAngle * -0.1f);
			
			if (playerWeapon.pistolPose)
			{
				// In pistolPose the right arm's yaw follows the pitch at -0.4 instead of the 0.2
				// used for the left arm.
				rightArmTransform = Matrix.CreateRotationZ(cameraUpDownAngle * 0.4f) * Matrix.CreateRotationY(cameraUpDownAngle * -0.4f);
			}
			else
			{
				rightArmTransform = Matrix.CreateRotationZ(cameraUpDownAngle * 0.4f) * Matrix.CreateRotationY(cameraUpDownAngle * 0.2f);
			}
			leftArmTransform = Matrix.CreateRotationZ(cameraUpDownAngle * 0.4f) * Matrix.CreateRotationY(cameraUpDownAngle * 0.2f);
		}
#endregion Input Control

#region Static Update Draw

		//---------------------------------------------------------------------------------------------
        public static void StaticUpdate( float elapsedTimeSeconds )
        {
			// Only the last hitFeed entry fades, once HIT_FEED_TIME_SHOW ticks have passed since
			// it was created. Its alpha drops by 2 per second, and the entry is removed at 0 or
			// stored back otherwise.
			if ( hitFeed != null )
			{
				lock (hitFeed)
				{
					if ( hitFeed.Count > 0 )
					{
						NorroFenHitInfo hitItem = hitFeed[hitFeed.Count - 1];
						if ( Environment.TickCount - hitItem.timeCreated > HIT_FEED_TIME_SHOW )
						{
							hitItem.alpha -= elapsedTimeSeconds * 1.0f / 0.5f;
							if ( hitItem.alpha <= 0.0f )
							{
								hitFeed.RemoveAt(hitFeed.Count - 1);
							}
							else
							{
								hitFeed[hitFeed.Count - 1] = hitItem;
							}
						}
					}
				}
			}

			//------------------------------------------------
			// Update Top Player ( for winning condition )
			if ( updateTopScores )
			{
				// A player who beats the current top pushes the old top down to second place.
				updateTopScores = false;

				topScorePlayer = null;
				secondScorePlayer = null;
				lock (playerList)
				{
					foreach (NorroFenPlayer player in playerList)
					{
						lock (player)
						{
							if ( topScorePlayer == null || CheckTopPlayer( player, topScorePlayer ) )
							{
								secondScorePlayer = topScorePlayer;
								topScorePlayer = player;
							}
							else if ( secondScorePlayer == null || CheckTopPlayer( player, secondScorePlayer ) )
							{
								secondScorePlayer = player;
							}
						}
					}
				}
			}
			//------------------------------------------------
		}

		//---------------------------------------------------------------------------------------------
		public static void MainThreadUpdate()
        {
			//------------------------------------------------
			// Update 3Dtext for winning and mission mode ( there are close dependency with main thread only frame info - so do it in GameLoop Update function )
			if ( update3DTextures )
			{
				// Only mission games rebuild tags. Local players, bots, remote players with
				// playerId below 3072, and bosses get one, and bosses get the large "BOSS" text. A
				// failed texture build is ignored and the loop goes on.
				update3DTextures = false;

				if ( settingTypeOfGame == GAMETYPE.MISSION )
				{
					lock (playerList)
					{
						foreach (NorroFenPlayer player in playerList)
						{
							lock (player)
							{
								bool showTag = false;
								bool isBigFont = false;
								switch ( player.playerType )
								{
									case PLAYERTYPE.LOCAL:
									case PLAYERTYPE.BOT:
										showTag = true;
										break;

									case PLAYERTYPE.REMOTE:
										if ( player.playerId < 3072 ){
											// Human Remote
											showTag = true;
										}else if ( player.enemyBoss ){
											showTag = true;
											isBigFont = true;
										}
										break;

									case PLAYERTYPE.ENEMY:
										if ( player.enemyBoss ){
											showTag = true;
											isBigFont = true;
										}
										break;
								}

								if ( showTag )
								{
									try
									{
										if ( isBigFont ){
											Color bigPlayerHudColor = new Color(137, 15, 25, 255);
											player.tagName3DTexture = new SvText3DTexture( hudFont, bigPlayerHudColor, bigPlayerHudColor * 0.5f, "BOSS", 0.7f );
										}else{
											player.tagName3DTexture = new SvText3DTexture( hudFont, playerHudColor, playerHudColor * 0.2f, player.playerName.ToString(), 0.3f );
										}
									}
									catch (Exception)
									{
									}
								}
							}
						}
					}
				}
			}
			//------------------------------------------------
		}

		//---------------------------------------------------------------------------------------------
		private static bool CheckTopPlayer( NorroFenPlayer player, NorroFenPlayer otherPlayer )
		{
			// Players are compared by more kills, then fewer deaths, then higher score, then lower
			// rank; a full tie returns false. For example, 5 kills and 2 deaths beats 5 kills and
			// 3 deaths.
			if ( player.playerKills > otherPlayer.playerKills )
			{
				return true;
			}
			if ( player.playerKills == otherPlayer.playerKills )
			{
				if ( player.playerDeaths < otherPlayer.playerDeaths )
				{
					return true;
				}
				if ( player.playerDeaths == otherPlayer.playerDeaths )
				{
					if ( player.playerScore > otherPlayer.playerScore )
					{
						return true;
					}
					if ( player.playerScore == otherPlayer.playerScore )
					{
						return player.playerRank < otherPlayer.playerRank;
					}
				}
			}
			return false;
		}
#endregion Static Update Draw
	}
}
