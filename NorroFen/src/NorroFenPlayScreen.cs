/*
 * Runs the in-game screen. LoadContent picks a render-target layout and score menus from the 3D
 * view option and the local player count, then hands each local player its viewport. Each update
 * advances the world; while the game runs, input is read for each local player, and once the world
 * state is GAMEOVER only the score menus update. Draw copies render data under locks and starts
 * the world's next-frame calculation. It then repeats renderTarget.Draw(), drawing one local
 * player's view per pass through Draw2D, and after game over it adds the final score menus on top.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Net;

using System.Linq;

using NorroFen;
using LanveLio;
using NorroFenPlayLibrary;
#endregion

namespace NorroFen
{
	#region NorroFenPlayScreen
	class NorroFenPlayScreen : SvScreenBase
	{
		/// <summary>
		/// Holds the per-player viewports, the 3D camera, the sky flare and the after-effects. It
		/// stays null until LoadContent runs, and every Draw pass uses it.
		/// </summary>
		NorroFenRenderTarget renderTarget;
		SvPlayerScoreMenu scoreMenu;
		/// <summary>
		/// Only the double and dual view types (1 and 2) create this menu; for type 0 it stays
		/// null, and Update and Draw only touch it in cases 1 and 2.
		/// </summary>
		SvPlayerScoreMenu scoreMenuRight;
		/// <summary>
		/// Starts at 0, so the first call sets presence straight away. Each later call counts down
		/// from 120, so presence is set once every 120 calls.
		/// </summary>
		int slowMeDownPresenceModeCounter;

		//Constructor
		public NorroFenPlayScreen()
		{
		}

		public override void LoadContent()
		{
			// Loads base content under the same shared lock the screen manager takes around its
			// own content loads.
			lock (NorroFenLib.lockGDILoadContent)
			{
				base.LoadContent();
			}

			//Create a specific Render Target for the game.
			//So we can apply View Option Effects
			switch (NorroFenOptions.gameOptions.typeOf3DView)
			{
				// The layout follows the local player count: 1 full, 2 or 3 split horizontally, 4
				// as a matrix. Any other count, including 0, falls back to full screen. One score
				// menu covers the title safe area at scale (1,1).
				case 0:	// Single Screen
					switch (NorroFenPlayer.playerLocalList.Count)
					{
						case 1:
							renderTarget = new NorroFenRenderTarget(spriteBatch, NorroFenRenderTarget.VIEWOPTION._001_VIEWPORT_FULL);
							break;
						case 2:
							renderTarget = new NorroFenRenderTarget(spriteBatch, NorroFenRenderTarget.VIEWOPTION._002_VIEWPORT_2_SPLITTED_HORIZONTALLY);
							break;
						case 3:
							renderTarget = new NorroFenRenderTarget(spriteBatch, NorroFenRenderTarget.VIEWOPTION._003_VIEWPORT_3_SPLITTED_HORIZONTALLY);
							break;
						case 4:
							renderTarget = new NorroFenRenderTarget(spriteBatch, NorroFenRenderTarget.VIEWOPTION._004_VIEWPORT_4_SPLITTED_MATRIXED);
							break;
						default:
							renderTarget = new NorroFenRenderTarget(spriteBatch, NorroFenRenderTarget.VIEWOPTION._001_VIEWPORT_FULL);
							break;
					}
					scoreMenu = new SvPlayerScoreMenu(NorroFenLib.titleSafeArea, new Vector2(1, 1));
					break;
				// Double screen uses the mirrored layouts. Two players get the triangle mirror
				// variant and every other count gets the plain mirror. Each side gets its own
				// score menu over half the back buffer.
				case 1:	// Double Screen
					switch (NorroFenPlayer.playerLocalList.Count)
					{
						case 1:
						default:
							renderTarget = new NorroFenRenderTarget(spriteBatch, NorroFenRenderTarget.VIEWOPTION._010_DOUBLEVIEW_MIRROR_VERTICALLY_SPLIT_TO_2_VIEWPORTS);
							break;
						case 2:
							renderTarget = new NorroFenRenderTarget(spriteBatch, NorroFenRenderTarget.VIEWOPTION._011_DOUBLEVIEW_MIRROR_TRIANGLE_VERTICALLY_SPLIT_TO_2_VIEWPORTS);
							break;
					}

					// Example: a 1280x720 back buffer gives viewArea1 (0,0,640,720) and viewArea2
					// (640,0,640,720). With an odd width, the integer division drops the last
					// pixel column.
					Rectangle viewArea1 = new Rectangle(
						0,
						0,
						device.PresentationParameters.BackBufferWidth / 2,
						device.PresentationParameters.BackBufferHeight);
					Rectangle viewArea2 = new Rectangle(
						viewArea1.Width,
						0,
						viewArea1.Width,
						viewArea1.Height);

					scoreMenu = new SvPlayerScoreMenu(viewArea1, new Vector2(0.5f, 1));
					scoreMenuRight = new SvPlayerScoreMenu(viewArea2, new Vector2(0.5f, 1));
					break;
				// Dual screen is the same as double screen, except that two players get the
				// dual-view layout instead of a mirror.
				case 2:	// Dual Screen
					switch (NorroFenPlayer.playerLocalList.Count)
					{
						case 1:
						default:
							renderTarget = new NorroFenRenderTarget(spriteBatch, NorroFenRenderTarget.VIEWOPTION._010_DOUBLEVIEW_MIRROR_VERTICALLY_SPLIT_TO_2_VIEWPORTS);
							break;
						case 2:
							renderTarget = new NorroFenRenderTarget(spriteBatch, NorroFenRenderTarget.VIEWOPTION._012_DUALVIEW_VERTICALLY_SPLIT_TO_2_VIEWPORTS);
							break;
					}
					
					// These reuse the variables declared in case 1, because all switch sections
					// share one scope; both are assigned here before any use.
					viewArea1 = new Rectangle(
						0,
						0,
						device.PresentationParameters.BackBufferWidth / 2,
						device.PresentationParameters.BackBufferHeight);
					viewArea2 = new Rectangle(
						viewArea1.Width,
						0,
						viewArea1.Width,
						viewArea1.Height);

					scoreMenu = new SvPlayerScoreMenu(viewArea1, new Vector2(0.5f, 1));
					scoreMenuRight = new SvPlayerScoreMenu(viewArea2, new Vector2(0.5f, 1));
					break;
			}

			// All playerLocalList should have a view port
			for (int index = 0; index < NorroFenPlayer.playerLocalList.Count; index++)
			{
				// Indexes playerViewPort by the player's position in playerLocalList, so it
				// expects the chosen layout to have an entry for each local player.
				NorroFenPlayer.playerLocalList[index].SetViewPortForPlayer(renderTarget.playerViewPort[index].viewPort,
																renderTarget.playerViewPort[index].safeArea,
																renderTarget.playerViewPort[index].aspectRation,
																renderTarget.playerViewPort[index].viewAngle,
																renderTarget.playerViewPort[index].viewPortScale);
			}
		}

		public override void UnloadContent()
		{
			base.UnloadContent();
		} 

		public override void Update(GameTime gameTime)
		{
			// The world advances by elapsed game time in seconds, whether or not any input is
			// read.
			NorroFenWorld.gameWorld.Update((float)gameTime.ElapsedGameTime.TotalSeconds);
		}

		public override void UpdateGameInput(GameTime gameTime)
		{
			NorroFenPlayer activePlayer = null;
			// Before game over, player input drives the game; after it, only the score menus
			// update.
			if (NorroFenWorld.gameState != WORLDSTATE.GAMEOVER)
			{
				// Holds the playerList lock while walking playerLocalList; Draw takes the same
				// lock when it copies render data.
				lock (NorroFenPlayer.playerList)
				{
					// Read the input of every local player still in the game
					foreach (NorroFenPlayer player in NorroFenPlayer.playerLocalList)
					{
						// A dead player is read too (it spectates); one ended by GameEnd (NONE) is out.
						if (player.playerState != PLAYERSTATE.NONE)
						{
							player.playerInput.ReadInputStatus();
							// A result of 1 ends that player's game. Any other result keeps the
							// player active, and activePlayer only records that at least one
							// player is still in.
							int inputResult = player.HandleInput((float)gameTime.ElapsedGameTime.TotalSeconds);
							if (inputResult == 1)
								player.GameEnd();
							else
								activePlayer = player;
						}
					}
				}

				// No local player left, back to the lobby
				if (activePlayer == null)
					NorroFenWorld.EndGameLoadLobbyScreen(-1);
			}
			else
			{
				// Matches the view cases of LoadContent; any other view value updates no menu.
				switch (NorroFenOptions.gameOptions.typeOf3DView)
				{
					case 0:
						scoreMenu.Update((float)gameTime.ElapsedGameTime.TotalSeconds);
						break;
					case 1:
					case 2:
						scoreMenu.Update((float)gameTime.ElapsedGameTime.TotalSeconds);
						scoreMenuRight.Update((float)gameTime.ElapsedGameTime.TotalSeconds);
						break;
				}
			}
		}

		public override void UpdateGamerPresenceMode()
		{
			slowMeDownPresenceModeCounter--;
			if (slowMeDownPresenceModeCounter > 0)
				return;
			slowMeDownPresenceModeCounter = 120;

            // In a network session, each local gamer signed in to Live gets LocalVersus for
            // SystemLink sessions and OnlineVersus otherwise. With no session, every gamer signed
            // in to Live gets LocalVersus.
            if (SvNetworkSession.networkSession != null)
            {
                foreach (LocalNetworkGamer gamer in SvNetworkSession.networkSession.LocalGamers)
                {
                    SignedInGamer signedInGamer = gamer.SignedInGamer;

                    if (signedInGamer.IsSignedInToLive)
                    {
                        if (SvNetworkSession.sessionType == NetworkSessionType.SystemLink)
                            signedInGamer.Presence.PresenceMode = GamerPresenceMode.LocalVersus;
                        else
                            signedInGamer.Presence.PresenceMode = GamerPresenceMode.OnlineVersus;
                    }
                }
            }
            else
            {
                // Loop through all current gamers
                foreach (SignedInGamer gamer in Gamer.SignedInGamers)
                {
                    if (gamer.IsSignedInToLive)
                    {
                        gamer.Presence.PresenceMode = GamerPresenceMode.LocalVersus;
                    }
                }
            }
		}

		public override
		void Draw(GameTime gameTime)
		{
			// lockRenderData is taken outside the playerList lock. Each player's render data is
			// copied before the render-target passes below, so drawing uses these copies while the
			// world computes the next frame.
			lock (NorroFenObject.lockRenderData)
			{
				lock (NorroFenPlayer.playerList)
				{
					//Copy objects render data to draw
					foreach (NorroFenPlayer player in NorroFenPlayer.playerList)
					{
						//Copy the render data of the objects
						player.CopyRenderData();
					}
				}
			}

			//Copy gem item objects  render data to draw
			SvGemItem.CopyGemItemsRenderData();

			//Start Calculate Next Frame World Drawings
			NorroFenWorld.gameWorld.StartCalculateNextFrameUpdates();

			//Draw world using different skydome textures matching the player index
			while (renderTarget.Draw())
			{
				// Draw all player locals to this render target
				Draw2D(gameTime);
			}

			switch (NorroFenWorld.gameState)
			{

				case WORLDSTATE.GAMEOVER:
					// The final scores appear only after the world's gameOverShowDelay reaches 0,
					// and only in NORMAL games.
					if (NorroFenWorld.gameOverShowDelay == 0 && NorroFenWorld.typeOfGame == GAMETYPE.NORMAL)
					{
						//Draw final scores here
						switch (NorroFenOptions.gameOptions.typeOf3DView)
						{
							case 0:
								scoreMenu.Draw(spriteBatch, gameTime);
								break;
							case 1:
							case 2:
								scoreMenu.Draw(spriteBatch, gameTime);
								scoreMenuRight.Draw(spriteBatch, gameTime);
								break;
						}
					}
					break;
			}
		}

		/// <summary>
		/// Runs once for each renderTarget.Draw pass, with DrawPlayerIndex choosing the local
		/// player to draw. If that index is past the end of the list, no world is drawn, but
		/// base.Draw still runs.
		/// </summary>
		void Draw2D(GameTime gameTime)
		{
			// Any exception in this pass is caught and dropped, so base.Draw below still runs for
			// this pass.
			try
			{
				NorroFenPlayer currentPlayer = null;
				lock (NorroFenPlayer.playerLocalList)
				{
					if (renderTarget.DrawPlayerIndex() < NorroFenPlayer.playerLocalList.Count)
						currentPlayer = NorroFenPlayer.playerLocalList[renderTarget.DrawPlayerIndex()];
				}

				if (currentPlayer != null)
				{
					// The camera and then the projection are updated before DrawWorld, so the
					// world is drawn from this player's view.
					currentPlayer.UpdateCameraView(ref renderTarget.camera3D);
					currentPlayer.UpdateProjectionMatrix();

					// Updates the skyDomeTextureIndex and Draw World
					NorroFenWorld.gameWorld.mapGame.mapSkyDome.skyFlare = renderTarget.currentSkyFlare;
					NorroFenWorld.gameWorld.DrawWorld(spriteBatch, currentPlayer, ref currentPlayer.projectionMatrix, gameTime);

					// DEAD, DYING and ENDURINGPLEASURE draw in black and white unless the player
					// has won and its gameOverShowDelay is still above 0. WON draws in colour only
					// when IsWon is true, and every other state uses no effect. Example: a dying
					// player with IsWon false gets BLACK_AND_WHITE.
					switch (currentPlayer.playerState)
					{
						case PLAYERSTATE.DEAD:
						case PLAYERSTATE.DYING:
						case PLAYERSTATE.ENDURINGPLEASURE:
							if (currentPlayer.gameOverShowDelay > 0 && currentPlayer.IsWon)
								renderTarget.SetPlayerEffects(NorroFenRenderTarget.AFTEREFFECT.NO_EFFECT);
							else
								renderTarget.SetPlayerEffects(NorroFenRenderTarget.AFTEREFFECT.BLACK_AND_WHITE);
							break;
						case PLAYERSTATE.WON:
							if (currentPlayer.IsWon)
								renderTarget.SetPlayerEffects(NorroFenRenderTarget.AFTEREFFECT.NO_EFFECT);
							else
								renderTarget.SetPlayerEffects(NorroFenRenderTarget.AFTEREFFECT.BLACK_AND_WHITE);
							break;
						default:
							renderTarget.SetPlayerEffects(NorroFenRenderTarget.AFTEREFFECT.NO_EFFECT);
							break;
					}
				}
			}
			catch (Exception)
			{
			}
			// Draws the base screen content after this player's world view.
			base.Draw(gameTime);
		}
	}
	#endregion
}
