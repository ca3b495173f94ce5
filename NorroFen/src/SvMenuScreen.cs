/*
 * Runs the main menu screen as a tree of SvMenuItem menus with a back stack, plus option pages for
 * screen area, audio, controls, 3D view, player customization, erase and exit, and a lobby that
 * gathers local and network players and starts a match. LoadContent loads textures, restores saved
 * options and builds the root menu. Each frame, Update follows sign-in state and drives the game
 * start, UpdateGameInput turns pad input into list moves or page edits, and Draw paints the
 * animated background and whichever menu or page is selected. OnSelectedMenu is where the
 * selection changes: it pushes or pops MenuCallStackType, fills the new item's children and resets
 * the lobby flags. Settings live in the shared NorroFenOptions.gameOptions and the current
 * SvProfileData, and every save reports back through FileSaving_Event, which starts the saving
 * icon fade.
 */
using System;
using System.Threading;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
//
using LanveLio;
using NorroFenPlayLibrary;

namespace NorroFen
{
	/// <summary>
	/// This screen implements main menu with animated background
	/// </summary>
	public class SvMenuScreen : SvScreenBase
	{
		/// <summary>
		/// Static, so stored player profiles are read from the finished file work only once per
		/// run, even if a new menu screen instance is created later; Update sets it after the first
		/// load.
		/// </summary>
		private static bool playerProfilesLoaded = false;
		/// <summary>
		/// Command value handled by the case 1 branch of OnScreenCmd; that switch compares with the
		/// literal 1, so the two must stay equal.
		/// </summary>
		public const int CMD_NETWORKLOBBY = 1;

		// The various textures that make up this screen
		Texture2D bkgTexture;

		Texture2D bkgWood;			// Wood 
		Texture2D bkgSmoke;         // Smoke
		Texture2D bkgMenuMap;		// Bunge 
		Texture2D bkgGrass;			// Grass border
		Texture2D bkgRope;			// Rope 

		Texture2D headerTexture;	// Menu header

		Texture2D buttonTexture;	// Menu background 

		Texture2D subMenuTexture;	// Instructions, Credits etc

		Texture2D safeareaTexture;	// Title safe area

		Texture2D volumeBarTexture;	// Volume bar texture
		Texture2D volumePinTexture;	// Volume pin texture
		Texture2D pointerTexture;	// Pointer arrow right side up texture
		Texture2D savingTexture;	// Saving texture
		Texture2D tagSilentTexture;	// Silent flag texture
		Texture2D tagMutedTexture;	// Muted flag texture
		Texture2D tagSpeakingTexture;// Speaking
		Texture2D tagReadyTexture;	// Gamer Ready check
		/// <summary>
		/// Chosen from showMapIndex in UpdateGameInput just before a match starts and drawn full
		/// screen by Draw while gameStarting is true; it keeps its last value when showMapIndex
		/// matches no map case.
		/// </summary>
		Texture2D bkgLoadingMap;
		/// <summary>
		/// Loaded from the compass HUD texture and drawn rotating about its centre at 1.5 radians
		/// per second as the busy indicator on both loading views.
		/// </summary>
		Texture2D bkgLoadingProgress;

		// Locate menu
		float centerMenu = 0.3f;

		// The rectangles which make up the game menu    
		Vector2 creditPosition;

		// Various scale settings
		float scaleSettings = 0.56f;
		
		// Define colors
		Color colorMenu = new Color(33, 33, 33, 255);
		/// <summary>
		/// Text colour of the focused list entry in DrawMenuIndex when pulsMenuColor is false.
		/// </summary>
		Color colorMenuSelected = new Color(184, 184, 184, 255);
		Color colorInfoText = Color.DarkGray;
		Color colorHelpText = new Color(184, 184, 184, 255);

		// Menu strings
		const string textMenuHelpText = "Select menu ¤25' Scroll with ¤60!";
		/// <summary>
		/// Help line used on full-screen pages such as Screen Area, Audio, Controls, Customize,
		/// Erase and Exit, which are left only with the exit button.
		/// </summary>
		const string textBackToMenu = "Back to menu ¤25)";

		// Selected sound index
		int selectedSoundIndex = 0;

		// Saving animation
		int savingAnimation = 0;
		/// <summary>
		/// Length of the saving icon fade in milliseconds; Draw counts savingAnimation down from
		/// this value, fading in over the first half and out over the second.
		/// </summary>
		const int SAVE_ANIM_TIME = 1200;
		
		// If a error 
		bool pulsMenuColor = false;

		// If a trial game are locked
		bool trialMode = false;

		// If menu and trial mode should be updated
		bool updateState = false;

		// If clean flash demand method
		bool showScreenSafeAreFirstTime = false;

		// Erase game state
		int eraseGameState = 0;

		// Menu animation control
		float animSelected = 0f;

		/// <summary>
		/// Current login state
		/// </summary>
		SvPlayerStatus.PlayerLoginState loginState;

		/// <summary>
		/// Menu stack type
		/// </summary>
		List<SvMenuItem> MenuCallStackType = new List<SvMenuItem>();

		/// <summary>
		/// Current selected menu
		/// </summary>
		SvMenuItem selectedMenu = new SvMenuItem();

		/// <summary>
		/// Menu loading text
		/// </summary>
		String menuLoadingText = null;

		/// <summary>
		/// Menu helptext
		/// </summary>
		String menuHelpText = null;

		/// <summary>
		/// Time pulsate menu time
		/// </summary>
		double timePulateSelectedMenu;

		// profile data
		SvProfileData currentProfile = null;

		// Player
		NorroFenPlayer playerSkin;

		// Camera
		NorroFenCamera cameraSkin;

		// MapIndex
		Int16 selectMapIndex = 0;

		// Map index to show
		Int16 showMapIndex = 0;

		// Map menu index
		public static Int16[] MapListOrderDeathMatch = { (short)MapListOrder.Bunge, (short)MapListOrder.Freight, (short)MapListOrder.Pripyat, (short)MapListOrder.Chimera, (short)MapListOrder.Area_51, (short)MapListOrder.Donarium_Fort };

		/// <summary>
		/// Mission maps in the order the Mission Map setting cycles them. selectMapIndex indexes
		/// this array while MissionMap has focus and MapListOrderDeathMatch while GameMap has
		/// focus; the stored option keeps the map id from the array, not the index.
		/// </summary>
		public static Int16[] MapListOrderMission = { (short)MapListOrder.Bunge, (short)MapListOrder.Area_51, (short)MapListOrder.Donarium_Fort };

		/// <summary>
		/// Gamer LobbyGameType
		/// </summary>
		GAMETYPE LobbyGameType = GAMETYPE.DEATHMATCH;

		/// <summary>
		/// Gamer LobbyMapIndex
		/// </summary>
		Int16 LobbyMapIndex;

		/// <summary>
		/// Gamer LobbyTimeLimit
		/// </summary>
		Int16 LobbyTimeLimit = 0;

		/// <summary>
		/// Gamer LobbyKillLimit
		/// </summary>
		Int16 LobbyKillLimit = 0;

		/// <summary>
		/// Gamer LobbyBotsCount
		/// </summary>
		Int16 LobbyBotsCount = 0;

		/// <summary>
		/// Gamer LobbyBotLevel
		/// </summary>
		Int16 LobbyBotLevel = 0;

		// Game starting
		float gameStartingTimer = 0f;

		// Game starting
		bool gameStarting = false;

		// Game starting
		bool gameCreate = false;

		// Game starting
		bool gameReturn = false;

		/// <summary>
		/// Load graphic contents
		/// </summary>
		public override void LoadContent()
		{
			// Content loads are serialized through this shared lock because the game world worker
			// can load content at the same time; the map texture loads in Draw and UpdateGameInput
			// take the same lock.
			lock (NorroFenLib.lockGDILoadContent)
			{
				// Load base
				base.LoadContent();

				// Load background textures
				bkgTexture = screenManager.content.Load<Texture2D>("Background/MenuBackground");
				bkgWood = screenManager.content.Load<Texture2D>("Background/MenuWood");
				bkgSmoke = screenManager.content.Load<Texture2D>("Background/MenuSmoke");
				bkgGrass = screenManager.content.Load<Texture2D>("Background/MenuGrass");
				bkgRope = screenManager.content.Load<Texture2D>("Background/MenuRope");

				// Load other textures
				headerTexture = screenManager.content.Load<Texture2D>("Misc/GameLogo");
				buttonTexture = screenManager.content.Load<Texture2D>("Misc/MenuButton");
				// A single red pixel that DrawTitleSafeArea stretches over the visible area
				// rectangle.
				safeareaTexture = screenManager.content.Load<Texture2D>("Misc/PixelRed");
				volumeBarTexture = screenManager.content.Load<Texture2D>("Misc/Line");
				volumePinTexture = screenManager.content.Load<Texture2D>("Misc/Pin");
				pointerTexture = screenManager.content.Load<Texture2D>("Misc/Pointer");
				savingTexture = screenManager.content.Load<Texture2D>("Misc/Saving");

				// Load sound flags
				tagSilentTexture = content.Load<Texture2D>("Misc/TagSilent");
				tagMutedTexture = content.Load<Texture2D>("Misc/TagMuted");
				tagSpeakingTexture = content.Load<Texture2D>("Misc/TagSpeaking");
				tagReadyTexture = content.Load<Texture2D>("Misc/TagReady");

				// Load loading
				bkgLoadingProgress = content.Load<Texture2D>("Hud/compass");

			} // lock

			// Updates
			SvSoundPlayList.soundBackground.StopSound();
			SvSoundPlayList.PlaySoundBackground("menu_bkg");
			// updateState forces the next LoginState assignment to rebuild the menus even when
			// state and trial mode are unchanged; the assignment on the next line consumes it at
			// once, so the root menu is built here.
			updateState = true;
			LoginState = SvPlayerStatus.PlayerLoginState.SignedOut;
			timePulateSelectedMenu = 507.0;

			// Select main menu
			OnSelectedMenu(MenuId.Empty);

			// Stop vibration pads
			NorroFenInput.StopAllVibration();

			// Load game options
			NorroFenOptions.gameOptions = new NorroFenOptions(0);

			// Load options values
			if (NorroFenFileStore.fileStoreWorkOptions != null && NorroFenFileStore.fileStoreWorkOptions.workDone)
			{
				// Without finished file work the defaults from new NorroFenOptions(0) stay. The
				// second argument is a tenth of the screen width, 128 on a 1280 pixel wide screen.
				// The loaded volumes go straight to the sound player so the menu music already
				// plays at the saved level.
				NorroFenOptions.gameOptions = NorroFenOptions.LoadGameOptionsFromStreamWork(NorroFenFileStore.fileStoreWorkOptions, screenManager.screenSize.Width / 10);
				SvSoundPlayList.volumeSoundBackground = NorroFenOptions.gameOptions.volumeSoundBackground;
				SvSoundPlayList.volumeSoundEffect = NorroFenOptions.gameOptions.volumeSoundEffect;
				SvSoundPlayList.soundBackground.SetVolume(NorroFenOptions.gameOptions.volumeSoundBackground);
			}

			// Select screen area
			if (NorroFenOptions.gameOptions.titleSafeAreaX < 0)
			{
				// A negative stored X marks an unconfirmed visible area: the sign is flipped in
				// both the options and the screen manager, e.g. -40 becomes 40, and the Screen
				// Area page becomes the selection directly without a stack push. That is why
				// leaving it the first time goes to MenuId.Empty rather than Back.
				screenManager.titleSafeArea.X = NorroFenOptions.gameOptions.titleSafeAreaX *= -1;
				selectedMenu = new SvMenuItem("Screen Area", MenuId.ScreenSafeArea, MenuItemType.Hide);
				menuHelpText = textBackToMenu;
				showScreenSafeAreFirstTime = true;
			}
			else
			{
				screenManager.titleSafeArea.X = NorroFenOptions.gameOptions.titleSafeAreaX;
			}
			// Recomputes the height from the X just set on either branch, so the rectangle matches
			// the loaded option before anything is drawn.
			screenManager.CalculateTitleSafeAreaHeightFromWidth();

			// Check if invite is pressent
			SvNetworkSession.Initialize(
			  new ShowMessageInviteAccept(
				NorroFenWorld.showMessageInviteAccept),
			  new LoadLobbyCallbackEvent(
				NorroFenWorld.EndGameLoadLobbyScreen),
			  new ShowErrorMessagesCallbackEvent(
				NorroFenWorld.ShowErrorMessageBox)
			);

		}

		/// <summary>
		/// Unload all graphic and other contents
		/// </summary>
		public override void UnloadContent()
		{
			// Only the base unload runs; no texture field of this class is released here.
			base.UnloadContent();
		}

		/// <summary>
		/// Control current signin state
		/// </summary>
		private SvPlayerStatus.PlayerLoginState LoginState 
		{
			get { return loginState; }
			set
			{
				// Update assigns this property every frame, so this early return keeps the menu
				// from being rebuilt unless the login state, Guide.IsTrialMode or the pending
				// updateState has changed.
				if (LoginState == value && trialMode == Guide.IsTrialMode && updateState == false)
					return;

				// The old value is kept so the switch below can tell whether a signed-in state is
				// being left.
				SvPlayerStatus.PlayerLoginState lastState = loginState;
				loginState = value;
				trialMode = Guide.IsTrialMode;
				updateState = false;

				//
				// Update menus
				//
				MenuId focusOnMenu;
				// Every path past the early return ends the same way: the focused id is read, the
				// root menu is rebuilt with OnSelectedMenu(MenuId.Empty) and focus is put back on
				// that id. A sign-in or trial change while deep in a submenu therefore drops the
				// player to the root, and the old focus is restored only if FocusOnMenu finds that
				// id among the root entries.
				switch (lastState)
				{
					case SvPlayerStatus.PlayerLoginState.SignedIn:
					case SvPlayerStatus.PlayerLoginState.SignedInLive:
						// Check if we are leaving the signed in state
						switch (loginState)
						{
							case SvPlayerStatus.PlayerLoginState.SignedIn:
								// A move between a signed-in state and SignedIn breaks out here
								// and takes the shared rebuild below; any other new state rebuilds
								// in the default branch and returns.
								break;

							default:
								// Keep focus on current menu
								focusOnMenu = selectedMenu.focusMenuId;
								// Show main menu
								OnSelectedMenu(MenuId.Empty);
								selectedMenu.FocusOnMenu(focusOnMenu);
								return;
						}
						break;
				}

				// Keep focus on current menu
				focusOnMenu = selectedMenu.focusMenuId;
				// Show main menu
				OnSelectedMenu(MenuId.Empty);
				selectedMenu.FocusOnMenu(focusOnMenu);
			}
		}

		/// <summary>
		/// Focus after a pop event
		/// </summary>
		public override void FocusAfterPop()
		{
		}

		/// <summary>
		/// Update graphics
		/// </summary>
		public override void Update(GameTime gameTime)
		{
			// Load stored local profiles
			if (playerProfilesLoaded != true && NorroFenFileStore.fileStorePlayerProfiles != null && NorroFenFileStore.fileStorePlayerProfiles.workDone)
			{
				// Runs once the background file work reports done; the static flag then stops
				// further loads for the rest of the run.
				SvPlayerProfiles.LoadPlayerProfilesFromStreamWork(NorroFenFileStore.fileStorePlayerProfiles);
				playerProfilesLoaded = true;
			}

			// Update game
			if (NorroFenWorld.loadedResources < LOADED.COMM)
			{
				// Until communication resources are loaded, only the loading text animates and the
				// rest of Update, including the sign-in check and the world update, is skipped.
				menuLoadingText = "Loading..................";
				// The text grows with the clock: 10 + seconds % 10 characters, e.g. at 13 seconds
				// it keeps 13 characters, "Loading" and six dots, and it falls back to ten
				// characters every ten seconds.
				menuLoadingText = menuLoadingText.Substring(0, 10 + (gameTime.TotalGameTime.Seconds % 10));
				return;
			}

			// Check signin state
			LoginState = SvPlayerStatus.GetSignedInStatus();

			// Clear players global
			if (gameReturn == true)
			{
				// gameReturn is armed when the play screen is pushed, so this block runs on the
				// first Update after play returns to the menu. The lock is taken on playerList
				// while all three global player lists are emptied, then game sounds and vibration
				// stop and the menu music restarts.
				lock (NorroFenPlayer.playerList)
				{
					NorroFenPlayer.playerList.Clear();
					NorroFenPlayer.playerLocalList.Clear();
					NorroFenPlayer.playerBotList.Clear();
				}
				//
				SvSoundPlayList.ClearAllSounds();
				SvSoundPlayList.soundBackground.StopSound();
				SvSoundPlayList.PlaySoundBackground("menu_bkg");
				NorroFenInput.StopAllVibration();
				//
				gameReturn = false;
			}

			//
			// Update good state
			//
			if (selectedMenu.menuId == MenuId.Lobby)
			{
				// While gameStarting is true, a client asks for world resources once
				// joinInProgress is 2, and builds its world once, with CreateWorld(false), when
				// the state reaches LOADWORLDCELLS; gameCreate keeps that to a single call. This
				// branch ends with a return, so the general gameWorld.Update at the bottom does
				// not run a second time in the same frame.
				if (gameStarting == true)				
				{
					// Update message wait
					menuHelpText = "Game starting...";

					// Note: Game worker loads world in parallell, no data should be messed up due to shared usage context

					// local remote ?
					if (!SvNetworkSession.IsHost())
					{
						// Check if we are joining and if session are started
						if ( (SvNetworkSession.joinInProgress == 2 && NorroFenWorld.gameState < WORLDSTATE.IDLE))
						{
							// So we can start to load graphics resources
							NorroFenWorld.loadToResources = LOADED.GAME_CREATEWORLD;
						}

						// Check if we have load world data from remote
						if (gameCreate == false && NorroFenWorld.gameState == WORLDSTATE.LOADWORLDCELLS)
						{
							//
							if (SvNetworkSession.joinInProgress == 1 || SvNetworkSession.joinInProgress == 2)
								SvNetworkSession.joinInProgress = SvNetworkSession.JOIN_AFTER_GAME_START;

							// Start worker thread
							NorroFenWorld.gameWorld.CreateWorld(false);

							// Mark
							gameCreate = true;
						}
					}

					// Update start game timer
					gameStartingTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
					// The timer starts at 90 seconds. If the world has not reached
					// CREATEPLAYERSUPDATE by then, a running worker is told to exit, the session
					// ends, the menu steps back and an error box is shown; the state check below
					// still runs in the same frame.
					if (gameStartingTimer < 0.0f)
					{
						// Stop worker thread
						if (NorroFenWorld.gameState > WORLDSTATE.IDLE)
						{
							// Set exit event
							NorroFenWorld.exitGameWorkerThread = true;
							// End
							SvNetworkSession.EndSession();
						}

						// Mark Back to menu and error
						OnSelectedMenu(MenuId.Back);
						// Show error message
						NorroFenWorld.ShowErrorMessageBox("Failed starting game session retry.");
					}

					// Below CREATEPLAYERSUPDATE the worker is pumped with the frame's elapsed
					// seconds. Once it gets there the start flags clear, gameReturn is armed for
					// the cleanup above, and the play screen is pushed on top of this one.
					if (NorroFenWorld.gameState < WORLDSTATE.CREATEPLAYERSUPDATE)
					{
						// Update worker
						NorroFenWorld.gameWorld.Update((float)gameTime.ElapsedGameTime.TotalSeconds);
					}
					else
					{
						// Stop
						gameStarting = false;
						gameCreate = false;

						// Mark we are returning
						gameReturn = true;

						// Start game play
						screenManager.AddScreen(new NorroFenPlayScreen(), null, 1);
					}
					return;
				}
				else
				{
					// Update message wait
					if (SvNetworkSession.networkSession == null)
					{
						// Update message wait
						menuHelpText = "Press ¤25& to mark/unmark ready. Back to menu ¤25)";
					}
					else if (SvNetworkSession.networkSession.SessionState == NetworkSessionState.Lobby)
					{
						// Update message wait
						if (SvNetworkSession.networkSession.IsHost)
						{
							menuHelpText = "Start game all players ready...";
						}
						else
						{
							menuHelpText = "Waiting for the host to start game...";
						}

						// Check what we need to instruct gamers about
						foreach (NorroFenPlayer player in NorroFenPlayer.playerLobbyList)
						{
							// Local player ?
							if (player.playerType == PLAYERTYPE.Local)
							{
								// Check state
								if (player.IsReady == true)
								{
									// The loop can override the host or client line: the first
									// local player who is not ready gets the ready prompt and ends
									// the scan, and a remote player who is not ready gets the
									// waiting line and ends it. Ready local players are skipped,
									// e.g. the order [local ready, remote not ready] shows the
									// waiting line.
									continue;
								}
								else
								{
									// Update message wait
									menuHelpText = "Press ¤25& to mark/unmark ready. Back to menu ¤25)";
									break;
								}
							}
							else if (player.playerType == PLAYERTYPE.Remote)
							{
								// Check state
								if (player.IsReady == false)
								{
									// Update message wait
									menuHelpText = "Waiting for all players to mark as ready...";
									break;
								}
							}
						}
					}
					else if (SvNetworkSession.networkSession.SessionState == NetworkSessionState.Playing)
					{
						// message
						if (SvNetworkSession.joinInProgress > 0)
						{
							// With the session already Playing, joinInProgress above zero means
							// this machine joined a running match and may still toggle ready;
							// otherwise the start is under way.
							menuHelpText = "Game stared...Press ¤25& to mark/unmark ready. Back to menu ¤25)";
						}
						else
						{
							menuHelpText = "Game starting...";
						}
					}
				}
			}

			// Update game
			NorroFenWorld.gameWorld.Update((float)gameTime.ElapsedGameTime.TotalSeconds);

		}
		
		/// <summary>
		/// Actions that should be taken by screen manager in this screen or popupscreen.
		/// </summary>
		public override void UpdateGameInput(GameTime gameTime)
		{
			// Update game input
			gameInput.ReadInputStatus();

			// Only if any event are pressent
			if (selectedMenu.childMenuItems.Count > 1)
			{
				// Up down
				if (gameInput.MenuUp && animSelected == 0f)
				{
					// Change
					selectedMenu.MenuUp();
					// Play sound only
					SvSoundPlayList.PlaySoundEffektPlayList("menu_focus");
				}
				else if (gameInput.MenuDown && animSelected == 0f)
				{
					// Change
					selectedMenu.MenuDown();
					// Play sound only
					SvSoundPlayList.PlaySoundEffektPlayList("menu_focus");
				}
				else if (gameInput.MenuSelect && animSelected == 0f)
				{
					// Check for option menus
					if (selectedMenu.MenuItemExist(selectedMenu.focusMenuId).itemType != MenuItemType.Setting)
					{
						// Select
						SvSoundPlayList.PlaySoundEffektPlayList("menu_select");
						// Setting entries are skipped on select because left and right change them
						// in the switch below; any other entry is entered through OnSelectEntry
						// with the highlighted index.
						OnSelectEntry(selectedMenu.selectedMenuIndex);
					}
				}
				else if (gameInput.MenuExit && MenuCallStackType.Count() > 0)
				{
					// Zoom scene back
					SvSoundPlayList.PlaySoundEffektPlayList("button_select");
					// Back works only below the root, where the stack holds at least one menu.
					OnSelectedMenu(MenuId.Back);
				}
				else if (gameInput.GameExit && MenuCallStackType.Count() == 0)
				{
					//
					SvSoundPlayList.PlaySoundEffektPlayList("button_select");
					// At the root, GameExit selects the Exit page instead of quitting; that page
					// waits for a confirming A press in the page handling below.
					OnSelectedMenu(MenuId.Exit);
				}

				// Check different options

				switch ((MenuId)selectedMenu.focusMenuId)
				{
					// Select map
					case MenuId.Invite:
						{
							// Invite has no adjustment here, and focusing it leaves the help text
							// unchanged.
							break;
						}

					case MenuId.GameMap:
						{
							menuHelpText = "Change Map for Match with ¤60!";

							// Left
							if (gameInput.MenuLeft == true)
							{
								// Select map
								selectMapIndex--;
								// Left from the first map wraps to the last, e.g. index 0 becomes
								// 5 with six deathmatch maps. The option stores the map id from
								// the table, and showMapIndex follows it so the background and map
								// name redraw on the next frame.
								if (selectMapIndex < 0)
									selectMapIndex = (Int16)(SvMenuScreen.MapListOrderDeathMatch.Length - 1);

								// Check
								NorroFenOptions.gameOptions.gameMapIndex = SvMenuScreen.MapListOrderDeathMatch[selectMapIndex];
								showMapIndex = (Int16)NorroFenOptions.gameOptions.gameMapIndex;
								SvSoundPlayList.PlaySoundEffektPlayList("menu_select");

							}
							// Right
							else if (gameInput.MenuRight == true)
							{
								// Select map
								selectMapIndex++;
								// Right past the last entry wraps back to 0, e.g. index 5 becomes
								// 0 with six deathmatch maps.
								if (selectMapIndex > (SvMenuScreen.MapListOrderDeathMatch.Length - 1))
									selectMapIndex = 0;

								// Check
								NorroFenOptions.gameOptions.gameMapIndex = SvMenuScreen.MapListOrderDeathMatch[selectMapIndex];
								showMapIndex = (Int16)NorroFenOptions.gameOptions.gameMapIndex;
								SvSoundPlayList.PlaySoundEffektPlayList("menu_select");
							}
							break;
						}

					case MenuId.PrivateSlots:
						{
							menuHelpText = "Change number of private friends, or make it private with ¤60!";

							// Left
							if (gameInput.MenuLeft == true)
							{
								// Reduce invite
								NorroFenOptions.gameOptions.gamePrivateGamerSlots--;

								// Avaliable values depends on game type
								if (NorroFenOptions.gameOptions.gamePrivateGamerSlots < 0)
								{
									// Going below zero wraps to the top of the range for the game
									// type: 7 for deathmatch, 3 for mission. DrawPrivateGamerSlots
									// shows 0 to 6 as numbers and 7 as invite-only.
									switch ((GAMETYPE)NorroFenOptions.gameOptions.gameTypeOfGame)
									{
										case GAMETYPE.DEATHMATCH:
											// 0-7 = 0-7 gamers
											NorroFenOptions.gameOptions.gamePrivateGamerSlots = 7;
											break;
										case GAMETYPE.MISSION:
											// 0-3 = 0-3 gamers
											NorroFenOptions.gameOptions.gamePrivateGamerSlots = 3;
											break;
									}
								}
								SvSoundPlayList.PlaySoundEffektPlayList("menu_select");
							}
							// Right
							else if (gameInput.MenuRight == true)
							{
								// Increase invite
								NorroFenOptions.gameOptions.gamePrivateGamerSlots++;

								// Avaliable values depends on game type
								switch ((GAMETYPE)NorroFenOptions.gameOptions.gameTypeOfGame)
								{
									// Right wraps from the top back to 0: 7 to 0 for deathmatch, 3
									// to 0 for mission.
									case GAMETYPE.DEATHMATCH:
										// 0-7 = 0-7 gamers
										if (NorroFenOptions.gameOptions.gamePrivateGamerSlots > 7)
										{
											NorroFenOptions.gameOptions.gamePrivateGamerSlots = 0;
										}
										break;

									case GAMETYPE.MISSION:
										// 0-3 = 0-3 gamers
										if (NorroFenOptions.gameOptions.gamePrivateGamerSlots > 3)
										{
											NorroFenOptions.gameOptions.gamePrivateGamerSlots = 0;
										}
										break;
								}
								SvSoundPlayList.PlaySoundEffektPlayList("menu_select");
							}

							break;
						}


					case MenuId.BotsCount:
						{
							menuHelpText = "Change Bot Count for Match with ¤60!";

							// Left
							if (gameInput.MenuLeft == true)
							{
								// Reduce Bots
								NorroFenOptions.gameOptions.gameBotsCount--;
								// Bot count is clamped to 0..7 rather than wrapped, so holding
								// left stops at 0 and holding right stops at 7.
								if (NorroFenOptions.gameOptions.gameBotsCount < 0)
									NorroFenOptions.gameOptions.gameBotsCount = 0;
								SvSoundPlayList.PlaySoundEffektPlayList("menu_select");
							}
							// Right
							else if (gameInput.MenuRight == true)
							{
								// Increase Bots
								NorroFenOptions.gameOptions.gameBotsCount++;
								if (NorroFenOptions.gameOptions.gameBotsCount > 7)
									NorroFenOptions.gameOptions.gameBotsCount = 7;
								SvSoundPlayList.PlaySoundEffektPlayList("menu_select");
							}

							break;
						}

					case MenuId.BotLevel:
						{
							menuHelpText = "Change Level for Match ¤60!";

							// Left
							if (gameInput.MenuLeft == true)
							{
								// Reduce bots
								NorroFenOptions.gameOptions.gameBotLevel--;
								// Bot level is clamped between BOT_LEVEL_HIDE and
								// BOT_LEVEL_ENEMY_SNIPER; DrawBotLevel names each level in that
								// range.
								if (NorroFenOptions.gameOptions.gameBotLevel < NorroFenPlayer.BOT_LEVEL_HIDE)
									NorroFenOptions.gameOptions.gameBotLevel = NorroFenPlayer.BOT_LEVEL_HIDE;
								SvSoundPlayList.PlaySoundEffektPlayList("menu_select");
							}
							// Right
							else if (gameInput.MenuRight == true)
							{
								// Increase bots
								NorroFenOptions.gameOptions.gameBotLevel++;
								if (NorroFenOptions.gameOptions.gameBotLevel > NorroFenPlayer.BOT_LEVEL_ENEMY_SNIPER)
									NorroFenOptions.gameOptions.gameBotLevel = NorroFenPlayer.BOT_LEVEL_ENEMY_SNIPER;
								SvSoundPlayList.PlaySoundEffektPlayList("menu_select");
							}

							break;
						}

					case MenuId.TimeLimit:
						{
							menuHelpText = "Change Time Limit for Match ¤60!";

							// Left
							if (gameInput.MenuLeft == true)
							{
								// Reduce time limit
								NorroFenOptions.gameOptions.gameTimeLimit--;
								// Time limit steps by one and clamps to
								// 0..GameConstants.MAX_TIME_LIMIT; 0 is drawn as no limit and
								// other values as minutes.
								if (NorroFenOptions.gameOptions.gameTimeLimit < 0)
									NorroFenOptions.gameOptions.gameTimeLimit = 0;
								SvSoundPlayList.PlaySoundEffektPlayList("menu_select");
							}
							// Right
							else if (gameInput.MenuRight == true)
							{
								// Increase time limit
								NorroFenOptions.gameOptions.gameTimeLimit++;
								if (NorroFenOptions.gameOptions.gameTimeLimit > GameConstants.MAX_TIME_LIMIT)
									NorroFenOptions.gameOptions.gameTimeLimit = GameConstants.MAX_TIME_LIMIT;
								SvSoundPlayList.PlaySoundEffektPlayList("menu_select");
							}

							break;
						}

					case MenuId.KillLimit:
						{
							menuHelpText = "Change Kill Limit for Match with ¤60!";

							// Left
							if (gameInput.MenuLeft == true)
							{
								// Reduce kill limit
								NorroFenOptions.gameOptions.gameKillLimit--;
								// Kill limit steps by one and clamps to
								// 0..GameConstants.MAX_KILL_LIMIT; 0 is drawn as no limit.
								if (NorroFenOptions.gameOptions.gameKillLimit < 0)
									NorroFenOptions.gameOptions.gameKillLimit = 0;
								SvSoundPlayList.PlaySoundEffektPlayList("menu_select");
							}
							// Right
							else if (gameInput.MenuRight == true)
							{
								// Increase kill limit
								NorroFenOptions.gameOptions.gameKillLimit++;
								if (NorroFenOptions.gameOptions.gameKillLimit > GameConstants.MAX_KILL_LIMIT)
									NorroFenOptions.gameOptions.gameKillLimit = GameConstants.MAX_KILL_LIMIT;
								SvSoundPlayList.PlaySoundEffektPlayList("menu_select");
							}

							break;
						}


					//
					// Mission
					//
					case MenuId.MissionMap:
						{
							menuHelpText = "Change Map for Mission with ¤60!";

							// Left
							if (gameInput.MenuLeft == true)
							{
								// Select map
								selectMapIndex--;
								// Same wrapping as the match map, over the three mission maps,
								// e.g. left from index 0 goes to 2. The mission option keeps its
								// own map id, apart from the deathmatch map.
								if (selectMapIndex < 0)
									selectMapIndex = (Int16)(SvMenuScreen.MapListOrderMission.Length - 1);

								// Check
								NorroFenOptions.gameOptions.gameMissionMapIndex = SvMenuScreen.MapListOrderMission[selectMapIndex];
								showMapIndex = (Int16)NorroFenOptions.gameOptions.gameMissionMapIndex;
								SvSoundPlayList.PlaySoundEffektPlayList("menu_select");

							}
							// Right
							else if (gameInput.MenuRight == true)
							{
								// Select map
								selectMapIndex++;
								// Right past index 2 wraps back to 0.
								if (selectMapIndex > (SvMenuScreen.MapListOrderMission.Length - 1))
									selectMapIndex = 0;

								// Check
								NorroFenOptions.gameOptions.gameMissionMapIndex = SvMenuScreen.MapListOrderMission[selectMapIndex];
								showMapIndex = (Int16)NorroFenOptions.gameOptions.gameMissionMapIndex;
								SvSoundPlayList.PlaySoundEffektPlayList("menu_select");
							}
							break;
						}

					case MenuId.MissionLevel:
						{
							menuHelpText = "Change Mission Level ¤60!";

							// Left
							if (gameInput.MenuLeft == true)
							{
								// Reduce level
								NorroFenOptions.gameOptions.gameMissionLevel--;
								// Mission level runs 0..2 and is named Easy, Normal and Hard by
								// DrawMissionLevel; world and session setup use it as level + 1.
								if (NorroFenOptions.gameOptions.gameMissionLevel < 0)
									NorroFenOptions.gameOptions.gameMissionLevel = 0;
								SvSoundPlayList.PlaySoundEffektPlayList("menu_select");
							}
							// Right
							else if (gameInput.MenuRight == true)
							{
								// Increase level
								NorroFenOptions.gameOptions.gameMissionLevel++;
								if (NorroFenOptions.gameOptions.gameMissionLevel > 2)
									NorroFenOptions.gameOptions.gameMissionLevel = 2;
								SvSoundPlayList.PlaySoundEffektPlayList("menu_select");
							}

							break;
						}

					case MenuId.MissionAddBots:
						{
							menuHelpText = "Add bots to mission team 4 players ¤60!";

							// Left
							if (gameInput.MenuLeft == true)
							{
								// Left and right both just flip the flag; when set, mission setup
								// uses 3 bots, otherwise 0.
								NorroFenOptions.gameOptions.gameMissionAddBots = (NorroFenOptions.gameOptions.gameMissionAddBots == false) ? true : false;
								SvSoundPlayList.PlaySoundEffektPlayList("menu_select");
							}
							// Right
							else if (gameInput.MenuRight == true)
							{
								NorroFenOptions.gameOptions.gameMissionAddBots = (NorroFenOptions.gameOptions.gameMissionAddBots == false) ? true : false;
								SvSoundPlayList.PlaySoundEffektPlayList("menu_select");
							}

							break;
						}
				}
				// Every selection with more than one child is handled as a list and returns here.
				// Selections with zero or one child fall through to the page handling below, where
				// the exit button and page keys apply.
				return;
			}

			// Choice

			if (gameInput.MenuExit)
			{
				// On a page the exit button first saves what that page edits, then leaves it.
				SvSoundPlayList.PlaySoundEffektPlayList("button_select");

				// Save game options channge varibles
				switch ((MenuId)selectedMenu.menuId)
				{
					case MenuId.ScreenSafeArea:
					case MenuId.Audio:
						// Screen area and audio values live in the game options, so leaving either
						// page writes the options file; FileSaving_Event is handed in to start the
						// saving icon.
						NorroFenOptions.SaveGameOptionsToFile(NorroFenOptions.gameOptions, new FileSaving_Delegate(FileSaving_Event));
						break;
					// Sensitivity, invert and vibration were edited in gameOptions and are copied
					// into the current profile before the profile list is saved; the skin type was
					// already changed on the profile itself.
					case MenuId.Customize:
						// Update profile
						currentProfile.playerRotationSensitivity = NorroFenOptions.gameOptions.playerRotationSensitivity;
						currentProfile.playerUpDownInvert = NorroFenOptions.gameOptions.playerUpDownInvert;
						currentProfile.playerVibration = NorroFenOptions.gameOptions.playerVibration;
						SvPlayerProfiles.SavePlayerProfilesToFile(new FileSaving_Delegate(FileSaving_Event));
						break;
					// Leaving the lobby after a start has spun up the world tells the worker to
					// exit and ends the session; the other lobby flags are reset in OnSelectedMenu
					// when the selection moves off the lobby.
					case MenuId.Lobby:
						// Check if we are in the proccess to load world
						if (gameStarting == true && NorroFenWorld.gameState > WORLDSTATE.IDLE)
						{
							// Set exit event
							NorroFenWorld.exitGameWorkerThread = true;
							// End
							SvNetworkSession.EndSession();
						}
						break;
				}

				// Check first time screen signal ?
				if (showScreenSafeAreFirstTime == true)
				{
					// The first-run Screen Area page was never pushed on the stack, so Back would
					// have nothing to return to; MenuId.Empty builds the root menu instead.
					showScreenSafeAreFirstTime = false;
					// Show option menu
					OnSelectedMenu(MenuId.Empty);
				}
				else
				{
					// Back to menu
					OnSelectedMenu(MenuId.Back);
				}
			}

			// Update after selection

			switch ((MenuId)selectedMenu.menuId)
			{
				// Join entries hold a single Lobby child, so they are treated as pages and the
				// first page update steps back to the previous menu; the search and its popups
				// were already started when the entry was selected.
				case MenuId.JoinGameLive:
				case MenuId.JoinGameLink:
					{
						// Join game
						OnSelectedMenu(MenuId.Back);
						break;
					}
				// While no start is pending, each frame the lobby adds newly joining local pads,
				// reads every local player's input, counts ready players and starts the match once
				// all are ready.
				case MenuId.Lobby:
					{
						// Update lobby
						if (gameStarting == false)
						{
							// Check availale player for joining
							int maxPlayers = NorroFenOptions.gameOptions.typeOf3DView == 0 ? 4 : 2;
							// Local seats are limited to 4 in the 2D view (typeOf3DView 0) and 2
							// in the 3D views, the same limit DrawLobbyScreen uses.
							int countLocalPlayer = 0;
							foreach (NorroFenPlayer player in NorroFenPlayer.playerLobbyList)
							{
								// Local gamer ?
								if (player.playerType == PLAYERTYPE.Local)
								{
									countLocalPlayer++;
								}
							}
							// With a seat free, pad indices 0..3 are scanned; a pad already held
							// by a local lobby player is skipped, and an unused pad that
							// SvPlayerStatus reports as joining is added.
							if (countLocalPlayer < maxPlayers)
							{
								for (int j = 0; j < 4; j++)
								{
									// Is player index already in lobby ?
									int index = 0;
									// index ends equal to the list count only when no local lobby
									// player uses pad j.
									for (index = 0; index < NorroFenPlayer.playerLobbyList.Count; index++)
									{
										// Check for local player index used on local machine
										if (NorroFenPlayer.playerLobbyList[index].playerType == PLAYERTYPE.Local &&
										  NorroFenPlayer.playerLobbyList[index].playerIndex == j)
												break;
									}

									// Check
									if (index >= NorroFenPlayer.playerLobbyList.Count)
									{
										// Not in lobby check if joining is signaled for this undex
										if (SvPlayerStatus.IsCurrentPlayerIndexJoining((PlayerIndex)j))
										{
											// Join player to game
											String gamerTag = SvPlayerStatus.GetSignedInGamerTag((PlayerIndex)j);
											// Without a session the player id is the pad index,
											// and the parent is the first lobby player's id, or
											// PARENT_ID_NULL in an empty lobby.
											Int16 id = (short)j;
											Int16 parentId = (NorroFenPlayer.playerLobbyList.Count > 0)
													? NorroFenPlayer.playerLobbyList[0].playerId
													: NorroFenPlayer.PARENT_ID_NULL;

											// With a session the id becomes 1024 + 256 * pad + the
											// first local network gamer's id, e.g. pad 2 and gamer
											// id 5 give 1024 + 512 + 5 = 1541, and the parent is
											// that gamer's id. A pad with no signed-in gamer is
											// named from the first local gamer's tag plus the
											// pad's suffix from localGamerTagNames.
											if (SvNetworkSession.networkSession != null)
											{
												// Local network
												if (SignedInGamer.SignedInGamers[(PlayerIndex)j] == null)
												{
													gamerTag = SvNetworkSession.networkSession.LocalGamers[0].Gamertag + SvPlayerProfiles.localGamerTagNames[j];
												}
												id = (short)(1024 + (256 * j) + SvNetworkSession.networkSession.LocalGamers[0].Id);
												parentId = SvNetworkSession.networkSession.LocalGamers[0].Id;
											}
											else if (SvNetworkSession.IsLiveGame == true)
											{
												// Xbox live
												SignedInGamer signInGamerLogin = SignedInGamer.SignedInGamers[(PlayerIndex)NorroFenPlayer.playerLobbyList[0].playerIndex];
												// In a Live game with no session object yet, the
												// name is built from the gamer signed in on the
												// first lobby player's pad plus the pad suffix; if
												// nobody is signed in there, the tag from
												// GetSignedInGamerTag stays.
												if (signInGamerLogin != null)
												{
													// Local gamer tag and signin gamer tag does not have to match
													gamerTag = signInGamerLogin.Gamertag + SvPlayerProfiles.localGamerTagNames[j];
												}
											}
											// Add player
											NorroFenPlayer.AddPlayerToLobbyList(NorroFenWorld.gameWorld.content, id, parentId, gamerTag, j);
										}
									}
								}
							}

							// Handle input for updateLobbyFirst remote notes
							List<NorroFenPlayer> removeList = new List<NorroFenPlayer>();

							// Count max any available players signaled for added to lobby list
							int countPlayers = 0;
							int countReady = 0;
							// Computed once before the loop and used in the remote branch at its
							// end: while the session is Playing, every non-local entry counts as
							// ready whatever its flag.
							Boolean armReady = (SvNetworkSession.networkSession != null && SvNetworkSession.networkSession.SessionState == NetworkSessionState.Playing) ? true : false;
							foreach (NorroFenPlayer player in NorroFenPlayer.playerLobbyList)
							{
								if (player.playerType == PLAYERTYPE.Local &&
									player.playerInput != null)
								{
									// Update input for gamer
									player.playerInput.ReadInputStatus();
									// countPlayers counts local players with input; it drops again
									// for each one who presses exit this frame, and reaching 0
									// sends the menu back.
									countPlayers++;

									// Update remote notes everybody
									if (SvNetworkSession.networkSession != null)
									{
										// Check local gamers
										if (SvNetworkSession.networkSession.LocalGamers.Count > 0)
										{
											// Check to send initial lobby state because these packets was lost due to no gamers at that time
											if (player.updateLobbyFirst == true)
											{
												// updateLobbyFirst is a one-shot flag per player:
												// the first frame a local player is seen while local
												// network gamers exist, every local gamer is
												// registered with the world and an ADD lobby packet
												// goes out, then the flag is cleared.
												foreach (LocalNetworkGamer gamer in SvNetworkSession.networkSession.LocalGamers)
												{
													// Update spawn
													NorroFenWorld.UpdatePlayerGamerJoined(NorroFenWorld.gameWorld.content, gamer);
												}

												// Send status to everybody, including me
												player.SendPlayerLobbyPacket((byte)NETWORKDATA.ADD);

												// Update local setting
												player.updateLobbyFirst = false;
											}
										}
									}

									// User input, Ready, start game, block spawn when ready state
									if (player.playerInput.MarkReady)
									{
										// MarkReady toggles the local ready flag; in the Lobby
										// session state it is also copied to the network gamer,
										// and with any session an ADD packet carries the new
										// state.
										SvSoundPlayList.PlaySoundEffektPlayList("menu_select");
										// Local gamer Ready status
										player.IsReady = (player.IsReady == true) ? false : true;
										// Network
										if (SvNetworkSession.networkSession != null)
										{
											// Update go
											if (player.networkGamer != null &&
												SvNetworkSession.networkSession.SessionState == NetworkSessionState.Lobby)
											{
												player.networkGamer.IsReady = player.IsReady;
											}
											//
											player.SendPlayerLobbyPacket((byte)NETWORKDATA.ADD);
										}
									}
									else if (player.playerInput.MenuExit)
									{
										// Exit removes only this local player. It is queued in
										// removeList because the list cannot change while it is
										// enumerated, and a REMOVE packet goes out when a session
										// exists.
										SvSoundPlayList.PlaySoundEffektPlayList("menu_select");
										removeList.Add(player);
										countPlayers--;

										if (SvNetworkSession.networkSession != null)
										{
											// Update go
											if (player.networkGamer != null &&
												SvNetworkSession.networkSession.SessionState == NetworkSessionState.Lobby)
											{
												player.networkGamer.IsReady = player.IsReady;
											}
											//
											player.SendPlayerLobbyPacket((byte)NETWORKDATA.REMOVE);
										}
									}
									else if ((player.playerInput.btPressedButtonY() && countPlayers == 1) && SvNetworkSession.networkSession != null && SvNetworkSession.networkSession.IsHost == true && SvNetworkSession.sessionType == NetworkSessionType.PlayerMatch)
									{
										// Check invite state
										if (SvNetworkSession.networkSession.PrivateGamerSlots > 0 || LobbyGameType == GAMETYPE.MISSION)
										{
											// Invite other players
											if (SvPlayerStatus.signedInGamer != null &&
											  SvNetworkSession.InviteToSession(SvPlayerStatus.signedInGamer.PlayerIndex)
											)
											{
												// Play sound when invitation is established
												SvSoundPlayList.PlaySoundEffektPlayList("menu_select");
											}
										}
									}

									// Update count ready for local players
									countReady += (player.IsReady == true) ? 1 : 0;
								}
								else
								{
									// Other players count as ready when the session is already playing
									countReady += (armReady == true || player.IsReady == true) ? 1 : 0;
								}
							}

							// Remove players
							foreach (NorroFenPlayer player in removeList)
							{
								// Remove from globals
								lock (NorroFenPlayer.playerLobbyList)
								{
									// Removal happens under the playerLobbyList lock, then CleanUp
									// releases the player's resources. countReady is zeroed on any
									// removal, so the all-ready check below cannot fire in a frame
									// where a player left.
									NorroFenPlayer.playerLobbyList.Remove(player);
								}

								// Clean up
								player.CleanUp();

								//
								countReady = 0;
							}
							removeList.Clear();

							// Check session state if same as local
							SvNetworkSession.UpdateSessionValidPlayerSlots(true);

							// Check if no players left --> show main menu
							if (countPlayers == 0)
							{
								// No local players left means everyone backed out, so the lobby is
								// left with Back.
								OnSelectedMenu(MenuId.Back);
							}

							// Check if any ready, all and send start event
							if (countPlayers > 0 && countReady == NorroFenPlayer.playerLobbyList.Count)
							{
								//
								// Stop any sound sources
								//
								SvSoundPlayList.soundBackground.StopSound();

								// Close quick match search
								if (SvNetworkSession.joinQuickMatch == true)
								{
									// This block runs only when a local player exists and every
									// lobby entry counts as ready. A quick match first walks
									// joinQuickMatchState, and every branch except 20 returns, so
									// the start below runs only after state 20 is reached; this
									// class itself assigns only 0, 1, 3 and 11.
									switch (SvNetworkSession.joinQuickMatchState)
									{
										// No session founds, create own
										case 0:
											// End any current, this search session
											if (SvNetworkSession.networkSession != null)
											{
												// State 0: nothing suitable was found, so the search
												// session ends and a new player match search opens
												// with a results screen and a busy popup that calls
												// SessionsFound on completion; state 1 then waits.
												SvNetworkSession.EndSession();
											}

											// Open search screen
											SvSearchResultsScreen openScreen;
											openScreen = new SvSearchResultsScreen(NetworkSessionType.PlayerMatch);
											openScreen.screenManager = SvScreenManager.instance;

											// Search
											SvScreenManager.instance.AddPopUpScreen(openScreen);

											// Start search
											IAsyncResult asyncResultFind;
											asyncResultFind = SvNetworkSession.FindSession(NetworkSessionType.PlayerMatch, (short)0);
											if (asyncResultFind != null)
											{
												SvNetworkBusyScreen svNetworkBusyScreen;
												svNetworkBusyScreen = new SvNetworkBusyScreen("Searching for a online game...", asyncResultFind);
												svNetworkBusyScreen.OperationCompleted += SvNetworkSession.SessionsFound;
												SvScreenManager.instance.AddPopUpScreen(svNetworkBusyScreen);
											}
											SvNetworkSession.joinQuickMatchState = 1;
											return;

										// Wait to search end
										case 1:
											return;

										// Found a game
										case 2:
											// Join game
											IAsyncResult asyncResult;
											// State 2: the world parameters come from the best
											// session's properties before joining. GlobalData
											// packs the bot count in its low byte and the bot
											// level above it, e.g. 0x0203 gives 3 bots at level 2.
											NorroFenWorld.gameWorld.SelectWorldParams(
												(GAMETYPE)SvNetworkSession.joinQuickMatchBestAvailableSession.SessionProperties[SvNetworkSession.SessionPropertyMatchType],
												(short)SvNetworkSession.joinQuickMatchBestAvailableSession.SessionProperties[SvNetworkSession.SessionPropertyMapId],
												(short)((int)SvNetworkSession.joinQuickMatchBestAvailableSession.SessionProperties[SvNetworkSession.SessionPropertyGlobalData] & 0xff),
												(short)(((int)SvNetworkSession.joinQuickMatchBestAvailableSession.SessionProperties[SvNetworkSession.SessionPropertyGlobalData] >> 8)),
												(short)SvNetworkSession.joinQuickMatchBestAvailableSession.SessionProperties[SvNetworkSession.SessionPropertyTimeLimit],
												(short)SvNetworkSession.joinQuickMatchBestAvailableSession.SessionProperties[SvNetworkSession.SessionPropertyKillLimit]);
											// The join is tracked by a busy popup that calls
											// FoundSessionJoined on completion, and state 3 waits
											// for it.
											asyncResult = SvNetworkSession.JoinFoundSession(
												  SvNetworkSession.joinQuickMatchBestAvailableSession,
												  new LoadLobbyCallbackEvent(NorroFenWorld.EndGameLoadLobbyScreen),
												  new ShowErrorMessagesCallbackEvent(NorroFenWorld.ShowErrorMessageBox)
											);
											if (asyncResult != null)
											{
												SvNetworkBusyScreen svNetworkBusyScreen;
												svNetworkBusyScreen = new SvNetworkBusyScreen("Joining the game...", asyncResult);
												svNetworkBusyScreen.OperationCompleted += SvNetworkSession.FoundSessionJoined;
												SvScreenManager.instance.AddPopUpScreen(svNetworkBusyScreen);
											}
											SvNetworkSession.joinQuickMatchState = 3;
											return;

										// Found game, waiting for joining
										case 3:
											return;

										// No found, create game and wait
										case 10:
											// Create game
											NorroFenWorld.gameWorld.SelectWorldParams(GAMETYPE.DEATHMATCH, (short)SvRandom.random.Next((SvMenuScreen.MapListOrderDeathMatch.Length)), (short)8, NorroFenPlayer.BOT_LEVEL_NORMAL, (short)5, (short)30);
											// State 10: a deathmatch on a random index below the
											// deathmatch list length is set up with 8 bots at
											// normal level, a 5 minute time limit and a kill limit
											// of 30. The same values go to CreateSession for up to
											// 8 players with no private slots, and state 11 waits.
											asyncResult = SvNetworkSession.CreateSession(
												NetworkSessionType.PlayerMatch,
												(short)NorroFenWorld.typeOfGame,
												(short)NorroFenWorld.gameWorld.mapIndexNumber,
												(short)8,
												NorroFenPlayer.BOT_LEVEL_NORMAL,
												(short)5,
												(short)30,
												8,
												0,

												new LoadLobbyCallbackEvent(NorroFenWorld.EndGameLoadLobbyScreen),
												new ShowErrorMessagesCallbackEvent(NorroFenWorld.ShowErrorMessageBox)
											);
											if (asyncResult != null)
											{
												SvNetworkBusyScreen svNetworkBusyScreen;
												svNetworkBusyScreen = new SvNetworkBusyScreen("Creating a online game...", asyncResult);
												svNetworkBusyScreen.OperationCompleted += SvNetworkSession.SessionCreated;
												SvScreenManager.instance.AddPopUpScreen(svNetworkBusyScreen);
											}
											SvNetworkSession.joinQuickMatchState = 11;
											return;

										case 11:
											// Wait
											return;

										// Create session and wait for other players
										case 20:
											break;
									}

									// After a quick match reaches its final state, the lobby map
									// is taken from the world, and showMapIndex follows so the
									// matching loading picture is chosen below.
									LobbyMapIndex = NorroFenWorld.gameWorld.mapIndexNumber;
									showMapIndex = LobbyMapIndex;
								}

								// Load graphic
								lock (NorroFenLib.lockGDILoadContent)
								{
									// The loading picture for the chosen map is loaded under the
									// content lock; an index that matches no case keeps the
									// previous bkgLoadingMap.
									switch (showMapIndex)
									{
										default:
											break;

										case (Int16)MapListOrder.Bunge:
											bkgLoadingMap = content.Load<Texture2D>("Loading/bunge_loadingscreen");
											break;

										case (Int16)MapListOrder.Freight:
											bkgLoadingMap = content.Load<Texture2D>("Loading/freight_loadingscreen");
											break;

										case (Int16)MapListOrder.Pripyat:
											bkgLoadingMap = content.Load<Texture2D>("Loading/pripyat_loadingscreen");
											break;

										case (Int16)MapListOrder.Chimera:
											bkgLoadingMap = content.Load<Texture2D>("Loading/chimera_loadingscreen");
											break;

										case (Int16)MapListOrder.Area_51:
											bkgLoadingMap = content.Load<Texture2D>("Loading/area51_loadingscreen");
											break;

										case (Int16)MapListOrder.Donarium_Fort:
											bkgLoadingMap = content.Load<Texture2D>("Loading/donarium_loadingscreen");
											break;
									}
								} // lock

								// Init sound listeners for lobby players
								SvSoundPlayList.InitLocalPlayerListeners(NorroFenPlayer.playerLobbyList);
								
								// Network: Initial token id's and score as main store of variables for first time player ID
								if (SvNetworkSession.IsHost())
								{
								    // Create world
									NorroFenWorld.gameWorld.CreateWorld(true);
								}

								// Update flag and wait for packet to be send
								gameStarting = true;
								// Only the host builds its world here with CreateWorld(true);
								// clients build theirs in Update once the state reaches
								// LOADWORLDCELLS. gameStarting switches Update and Draw to the
								// loading path, and the 90 seconds are the time Update allows
								// before it gives up.
								gameStartingTimer = 90.0f;

								// Preload
								if (NorroFenWorld.loadToResources < LOADED.GAME)
								{
									// So we can start to load graphics resources
									NorroFenWorld.loadToResources = LOADED.GAME;
								}

								// Start network session if host
								if (SvNetworkSession.IsHost() == true && SvNetworkSession.networkSession != null)
								{
									// Update session start
									SvNetworkSession.networkSession.SessionProperties[SvNetworkSession.SessionPropertyGameStart] = 1;
									// Resources were raised to LOADED.GAME just above so graphics
									// load in parallel; the host then marks the start in a session
									// property and starts the network game.
									SvNetworkSession.networkSession.StartGame();
								}

								// Mark session active and new joining
								SvNetworkSession.endGame = false;
							}
						}
						break;
					}//MenuId.Lobby

				// Screen safearea

				case MenuId.ScreenSafeArea:
					{
						// Up or left lowers X toward 0; down or right raises X only while the area
						// is wider than 80% of the screen, e.g. on a 1280 wide screen only while
						// Width exceeds 1024. Each step recomputes the height and stores X in the
						// options, which are saved when the page is left.
						if (gameInput.btMoveUp() || gameInput.btMoveLeft())
						{
							// Select smaller screen area
							if (screenManager.titleSafeArea.X > 0)
							{
								// Reduce
								screenManager.titleSafeArea.X--;
								screenManager.CalculateTitleSafeAreaHeightFromWidth();

								// Save option
								NorroFenOptions.gameOptions.titleSafeAreaX = screenManager.titleSafeArea.X;
							}
						}
						else if (gameInput.btMoveDown() || gameInput.btMoveRight())
						{
							// Don't use less then 80%

							if (screenManager.titleSafeArea.Width > (screenManager.screenSize.Width * 0.8f))
							{
								// Increase
								screenManager.titleSafeArea.X++;
								screenManager.CalculateTitleSafeAreaHeightFromWidth();

								// Save option
								NorroFenOptions.gameOptions.titleSafeAreaX = screenManager.titleSafeArea.X;
							}
						}
						break;
					} // Screen safearea

				// Audio

				case MenuId.Audio:
					{
						// Up down
						if (gameInput.MenuUp == true)
						{
							// Row 0 is background volume and row 1 effect volume; the row index is
							// clamped, not wrapped.
							selectedSoundIndex--;
							if (selectedSoundIndex < 0)
								selectedSoundIndex = 0;
							SvSoundPlayList.PlaySoundEffektPlayList("menu_focus");
						}
						else if (gameInput.MenuDown == true)
						{
							selectedSoundIndex++;
							if (selectedSoundIndex > 1)
								selectedSoundIndex = 1;
							SvSoundPlayList.PlaySoundEffektPlayList("menu_focus");
						}
						// Left
						else if (gameInput.MenuLeft == true)
						{
							switch (selectedSoundIndex)
							{
								// Sound profile

								case 0:
									// Volumes step by 0.05 within 0..1, so about twenty presses
									// cover the range. Background changes are applied to the
									// playing track at once, while effect changes only set the
									// stored level, and the click then plays at the new level.
									if (NorroFenOptions.gameOptions.volumeSoundBackground > 0.0f)
									{
										// Reduce Volume
										NorroFenOptions.gameOptions.volumeSoundBackground -= 0.05f;
										if (NorroFenOptions.gameOptions.volumeSoundBackground < 0.0f)
											NorroFenOptions.gameOptions.volumeSoundBackground = 0.0f;
										// Update
										SvSoundPlayList.volumeSoundBackground = NorroFenOptions.gameOptions.volumeSoundBackground;
										SvSoundPlayList.soundBackground.SetVolume(NorroFenOptions.gameOptions.volumeSoundBackground);
										// Sound point
										SvSoundPlayList.PlaySoundEffektPlayList("button_select");
									}
									break;

								case 1:
									if (NorroFenOptions.gameOptions.volumeSoundEffect > 0.0f)
									{
										// Reduce Volume
										NorroFenOptions.gameOptions.volumeSoundEffect -= 0.05f;
										if (NorroFenOptions.gameOptions.volumeSoundEffect < 0.0f)
											NorroFenOptions.gameOptions.volumeSoundEffect = 0.0f;
										// Update
										SvSoundPlayList.volumeSoundEffect = NorroFenOptions.gameOptions.volumeSoundEffect;
										SvSoundPlayList.PlaySoundEffektPlayList("button_select");
									}
									break;
							}
						}

						// Right

						else if (gameInput.MenuRight == true)
						{
							switch (selectedSoundIndex)
							{
								// Sound profile

								case 0:
									// The increase is skipped once at 1.0, and any overshoot from
									// float steps is clamped back to 1.0.
									if (NorroFenOptions.gameOptions.volumeSoundBackground < 1.0f)
									{
										// Increase Volume
										NorroFenOptions.gameOptions.volumeSoundBackground += 0.05f;
										if (NorroFenOptions.gameOptions.volumeSoundBackground > 1.0f)
											NorroFenOptions.gameOptions.volumeSoundBackground = 1.0f;
										// Update
										SvSoundPlayList.volumeSoundBackground = NorroFenOptions.gameOptions.volumeSoundBackground;
										SvSoundPlayList.soundBackground.SetVolume(NorroFenOptions.gameOptions.volumeSoundBackground);
										// Play
										SvSoundPlayList.PlaySoundEffektPlayList("button_select");
									}
									break;

								case 1:
									if (NorroFenOptions.gameOptions.volumeSoundEffect < 1.0f)
									{
										// Increase Volume
										NorroFenOptions.gameOptions.volumeSoundEffect += 0.05f;
										if (NorroFenOptions.gameOptions.volumeSoundEffect > 1.0f)
											NorroFenOptions.gameOptions.volumeSoundEffect = 1.0f;
										// Update
										SvSoundPlayList.volumeSoundEffect = NorroFenOptions.gameOptions.volumeSoundEffect;
										// Play
										SvSoundPlayList.PlaySoundEffektPlayList("button_select");
									}
									break;
							}
						}
						break;

					} // Audio

				// Customize

				case MenuId.Customize:
					{
						// Up down
						if (gameInput.MenuUp == true)
						{
							// Rows are 0 sensitivity, 1 invert, 2 vibration and 3 skin, clamped to
							// 0..3. selectedSoundIndex is shared with the other option pages, and
							// each of them sets it when entered.
							selectedSoundIndex--;
							if (selectedSoundIndex < 0)
								selectedSoundIndex = 0;
							SvSoundPlayList.PlaySoundEffektPlayList("menu_focus");
						}
						else if (gameInput.MenuDown == true)
						{
							selectedSoundIndex++;
							if (selectedSoundIndex > 3)
								selectedSoundIndex = 3;
							SvSoundPlayList.PlaySoundEffektPlayList("menu_focus");
						}
						// Left
						else if (gameInput.MenuLeft == true)
						{
							switch (selectedSoundIndex)
							{
								// Sound profile

								case 0:
									// Reduce Sensitivity
									NorroFenOptions.gameOptions.playerRotationSensitivity -= 0.05f;
									// Sensitivity steps by 0.05 and is clamped to 0.50..2.00, the
									// range DrawPlayerSettings maps onto its slider.
									if (NorroFenOptions.gameOptions.playerRotationSensitivity < 0.50f)
										NorroFenOptions.gameOptions.playerRotationSensitivity = 0.50f;
									SvSoundPlayList.PlaySoundEffektPlayList("button_select");
									break;

								case 1:
									// invert
									NorroFenOptions.gameOptions.playerUpDownInvert = (NorroFenOptions.gameOptions.playerUpDownInvert == true) ? false : true;
									SvSoundPlayList.PlaySoundEffektPlayList("button_select");
									break;

								case 2:
									// Vibration
									NorroFenOptions.gameOptions.playerVibration = (NorroFenOptions.gameOptions.playerVibration == true) ? false : true;
									SvSoundPlayList.PlaySoundEffektPlayList("button_select");
									break;

								case 3:
									// player
									if (currentProfile.playerSkinType > 0)
									{
										currentProfile.playerSkinType--;
									}
									else
									{
										// Skin type wraps: left from 0 goes to the last skin,
										// GetPlayerSkinCount() - 1, and right from the last goes
										// to 0. It is written straight to the profile, while the
										// other rows edit gameOptions until the page is left.
										currentProfile.playerSkinType = NorroFenPlayer.GetPlayerSkinCount() - 1;
									}
									SvSoundPlayList.PlaySoundEffektPlayList("button_select");
									break;
							}
						}
						// Right
						else if (gameInput.MenuRight == true)
						{
							switch (selectedSoundIndex)
							{
								// Sound profile

								case 0:
									// Increase Sensitivity
									NorroFenOptions.gameOptions.playerRotationSensitivity += 0.05f;
									if (NorroFenOptions.gameOptions.playerRotationSensitivity > 2.00f)
										NorroFenOptions.gameOptions.playerRotationSensitivity = 2.00f;
									SvSoundPlayList.PlaySoundEffektPlayList("button_select");
									break;

								case 1:
									// invert
									NorroFenOptions.gameOptions.playerUpDownInvert = (NorroFenOptions.gameOptions.playerUpDownInvert == true) ? false : true;
									SvSoundPlayList.PlaySoundEffektPlayList("button_select");
									break;

								case 2:
									// Vibration
									NorroFenOptions.gameOptions.playerVibration = (NorroFenOptions.gameOptions.playerVibration == true) ? false : true;
									SvSoundPlayList.PlaySoundEffektPlayList("button_select");
									break;

								case 3:
									// player
									if (currentProfile.playerSkinType < NorroFenPlayer.GetPlayerSkinCount() - 1)
									{
										currentProfile.playerSkinType++;
									}
									else
									{
										currentProfile.playerSkinType = 0;
									}
									SvSoundPlayList.PlaySoundEffektPlayList("button_select");
									break;
							}
						}
						break;

					} // Customize

				// 3D-Display

				case MenuId.DDDDisplay:
					{
						// Up down
						if (gameInput.MenuUp == true)
						{
							// The view type wraps over 0..2 and is written to
							// gameOptions.typeOf3DView on every move; the lobby allows 4 local
							// seats for 0 and 2 otherwise.
							selectedSoundIndex--;
							if (selectedSoundIndex < 0)
								selectedSoundIndex = 2;
							NorroFenOptions.gameOptions.typeOf3DView = selectedSoundIndex;
							SvSoundPlayList.PlaySoundEffektPlayList("menu_focus");
						}
						else if (gameInput.MenuDown == true)
						{
							selectedSoundIndex++;
							if (selectedSoundIndex > 2)
								selectedSoundIndex = 0;
							NorroFenOptions.gameOptions.typeOf3DView = selectedSoundIndex;
							SvSoundPlayList.PlaySoundEffektPlayList("menu_focus");
						}
						break;

					} // 3D-Display

				// Erase Game

				case MenuId.EraseGame:
					{
						// First stage
						if (gameInput.btPressedButtonA())
						{
							// Erasing takes three presses in order: A moves state 0 to 1, Y moves
							// 1 to 2, and A in state 2 erases. A in state 1 and Y in any other
							// state do nothing, and building the Options menu resets the state to
							// 0.
							switch (eraseGameState)
							{
								case 0:
									// Wait for second erase check
									eraseGameState = 1;
									SvSoundPlayList.PlaySoundEffektPlayList("button_select");
									break;

								case 2:
									// Exit
									SvSoundPlayList.PlaySoundEffektPlayList("button_select");

									// Erase settings
									NorroFenOptions.gameOptions = new NorroFenOptions(0);
									// Fresh default options replace the current ones, and volumes
									// and the visible area are re-applied from them so the change
									// shows at once.
									SvSoundPlayList.volumeSoundBackground = NorroFenOptions.gameOptions.volumeSoundBackground;
									SvSoundPlayList.volumeSoundEffect = NorroFenOptions.gameOptions.volumeSoundEffect;
									SvSoundPlayList.soundBackground.SetVolume(NorroFenOptions.gameOptions.volumeSoundBackground);
									screenManager.titleSafeArea.X = NorroFenOptions.gameOptions.titleSafeAreaX;
									screenManager.CalculateTitleSafeAreaHeightFromWidth();

									// Erase settings, profiles, score and ranks
									SvPlayerProfiles.playersProfileList.Clear();

									// Save
									NorroFenOptions.SaveGameOptionsToFile(NorroFenOptions.gameOptions, new FileSaving_Delegate(FileSaving_Event));
									// The reset options and the emptied profile list are both
									// saved, then the current profile is fetched again for the
									// signed-in tag because the list it came from was cleared.
									SvPlayerProfiles.SavePlayerProfilesToFile(new FileSaving_Delegate(FileSaving_Event));

									// Reset profiles
									currentProfile = SvPlayerProfiles.GetProfileForLocalPlayer(SvPlayerStatus.GetSignedInGamerTag(), PLAYERTYPE.Local);

									// Return
									eraseGameState = 0;
									OnSelectedMenu(MenuId.Back);
									break;
							}
						}
						else if (gameInput.btPressedButtonY() && eraseGameState == 1)
						{
							// Wait for second erase check
							eraseGameState = 2;
							SvSoundPlayList.PlaySoundEffektPlayList("button_select");
						}
						break;

					} // Erase Game
			}

			// Exit game

			switch ((MenuId)selectedMenu.menuId)
			{
				case MenuId.Exit:
					{
						// Check 'Yes ?'
						if (gameInput.btPressedButtonA())
						{
							// The Exit page quits only on A; the exit button leaves it through the
							// page handling above.
							OnExit();
						}
						break;
					}
			}
		}

		/// <summary>
		/// Update game presence mode
		/// </summary>
		public override void UpdateGamerPresenceMode()
		{
			// Outside the lobby every signed-in gamer gets the menu presence. In the lobby only
			// local network gamers signed in to Live are marked Host or Guest by this machine's
			// session role, and nothing changes without a session.
			if (selectedMenu.menuId != MenuId.Lobby)
			{
				SvPlayerStatus.SetSignedInGamersPresenceMode(GamerPresenceMode.MovingThroughtMenus);
			}
			else
			{
				// Check network roles
				if (SvNetworkSession.networkSession != null)
				{
					// Change gamer presence role, must be marked as role like "Host" or "Gamer"
					foreach (LocalNetworkGamer localNetworkGamer in SvNetworkSession.networkSession.LocalGamers)
					{
						// LiveGamers, presence mode only
						SignedInGamer signedInGamer = localNetworkGamer.SignedInGamer;
						if (signedInGamer != null && signedInGamer.IsSignedInToLive == true)
						{
							if (SvNetworkSession.networkSession.IsHost)
							{
								signedInGamer.Presence.PresenceMode = GamerPresenceMode.Host;
							}
							else
							{
								signedInGamer.Presence.PresenceMode = GamerPresenceMode.Guest;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Update the game menu lists
		/// </summary>
		void UpdateMenuListGameTypeOfGame(MenuId startMenuId)
		{
			// Reset
			selectMapIndex = 0;

			// Remove back
			selectedMenu.RemoveMenuItem(MenuId.Back);
			// The old Back entry is removed so it can be re-added last; between AddBegin and
			// AddEnd the start entry and the settings for the current game type are added.
			selectedMenu.AddBegin();

			// Select type of game
			switch ((GAMETYPE)NorroFenOptions.gameOptions.gameTypeOfGame)
			{
				case GAMETYPE.DEATHMATCH:
					// Selection items for death match

					// Event instruction to create or/and start match
					selectedMenu.AddChild("Start DeathMatch", startMenuId, MenuItemType.Hide);
					// Map
					selectedMenu.AddChild("Map", MenuId.GameMap, MenuItemType.Setting);
					// Invite mode
					if (selectedMenu.menuId == MenuId.CreateGameLive)
					{
						// Private slots are offered only on the Live create menu.
						selectedMenu.AddChild("Private Invite", MenuId.PrivateSlots, MenuItemType.Setting);
					}
					// Bots
					selectedMenu.AddChild("Number of bots", MenuId.BotsCount, MenuItemType.Setting);
					// Level
					selectedMenu.AddChild("Level", MenuId.BotLevel, MenuItemType.Setting);
					// Time limit
					selectedMenu.AddChild("Time limit", MenuId.TimeLimit, MenuItemType.Setting);
					// Kill limit
					selectedMenu.AddChild("Kill limit", MenuId.KillLimit, MenuItemType.Setting);

					// Select map index
					for (Int16 i = 0; i < SvMenuScreen.MapListOrderDeathMatch.Length; i++)
					{
						// Select default map to start with
						if (SvMenuScreen.MapListOrderDeathMatch[i] == NorroFenOptions.gameOptions.gameMapIndex)
						{
							// selectMapIndex is set to the stored map's position so left and right
							// continue from it; if the stored id is not in the list,
							// selectMapIndex stays 0 and showMapIndex keeps its old value.
							selectMapIndex = i;
							showMapIndex = (Int16)SvMenuScreen.MapListOrderDeathMatch[i];
							break;
						}
					}
					break;

				case GAMETYPE.MISSION:
					// Selection items for mission

					// Event instruction to create or/and start match
					selectedMenu.AddChild("Start Mission", startMenuId, MenuItemType.Hide);
					// Map
					selectedMenu.AddChild("Map", MenuId.MissionMap, MenuItemType.Setting);
					// Invite mode
					if (selectedMenu.menuId == MenuId.CreateGameLive)
					{
						// Mission clamps stored private slots to 3 here, since the value may still
						// hold a deathmatch setting up to 7.
						selectedMenu.AddChild("Private Invite", MenuId.PrivateSlots, MenuItemType.Setting);

						// Mission has max 3 possible player invitations
						if (NorroFenOptions.gameOptions.gamePrivateGamerSlots > 3)
							NorroFenOptions.gameOptions.gamePrivateGamerSlots = 3;
					}
					// Level
					selectedMenu.AddChild("Level", MenuId.MissionLevel, MenuItemType.Setting);
					// Bots
					selectedMenu.AddChild("Bots in Team", MenuId.MissionAddBots, MenuItemType.Setting);

					// Select map index
					for (Int16 i = 0; i < SvMenuScreen.MapListOrderMission.Length; i++)
					{
						// Select default map to start with
						if (SvMenuScreen.MapListOrderMission[i] == NorroFenOptions.gameOptions.gameMissionMapIndex)
						{
							selectMapIndex = i;
							showMapIndex = (Int16)SvMenuScreen.MapListOrderMission[i];
							break;
						}
					}
					break;
			}

			// Finally back
			selectedMenu.AddChild("Back", MenuId.Back);
			selectedMenu.AddEnd();
		}

		/// <summary>
		/// Entry play method
		/// </summary>
		void OnSelectEntry(int entryIndex)
		{
			// Show level screen
			if (entryIndex >= 0 && entryIndex < selectedMenu.childMenuItems.Count())
			{
				// Out-of-range indices are ignored; a valid one is turned into the child's menuId,
				// which OnSelectedMenu then looks up again among the children.
				OnSelectedMenu(selectedMenu.childMenuItems[entryIndex].menuId);
			}
		}

		/// <summary>
		/// Entry plasy method
		/// </summary>
		void OnSelectedMenu(MenuId menuId)
		{
			// Go back
			if (menuId == MenuId.Back || menuId == MenuId.BackSilent)
			{
				// Back to default, something went wrong if empty

				selectedMenu = MenuPopFromStack();

				// Switch back two levels

				switch ((MenuId)selectedMenu.menuId)
				{
					// Quick, join and start entries are one step on the way into the lobby:
					// entering them pushes the parent menu, and entering their Lobby child pushes
					// the entry itself. Back from the lobby pops to that entry, so a second pop is
					// needed, e.g. Lobby pops StartGameLive and then the Create Game menu it came
					// from.
					case MenuId.QuickMatch:

					case MenuId.JoinGameLive:
					case MenuId.JoinGameLink:
					case MenuId.JoinInvited:

					case MenuId.StartGameLive:
					case MenuId.StartGameLink:
					case MenuId.StartGameLocal:

						// Back to deathmatch or mission
						selectedMenu = MenuPopFromStack();
						break;
					default:
						// Back to root
						break;
				}
			}
			else
			{

				// Serach sub item and enter, no back function for limited storage

				bool childFound = false;

				// Entering a child pushes the current menu so Back can return to it; the help text
				// stored on that item is restored by MenuPopFromStack.
				for (int i = 0; i < selectedMenu.childMenuItems.Count; i++)
				{
					if (selectedMenu.childMenuItems[i].menuId == menuId)
					{
						// Back
						MenuPushToStack(selectedMenu);
						menuHelpText = "";
						//
						selectedMenu = selectedMenu.childMenuItems[i];
						childFound = true;
						break;
					}
				}
				// When no child has the id, a fresh SvMenuItem replaces the selection, and the
				// switch below acts on that item's menuId.
				if (childFound == false)
					selectedMenu = new SvMenuItem();
			}

			// Reset

			if (selectedMenu.menuId != MenuId.Lobby)
			{
				// End any currect joinParty session ?
				if (SvNetworkSession.invitedSession == null)
				{
					// Any selection other than the lobby ends the current session unless an invite
					// is waiting, clears the world's host flag and resets the start flags, so
					// Update no longer drives a start.
					SvNetworkSession.EndSession();
				}

				// Stop load game worker thread
				if (NorroFenWorld.gameWorld != null)
					NorroFenWorld.gameWorld.isHost = false;
				gameStarting = false;
				gameCreate = false;
				gameReturn = false;
			}

			// Check main menu

			if ((MenuId)selectedMenu.menuId == MenuId.Empty)
			{
				// Unlock player controller
				SvPlayerStatus.LockPlayerController(false);
			}
			else
			{
				// Lock player controller
				SvPlayerStatus.LockPlayerController(true);

				// Update current profile
				currentProfile = SvPlayerProfiles.GetProfileForLocalPlayer(SvPlayerStatus.GetSignedInGamerTag(), PLAYERTYPE.Local);
			}

			// Update helptext
			switch ((MenuId)selectedMenu.menuId)
			{
				//
				case MenuId.Empty:
					// Building the root clears the whole stack. The full-game entry appears only
					// in trial mode, and the invite entry is put first only while an invited
					// session waits.
					MenuCallStackType.Clear();
					selectedMenu.AddBegin();
					if (trialMode == true)
					{
						selectedMenu.AddChild("Get Full Game", MenuId.UnlockFullGame);
					}
					if (SvNetworkSession.invitedSession != null)
					{
						selectedMenu.AddChildFirst("Join Invited Game", MenuId.JoinInvited, MenuItemType.Hide);
					}
					selectedMenu.AddChild("DeathMatch", MenuId.DeathMatch);
					selectedMenu.AddChild("Mission", MenuId.Mission);
					selectedMenu.AddChild("Customize", MenuId.Customize, MenuItemType.Hide);
					selectedMenu.AddChild("Options", MenuId.Options);
					selectedMenu.AddChild("Credit", MenuId.CreditMenu);
					selectedMenu.AddChild("Exit", MenuId.Exit, MenuItemType.Hide);
					selectedMenu.AddEnd();
					selectedMenu.AddHelpText(textMenuHelpText);
					menuHelpText = textMenuHelpText;
					break;

				// Selection type game

				case MenuId.DeathMatch:
				case MenuId.Mission:
				case MenuId.NetworkPlay:
					// DeathMatch and Mission store the game type that every later create, join and
					// lobby step reads; NetworkPlay keeps the stored type. Sign In is listed only
					// when signed out.
					if (selectedMenu.menuId == MenuId.DeathMatch)
					{
						NorroFenOptions.gameOptions.gameTypeOfGame = (int)GAMETYPE.DEATHMATCH;
					}
					else if (selectedMenu.menuId == MenuId.Mission)
					{
						NorroFenOptions.gameOptions.gameTypeOfGame = (int)GAMETYPE.MISSION;
					}

					// Select type of network
					selectedMenu.AddBegin();
					if (loginState == SvPlayerStatus.PlayerLoginState.SignedOut)
					{
						selectedMenu.AddChild("Sign In", MenuId.SignIn);
					}
					selectedMenu.AddChild("Xbox LIVE", MenuId.XboxLIVENetwork);
					selectedMenu.AddChild("Local Network", MenuId.LocalNetwork);
					selectedMenu.AddChild("Local", MenuId.LocalPlay);
					selectedMenu.AddChild("Back", MenuId.Back);
					selectedMenu.AddEnd();
					selectedMenu.AddHelpText(textMenuHelpText);
					menuHelpText = textMenuHelpText;
					break;

				// In trial mode network play is replaced by the offer: OnShowOffer opens the
				// marketplace or the sign-in, and MenuGetFromStack leaves this entry with focus on
				// UnlockFullGame.
				case MenuId.XboxLIVENetwork:
					//
					// Handle trial mode
					//
					if (trialMode == true)
					{
						// Reset
						OnShowOffer();
						//
						MenuGetFromStack(MenuId.UnlockFullGame);
						return;
					}
					switch (loginState)
					{
						case SvPlayerStatus.PlayerLoginState.SignedInLive:
							// Everything ok

							selectedMenu.AddBegin();

							// Quick Match is offered only for deathmatch.
							if (NorroFenOptions.gameOptions.gameTypeOfGame == (int)GAMETYPE.DEATHMATCH)
							{
								// Join quick match player vs player
								selectedMenu.AddChild("Quick Match", MenuId.QuickMatch);
							}
							// Select one of the other alternatives
							selectedMenu.AddChild("Join Game", MenuId.JoinGameLive, MenuItemType.Hide);
							selectedMenu.AddChild("Create Game", MenuId.CreateGameLive);
							selectedMenu.AddChild("Back", MenuId.Back);
							selectedMenu.AddEnd();
							selectedMenu.AddHelpText(textMenuHelpText);
							menuHelpText = textMenuHelpText;
							break;

						// Any state other than SignedInLive opens a Live-only sign-in and leaves
						// the entry with focus on Sign In.
						case SvPlayerStatus.PlayerLoginState.SignedIn:
						default:
							// Sign in for live network
							OnSignIn(true);
							MenuGetFromStack(MenuId.SignIn);
							break;
					}
					break;

				case MenuId.LocalNetwork:
					//
					// Handle trial mode
					//
					if (trialMode == true)
					{
						// Reset
						OnShowOffer();
						//
						MenuGetFromStack(MenuId.UnlockFullGame);
						return;
					}
					switch (loginState)
					{
						// Local network play accepts every signed-in state, guests included; only
						// a signed-out player is sent to the sign-in.
						case SvPlayerStatus.PlayerLoginState.SignedInLive:
						case SvPlayerStatus.PlayerLoginState.SignedIn:
						case SvPlayerStatus.PlayerLoginState.SignedInGuest:
							// Everything ok
							selectedMenu.AddBegin();
							// Select one of the other alternatives
							selectedMenu.AddChild("Join Game", MenuId.JoinGameLink, MenuItemType.Hide);
							selectedMenu.AddChild("Create Game", MenuId.CreateGameLink);
							selectedMenu.AddChild("Back", MenuId.Back);
							selectedMenu.AddEnd();
							selectedMenu.AddHelpText(textMenuHelpText);
							menuHelpText = textMenuHelpText;
							break;

						case SvPlayerStatus.PlayerLoginState.SignedOut:
						default:
							// Sign in for local network
							OnSignIn(false);
							MenuGetFromStack(MenuId.SignIn);
							break;
					}
					break;

				// The full settings list is added here, then UpdateMenuListGameTypeOfGame is
				// called with StartGameLocal; it removes Back and adds the start entry and the
				// settings for the current game type before adding Back again.
				case MenuId.LocalPlay:
					// Everything ok
					selectedMenu.AddBegin();
					switch ((GAMETYPE)NorroFenOptions.gameOptions.gameTypeOfGame)
					{
						case GAMETYPE.DEATHMATCH:
							selectedMenu.AddChild("Start DeathMatch", MenuId.StartGameLocal, MenuItemType.Hide);
							break;
						case GAMETYPE.MISSION:
							selectedMenu.AddChild("Start Mission", MenuId.StartGameLocal, MenuItemType.Hide);
							break;
					}
					selectedMenu.AddChild("Start", MenuId.StartGameLocal, MenuItemType.Hide);

					// Map
					selectedMenu.AddChild("Map", MenuId.GameMap, MenuItemType.Setting);

					// Bots
					selectedMenu.AddChild("Number of bots", MenuId.BotsCount, MenuItemType.Setting);

					// Level
					selectedMenu.AddChild("Level", MenuId.BotLevel, MenuItemType.Setting);

					// Time limit
					selectedMenu.AddChild("Time limit", MenuId.TimeLimit, MenuItemType.Setting);

					// Kill limit
					selectedMenu.AddChild("Kill limit", MenuId.KillLimit, MenuItemType.Setting);

					// Map
					selectedMenu.AddChild("Map", MenuId.MissionMap, MenuItemType.Setting);

					// Level
					selectedMenu.AddChild("Level", MenuId.MissionLevel, MenuItemType.Setting);

					// Bots
					selectedMenu.AddChild("Bots in Team", MenuId.MissionAddBots, MenuItemType.Setting);

					//
					selectedMenu.AddChild("Back", MenuId.Back);
					selectedMenu.AddEnd();
					selectedMenu.AddHelpText(textMenuHelpText);
					menuHelpText = textMenuHelpText;

					// Update
					UpdateMenuListGameTypeOfGame(MenuId.StartGameLocal);
					break;

				// eraseGameState is reset whenever Options is built, so a half-done erase
				// confirmation does not carry over to the next visit.
				case MenuId.Options:
					{
						// GUI
						eraseGameState = 0;
						selectedMenu.AddBegin();
						selectedMenu.AddChild("Screen Area", MenuId.ScreenSafeArea, MenuItemType.Hide);
						selectedMenu.AddChild("Audio", MenuId.Audio, MenuItemType.Hide);
						selectedMenu.AddChild("Controls", MenuId.Controls, MenuItemType.Hide);
						selectedMenu.AddChild("3D-Display", MenuId.DDDDisplay, MenuItemType.Hide);
						selectedMenu.AddChild("Erase", MenuId.EraseGame, MenuItemType.Hide);
						selectedMenu.AddChild("Back", MenuId.Back);
						selectedMenu.AddEnd();
						selectedMenu.AddHelpText(textMenuHelpText);
						menuHelpText = textMenuHelpText;
						break;
					}

				// Credits

				case MenuId.CreditMenu:
					{
						// GUI
						selectedMenu.AddBegin();
						selectedMenu.AddChild("Credits", MenuId.Credits, MenuItemType.Hide);
						selectedMenu.AddChild("Tell A Friend", MenuId.TellAFriend);
						selectedMenu.AddChild("Review Game", MenuId.ReviewGame, MenuItemType.Hide);
						selectedMenu.AddChild("Back", MenuId.Back);
						selectedMenu.AddEnd();
						selectedMenu.AddHelpText(textMenuHelpText);
						menuHelpText = textMenuHelpText;
						break;
					}

				// SubMenu

				case MenuId.Credits:
					{
						// Show goback option
						creditPosition = new Vector2(500, rectScreen.Height);
						menuHelpText = textBackToMenu;
						break;
					}

				case MenuId.TellAFriend:
					{
						// Show message and go back
						OnTellAFriend();
						// Tell A Friend is an action, not a page: after opening the message, Back
						// pops straight to the Credit menu.
						OnSelectedMenu(MenuId.Back);
						break;
					}

				case MenuId.ReviewGame:
					{
						// Show goback option
						menuHelpText = textBackToMenu;
						break;
					}

				case MenuId.UnlockFullGame:
					{
						// Unlock full game
						OnShowOffer();
						MenuGetFromStack(MenuId.UnlockFullGame);
						break;
					}

				// This sign-in is not limited to Live profiles.
				case MenuId.SignIn:
					{
						// Sign in for local network or live network
						OnSignIn(false);
						MenuGetFromStack(MenuId.SignIn);
						break;
					}


				//
				// Create game
				//

				case MenuId.QuickMatch:

					// Search player match sessions of any type of game
					SvNetworkSession.sessionType = NetworkSessionType.PlayerMatch;
					// Game type 0 is stored for the search, and joinQuickMatchState 0 starts the
					// search state machine that the lobby runs once the local player is ready.
					SvNetworkSession.typeOfGame = 0;

					// Join on quick match search
					SvNetworkSession.joinQuickMatch = true;
					SvNetworkSession.joinQuickMatchState = 0;

					// Show empty lobby
					selectedMenu.AddBegin();
					selectedMenu.AddChild("Lobby", MenuId.Lobby, MenuItemType.Hide);
					selectedMenu.AddEnd();
					selectedMenu.AddHelpText("");
					menuHelpText = "";

					// Join local player one
					NorroFenPlayer.AddFirstPlayerToLobbyList(NorroFenWorld.gameWorld.content);

					// Join 
					OnSelectedMenu(MenuId.Lobby);
					break;

				// The start entry id is picked from the menu kind, StartGameLive for Live and
				// StartGameLink for local network, so the start step knows which session type to
				// create.
				case MenuId.CreateGameLive:
				case MenuId.CreateGameLink:
					// Source menuid
					MenuId menuIdStartGame = (selectedMenu.menuId == MenuId.CreateGameLive)
							? MenuId.StartGameLive : MenuId.StartGameLink;

					// Show actions and options
					selectedMenu.AddBegin();

					// Event instruction to create or/and start match
					switch ((GAMETYPE)NorroFenOptions.gameOptions.gameTypeOfGame)
					{
						case GAMETYPE.DEATHMATCH:
							selectedMenu.AddChild("Start DeathMatch", menuIdStartGame);
							break;

						case GAMETYPE.MISSION:
							selectedMenu.AddChild("Start Mission", menuIdStartGame);
							break;
					}
					// Map
					selectedMenu.AddChild("Map", MenuId.GameMap, MenuItemType.Setting);
					// Invite mode
					if (selectedMenu.menuId == MenuId.CreateGameLive)
					{
						selectedMenu.AddChild("Private Invite", MenuId.PrivateSlots, MenuItemType.Setting);
					}
					// Bots
					selectedMenu.AddChild("Number of bots", MenuId.BotsCount, MenuItemType.Setting);
					// Level
					selectedMenu.AddChild("Level", MenuId.BotLevel, MenuItemType.Setting);
					// Time limit
					selectedMenu.AddChild("Time limit", MenuId.TimeLimit, MenuItemType.Setting);
					// Kill limit
					selectedMenu.AddChild("Kill limit", MenuId.KillLimit, MenuItemType.Setting);
					// Mission map
					selectedMenu.AddChild("Map", MenuId.MissionMap, MenuItemType.Setting);
					// Mission level
					selectedMenu.AddChild("Level", MenuId.MissionLevel, MenuItemType.Setting);
					// Mission bots
					selectedMenu.AddChild("Bots in Team", MenuId.MissionAddBots, MenuItemType.Setting);
					// Finally back
					selectedMenu.AddChild("Back", MenuId.Back);
					selectedMenu.AddEnd();
					selectedMenu.AddHelpText(textMenuHelpText);
					menuHelpText = textMenuHelpText;

					// Update
					UpdateMenuListGameTypeOfGame(menuIdStartGame);
					break;

				// A local start checks map rank only for non-mission games; a rejected map sends
				// the menu back without starting.
				case MenuId.StartGameLocal:

					// Check map owned
					if (NorroFenOptions.gameOptions.gameTypeOfGame != (int)GAMETYPE.MISSION && IsGameMapValid(NorroFenOptions.gameOptions.gameMapIndex) != true)
					{
						OnSelectedMenu(MenuId.Back);
						break;
					}

					SvNetworkSession.joinQuickMatch = false;
					SvNetworkSession.IsLiveGame = false;

					// Start play and go to lobby for settings
					selectedMenu.AddBegin();
					selectedMenu.AddChild("Lobby", MenuId.Lobby, MenuItemType.Hide);
					selectedMenu.AddEnd();
					selectedMenu.AddHelpText("");
					menuHelpText = "";

					// Select world parameters before lobby loading world data
					SelectWorldParams();

					// Join local player one
					NorroFenPlayer.AddFirstPlayerToLobbyList(NorroFenWorld.gameWorld.content);

					// Save config for better starting next time
					NorroFenOptions.SaveGameOptionsToFile(NorroFenOptions.gameOptions, new FileSaving_Delegate(FileSaving_Event));

					// Now go for it
					OnSelectedMenu(MenuId.Lobby);
					// sessionType is set to Local only after the lobby entry has run.
					SvNetworkSession.sessionType = NetworkSessionType.Local;
					break;

				// The rank check uses gameOptions.gameMapIndex; a map that IsGameMapValid rejects
				// returns to the previous menu without starting.
				case MenuId.StartGameLive:

					// Check map owned
					if (IsGameMapValid(NorroFenOptions.gameOptions.gameMapIndex) != true)
					{
						OnSelectedMenu(MenuId.Back);
						break;
					}

					SvNetworkSession.joinQuickMatch = false;
					SvNetworkSession.IsLiveGame = true;

					// Check values for safeness in network sync
					if (NorroFenOptions.gameOptions.gameBotLevel == NorroFenPlayer.BOT_LEVEL_HIDE)
						NorroFenOptions.gameOptions.gameBotLevel = NorroFenPlayer.BOT_LEVEL_PACIFIST;

					// Start play and go to lobby for settings
					selectedMenu.AddBegin();
					selectedMenu.AddChild("Lobby", MenuId.Lobby, MenuItemType.Hide);
					selectedMenu.AddEnd();
					selectedMenu.AddHelpText("");
					menuHelpText = "";

					// Select world parameters before lobby loading world data
					SelectWorldParams();

					// Save config for better starting next time
					NorroFenOptions.SaveGameOptionsToFile(NorroFenOptions.gameOptions, new FileSaving_Delegate(FileSaving_Event));

					// Join local player one
					NorroFenPlayer.AddFirstPlayerToLobbyList(NorroFenWorld.gameWorld.content);

					// Now go for it
					OnSelectedMenu(MenuId.Lobby);

					// Start network session
					switch ((GAMETYPE)NorroFenOptions.gameOptions.gameTypeOfGame)
					{
						case GAMETYPE.DEATHMATCH:
							// Default values
							IAsyncResult asyncResultCreateDeathMatch;
							// The lobby is entered before the session exists, so it first shows
							// values from the options. The session is then created asynchronously
							// for up to 8 players with the options' private slots, and
							// SessionCreated runs when the busy popup completes.
							asyncResultCreateDeathMatch = SvNetworkSession.CreateSession(
								NetworkSessionType.PlayerMatch,
								NorroFenOptions.gameOptions.gameTypeOfGame,
								NorroFenOptions.gameOptions.gameMapIndex,
								NorroFenOptions.gameOptions.gameBotsCount,
								NorroFenOptions.gameOptions.gameBotLevel,
								NorroFenOptions.gameOptions.gameTimeLimit,
								NorroFenOptions.gameOptions.gameKillLimit,
								8,
								(int)NorroFenOptions.gameOptions.gamePrivateGamerSlots,

								new LoadLobbyCallbackEvent(NorroFenWorld.EndGameLoadLobbyScreen),
								new ShowErrorMessagesCallbackEvent(NorroFenWorld.ShowErrorMessageBox)
							);
							if (asyncResultCreateDeathMatch != null)
							{
								SvNetworkBusyScreen svNetworkBusyScreen;
								svNetworkBusyScreen = new SvNetworkBusyScreen("Creating a online game...", asyncResultCreateDeathMatch);
								svNetworkBusyScreen.OperationCompleted += SvNetworkSession.SessionCreated;
								SvScreenManager.instance.AddPopUpScreen(svNetworkBusyScreen);
							}
							break;
						case GAMETYPE.MISSION:
							// Default values
							IAsyncResult asyncResultCreateMission;
							// Missions use at most 4 players and no time or kill limit, with 3
							// bots when bots are added and the mission level plus one, the same
							// values SelectWorldParams uses.
							asyncResultCreateMission = SvNetworkSession.CreateSession(
								NetworkSessionType.PlayerMatch,
								NorroFenOptions.gameOptions.gameTypeOfGame,
								NorroFenOptions.gameOptions.gameMissionMapIndex,
								(Int16)((NorroFenOptions.gameOptions.gameMissionAddBots == true) ? 3 : 0),
								(Int16)(NorroFenOptions.gameOptions.gameMissionLevel + 1),
								0,
								0,
								4,
								(int)NorroFenOptions.gameOptions.gamePrivateGamerSlots,

								new LoadLobbyCallbackEvent(NorroFenWorld.EndGameLoadLobbyScreen),
								new ShowErrorMessagesCallbackEvent(NorroFenWorld.ShowErrorMessageBox)
							);
							if (asyncResultCreateMission != null)
							{
								SvNetworkBusyScreen svNetworkBusyScreen;
								svNetworkBusyScreen = new SvNetworkBusyScreen("Creating a online game...", asyncResultCreateMission);
								svNetworkBusyScreen.OperationCompleted += SvNetworkSession.SessionCreated;
								SvScreenManager.instance.AddPopUpScreen(svNetworkBusyScreen);
							}
							break;
					}
					break;

				case MenuId.StartGameLink:

					// Check map owned
					if (IsGameMapValid(NorroFenOptions.gameOptions.gameMapIndex) != true)
					{
						OnSelectedMenu(MenuId.Back);
						break;
					}

					SvNetworkSession.joinQuickMatch = false;
					SvNetworkSession.IsLiveGame = false;

					// Check values for safeness in network sync
					if (NorroFenOptions.gameOptions.gameBotLevel == NorroFenPlayer.BOT_LEVEL_HIDE)
						NorroFenOptions.gameOptions.gameBotLevel = NorroFenPlayer.BOT_LEVEL_PACIFIST;

					// Start play and go to lobby for settings
					selectedMenu.AddBegin();
					selectedMenu.AddChild("Lobby", MenuId.Lobby, MenuItemType.Hide);
					selectedMenu.AddEnd();
					selectedMenu.AddHelpText("");
					menuHelpText = "";

					// Select world parameters before lobby loading world data
					SelectWorldParams();

					// Join local player one
					NorroFenPlayer.AddFirstPlayerToLobbyList(NorroFenWorld.gameWorld.content);

					// Save config for better starting next time
					NorroFenOptions.SaveGameOptionsToFile(NorroFenOptions.gameOptions, new FileSaving_Delegate(FileSaving_Event));

					// Now go for it
					OnSelectedMenu(MenuId.Lobby);

					// Start network session
					switch ((GAMETYPE)NorroFenOptions.gameOptions.gameTypeOfGame)
					{
						case GAMETYPE.DEATHMATCH:
							IAsyncResult asyncResultCreateDeathMatch;
							// Local network sessions use SystemLink and reserve no private slots.
							asyncResultCreateDeathMatch = SvNetworkSession.CreateSession(
								NetworkSessionType.SystemLink,
								NorroFenOptions.gameOptions.gameTypeOfGame,
								NorroFenOptions.gameOptions.gameMapIndex,
								NorroFenOptions.gameOptions.gameBotsCount,
								NorroFenOptions.gameOptions.gameBotLevel,
								NorroFenOptions.gameOptions.gameTimeLimit,
								NorroFenOptions.gameOptions.gameKillLimit,
								8,
								0,

								new LoadLobbyCallbackEvent(NorroFenWorld.EndGameLoadLobbyScreen),
								new ShowErrorMessagesCallbackEvent(NorroFenWorld.ShowErrorMessageBox)
							);
							if (asyncResultCreateDeathMatch != null)
							{
								SvNetworkBusyScreen svNetworkBusyScreen;
								svNetworkBusyScreen = new SvNetworkBusyScreen("Creating a local network game...", asyncResultCreateDeathMatch);
								svNetworkBusyScreen.OperationCompleted += SvNetworkSession.SessionCreated;
								SvScreenManager.instance.AddPopUpScreen(svNetworkBusyScreen);
							}
							break;

						case GAMETYPE.MISSION:
							IAsyncResult asyncResultCreateMission;
							asyncResultCreateMission = SvNetworkSession.CreateSession(
								NetworkSessionType.SystemLink,
								NorroFenOptions.gameOptions.gameTypeOfGame,
								NorroFenOptions.gameOptions.gameMissionMapIndex,
								(Int16)((NorroFenOptions.gameOptions.gameMissionAddBots == true) ? 3 : 0),
								(Int16)(NorroFenOptions.gameOptions.gameMissionLevel + 1),
								0,
								0,
								4,
								0,

								new LoadLobbyCallbackEvent(NorroFenWorld.EndGameLoadLobbyScreen),
								new ShowErrorMessagesCallbackEvent(NorroFenWorld.ShowErrorMessageBox)
							);
							if (asyncResultCreateMission != null)
							{
								SvNetworkBusyScreen svNetworkBusyScreen;
								svNetworkBusyScreen = new SvNetworkBusyScreen("Creating a local network game...", asyncResultCreateMission);
								svNetworkBusyScreen.OperationCompleted += SvNetworkSession.SessionCreated;
								SvScreenManager.instance.AddPopUpScreen(svNetworkBusyScreen);
							}
							break;
					}
					break;

				//
				// Join game
				//

				case MenuId.JoinGameLive:
					// Join live game
					{
						// A Live join adds the first local player to the lobby list before
						// searching, then shows the results screen and a busy popup that calls
						// SessionsFound; the stored game type narrows the search.
						SvNetworkSession.joinQuickMatch = false;
						SvNetworkSession.IsLiveGame = true;

						// Add lobby access
						selectedMenu.AddBegin();
						selectedMenu.AddChild("Lobby", MenuId.Lobby, MenuItemType.Hide);
						selectedMenu.AddEnd();
						menuHelpText = "Select online game ¤25' Scroll with ¤60!";
						selectedMenu.AddHelpText(menuHelpText);

						// Select spawn point and equiptment
						NorroFenPlayer.AddFirstPlayerToLobbyList(NorroFenWorld.gameWorld.content);

						// Show message
						SvSearchResultsScreen openScreen;
						openScreen = new SvSearchResultsScreen(NetworkSessionType.PlayerMatch);
						openScreen.screenManager = SvScreenManager.instance;

						// Search
						SvScreenManager.instance.AddPopUpScreen(openScreen);

						// Start search
						IAsyncResult asyncResult;
						asyncResult = SvNetworkSession.FindSession(NetworkSessionType.PlayerMatch, NorroFenOptions.gameOptions.gameTypeOfGame);
						if (asyncResult != null)
						{
							SvNetworkBusyScreen svNetworkBusyScreen;
							svNetworkBusyScreen = new SvNetworkBusyScreen("Searching for a online game...", asyncResult);
							svNetworkBusyScreen.OperationCompleted += SvNetworkSession.SessionsFound;
							SvScreenManager.instance.AddPopUpScreen(svNetworkBusyScreen);
						}

						break;
					}

				case MenuId.JoinGameLink:
					// Join LAN, link local game
					{
						// Same flow as the Live join, with a SystemLink search and results screen.
						SvNetworkSession.joinQuickMatch = false;
						SvNetworkSession.IsLiveGame = false;

						// Add lobby access
						selectedMenu.AddBegin();
						selectedMenu.AddChild("Lobby", MenuId.Lobby, MenuItemType.Hide);
						selectedMenu.AddEnd();
						menuHelpText = "Select local network game ¤25' Scroll with ¤60!";
						selectedMenu.AddHelpText(menuHelpText);

						// Select spawn point and equiptment
						NorroFenPlayer.AddFirstPlayerToLobbyList(NorroFenWorld.gameWorld.content);

						// Show message
						SvSearchResultsScreen openScreen;
						openScreen = new SvSearchResultsScreen(NetworkSessionType.SystemLink);
						openScreen.screenManager = SvScreenManager.instance;

						// Search
						SvScreenManager.instance.AddPopUpScreen(openScreen);

						// Start search
						IAsyncResult asyncResult;
						asyncResult = SvNetworkSession.FindSession(NetworkSessionType.SystemLink, NorroFenOptions.gameOptions.gameTypeOfGame);
						if (asyncResult != null)
						{
							SvNetworkBusyScreen svNetworkBusyScreen;
							svNetworkBusyScreen = new SvNetworkBusyScreen("Searching for a local network game...", asyncResult);
							svNetworkBusyScreen.OperationCompleted += SvNetworkSession.SessionsFound;
							SvScreenManager.instance.AddPopUpScreen(svNetworkBusyScreen);
						}

						break;
					}

				//
				// Join invited
				//

				case MenuId.JoinInvited:
					{
						// Switch game type
						if (SvNetworkSession.invitedSession == null)
						{
							// Lost
							break;
						}

						// Add lobby access
						selectedMenu.AddBegin();
						selectedMenu.AddChild("Lobby", MenuId.Lobby, MenuItemType.Hide);
						selectedMenu.AddEnd();
						selectedMenu.AddHelpText("");
						menuHelpText = "";
						// Clearing invitedSession means the next root menu no longer lists the
						// invite entry, and leaving the lobby later ends sessions again through
						// the reset above.
						SvNetworkSession.invitedSession = null;

						// Go
						OnSelectedMenu(MenuId.Lobby);
						break;
					}

				// Entering the lobby clears the start flags and fills the Lobby values drawn by
				// DrawLobbyScreen: from the session properties when a session holds more than two,
				// otherwise from the options for the current game type. With session data, the
				// world parameters are set from those values too.
				case MenuId.Lobby:					
					gameStarting = false;
					gameCreate = false;
					gameReturn = false;

					// Update network config
					if (SvNetworkSession.networkSession != null)
					{
						// Event networkSession created success
						NetworkSessionProperties gameData = SvNetworkSession.networkSession.SessionProperties;
						if (gameData.Count > 2)
						{
							LobbyMapIndex = (Int16)gameData[SvNetworkSession.SessionPropertyMapId];
							LobbyTimeLimit = (Int16)gameData[SvNetworkSession.SessionPropertyTimeLimit];
							LobbyKillLimit = (Int16)gameData[SvNetworkSession.SessionPropertyKillLimit];

							// Bot count is the low byte of GlobalData and bot level the bits above
							// it, e.g. 0x0104 gives 4 bots at level 1.
							LobbyBotsCount = (Int16)((int)gameData[SvNetworkSession.SessionPropertyGlobalData] & 0xff);
							LobbyBotLevel = (Int16)(((int)gameData[SvNetworkSession.SessionPropertyGlobalData]) >> 8);

							LobbyGameType = (GAMETYPE)gameData[SvNetworkSession.SessionPropertyMatchType];

							// Match index Drawing
							showMapIndex = LobbyMapIndex;

							// Load graphic
							NorroFenWorld.gameWorld.SelectWorldParams(
								LobbyGameType,
								LobbyMapIndex,
								LobbyBotsCount,
								LobbyBotLevel,
								LobbyTimeLimit,
								LobbyKillLimit
							);

						} //gameData.Count > 2
					}
					else
					{
						// Selection
						LobbyGameType = (GAMETYPE)NorroFenOptions.gameOptions.gameTypeOfGame;

						switch ((GAMETYPE)NorroFenOptions.gameOptions.gameTypeOfGame)
						{
							case GAMETYPE.DEATHMATCH:
								LobbyMapIndex = NorroFenOptions.gameOptions.gameMapIndex;
								LobbyTimeLimit = NorroFenOptions.gameOptions.gameTimeLimit;
								LobbyKillLimit = NorroFenOptions.gameOptions.gameKillLimit;
								LobbyBotsCount = NorroFenOptions.gameOptions.gameBotsCount;
								LobbyBotLevel = NorroFenOptions.gameOptions.gameBotLevel;
								break;

							case GAMETYPE.MISSION:
								LobbyMapIndex = NorroFenOptions.gameOptions.gameMissionMapIndex;
								LobbyTimeLimit = 0;
								LobbyKillLimit = 0;
								// Mission lobbies show no limits, 3 bots when bots are added, and
								// level = mission level + 1, e.g. Normal (1) becomes 2.
								LobbyBotsCount = (Int16)((NorroFenOptions.gameOptions.gameMissionAddBots == true) ? 3 : 0);
								LobbyBotLevel = (Int16)(NorroFenOptions.gameOptions.gameMissionLevel + 1);
								break;
						}

						// Match index Drawing
						showMapIndex = LobbyMapIndex;
					}

					// Update lobby instructions
					menuHelpText = "Press ¤25' to Join local player, Press ¤25& to mark/unmark ready. ";
					break;

				// Host settings

				case MenuId.ScreenSafeArea:
					menuHelpText = textBackToMenu;
					break;

				// Account settings

				case MenuId.Audio:
					// The Audio page always starts on the background volume row.
					selectedSoundIndex = 0;
					menuHelpText = textBackToMenu;
					break;

				// Controller settings

				case MenuId.Controls:
					menuHelpText = textBackToMenu;
					break;

				// A preview player is created each time the page is entered, placed at the origin
				// and given the machine gun; Draw poses and renders it every frame. The profile's
				// control settings are copied into gameOptions for editing and copied back when
				// the page is left.
				case MenuId.Customize:
					{
						// Spawn player skin
						playerSkin = new NorroFenPlayer(content, null, PLAYERTYPE.Remote, true, (short)1, NorroFenPlayer.PARENT_ID_NULL, "", 0);
						playerSkin.MovePlayerPosition(Vector3.Zero);
						playerSkin.UpdatePosition();
						playerSkin.playerWeapon.ChangeWeapon(WEAPONITEM.Machinegun, true);

						// Load settings
						NorroFenOptions.gameOptions.playerRotationSensitivity = currentProfile.playerRotationSensitivity;
						NorroFenOptions.gameOptions.playerUpDownInvert = currentProfile.playerUpDownInvert;
						NorroFenOptions.gameOptions.playerVibration = currentProfile.playerVibration;

						//
						selectedSoundIndex = 0;
						menuHelpText = textBackToMenu;
						break;
					}

				case MenuId.DDDDisplay:
					// The row index starts at the stored view type so the highlight begins on the
					// current choice.
					selectedSoundIndex = NorroFenOptions.gameOptions.typeOf3DView;	// Load current setting
					menuHelpText = textBackToMenu;
					break;

				case MenuId.EraseGame:
					menuHelpText = textBackToMenu;
					break;

				// Go back

				case MenuId.Exit:
					// To prevent accidental exit
					menuHelpText = textBackToMenu;
					break;

				//
				// Submenu focus items, no action here
				//
				case MenuId.PrivateSlots:
				case MenuId.TimeLimit:
				case MenuId.KillLimit:
				case MenuId.BotLevel:
				case MenuId.BotsCount:
				case MenuId.GameMap:
				case MenuId.Invite:
				case MenuId.MissionMap:
				case MenuId.MissionLevel:
				case MenuId.MissionAddBots:
					// Setting entries only hold focus; selecting them is blocked in
					// UpdateGameInput, so nothing is built for them here.
					break;
			}
		}

		/// <summary>
		/// Update current worldparameter
		/// </summary>
		void SelectWorldParams()
		{
			// Copies the chosen game settings into the world before the lobby loads data; mission
			// settings become 3 or 0 bots, mission level + 1 and no limits, as for the session.
			switch ((GAMETYPE)NorroFenOptions.gameOptions.gameTypeOfGame)
			{
				case GAMETYPE.DEATHMATCH:
					NorroFenWorld.gameWorld.SelectWorldParams(
						GAMETYPE.DEATHMATCH,
						NorroFenOptions.gameOptions.gameMapIndex,
						NorroFenOptions.gameOptions.gameBotsCount,
						NorroFenOptions.gameOptions.gameBotLevel,
						NorroFenOptions.gameOptions.gameTimeLimit,
						NorroFenOptions.gameOptions.gameKillLimit);
					break;

				case GAMETYPE.MISSION:
					NorroFenWorld.gameWorld.SelectWorldParams(
						GAMETYPE.MISSION,
						NorroFenOptions.gameOptions.gameMissionMapIndex,
						(Int16)((NorroFenOptions.gameOptions.gameMissionAddBots == true) ? 3 : 0),
						(Int16)(NorroFenOptions.gameOptions.gameMissionLevel + 1),
						0,
						0);
					break;
			}
		}

		/// <summary>
		/// Screen open, close mehtod, do what needed
		/// </summary>
		public override void OnScreenCmd(int cmd, int lobbyCause)
		{
			// Only command 1 is handled: input is re-read, the lobby values are refreshed as on
			// entering the lobby, the menu moves according to the cause and session state, then
			// invites are re-enabled, profiles saved and the menu music restarted.
			switch (cmd)
			{
				// Server go on
				case 1:
					// Read client actions
					gameInput.ReadInputStatus();

					// Update profiles
					if (SvNetworkSession.networkSession != null)
					{
						// Event networkSession created success
						NetworkSessionProperties gameData = SvNetworkSession.networkSession.SessionProperties;
						// More than two session properties means the session carries game data,
						// the same test used when entering the lobby.
						if (gameData.Count > 2)
						{
							LobbyMapIndex = (Int16)gameData[SvNetworkSession.SessionPropertyMapId];
							LobbyTimeLimit = (Int16)gameData[SvNetworkSession.SessionPropertyTimeLimit];
							LobbyKillLimit = (Int16)gameData[SvNetworkSession.SessionPropertyKillLimit];

							LobbyBotsCount = (Int16)((int)gameData[SvNetworkSession.SessionPropertyGlobalData] & 0xff);
							LobbyBotLevel = (Int16)(((int)gameData[SvNetworkSession.SessionPropertyGlobalData]) >> 8);

							LobbyGameType = (GAMETYPE)gameData[SvNetworkSession.SessionPropertyMatchType];

							// Match index Drawing
							showMapIndex = LobbyMapIndex;

							// Load graphic
							NorroFenWorld.gameWorld.SelectWorldParams(
								LobbyGameType,
								LobbyMapIndex,
								LobbyBotsCount,
								LobbyBotLevel,
								LobbyTimeLimit,
								LobbyKillLimit
							);
						} //gameData.Count > 2
					}
					else
					{
						// Selection
						LobbyGameType = (GAMETYPE)NorroFenOptions.gameOptions.gameTypeOfGame;

						switch ((GAMETYPE)NorroFenOptions.gameOptions.gameTypeOfGame)
						{
							case GAMETYPE.DEATHMATCH:
								LobbyMapIndex = NorroFenOptions.gameOptions.gameMapIndex;
								LobbyTimeLimit = NorroFenOptions.gameOptions.gameTimeLimit;
								LobbyKillLimit = NorroFenOptions.gameOptions.gameKillLimit;
								LobbyBotsCount = NorroFenOptions.gameOptions.gameBotsCount;
								LobbyBotLevel = NorroFenOptions.gameOptions.gameBotLevel;
								break;

							case GAMETYPE.MISSION:
								LobbyMapIndex = NorroFenOptions.gameOptions.gameMissionMapIndex;
								LobbyTimeLimit = 0;
								LobbyKillLimit = 0;
								LobbyBotsCount = (Int16)((NorroFenOptions.gameOptions.gameMissionAddBots == true) ? 3 : 0);
								LobbyBotLevel = (Int16)(NorroFenOptions.gameOptions.gameMissionLevel + 1);
								break;
						}

						// Match index Drawing
						showMapIndex = LobbyMapIndex;
					}

					//select lobby, cease of error in quick match that does not update global game data !
					if (lobbyCause == (Int16)OnScreenCmdCause.CAUSE_JOINING_STARTED && SvNetworkSession.invitedSession != null)
					{
						// Handle always join game
						OnSelectedMenu(MenuId.Empty);
						// An invite that started a join rebuilds the root first, so the invite
						// entry exists, then selects it to enter the lobby.
						OnSelectedMenu(MenuId.JoinInvited);
					}
					else
					{
						// Check if we have any session
						if (selectedMenu.menuId == MenuId.Lobby)
						{
							// In the lobby with no session, the lobby is left unless the menu
							// beneath it is a local start, which needs no session.
							if (SvNetworkSession.networkSession == null)
							{
								// Check we have valid info from starting comp game
								if (MenuCallStackType.Count > 0 && MenuCallStackType[MenuCallStackType.Count - 1].menuId != MenuId.StartGameLocal)
								{
									OnSelectedMenu(MenuId.Back);
								}
							}
							else if (SvNetworkSession.networkSession.SessionState == NetworkSessionState.Playing && SvNetworkSession.endGame == false)
							{
								// A session already Playing while endGame is false sends the lobby
								// back.
								OnSelectedMenu(MenuId.Back);
							}
						}
						else if (selectedMenu.MenuItemExist(MenuId.Lobby) != null)
						{
							// If found skip that action
							if (SvNetworkSession.networkSession != null)
							{
								// When the current menu still has a Lobby child, the lobby is
								// entered unless the session is already playing; then only a
								// cancelled-start join enters it and any other cause steps back.
								// Without a session the menu steps back too.
								if (SvNetworkSession.networkSession.SessionState == NetworkSessionState.Playing && SvNetworkSession.endGame == false)
								{
									// Game have been started
									if (lobbyCause == (Int16)OnScreenCmdCause.CAUSE_JOINING_CANCELED_START)
									{
										// Connect to already started global session
										OnSelectedMenu(MenuId.Lobby);
									}
									else
									{
										// Back to prev main menu
										OnSelectedMenu(MenuId.Back);
									}
								}
								else
								{
									// Nothing wrong and continue regular
									OnSelectedMenu(MenuId.Lobby);
								}
							}
							else
							{
								// Go back
								OnSelectedMenu(MenuId.Back);
							}
						}
						else
						{
							// Show console menu
							OnSelectedMenu(MenuId.Empty);
						}
					}

					// Unlock more invite
					SvNetworkSession.inviteIsValid = true;

					// Save profile
					SvPlayerProfiles.SavePlayerProfilesToFile(new FileSaving_Delegate(FileSaving_Event));

					// Stop any current sound player list
					// Clean lobby and sound sources
					SvSoundPlayList.ClearAllSounds();
					// Sounds left over from the lobby or match are cleared and the menu music
					// restarts.
					SvSoundPlayList.soundBackground.StopSound();
					SvSoundPlayList.PlaySoundBackground("menu_bkg");
					break;
			}
		}

		private void OnExit()
		{
			// Asks the game instance to exit; only the confirmed Exit page calls this.
			screenManager.gameInstance.Exit();
		}

		private void OnShowOffer()
		{
			// A signed-out player or guest gets a sign-in prompt instead. The marketplace opens
			// only while the Guide is closed, and any exception from the Guide is swallowed so the
			// menu keeps running.
			try
			{
				// Some locked state
				switch (loginState)
				{
					case SvPlayerStatus.PlayerLoginState.SignedOut:
					case SvPlayerStatus.PlayerLoginState.SignedInGuest:
						OnSignIn(false);
						break;
					default:
						if (Guide.IsVisible == false)
							Guide.ShowMarketplace(SvPlayerStatus.GetCurrentPlayerIndex());
						break;
				}
			}
			catch (Exception)
			{
			}
		}

		private void OnSignIn(bool liveOnly)
		{
			try
			{
				if (Guide.IsVisible == false)
				{
					// One sign-in pane; liveOnly limits the prompt to online profiles. The
					// IsVisible check keeps the Guide from being opened over itself, and
					// exceptions are swallowed.
					Guide.ShowSignIn(1, liveOnly);
				}
			}
			catch (Exception)
			{
			}
		}

		private void OnTellAFriend()
		{
			try
			{
				// Some locked state
				switch (loginState)
				{
					case SvPlayerStatus.PlayerLoginState.SignedOut:
					case SvPlayerStatus.PlayerLoginState.SignedInGuest:
						// Signed-out players and guests are sent to a Live-only sign-in instead of
						// the message.
						OnSignIn(true);
						break;
					default:
						if (Guide.IsVisible == false)
						{
							// The message text is built line by line and passed with null
							// recipients.
							String message = "";
							message += "Hello!\n";
							message += "I'm playing a Indie game called Global Warfare and like too play it with you.\n\n";
							message += "Go to the Games Marketplace, then Indie Games or Search for Global Warfare under Search for games to download the FREE Trial.\n\n";
							message += "If you buy it, we can play online.";

							// Open
							Guide.ShowComposeMessage(SvPlayerStatus.GetCurrentPlayerIndex(),
								message, null);
						}
						break;
				}
			}
			catch (ArgumentOutOfRangeException excpt)
			{
				// Each failure is written to the console and otherwise ignored.
				System.Console.WriteLine("Error: " + excpt.Message);
			}
			catch (ArgumentException excpt)
			{
				System.Console.WriteLine("Error: " + excpt.Message);
			}
			catch (NotSupportedException excpt)
			{
				System.Console.WriteLine("Error: " + excpt.Message);
			}
			catch (Exception excpt)
			{
				System.Console.WriteLine("Error: " + excpt.Message);
			}
		}

		/// <summary>
		/// Draw graphic objects
		/// </summary>

		public override void Draw(GameTime gameTime)
		{
			//
			// Start comp preparation
			//

			// Calc a scalar as a function of time
			Single time = (Single)(gameTime.TotalGameTime.TotalSeconds);
			Single elapsedTime = (Single)(gameTime.ElapsedGameTime.TotalSeconds);

			// The background drifts on slow waves of total time: smoke moves up to 500 px either
			// way with periods of about 78 and 70 seconds, the map moves 3 px, and the rope swings
			// 0.05 radians. WrapAngle keeps each argument within one turn.
			Single offsetBkgCosX = (Single)(Math.Sin(MathHelper.WrapAngle(time * 0.08f))) * 500.0f;
			Single offsetBkgCosY = (Single)(Math.Cos(MathHelper.WrapAngle(time * 0.09f))) * 500.0f;
			Single offsetMapCosX = (Single)(Math.Cos(MathHelper.WrapAngle(time * 0.40f))) * 3f;
			Single offsetMapCosY = (Single)(Math.Sin(MathHelper.WrapAngle(time * 1.00f))) * 3f;
			Single offsetRopeX = (Single)(Math.Sin(MathHelper.WrapAngle(time * 0.80f))) * 0.05f;
			Single bgdUpMove;
			Single ropeUpMove;

			// Show background
			spriteBatch.Begin();

			// Wait for loading resources
			if (selectedMenu.menuId == MenuId.Lobby)
			{
				// Draw loading screen
				if (gameStarting == true)
				{
					// While a start is in progress the lobby draws only the map loading picture, a
					// spinning compass and the base GUI, then ends the batch early.
					spriteBatch.Draw(bkgLoadingMap, rectScreen, Color.White);
					spriteBatch.Draw(bkgLoadingProgress, new Vector2((float)(rectScreen.Width / 2), rectScreen.Height * 0.25f), null, Color.White, (float)time * 1.5f, new Vector2((float)(bkgLoadingProgress.Width / 2), (float)(bkgLoadingProgress.Height / 2)), 1.0f, SpriteEffects.None, 0.0f);

					//
					// Draw GUI
					//
					base.Draw(gameTime);

					// End
					spriteBatch.End();
					return;
				}
			}
			else if (NorroFenWorld.loadedResources < LOADED.COMM)
			{
				// Alternative load graphics on fly, because of a bug in monogame and content manager dispose issue

				lock (NorroFenLib.lockGDILoadContent)
				{
					// The map background is loaded under the content lock each frame;
					// ContentManager returns the cached texture after the first load.
					switch (showMapIndex)
					{

						default:
							break;

						case (Int16)MapListOrder.Bunge:
							bkgMenuMap = content.Load<Texture2D>("Background/MenuBunge");
							break;

						case (Int16)MapListOrder.Freight:
							bkgMenuMap = content.Load<Texture2D>("Background/MenuFreight");
							break;

						case (Int16)MapListOrder.Pripyat:
							bkgMenuMap = content.Load<Texture2D>("Background/MenuPripyat");
							break;

						case (Int16)MapListOrder.Chimera:
							bkgMenuMap = content.Load<Texture2D>("Background/MenuChimera");
							break;

						case (Int16)MapListOrder.Area_51:
							bkgMenuMap = content.Load<Texture2D>("Background/MenuArea51");
							break;

						case (Int16)MapListOrder.Donarium_Fort:
							bkgMenuMap = content.Load<Texture2D>("Background/MenuDonarium");
							break;
					}
				} // lock
				// Before communication resources finish, the same layers as the normal path are
				// drawn with all offsets zeroed so they stand still, plus the spinner and loading
				// text, and the method returns before any menu is drawn.
				offsetBkgCosX = 0f;
				offsetBkgCosY = 0f;
				offsetMapCosX = 0f;
				offsetMapCosY = 0f;
				offsetRopeX = 0f;

				// Draw background map unstill
				bgdUpMove = -100.0f;

				switch (showMapIndex)
				{
					case (Int16)MapListOrder.Bunge:
						// Bunge map
						spriteBatch.Draw(bkgMenuMap, new Vector2(610.0f - offsetMapCosX, bgdUpMove), null, Color.White, 0.0f, Vector2.Zero, 2.0f, SpriteEffects.None, 0.0f);
						spriteBatch.Draw(bkgGrass, new Vector2(610.0f - offsetMapCosY, bgdUpMove), null, Color.White, 0.0f, Vector2.Zero, 2.0f, SpriteEffects.None, 0.0f);
						break;

					case (Int16)MapListOrder.Freight:
						// Freight
						spriteBatch.Draw(bkgMenuMap, new Vector2(610.0f - offsetMapCosX, bgdUpMove), null, Color.White, 0.0f, Vector2.Zero, 2.0f, SpriteEffects.None, 0.0f);
						break;

					case (Int16)MapListOrder.Pripyat:
						// Pripyat
						spriteBatch.Draw(bkgMenuMap, new Vector2(610.0f - offsetMapCosX, bgdUpMove), null, Color.White, 0.0f, Vector2.Zero, 2.0f, SpriteEffects.None, 0.0f);
						break;

					case (Int16)MapListOrder.Chimera:
						// Chimera 
						spriteBatch.Draw(bkgMenuMap, new Vector2(610.0f - offsetMapCosX, bgdUpMove), null, Color.White, 0.0f, Vector2.Zero, 2.0f, SpriteEffects.None, 0.0f);
						break;

					case (Int16)MapListOrder.Area_51:
						// Area 51 Military base
						spriteBatch.Draw(bkgMenuMap, new Vector2(610.0f - offsetMapCosX, bgdUpMove), null, Color.White, 0.0f, Vector2.Zero, 2.0f, SpriteEffects.None, 0.0f);
						break;

					case (Int16)MapListOrder.Donarium_Fort:
						// Donarium fort escape 
						spriteBatch.Draw(bkgMenuMap, new Vector2(610.0f - offsetMapCosX, bgdUpMove), null, Color.White, 0.0f, Vector2.Zero, 2.0f, SpriteEffects.None, 0.0f);
						break;
				}
				// Draw order sets layering: map, frame background, rope, smoke, credits when
				// shown, and the wood last over everything behind it.
				spriteBatch.Draw(bkgTexture, rectScreen, Color.White);

				// Draw rope
				ropeUpMove = -100.0f;
				spriteBatch.Draw(bkgRope, new Vector2(1110.0f, ropeUpMove), null, Color.White, offsetRopeX, Vector2.Zero, 1.0f, SpriteEffects.None, 0.0f);

				// Draw smoke
				spriteBatch.Draw(bkgSmoke, new Vector2(-600.0f - offsetBkgCosX, 0f), null, Color.White, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.0f);
				// Each smoke layer draws a plain and a mirrored copy 1280 px apart, the first
				// layer moving with the X wave and the second with the Y wave.
				spriteBatch.Draw(bkgSmoke, new Vector2(680.0f - offsetBkgCosX, 0f), null, Color.White, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.FlipHorizontally, 0.0f);
				spriteBatch.Draw(bkgSmoke, new Vector2(-600.0f - offsetBkgCosY, 50f), null, Color.White, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.0f);
				spriteBatch.Draw(bkgSmoke, new Vector2(680.0f - offsetBkgCosY, 50f), null, Color.White, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.FlipHorizontally, 0.0f);

				// Special case for credits drawn below the wood
				if (selectedMenu.itemType == MenuItemType.Hide)
				{
					switch ((MenuId)selectedMenu.menuId)
					{
						// Credits
						case MenuId.Credits:
							DrawCreditsText(gameTime);
							break;
					}
				}

				// Rope over wood that is still
				spriteBatch.Draw(bkgWood, rectScreen, Color.White);

				// Draw loading bar
				spriteBatch.Draw(bkgLoadingProgress, new Vector2((float)(rectScreen.Width / 2), rectScreen.Height * 0.4f), null, Color.White, (float)time * 1.5f, new Vector2((float)(bkgLoadingProgress.Width / 2), (float)(bkgLoadingProgress.Height / 2)), 1.0f, SpriteEffects.None, 0.0f);

				// Draw loading menu text
				if (menuLoadingText != null)
				{
					DrawHelpText(menuLoadingText, colorHelpText);
				}

				//
				// Draw GUI
				//
				base.Draw(gameTime);

				// End
				spriteBatch.End();
				return;
			}


			// Normal path: the map picture follows showMapIndex, which the map setting updates, so
			// changing the map swaps the picture on the next frame.
			lock (NorroFenLib.lockGDILoadContent)
			{
				switch (showMapIndex)
				{
					default:
						break;

					case (Int16)MapListOrder.Bunge:
						bkgMenuMap = content.Load<Texture2D>("Background/MenuBunge");
						break;

					case (Int16)MapListOrder.Freight:
						bkgMenuMap = content.Load<Texture2D>("Background/MenuFreight");
						break;

					case (Int16)MapListOrder.Pripyat:
						bkgMenuMap = content.Load<Texture2D>("Background/MenuPripyat");
						break;

					case (Int16)MapListOrder.Chimera:
						bkgMenuMap = content.Load<Texture2D>("Background/MenuChimera");
						break;

					case (Int16)MapListOrder.Area_51:
						bkgMenuMap = content.Load<Texture2D>("Background/MenuArea51");
						break;

					case (Int16)MapListOrder.Donarium_Fort:
						bkgMenuMap = content.Load<Texture2D>("Background/MenuDonarium");
						break;
				}
			} // lock

			// Draw background map unstill
			bgdUpMove = -100.0f;

			switch (showMapIndex)
			{
				case (Int16)MapListOrder.Bunge:
					// Bunge map
					spriteBatch.Draw(bkgMenuMap, new Vector2(610.0f - offsetMapCosX, bgdUpMove), null, Color.White, 0.0f, Vector2.Zero, 2.0f, SpriteEffects.None, 0.0f);
					// Only Bunge adds the grass border, moving on its own wave so it shifts
					// against the map.
					spriteBatch.Draw(bkgGrass, new Vector2(610.0f - offsetMapCosY, bgdUpMove), null, Color.White, 0.0f, Vector2.Zero, 2.0f, SpriteEffects.None, 0.0f);
					break;

				case (Int16)MapListOrder.Freight:
					// Freight
					spriteBatch.Draw(bkgMenuMap, new Vector2(610.0f - offsetMapCosX, bgdUpMove), null, Color.White, 0.0f, Vector2.Zero, 2.0f, SpriteEffects.None, 0.0f);
					break;

				case (Int16)MapListOrder.Pripyat:
					// Pripyat
					spriteBatch.Draw(bkgMenuMap, new Vector2(610.0f - offsetMapCosX, bgdUpMove), null, Color.White, 0.0f, Vector2.Zero, 2.0f, SpriteEffects.None, 0.0f);
					break;

				case (Int16)MapListOrder.Chimera:
					// Chimera 
					spriteBatch.Draw(bkgMenuMap, new Vector2(610.0f - offsetMapCosX, bgdUpMove), null, Color.White, 0.0f, Vector2.Zero, 2.0f, SpriteEffects.None, 0.0f);
					break;

				case (Int16)MapListOrder.Area_51:
					// Area 51 Military base
					spriteBatch.Draw(bkgMenuMap, new Vector2(610.0f - offsetMapCosX, bgdUpMove), null, Color.White, 0.0f, Vector2.Zero, 2.0f, SpriteEffects.None, 0.0f);
					break;

				case (Int16)MapListOrder.Donarium_Fort:
					// Donarium fort escape 
					spriteBatch.Draw(bkgMenuMap, new Vector2(610.0f - offsetMapCosX, bgdUpMove), null, Color.White, 0.0f, Vector2.Zero, 2.0f, SpriteEffects.None, 0.0f);
					break;
			}
			spriteBatch.Draw(bkgTexture, rectScreen, Color.White);

			// Draw rope
			ropeUpMove = -100.0f;
			spriteBatch.Draw(bkgRope, new Vector2(1110.0f, ropeUpMove), null, Color.White, offsetRopeX, Vector2.Zero, 1.0f, SpriteEffects.None, 0.0f);

			// Draw smoke
			spriteBatch.Draw(bkgSmoke, new Vector2(-600.0f - offsetBkgCosX, 0f), null, Color.White, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.0f);
			spriteBatch.Draw(bkgSmoke, new Vector2(680.0f - offsetBkgCosX, 0f), null, Color.White, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.FlipHorizontally, 0.0f);
			spriteBatch.Draw(bkgSmoke, new Vector2(-600.0f - offsetBkgCosY, 50f), null, Color.White, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.0f);
			spriteBatch.Draw(bkgSmoke, new Vector2(680.0f - offsetBkgCosY, 50f), null, Color.White, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.FlipHorizontally, 0.0f);

			// Special case for credits drawn below the wood
			if (selectedMenu.itemType == MenuItemType.Hide)
			{
				switch ((MenuId)selectedMenu.menuId)
				{
					// Credits
					case MenuId.Credits:
						DrawCreditsText(gameTime);
						break;
				}
			}

			// Rope over wood that is still
			spriteBatch.Draw(bkgWood, rectScreen, Color.White);

			// Update animation if root menu is selected
			if (MenuCallStackType.Count() == 0)
			{
				// Title animation
				Rectangle rectGameLogo = new Rectangle(rectScreen.Width - 80 - headerTexture.Width, 200,
					(int)(headerTexture.Width * screenManager.titleSafeAreaScale), (int)(headerTexture.Height * screenManager.titleSafeAreaScale));
				// The logo shows only on the root menu, 80 px from the right edge at y 200, scaled
				// by the safe area scale.
				spriteBatch.Draw(headerTexture, rectGameLogo, null, Color.White, 0.0f, Vector2.Zero, SpriteEffects.None, 0.0f);
			}

			// List-type selections draw their entries; hidden-type selections are full pages
			// chosen by menu id.
			switch (selectedMenu.itemType)
			{
				case MenuItemType.Root:
				case MenuItemType.Item:
				case MenuItemType.Setting:
					DrawMenu(gameTime);
					break;

				case MenuItemType.Hide:
					switch ((MenuId)selectedMenu.menuId)
					{
						case MenuId.Lobby:
							DrawLobbyScreen(gameTime);
							break;

						case MenuId.Customize:
							// The Customize page ends the sprite batch to render the 3D preview
							// with lighting and opaque depth-tested state, then begins the batch
							// again so help text and the base GUI still draw.
							DrawPlayerSettings(gameTime);
							// End comp
							spriteBatch.End();

							// Start game scene setup
							NorroFenMapBase.ambientColor = new Vector3(0.4f, 0.4f, 0.4f);
							NorroFenMapBase.enableLightning = true;
							NorroFenMapBase.lightBaseColor = new Vector3(1.0f, 1.0f, 1.0f);
							NorroFenMapBase.lightSkyColor = new Vector3(1.0f, 1.0f, 1.0f);
							NorroFenMapBase.lightPosition = new Vector2(0.0f, 0.0f);
							NorroFenMapBase.lightDirection = new Vector3(-1.0f, -0.1f, 0.3f);
							NorroFenMapBase.windDirection = new Vector3(0.5f, 0f, 0.5f);
							device.BlendState = BlendState.Opaque;
							device.DepthStencilState = DepthStencilState.Default;
							device.RasterizerState = RasterizerState.CullNone;

							lock (NorroFenObject.lockRenderData)	// Sync misaligned memory access from sound engine
							{
								// Camera
								cameraSkin = new NorroFenCamera(device.Viewport, MathHelper.ToRadians(65.0f), new Vector3(12.0f, 4f, 0f), (float)(Math.PI / 2), 0f, 0f);
								// The camera is rebuilt each frame from the current viewport.
								cameraSkin.UpdateViewMatrix();

								// Target
								playerSkin.scaleVector = Vector3.One * 0.01f * screenManager.titleSafeAreaScale;
								// The preview shrinks and moves with the safe area scale: at scale
								// 1 it stands at (0, -0.8, 0.4); at 0.9 it moves by (0, 4, 4) *
								// 0.1 to (0, -0.4, 0.8).
								playerSkin.Position = new Vector3(0.0f, -0.8f, 0.4f) + new Vector3(0.0f, 4f, 4f) * (1f - screenManager.titleSafeAreaScale);
								playerSkin.playerState = PLAYERSTATE.WaitForSelection;
								playerSkin.playerSkinType = currentProfile.playerSkinType;

								// Spin player round
								Vector2 inputLookTemp = Vector2.Zero;
								// A fixed move input of (0.5, 0) goes through the same input and
								// living-state updates as in play, then render data is copied and
								// drawn; this is what animates the preview.
								Vector2 inputMoveTemp = new Vector2(0.5f, 0f);
								Vector3 inputOrientation = Vector3.Forward * 1f;
								playerSkin.HandleInputCommon(
										// input: look key values
										ref inputLookTemp,

										// input: move key values
										ref inputMoveTemp,

										// Local = Initialze walk else live player and init walk based on current pos,dir,state
										true,

										// Peek state left and right
										false,
										false,

										// Jump state
										false,

										// Aim
										0,
										0.0f,

										// Move prepare
										0,

										// Time
										(float)gameTime.ElapsedGameTime.TotalSeconds
									);

								// Update player
								playerSkin.UpdatetLivingState((Single)gameTime.ElapsedGameTime.TotalSeconds, ref inputOrientation);

								// Copy data
								playerSkin.CopyRenderData();

								// Draw player skin
								playerSkin.DrawPlayerObject(ref cameraSkin.viewMatrix, ref cameraSkin.projectionMatrix);
							} // lock

							// Start comp
							spriteBatch.Begin();
							break;

						case MenuId.ReviewGame:
							// Submenu
							DrawReviewText();
							break;

						case MenuId.ScreenSafeArea:
							DrawTitleSafeArea();
							break;

						case MenuId.Audio:
							DrawAudioSettings(gameTime);
							break;

						case MenuId.Controls:
							// Image containing controller instructions
							DrawInstructionText();
							break;


						case MenuId.DDDDisplay:
							// Help about 3D Options
							DrawDDDDisplay(gameTime);
							break;

						case MenuId.EraseGame:
							DrawEraseSettings();
							break;

						case MenuId.Exit:
							// Show exit screen
							DrawExit();
							break;
					}
					break;
			}

			// Write helptext last
			if (menuHelpText != null)
			{
				// Help text is drawn after the page so it stays on top.
				DrawHelpText(menuHelpText, colorHelpText);
			}

			// Draw saving texture
			if (savingAnimation > 0)
			{
				// Fade in and out
				float alphaSaving = MathHelper.Clamp(1.0f - Math.Abs(SAVE_ANIM_TIME / 2f - savingAnimation) / (SAVE_ANIM_TIME / 2f), 0.0f, 1.0f);
				// The saving icon fades as a triangle over SAVE_ANIM_TIME: alpha = 1 - |600 - t| /
				// 600, so t = 1200 gives 0, 600 gives 1 and 300 gives 0.5. t then drops by this
				// frame's milliseconds until it reaches zero or below.
				spriteBatch.Draw(savingTexture, new Rectangle(screenManager.titleSafeArea.X + 50, screenManager.titleSafeArea.Bottom - 50 - savingTexture.Height, savingTexture.Width, savingTexture.Height), new Rectangle?(savingTexture.Bounds), Color.White * alphaSaving);
				savingAnimation -= gameTime.ElapsedGameTime.Milliseconds;
			}

			// base.Draw runs last inside the batch, after all menu layers.
			base.Draw(gameTime);

			// End
			spriteBatch.End();
		}

		/// <summary>
		/// Draw game menu alternatives
		/// </summary>
		public void DrawMenu(GameTime gameTime)
		{
			// The highlighted index is copied from nextMenuIndex once per draw, and OnSelectEntry
			// reads this copied value.
			selectedMenu.selectedMenuIndex = selectedMenu.nextMenuIndex;

			// Scale down big lists
			Single scaleTitleling = 7.0f / (Single)selectedMenu.childMenuItems.Count;
			// Long lists shrink: scale = 7 / entries clamped to 0.5..1, e.g. 10 entries give 0.7
			// and 20 give 0.5, while up to 7 entries stay at 1.
			scaleTitleling = MathHelper.Clamp(scaleTitleling, 0.5f, 1.0f);
			for (int i = 0; i < selectedMenu.childMenuItems.Count; i++)
				DrawMenuIndex(gameTime, i, i, scaleTitleling);
		}

		/// <summary>
		/// Draw game menu alternatives
		/// </summary>
		public void DrawMenuIndex(GameTime gameTime, int showIndex, Single menuLine, float scaleLength)
		{
			// Each button is the button texture scaled by the menu font scale, the safe area
			// scale, the list scale and 1.3.
			float localScaleMenuFont = scaleMenuFont * screenManager.titleSafeAreaScale * scaleLength;

			Vector2 pos = new Vector2((Single)rectScreen.Width, (Single)rectScreen.Height);
			Rectangle rectPos = new Rectangle(0, 0, buttonTexture.Width, buttonTexture.Height);
			rectPos.Width = (int)(rectPos.Width * localScaleMenuFont * 1.3f);
			rectPos.Height = (int)(rectPos.Height * localScaleMenuFont * 1.3f);
			// The list starts at the safe area's X and Y, or at 50 and 100 when those are under
			// 100, plus an 80 px indent; each row moves down 80 px times the scales, e.g. row 3 at
			// scale 1 sits 240 px below the first.
			rectPos.X += (screenManager.titleSafeArea.X < 100) ? 50 : screenManager.titleSafeArea.X;
			rectPos.X += (int)(80 * screenManager.titleSafeAreaScale);
			rectPos.Y += (screenManager.titleSafeArea.Y < 100) ? 100 : screenManager.titleSafeArea.Y;
			rectPos.Y += (int)(menuLine * 80 * screenManager.titleSafeAreaScale * scaleLength);
			spriteBatch.Draw(buttonTexture, rectPos, Color.White);

			// Draw texts
			Color clr = colorMenu;
			float pulsate = 1.0f;
			bool focus = (showIndex == selectedMenu.selectedMenuIndex);
			if (focus == true)
			{
				// With pulsMenuColor set, the focused entry grows by up to 0.1 with (cos + 1) *
				// 0.05, and the green of DarkGoldenrod is scaled by |sin|; time is in milliseconds
				// times 0.006, so the cosine repeats about every 1.05 seconds.
				if (pulsMenuColor == true)
				{
					// Update relative time
					if (selectedMenu.itemType != MenuItemType.Hide)
					{
						timePulateSelectedMenu += gameTime.ElapsedGameTime.Milliseconds;
					}
					//
					Single pulsateS = (Single)Math.Cos(timePulateSelectedMenu * 6e-3) + 1.0f;
					pulsate = (Single)Math.Abs(Math.Sin(timePulateSelectedMenu * 6e-3));
					localScaleMenuFont += pulsateS * 0.05f;
					clr = Color.DarkGoldenrod;
					clr = new Color(clr.R, (byte)(clr.G * pulsate), clr.B, (byte)255);
				}
				else
				{
					// Otherwise the focused entry only switches to colorMenuSelected.
					clr = colorMenuSelected;
				}
			}

			Vector2 textPos = new Vector2(0f, 0f);
			// The text is centred vertically in the button with a 24 px offset scaled by the safe
			// area.
			textPos.Y = rectPos.Y + (24 * screenManager.titleSafeAreaScale) + (rectPos.Height - SvScreenBase.menuFont.LineSpacing * screenManager.titleSafeAreaScale) / 2;

			// Error request over limits
			if (showIndex < 0 || showIndex >= selectedMenu.childMenuItems.Count())
			{
				// An index outside the list is folded back with modulo and made positive, e.g. -2
				// with 5 entries becomes 2.
				showIndex = showIndex % selectedMenu.childMenuItems.Count();
				showIndex = Math.Abs(showIndex);
			}

			Vector2 origin = new Vector2(0, SvScreenBase.menuFont.LineSpacing / 2);
			String menuText = selectedMenu.childMenuItems[showIndex].menuText;

			Vector2 sizeText = SvScreenBase.menuFont.MeasureString(menuText);
			// The text is centred horizontally on the button using its measured width times the
			// scale.
			textPos.X = rectPos.X + (rectPos.Width / 2 - (sizeText.X / 2) * localScaleMenuFont);
			spriteBatch.DrawString(SvScreenBase.menuFont, menuText, textPos, clr, 0, origin, localScaleMenuFont, SpriteEffects.None, 0.0f);

			// Check submenu data
			switch ((MenuId)selectedMenu.childMenuItems[showIndex].menuId)
			{
				// Setting entries draw their current value beside the label at x 500 with the
				// label's colour and scale.
				case MenuId.GameMap:
					DrawGameMap(gameTime, focus, textPos, clr, origin, localScaleMenuFont);
					break;

				case MenuId.PrivateSlots:
					DrawPrivateGamerSlots(gameTime, focus, textPos, clr, origin, localScaleMenuFont);
					break;

				case MenuId.BotsCount:
					DrawBotsCount(gameTime, focus, textPos, clr, origin, localScaleMenuFont);
					break;

				case MenuId.BotLevel:
					DrawBotLevel(gameTime, focus, textPos, clr, origin, localScaleMenuFont);
					break;

				case MenuId.TimeLimit:
					DrawTimeLimit(gameTime, focus, textPos, clr, origin, localScaleMenuFont);
					break;

				case MenuId.KillLimit:
					DrawKillLimit(gameTime, focus, textPos, clr, origin, localScaleMenuFont);
					break;

				case MenuId.MissionMap:
					DrawMissionMap(gameTime, focus, textPos, clr, origin, localScaleMenuFont);
					break;

				case MenuId.MissionLevel:
					DrawMissionLevel(gameTime, focus, textPos, clr, origin, localScaleMenuFont);
					break;

				case MenuId.MissionAddBots:
					DrawMissionAddBots(gameTime, focus, textPos, clr, origin, localScaleMenuFont);
					break;
			}
		}

		/// <summary>
		/// Get map texts
		/// </summary>
		String GetGameMapText(Int16 gameMapIndex)
		{
			// Returns the map's display name and, while the current profile's rank is below the
			// map's unlock rank, appends the unlock text. Thresholds: Freight 2, Chimera 4,
			// Pripyat 5, Area-51 7, Donarium 12. With no profile no suffix is added, and an
			// unknown id gives "None".
			switch (gameMapIndex)
			{
				case (short)MapListOrder.Bunge:
					return "Bunge";

				case (short)MapListOrder.Freight:
					if (currentProfile != null && currentProfile.playerRank < 2)
					{
						return "Freight (" + SvRanks.GetUnlockTextFromRank(2) + ")";
					}
					return "Freight";

				case (short)MapListOrder.Pripyat:
					if (currentProfile != null && currentProfile.playerRank < 5)
					{
						return "Pripyat (" + SvRanks.GetUnlockTextFromRank(5) + ")";
					}
					return "Pripyat";

				case (short)MapListOrder.Chimera:
					if (currentProfile != null && currentProfile.playerRank < 4)
					{
						return "Chimera (" + SvRanks.GetUnlockTextFromRank(4) + ")";
					}
					return "Chimera";

				case (short)MapListOrder.Area_51:
					if (currentProfile != null && currentProfile.playerRank < 7)
					{
						return "Area-51 (" + SvRanks.GetUnlockTextFromRank(7) + ")";
					}
					return "Area-51";

				case (short)MapListOrder.Donarium_Fort:
					if (currentProfile != null && currentProfile.playerRank < 12)
					{
						return "Donarium (" + SvRanks.GetUnlockTextFromRank(12) + ")";
					}
					return "Donarium";
			}

			return "None";
		}

		/// <summary>
		/// Get map help texts
		/// </summary>
		void DrawMissionHelpText(Int16 gameMapIndex)
		{
			// X and Y are overwritten straight away, so the text block starts at (650, 500).
			Vector2 leftPos = new Vector2(100, 100);
			leftPos.X = 650;
			leftPos.Y = 500;
			// menuFont is a shared static, so the clear text font is swapped in only for these
			// lines and restored at the end; any early return in between would leave the wrong
			// font for later draws.
			SvScreenBase.menuFont = SvScreenBase.clearTextFontSrc;
			float localScale = scaleClearTextFont * 0.7f;
			switch (gameMapIndex)
			{
				case (short)MapListOrder.Bunge:
					DrawControlTextCenter(leftPos, "Foreign power attempting to take over Gotland,", colorInfoText, localScale);
					// Each line moves down 50 * local scale * safe area scale, e.g. 35 px when the
					// clear text scale and safe area scale are both 1.
					leftPos.Y += (50 * localScale * screenManager.titleSafeAreaScale);
					DrawControlTextCenter(leftPos, "an island with a military base in the Baltic Sea.", colorInfoText, localScale);
					leftPos.Y += (50 * localScale * screenManager.titleSafeAreaScale);
					DrawControlTextCenter(leftPos, "Your team must eliminate the enemy, hidden in a medieval village.", colorInfoText, localScale);
					leftPos.Y += (50 * localScale * screenManager.titleSafeAreaScale);
					DrawControlTextCenter(leftPos, "Defuse all explosive bomb charges and eliminate the opponent.", colorInfoText, localScale);
					break;

				case (short)MapListOrder.Area_51:
					DrawControlTextCenter(leftPos, "The military facility for weapons technology in Nevada has been taken over by alien creatures.", colorInfoText, localScale);
					leftPos.Y += (50 * localScale * screenManager.titleSafeAreaScale);
					DrawControlTextCenter(leftPos, "They are using the energy from a new secret energy capsule.", colorInfoText, localScale);
					leftPos.Y += (50 * localScale * screenManager.titleSafeAreaScale);
					DrawControlTextCenter(leftPos, "Staff at the plant has been infected with a virus that makes them hostile.", colorInfoText, localScale);
					leftPos.Y += (50 * localScale * screenManager.titleSafeAreaScale);
					DrawControlTextCenter(leftPos, "Your team must pick up all the energy capsules that provide the mother ship with energy.", colorInfoText, localScale);
					break;

				case (short)MapListOrder.Donarium_Fort:
					DrawControlTextCenter(leftPos, "An ancient gold treasure from the middle ages are being stolen", colorInfoText, localScale);
					leftPos.Y += (50 * localScale * screenManager.titleSafeAreaScale);
					DrawControlTextCenter(leftPos, "by the guerrillas to buy illegal weapons and plan multiple attacks around the world.", colorInfoText, localScale);
					leftPos.Y += (50 * localScale * screenManager.titleSafeAreaScale);
					DrawControlTextCenter(leftPos, "Your team must seize the gold treasure and", colorInfoText, localScale);
					leftPos.Y += (50 * localScale * screenManager.titleSafeAreaScale);
					DrawControlTextCenter(leftPos, "eliminate the guerrilla boss to secure the world from future attacks.", colorInfoText, localScale);
					break;
			}
			SvScreenBase.menuFont = SvScreenBase.menuFontSrc;
		}

		/// <summary>
		/// Check if map is unlocked for the current rank
		/// </summary>
		bool IsGameMapValid(Int16 gameMapIndex)
		{
			// Rank checks: Freight needs rank 2, Pripyat 5 and Chimera 4, and Bunge and every
			// other id return true. With no current profile every map passes.
			switch (gameMapIndex)
			{
				case (short)MapListOrder.Bunge:
					return true;

				case (short)MapListOrder.Freight:
					if (currentProfile != null && currentProfile.playerRank < 2)
					{
						return false;
					}
					return true;

				// The ranks needed to play a map here are the same as the ones shown in
				// GetGameMapText. Maps that are not listed are always allowed.
				case (short)MapListOrder.Pripyat:
					if (currentProfile != null && currentProfile.playerRank < 5)
					{
						return false;
					}
					return true;

				case (short)MapListOrder.Chimera:
					if (currentProfile != null && currentProfile.playerRank < 4)
					{
						return false;
					}
					return true;
			}

			return true;
		}

		/// <summary>
		/// Map
		/// </summary>
		public void DrawGameMap(GameTime gameTime, bool focus, Vector2 position, Color color, Vector2 origin, float scale)
		{
			// The value column is fixed at x 500, and the name comes from showMapIndex, which the
			// map setting updates.
			position.X = 500;
			String text = GetGameMapText(showMapIndex);
			spriteBatch.DrawString(SvScreenBase.menuFont, text, position, color, 0, origin, scale, SpriteEffects.None, 0.0f);
		}

		/// <summary>
		/// Private slots
		/// </summary>
		public void DrawPrivateGamerSlots(GameTime gameTime, bool focus, Vector2 position, Color color, Vector2 origin, float scale)
		{
			position.X = 500;
			// Values 0..6 are drawn as a number; 7, the top of the deathmatch range, is shown as
			// invite-only.
			if (NorroFenOptions.gameOptions.gamePrivateGamerSlots < 7)
			{
				String text = NorroFenOptions.gameOptions.gamePrivateGamerSlots.ToString();
				spriteBatch.DrawString(SvScreenBase.menuFont, text, position, color, 0, origin, scale, SpriteEffects.None, 0.0f);
			}
			else
			{
				String text = "Private (Invite only)";
				spriteBatch.DrawString(SvScreenBase.menuFont, text, position, color, 0, origin, scale, SpriteEffects.None, 0.0f);
			}
		}

		/// <summary>
		/// Number of bots
		/// </summary>
		public void DrawBotsCount(GameTime gameTime, bool focus, Vector2 position, Color color, Vector2 origin, float scale)
		{
			// Drawn as the plain stored number, 0..7 as clamped in UpdateGameInput.
			position.X = 500;
			String text = NorroFenOptions.gameOptions.gameBotsCount.ToString();
			spriteBatch.DrawString(SvScreenBase.menuFont, text, position, color, 0, origin, scale, SpriteEffects.None, 0.0f);
		}

		/// <summary>
		/// Level
		/// </summary>
		public void DrawBotLevel(GameTime gameTime, bool focus, Vector2 position, Color color, Vector2 origin, float scale)
		{
			// "-" stays when the stored level matches none of the five named levels.
			String text = "-";
			position.X = 500;
			switch (NorroFenOptions.gameOptions.gameBotLevel)
			{
				case NorroFenPlayer.BOT_LEVEL_HIDE:
					text = "Friendly (No Score)";
					break;
				case NorroFenPlayer.BOT_LEVEL_PACIFIST:
					text = "Easy";
					break;
				case NorroFenPlayer.BOT_LEVEL_NORMAL:
					text = "Normal";
					break;
				case NorroFenPlayer.BOT_LEVEL_ENEMY_HARD:
					text = "Hard";
					break;
				case NorroFenPlayer.BOT_LEVEL_ENEMY_SNIPER:
					text = "Very Hard";
					break;
			}
			spriteBatch.DrawString(SvScreenBase.menuFont, text, position, color, 0, origin, scale, SpriteEffects.None, 0.0f);
		}

		/// <summary>
		/// TimeLimit
		/// </summary>
		public void DrawTimeLimit(GameTime gameTime, bool focus, Vector2 position, Color color, Vector2 origin, float scale)
		{
			position.X = 500;
			// 0 reads as no limit, e.g. 10 reads "10 Min".
			String text = (NorroFenOptions.gameOptions.gameTimeLimit > 0) ? NorroFenOptions.gameOptions.gameTimeLimit.ToString() + " Min" : "No limit";
			spriteBatch.DrawString(SvScreenBase.menuFont, text, position, color, 0, origin, scale, SpriteEffects.None, 0.0f);
		}

		/// <summary>
		/// KillLimit
		/// </summary>
		public void DrawKillLimit(GameTime gameTime, bool focus, Vector2 position, Color color, Vector2 origin, float scale)
		{
			position.X = 500;
			// 0 reads as no limit, e.g. 25 reads "25 Kills".
			String text = (NorroFenOptions.gameOptions.gameKillLimit > 0) ? NorroFenOptions.gameOptions.gameKillLimit.ToString() + " Kills" : "No limit";
			spriteBatch.DrawString(SvScreenBase.menuFont, text, position, color, 0, origin, scale, SpriteEffects.None, 0.0f);
		}

		/// <summary>
		/// Map
		/// </summary>
		public void DrawMissionMap(GameTime gameTime, bool focus, Vector2 position, Color color, Vector2 origin, float scale)
		{
			position.X = 500;
			String text = GetGameMapText(showMapIndex);
			spriteBatch.DrawString(SvScreenBase.menuFont, text, position, color, 0, origin, scale, SpriteEffects.None, 0.0f);
			// Also draws the mission briefing for the shown map, so this row brings its text block
			// with it.
			DrawMissionHelpText(showMapIndex);
		}

		/// <summary>
		/// Level
		/// </summary>
		public void DrawMissionLevel(GameTime gameTime, bool focus, Vector2 position, Color color, Vector2 origin, float scale)
		{
			// Levels 0..2 read Easy, Normal and Hard; any other value shows "-".
			String text = "-";
			position.X = 500;
			switch (NorroFenOptions.gameOptions.gameMissionLevel)
			{
				case 0:
					text = "Easy";
					break;
				case 1:
					text = "Normal";
					break;
				case 2:
					text = "Hard";
					break;
			}
			spriteBatch.DrawString(SvScreenBase.menuFont, text, position, color, 0, origin, scale, SpriteEffects.None, 0.0f);
		}

		/// <summary>
		/// Number of bots
		/// </summary>
		public void DrawMissionAddBots(GameTime gameTime, bool focus, Vector2 position, Color color, Vector2 origin, float scale)
		{
			position.X = 500;
			String text = (NorroFenOptions.gameOptions.gameMissionAddBots == true) ? "Yes" : "No";
			spriteBatch.DrawString(SvScreenBase.menuFont, text, position, color, 0, origin, scale, SpriteEffects.None, 0.0f);
		}

		/// <summary>
		/// Quick game screen
		/// </summary>
		void DrawLobbyScreen(GameTime gameTime)
		{
			//
			// Update lobby interface
			//

			// Don't update when searching
			if (SvNetworkSession.joinQuickMatch == true && SvNetworkSession.joinQuickMatchState > 0)
			{
				// Nothing is drawn while a quick match search or join runs (state above 0),
				// leaving only the background and popups.
				return;
			}
			//

			Vector2 leftPos = GetTextCenterPosition(0.6f, screenManager.titleSafeArea.Y + 50);
			bool isHost = (SvNetworkSession.networkSession != null)
					? SvNetworkSession.networkSession.IsHost : false;
			// The title names the host role and game type, then the lobby map name with its unlock
			// suffix.
			String tempString = (isHost == true) ? "Lobby Host" : "Lobby";
			tempString += (LobbyGameType == GAMETYPE.DEATHMATCH) ? " DeathMatch" : " Mission";
			DrawControlTextCenter(leftPos, tempString + " - " + GetGameMapText(LobbyMapIndex), colorInfoText, scaleMenuFont * 1.2f);

			// Join in progress ?
			bool joinInProgress = (SvNetworkSession.networkSession != null)
					? (SvNetworkSession.joinInProgress > 0) : false;

			// Help text for local players
			bool powerToInvite = ((SvNetworkSession.networkSession != null) && (SvNetworkSession.networkSession.IsHost == true) && (SvNetworkSession.sessionType == NetworkSessionType.PlayerMatch) && (SvNetworkSession.networkSession.PrivateGamerSlots > 0 || LobbyGameType == GAMETYPE.MISSION))
					? true : false;

			// Join max local remote players
			int networkPlayerSlots = (NorroFenOptions.gameOptions.typeOf3DView == 0) ? 4 : 2;
			// The local seat limit matches the join check in UpdateGameInput: 4 in the 2D view, 2
			// otherwise.
			int localPlayerSlotsAvailable = 0;
			int networkPlayerSlotsAvailable = 0;
			String joinString = "";

			// Count invites on local host machine only
			foreach (NorroFenPlayer player in NorroFenPlayer.playerLobbyList)
			{
				// Local gamer
				if (player.playerType == PLAYERTYPE.Local)
				{
					// Bots have ids at or above PARENT_ID_BOT and are left out of the remote
					// count.
					localPlayerSlotsAvailable++;
				}
				else if (player.playerType == PLAYERTYPE.Remote && player.playerId < NorroFenPlayer.PARENT_ID_BOT)
				{
					// Remote
					networkPlayerSlotsAvailable++;
				}
			}

			// Local available
			int maximumPlayersInLobby = localPlayerSlotsAvailable;
			// Rows to fit are the local players, the remote players unless this machine is joining
			// a running game, plus one for the join line. Join and invite share that line, so
			// invite adds a row only when the join text is absent.
			if (joinInProgress == false)
			{
				// Count remote players
				maximumPlayersInLobby += networkPlayerSlotsAvailable;
			}

			if (localPlayerSlotsAvailable < networkPlayerSlots)
			{
				maximumPlayersInLobby += 1;
				joinString = "Press ¤25' to Join local player";
			}

			// Invite
			if (powerToInvite == true)
			{
				if (joinString != "")
				{
					joinString += ", ";
				}
				else
				{
					maximumPlayersInLobby += 1;
				}
				joinString += "Press ¤25( to Invite friends";
			}

			// Get scale to fill screen size from top left corner
			float availableDraw = screenManager.titleSafeAreaScale * (float)((maximumPlayersInLobby > 11.0f) ? 11.0f / (float)maximumPlayersInLobby : 1.0f);

			// Step
			leftPos.Y += 50 * availableDraw;
			// Rows shrink past 11: scale = safe area scale * 11 / rows, e.g. 14 rows give 11/14,
			// about 0.79; rows then step 50 px times that scale from x 120.
			leftPos.X = 240 * 0.5f;

			// Draw screen
			// All first to prevent overlapping
			try
			{
				foreach (NorroFenPlayer player in NorroFenPlayer.playerLobbyList)
				{
					// During a join into a running game only local players are listed, and ids at
					// or above PARENT_ID_BOT are always skipped.
					if (joinInProgress == false || (joinInProgress == true && player.playerType == PLAYERTYPE.Local))
					{
						// Skip players outside the lobby id range
						if (player.playerId >= NorroFenPlayer.PARENT_ID_BOT)
						{
							continue;
						}
						DrawLobbyLocalNetworkPlayer((float)gameTime.TotalGameTime.TotalSeconds, player, player.networkGamer, leftPos, scaleMenuFont * availableDraw);
						leftPos.Y += 50 * availableDraw;
					}
				}

				// Draw connection view and invite friends
				if (joinString != "")
				{
					// The join and invite line is drawn 20 px below the last player row.
					leftPos.Y += 20;
					DrawControlText(leftPos, joinString, colorInfoText, scaleMenuFont * availableDraw);
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Draws one lobby row: rank icon, rank number, name, ready tick and ping.
		/// </summary>
		public void DrawLobbyLocalNetworkPlayer(float totalTime, NorroFenPlayer player, NetworkGamer networkGamer, Vector2 position, float scale)
		{
			// None found
			if (player == null)
			{
				return;
			}

			// Catch collection write errors from parallel screen read/write
			try
			{
				// Animate ready text if not stated
				float saveScale = scale;
				if (player.IsReady == false && player.playerType == PLAYERTYPE.Local)
				{
					// A local player who is not ready has the name pulse in size by 0.08 at 4
					// radians per second, about 1.6 seconds per cycle.
					saveScale = scale + 0.08f * (float)Math.Sin(totalTime * 4);
				}

				// Draw rank image

				string strRank;
				Vector2 currentPos = position;
				Texture2D texRank = SvRanks.GetTextureFromRank(player.playerRank, out strRank);
				// The rank icon is drawn at 0.75 times the row scale.
				spriteBatch.Draw(texRank, currentPos, null, Color.White, 0, Vector2.Zero, 0.75f * scale, SpriteEffects.None, 0.0f);

				// Next
				currentPos.X += (int)((float)texRank.Width * 0.75f * scale);

				// Show rank
				if (player.playerRank > (short)RANK_NAMES.NONE)
				{
					// The rank number is drawn twice, 2 px apart in the rank background and
					// foreground colours, as a shadow and a face, centred about (32, 51) px into
					// the icon before scaling.
					strRank = player.playerRank.ToString();
					Vector2 tempText = SvScreenBase.menuFont.MeasureString(strRank) * 0.8f * scale * 0.5f;
					// Draw rank
					spriteBatch.DrawString(SvScreenBase.menuFont, strRank, position + new Vector2((31.0f - tempText.X)*scale, (50.0f-tempText.Y)*scale), SvRanks.rankBkgColor, 0, Vector2.Zero, 0.8f * scale, SpriteEffects.None, 0.0f);
					spriteBatch.DrawString(SvScreenBase.menuFont, strRank, position + new Vector2((33.0f - tempText.X) * scale, (52.0f - tempText.Y) * scale), SvRanks.rankFrgColor, 0, Vector2.Zero, 0.8f * scale, SpriteEffects.None, 0.0f);
				}

				// Player name
				string localGamerTag = player.playerName.ToString();
				// The name starts 80 px right of the row start, vertically centred on the font
				// line spacing.
				spriteBatch.DrawString(SvScreenBase.menuFont, localGamerTag, position + new Vector2(80, SvScreenBase.menuFont.LineSpacing / 2 - 4), colorMenu, 0, new Vector2(0, SvScreenBase.menuFont.LineSpacing / 2), saveScale, SpriteEffects.None, 0.0f);

				// IsReady marker
				if (tagReadyTexture != null && player.IsReady == true)
				{
					// The ready tick is scaled so its height matches the font line spacing times
					// the row scale and is drawn centred at x 500.
					float iconScale = scale * SvScreenBase.menuFont.LineSpacing / tagReadyTexture.Height;
					spriteBatch.Draw(tagReadyTexture, position + new Vector2(500, tagReadyTexture.Height / 2 + 5), null, Color.White, 0.0f, new Vector2(tagReadyTexture.Width / 2f, tagReadyTexture.Height / 2f), iconScale, SpriteEffects.None, 0.0f);
				}

				// Ping ?
				if (networkGamer != null)
				{
					// Ping shows only for rows with a network gamer whose Milliseconds component
					// is above zero, e.g. "45 ms" at x 600.
					if (networkGamer.RoundtripTime.Milliseconds > 0)
					{
						string gamerPingString = networkGamer.RoundtripTime.Milliseconds.ToString() + " ms";
						spriteBatch.DrawString(SvScreenBase.menuFont, gamerPingString, position + new Vector2(600, SvScreenBase.menuFont.LineSpacing / 2 - 4), colorMenu, 0, new Vector2(0, SvScreenBase.menuFont.LineSpacing / 2), saveScale, SpriteEffects.None, 0.0f);
					}
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Credits text
		/// </summary>
		void DrawCreditsText(GameTime gameTime)
		{
			//
			float localScale = 1.5f;

			// Alterenative load graphics on fly
			subMenuTexture = screenManager.content.Load<Texture2D>("Misc/Credits");

			// Scroll down text

			creditPosition.Y = creditPosition.Y - (gameTime.ElapsedGameTime.Milliseconds * 0.1f);
			// Credits move up 0.1 px per millisecond, 100 px per second, at a fixed x of 200.
			creditPosition.X = 200;
			// Two copies are drawn one scaled image height apart at scale 1.5; once the first has
			// scrolled fully above the top it jumps down by that height, e.g. with a 1000 px image
			// the wrap happens below -1500 and lands near 0, so the loop shows no gap.
			if (creditPosition.Y < -(subMenuTexture.Height * localScale))
			{
				creditPosition.Y = creditPosition.Y + (subMenuTexture.Height * localScale);
			}

			// Draw credits text
			spriteBatch.Draw(subMenuTexture, creditPosition, null, Color.White, 0, Vector2.Zero, localScale, SpriteEffects.None, 0.0f);
			spriteBatch.Draw(subMenuTexture, creditPosition + new Vector2(0, (subMenuTexture.Height * localScale)), null, Color.White, 0, Vector2.Zero, localScale, SpriteEffects.None, 0.0f);
		}

		/// <summary>
		/// Instruction page
		/// </summary>
		void DrawInstructionText()
		{
			// Alterenative load graphics on fly
			subMenuTexture = screenManager.content.Load<Texture2D>("Misc/Controls");

			// Draw image
			spriteBatch.Draw(subMenuTexture, new Vector2(125 + subMenuTexture.Width / 2, subMenuTexture.Height / 2), null, Color.White, 0, new Vector2(subMenuTexture.Width / 2, subMenuTexture.Height / 2),
			  0.9f * screenManager.titleSafeAreaScale, SpriteEffects.None, 0.0f);
		}

		/// <summary>
		/// Review
		/// </summary>
		void DrawReviewText()
		{
			Vector2 leftPos = new Vector2(100, 100);
			leftPos.X = 500;
			// Swaps the shared menuFont to the clear text font for this page and restores it on
			// the last line.
			SvScreenBase.menuFont = SvScreenBase.clearTextFontSrc;
			float localScale = scaleClearTextFont;
			DrawControlTextCenter(leftPos, "Review Game:", colorInfoText, localScale);
			// Paragraphs are 100 px apart and lines within one 50 px, both scaled by the safe
			// area.
			leftPos.Y += (100 * screenManager.titleSafeAreaScale);
			DrawControlTextCenter(leftPos, "Don't forget to rate this game!", colorInfoText, localScale);
			leftPos.Y += (50 * screenManager.titleSafeAreaScale);
			DrawControlTextCenter(leftPos, "Ratings greatly help Indie games!", colorInfoText, localScale);

			leftPos.Y += (100 * screenManager.titleSafeAreaScale);
			DrawControlTextCenter(leftPos, "Send us a message if you", colorInfoText, localScale);
			leftPos.Y += (50 * screenManager.titleSafeAreaScale);
			DrawControlTextCenter(leftPos, "would like any improvements", colorInfoText, localScale);

			leftPos.Y += (100 * screenManager.titleSafeAreaScale);
			DrawControlTextCenter(leftPos, "www.studio.example", colorInfoText, localScale);
			leftPos.Y += (50 * screenManager.titleSafeAreaScale);
			DrawControlTextCenter(leftPos, "info@studio.example", colorInfoText, localScale);
			SvScreenBase.menuFont = SvScreenBase.menuFontSrc;
		}

		/// <summary>
		/// Visible screen area settings
		/// </summary>
		void DrawTitleSafeArea()
		{
			Vector2 leftPos = new Vector2(100, 100);
			leftPos.X += (200 * screenManager.titleSafeAreaScale);
			DrawControlText(leftPos, "Visible Screen Area Settings:", colorInfoText, scaleMenuFont);
			leftPos.X -= (200 * screenManager.titleSafeAreaScale);

			// Instructions

			leftPos.X += (40 * screenManager.titleSafeAreaScale);
			leftPos.Y += (100 * screenManager.titleSafeAreaScale);
			// The extra line appears only on the first-run page opened by LoadContent for a
			// missing setting.
			if (showScreenSafeAreFirstTime == true)
			{
				DrawControlText(leftPos, "Found no setting for visible screen area", colorInfoText, scaleSettings);
				leftPos.Y += (50 * screenManager.titleSafeAreaScale);
			}
			DrawControlText(leftPos, "Select visible screen area for", colorInfoText, scaleSettings);
			leftPos.Y += (50 * screenManager.titleSafeAreaScale);
			DrawControlText(leftPos, "your monitor with left ¤60 ", colorInfoText, scaleSettings);

			// Show current area
			Rectangle rectArea = screenManager.titleSafeArea;
			// The current area is filled with the red pixel at 30% opacity so its edges are
			// visible while it is adjusted.
			spriteBatch.Draw(safeareaTexture, new Rectangle(rectArea.Left, rectArea.Top, rectArea.Width, rectArea.Height), Color.White * 0.3f);
		}

		/// <summary>
		/// Sound Group: Active rate sounds
		/// </summary>
		void DrawAudioSettings(GameTime gameTime)
		{
			Vector2 leftPos = new Vector2(100, 100);
			leftPos.X += (200 * screenManager.titleSafeAreaScale);
			DrawControlText(leftPos, "Audio Settings:", colorInfoText, scaleMenuFont);
			leftPos.X -= (200 * screenManager.titleSafeAreaScale);

			// Instructions

			leftPos.X += (40 * screenManager.titleSafeAreaScale);
			leftPos.Y += (100 * screenManager.titleSafeAreaScale);
			DrawControlText(leftPos, "Select and change sound level with ¤60!", colorInfoText, scaleSettings);
			leftPos.X += (30 * screenManager.titleSafeAreaScale);
			leftPos.Y += (70 * screenManager.titleSafeAreaScale);

			// Menu alternative
			float scale = 1.0f;
			// GetMenuColor highlights the row that matches selectedSoundIndex.
			DrawControlText(leftPos, "Background sound", GetMenuColor(selectedSoundIndex == 0, true, gameTime, ref scale), scaleSettings);
			leftPos.X += (300 * screenManager.titleSafeAreaScale);

			// The pin moves along the bar in proportion to volume: (bar width - pin width) *
			// volume, e.g. a 300 px bar, 20 px pin and volume 0.5 put it 140 px in.
			Int32 posPin = (Int32)((volumeBarTexture.Width - volumePinTexture.Width) * NorroFenOptions.gameOptions.volumeSoundBackground);
			spriteBatch.Draw(volumeBarTexture, new Rectangle((Int32)leftPos.X, (Int32)leftPos.Y - 5, volumeBarTexture.Width, volumeBarTexture.Height), new Rectangle?(volumeBarTexture.Bounds), Color.White);
			spriteBatch.Draw(volumePinTexture, new Rectangle((Int32)leftPos.X + posPin, (Int32)leftPos.Y - 5, volumePinTexture.Width, volumePinTexture.Height), new Rectangle?(volumePinTexture.Bounds), Color.White);

			// Menu alternative
			leftPos.X -= (300 * screenManager.titleSafeAreaScale);
			leftPos.Y += (60 * screenManager.titleSafeAreaScale);
			scale = 1.0f;
			DrawControlText(leftPos, "Effect sound", GetMenuColor(selectedSoundIndex == 1, true, gameTime, ref scale), scaleSettings);
			leftPos.X += (300 * screenManager.titleSafeAreaScale);

			posPin = (Int32)((volumeBarTexture.Width - volumePinTexture.Width) * NorroFenOptions.gameOptions.volumeSoundEffect);
			spriteBatch.Draw(volumeBarTexture, new Rectangle((Int32)leftPos.X, (Int32)leftPos.Y - 5, volumeBarTexture.Width, volumeBarTexture.Height), new Rectangle?(volumeBarTexture.Bounds), Color.White);
			spriteBatch.Draw(volumePinTexture, new Rectangle((Int32)leftPos.X + posPin, (Int32)leftPos.Y - 5, volumePinTexture.Width, volumePinTexture.Height), new Rectangle?(volumePinTexture.Bounds), Color.White);
		}

		// Draw game settings for current e profile
		void DrawPlayerSettings(GameTime gameTime)
		{
			//
			Vector2 leftPos = new Vector2(100, 100);
			leftPos.X += (200 * screenManager.titleSafeAreaScale);
			// currentProfile is read without a null check, so this page depends on OnSelectedMenu
			// having set it when Customize was entered.
			DrawControlText(leftPos, "Settings for player:  " + currentProfile.name, colorInfoText, scaleMenuFont);
			leftPos.X -= (200 * screenManager.titleSafeAreaScale);

			// Instructions

			leftPos.X += (40 * screenManager.titleSafeAreaScale);
			leftPos.Y += (60 * screenManager.titleSafeAreaScale);
			DrawControlText(leftPos, "Select and change controller option with ¤60!", colorInfoText, scaleSettings);
			leftPos.Y += (70 * screenManager.titleSafeAreaScale);
			leftPos.X += (30 * screenManager.titleSafeAreaScale);

			// Menu alternative
			float scale = 1.0f;
			DrawControlText(leftPos, "Rotation (slow - fast)", GetMenuColor(selectedSoundIndex == 0, true, gameTime, ref scale), scaleSettings);
			leftPos.X += (330 * screenManager.titleSafeAreaScale);

			// Slider
			float factor = (NorroFenOptions.gameOptions.playerRotationSensitivity - 0.50f) / 1.5f;
			// The slider maps sensitivity 0.5..2.0 to 0..1 with (s - 0.5) / 1.5, e.g. 1.25 puts
			// the pin halfway.
			int posPin = (int)((volumeBarTexture.Width - volumePinTexture.Width) * factor);
			spriteBatch.Draw(volumeBarTexture, new Rectangle((int)leftPos.X, (int)leftPos.Y - 5, volumeBarTexture.Width, volumeBarTexture.Height), new Rectangle?(volumeBarTexture.Bounds), Color.White);
			spriteBatch.Draw(volumePinTexture, new Rectangle((int)leftPos.X + posPin, (int)leftPos.Y - 5, volumePinTexture.Width, volumePinTexture.Height), new Rectangle?(volumePinTexture.Bounds), Color.White);

			// Menu alternative
			leftPos.X -= (330 * screenManager.titleSafeAreaScale);
			leftPos.Y += (50 * screenManager.titleSafeAreaScale);
			scale = 1.0f;
			DrawControlText(leftPos, "Axis up/down invert", GetMenuColor(selectedSoundIndex == 1, true, gameTime, ref scale), scaleSettings);
			leftPos.X += (380 * screenManager.titleSafeAreaScale);
			// Values are drawn in a fixed amber colour 380 px right of the label.
			DrawControlText(leftPos, (NorroFenOptions.gameOptions.playerUpDownInvert == false) ? "Normal" : "Inverted", new Color(255, 198, 0, 255), scaleSettings);
			leftPos.X -= (380 * screenManager.titleSafeAreaScale);

			// Menu alternative
			leftPos.Y += (50 * screenManager.titleSafeAreaScale);
			scale = 1.0f;
			DrawControlText(leftPos, "Vibration", GetMenuColor(selectedSoundIndex == 2, true, gameTime, ref scale), scaleSettings);
			leftPos.X += (380 * screenManager.titleSafeAreaScale);
			DrawControlText(leftPos, (NorroFenOptions.gameOptions.playerVibration == false) ? "Off" : "On", new Color(255, 198, 0, 255), scaleSettings);
			leftPos.X -= (380 * screenManager.titleSafeAreaScale);

			// Menu alternative
			leftPos.Y += (70 * screenManager.titleSafeAreaScale);
			scale = 1.0f;
			DrawControlText(leftPos, "Custom player", GetMenuColor(selectedSoundIndex == 3, true, gameTime, ref scale), scaleSettings);

			// Draw rank icon

			leftPos.Y += (70 * screenManager.titleSafeAreaScale);
			scale = 1.0f;
			DrawControlText(leftPos, "Rank:", colorInfoText, scaleSettings);

			// Who is this player

			string strRank;
			// The rank title from GetTextureFromRank is drawn above the icon; the icon uses 0.8
			// scale and the number sits over it with the same shadow offset as in lobby rows.
			Texture2D texRank = SvRanks.GetTextureFromRank(currentProfile.playerRank, out strRank);
			leftPos.X +=80;
			leftPos.Y -= 5;
			spriteBatch.DrawString(SvScreenBase.menuFont, strRank, leftPos, Color.Beige, 0, Vector2.Zero, 0.5f * scale, SpriteEffects.None, 0.0f);
			leftPos.Y += 30;

			// Show rank texture
			Vector2 currentPos = leftPos;
			float currentScale = 0.8f * scale;
			spriteBatch.Draw(texRank, currentPos, null, Color.White, 0, Vector2.Zero, currentScale, SpriteEffects.None, 0.0f);

			// Next
			currentPos.X += (int)((float)texRank.Width * currentScale);

			// Show rank
			if (currentProfile.playerRank > (short)RANK_NAMES.NONE)
			{
				strRank = currentProfile.playerRank.ToString();
				Vector2 tempText = SvScreenBase.menuFont.MeasureString(strRank) * 0.8f * scale * 0.5f;
				// Draw rank
				spriteBatch.DrawString(SvScreenBase.menuFont, strRank, leftPos + new Vector2((38.0f - tempText.X) * scale, (60.0f - tempText.Y) * scale), SvRanks.rankBkgColor, 0, Vector2.Zero, 0.8f * scale, SpriteEffects.None, 0.0f);
				spriteBatch.DrawString(SvScreenBase.menuFont, strRank, leftPos + new Vector2((40.0f - tempText.X) * scale, (62.0f - tempText.Y) * scale), SvRanks.rankFrgColor, 0, Vector2.Zero, 0.8f * scale, SpriteEffects.None, 0.0f);
			}
			// Medal icons are half the rank icon scale and laid out left to right after it, one
			// per bit set in playerMedals, bronze, silver, then gold; a missing texture is skipped
			// without moving the position.
			currentScale *= 0.5f;

			// Medals
			if ((currentProfile.playerMedals & (int)RANK_MEDALS.BRONZE) != 0)
			{
				//
				texRank = SvRanks.GetTextureFromMedal(RANK_MEDALS.BRONZE);
				if (texRank != null)
				{
					spriteBatch.Draw(texRank, currentPos, null, Color.White, 0, Vector2.Zero, currentScale, SpriteEffects.None, 0.0f);

					// Next
					currentPos.X += (int)((float)texRank.Width * currentScale);
				}
			}
			if ((currentProfile.playerMedals & (int)RANK_MEDALS.SILVER) != 0)
			{
				//
				texRank = SvRanks.GetTextureFromMedal(RANK_MEDALS.SILVER);
				if (texRank != null)
				{
					spriteBatch.Draw(texRank, currentPos, null, Color.White, 0, Vector2.Zero, currentScale, SpriteEffects.None, 0.0f);

					// Next
					currentPos.X += (int)((float)texRank.Width * currentScale);
				}
			}
			if ((currentProfile.playerMedals & (int)RANK_MEDALS.GOLD) != 0)
			{
				//
				texRank = SvRanks.GetTextureFromMedal(RANK_MEDALS.GOLD);
				if (texRank != null)
				{
					spriteBatch.Draw(texRank, currentPos, null, Color.White, 0, Vector2.Zero, currentScale, SpriteEffects.None, 0.0f);

					// Next
					currentPos.X += (int)((float)texRank.Width * currentScale);
				}
			}
		}

		/// <summary>
		/// 3D display settings
		/// </summary>
		void DrawDDDDisplay(GameTime gameTime)
		{
			Vector2 leftPos = new Vector2(100, 100);
			leftPos.X += (200 * screenManager.titleSafeAreaScale);
			DrawControlText(leftPos, "3D-Display Settings:", colorInfoText, scaleMenuFont);
			leftPos.X -= (200 * screenManager.titleSafeAreaScale);

			// Instructions

			leftPos.X += (40 * screenManager.titleSafeAreaScale);
			leftPos.Y += (100 * screenManager.titleSafeAreaScale);
			DrawControlText(leftPos, "Select type of 3D view option for your monitor with ¤60!", colorInfoText, scaleSettings);
			leftPos.Y += (50 * screenManager.titleSafeAreaScale);
			DrawControlText(leftPos, "3D Require Side by Side Left/Right view support", colorInfoText, scaleSettings);
			leftPos.X += (30 * screenManager.titleSafeAreaScale);
			leftPos.Y += (70 * screenManager.titleSafeAreaScale);

			// Implement optiom

			float scale = 1.0f;
			DrawControlText(leftPos, "2D for 1 - 4 local player on screen", GetMenuColor(selectedSoundIndex == 0, true, gameTime, ref scale), scaleSettings);
			// The pointer sits left of the options and moves down 50 px times the safe area scale
			// per selected row, e.g. row 2 is 100 px below row 0.
			spriteBatch.Draw(pointerTexture, new Rectangle((int)leftPos.X - 10 - pointerTexture.Width, (int)(leftPos.Y + (selectedSoundIndex * 50 * screenManager.titleSafeAreaScale)), pointerTexture.Width, pointerTexture.Height), new Rectangle?(pointerTexture.Bounds), Color.White);

			// Active Lock
			leftPos.Y += (50 * screenManager.titleSafeAreaScale);
			scale = 1.0f;
			DrawControlText(leftPos, "3D for 1 - 2 local player", GetMenuColor(selectedSoundIndex == 1, true, gameTime, ref scale), scaleSettings);

			// Active Lock
			leftPos.Y += (50 * screenManager.titleSafeAreaScale);
			scale = 1.0f;
			Color colour = GetMenuColor(selectedSoundIndex == 2, true, gameTime, ref scale);
			// The third option's two lines share one colour so they highlight together.
			DrawControlText(leftPos, "3D split for 2 player full screen 2D view", colour, scaleSettings);
			leftPos.Y += (50 * screenManager.titleSafeAreaScale);
			scale = 1.0f;
			DrawControlText(leftPos, " (requires dual play left/right glasses)", colour, scaleSettings);
		}

		/// <summary>
		/// Get menu color
		/// </summary>
		Color GetMenuColor(bool selectedMenu, bool lockedMenu, GameTime gameTime, ref float scale)
		{
			// Unselected rows get colorMenu. A selected row gets DarkGoldenrod with its green
			// scaled by |sin| of the pulse time, and scale grows by up to 0.1; with lockedMenu
			// true it also advances the shared pulse timer by this frame's milliseconds.
			Color clr = colorMenu;
			float pulsate = 1.0f;
			if (selectedMenu == true)
			{
				if (lockedMenu == true)
				{
					// Update relative time
					timePulateSelectedMenu += gameTime.ElapsedGameTime.Milliseconds;
				}
				Single pulsateS = (Single)Math.Cos(timePulateSelectedMenu * 6e-3) + 1.0f;
				pulsate = (Single)Math.Abs(Math.Sin(timePulateSelectedMenu * 6e-3));
				scale = scale + pulsateS * 0.05f;
				clr = Color.DarkGoldenrod;
				clr = new Color(clr.R, (byte)(clr.G * pulsate), clr.B, (byte)255);
			}
			return clr;
		}

		/// <summary>
		/// Erase settings confirmation
		/// </summary>
		void DrawEraseSettings()
		{
			Vector2 leftPos = new Vector2(100, 100);
			leftPos.X += (200 * screenManager.titleSafeAreaScale);
			DrawControlText(leftPos, "Erase Settings:", colorInfoText, scaleMenuFont);
			leftPos.X -= (200 * screenManager.titleSafeAreaScale);

			// Instructions

			leftPos.X += (40 * screenManager.titleSafeAreaScale);
			leftPos.Y += (100 * screenManager.titleSafeAreaScale);
			DrawControlText(leftPos, "You are about to reset settings and all saved score and ranks!!", Color.DarkRed, scaleSettings);
			leftPos.X += (30 * screenManager.titleSafeAreaScale);
			leftPos.Y += (70 * screenManager.titleSafeAreaScale);

			// The prompt follows eraseGameState, the three-step confirmation handled in
			// UpdateGameInput.
			switch (eraseGameState)
			{
				case 0:
					DrawControlText(leftPos, "To Confirm Reset Press ¤25'", colorInfoText, scaleSettings);
					break;

				case 1:
					DrawControlText(leftPos, "To Verify Reset Press ¤25(", colorInfoText, scaleSettings);
					break;

				case 2:
					DrawControlText(leftPos, "Start Reset Press ¤25'", colorInfoText, scaleSettings);
					break;
			}
		}
		/// <summary>
		/// Sound check page
		/// </summary>
		void DrawSoundCheck()
		{
			Vector2 leftPos = new Vector2(100, 100);
			leftPos.X += (200 * screenManager.titleSafeAreaScale);
			DrawControlText(leftPos, "Sound Check:", colorInfoText, scaleMenuFont);
			leftPos.X -= (200 * screenManager.titleSafeAreaScale);

			// Instructions

			leftPos.X += (40 * screenManager.titleSafeAreaScale);
			leftPos.Y += (100 * screenManager.titleSafeAreaScale);
			DrawControlText(leftPos, "Select Sound and push putton to test", Color.DarkRed, scaleSettings);
			leftPos.X += (30 * screenManager.titleSafeAreaScale);
			leftPos.Y += (70 * screenManager.titleSafeAreaScale);
			// Shows the name SvSoundPlayList gives for selectedSoundIndex.
			DrawControlText(leftPos, SvSoundPlayList.GetSoundIndexName(selectedSoundIndex), Color.DarkRed, scaleSettings);
		}

		/// <summary>
		/// Show existing network session and other status
		/// </summary>
		void DrawShowNetworkSession()
		{
			// Services section
			Vector2 preCenter = new Vector2(500, 100 + screenManager.titleSafeArea.Y);
			// Draws only the heading, 150 px below the safe area top scaled in part, at x 500.
			preCenter.Y += (50 * screenManager.titleSafeAreaScale);
			DrawControlText(preCenter, "Gamers in network game:", colorInfoText, scaleMenuFont);
			preCenter.X += (50 * screenManager.titleSafeAreaScale);
		}

		/// <summary>
		/// Exit confirm
		/// </summary>
		void DrawExit()
		{
			Vector2 leftPos = new Vector2(100, 100);
			leftPos.X += (200 * screenManager.titleSafeAreaScale);
			leftPos.Y += (200 * screenManager.titleSafeAreaScale);
			// Placed 200 px right and down from (100, 100), both scaled by the safe area.
			DrawControlText(leftPos, "Confirm Game Exit ¤25'", colorInfoText, scaleMenuFont);
		}

		//
		// Menu status functions
		//

		void MenuPushToStack(SvMenuItem menuItem)
		{
			// Pushes the menu being left; for list menus the help text switches to the general
			// list help, while hidden pages keep theirs.
			MenuCallStackType.Add(menuItem);

			// Remove menu text for focus items and set otherone instead
			if (menuItem.itemType != MenuItemType.Hide)
			{
				menuHelpText = textMenuHelpText;
			}
		}

		SvMenuItem MenuPopFromStack()
		{
			// An empty stack returns a fresh item. Otherwise the top is removed and its stored
			// help text restored, and emptying the stack unlocks the player controller, as
			// reaching the root does in OnSelectedMenu.
			SvMenuItem retValue = new SvMenuItem();

			// Back option

			if (MenuCallStackType.Count() > 0)
			{
				// Get prev values
				retValue = MenuCallStackType[MenuCallStackType.Count() - 1];
				MenuCallStackType.RemoveAt(MenuCallStackType.Count() - 1);
				menuHelpText = retValue.helpText;

				// Check last one back out
				if (MenuCallStackType.Count() == 0)
				{
					SvPlayerStatus.LockPlayerController(false);
				}
			}
			else
			{
				MenuCallStackType.Clear();
			}

			//
			return (retValue);
		}

		/// <summary>
		/// Pops one level and passes the popped menu's id to OnSelectedMenu, then focuses focusMenu
		/// in the resulting selection; its callers are the branches that have just opened the
		/// Guide.
		/// </summary>
		void MenuGetFromStack(MenuId focusMenu)
		{
			// back two level in menu
			SvMenuItem tempMenu = MenuPopFromStack();
			OnSelectedMenu(tempMenu.menuId);
			selectedMenu.FocusOnMenu(focusMenu);
		}

		void FileSaving_Event()
		{
			// Handed as a delegate to every save call in this class; each call restarts the saving
			// icon, so several saves in a row show one fade from the last.
			savingAnimation = SAVE_ANIM_TIME;
		}
	}
}
