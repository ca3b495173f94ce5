/*
 * Runs one game world through loading, creation, play and game over, driving a static gameState
 * that the main thread, a resource-loader thread and a world worker thread all read. LoadContent
 * starts a thread that loads assets in stages up to LOADED.GAME. SelectWorldParams, or a host's
 * WORLD_CREATE_INFO packet, fixes the map and rules. CreateWorld starts the worker thread, which
 * builds the map, waits for players, then ticks players, items, bullets, effects, timed map events
 * and the clock until game over and the return to the lobby. The host decides wins, mission
 * progress and timed events and sends world, bullet and game-over packets; clients apply them in
 * ProcessPackets. Static network-session handlers use the gameWorld instance to track joins,
 * leaves and host migration, and DrawWorld renders from one local player's view, locking the
 * player list against the worker.
 */
using System;
using System.Diagnostics;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Media;

using System.Threading;
using System.Collections.Generic;

using NorroFen;
using NorroFenPlayLibrary;
using LanveLio;


namespace NorroFen
{
	/*
	==============================================================================

		NorroFenWorld

	==============================================================================
	*/
	public class NorroFenWorld: IDisposable
	{
		/// <summary>
		/// Single instance that the static network handlers and StartWorldRunning use to reach
		/// instance state such as content, isHost and waitForMigrateSuccess. This class only reads
		/// it, so it must hold the world before those handlers run.
		/// </summary>
		public static NorroFenWorld gameWorld;
		/// <summary>
		/// Static so that packet handlers share it; a client overwrites it from the host's
		/// WORLD_CREATE_INFO packet.
		/// </summary>
		public static GAMETYPE typeOfGame;
		/// <summary>
		/// Map index compared with the NorroFenMap.MAPTYPE values; it picks the map assets here,
		/// and later the mission level table and the mission weapon pickups.
		/// </summary>
		public short mapIndexNumber;
		string mapFileName;
		string worldBkgMusic;
		/// <summary>
		/// Bit mask of timed map events the host fires in RUNNING: 1 background explosion, 2 drone,
		/// 4 black bird, 8 jet plane, 16 drone plane, 64 big space ship, 128 space ship alien. For
		/// bits 1 to 16 the timer keeps counting and rearming either way, and the bit only decides
		/// whether anything spawns.
		/// </summary>
		int worldEvents;
		bool worldNight;

		short  botsCount;
		short  botLevel;
		/// <summary>
		/// Round length in seconds, converted from minutes in SelectWorldParams; zero means no
		/// limit, and the clock then counts up. In missions each level's own time limit replaces
		/// it.
		/// </summary>
		float  timeLimit;
		/// <summary>
		/// Remaining round time in seconds, or time played when timeLimit is zero. It is static so
		/// packet code can adjust it and DrawWorld passes it to the HUD. Clients steer it toward
		/// the host's value through gameTimeDiffCheck.
		/// </summary>
		public static float gameTimeCounter;
		/// <summary>
		/// Pending correction, host time minus local time, taken from a WORLD_UPDATE packet and
		/// folded into gameTimeCounter a little on each RUNNING tick instead of in one jump.
		/// </summary>
		public static float gameTimeDiffCheck;

		short  killLimit;
		/// <summary>
		/// Map asset name of the last world built, so CreateWorldFromParams can keep map assets
		/// loaded when the same map is built again.
		/// </summary>
		string prevMapFileName;

	    // Mission Levels
		SvMissionLevel[] missionLevels;
		/// <summary>
		/// Index into missionLevels. It advances when a level is won, before the game-over pause,
		/// so the GAMEOVER retry path and StartWorldRunning pick up the next level.
		/// </summary>
		int missionIndex;
		/// <summary>
		/// Level now in play. Outside missions it holds an empty level, so its status, settings and
		/// flags can still be read, written to packets and checked.
		/// </summary>
		SvMissionLevel currMissionLevel;

  		// network
		float updateNetworkDelay;
		/// <summary>
		/// Seconds left for a new host to report migration success; NetworkSession_HostChanged sets
		/// it to 2 and the RUNNING tick counts it down.
		/// </summary>
		float waitForMigrateSuccess;
		/// <summary>
		/// Countdown between the host's two-second respawn sweeps of inactive bots in HEADQUATERS
		/// games.
		/// </summary>
		float playerHideSpawnCheckTimer;

		// events
        float timeBkgExplosionEvent = 60f;
        /// <summary>
        /// Base intervals in seconds for the CalcNext methods; SelectWorldParams overwrites most of
        /// them per map.
        /// </summary>
        float timeDroneEvent = 60f;
        float timeBlackBirdEvent = 30f;
        float timeDronePlaneEvent = 60f;
        float timeJetPlaneEvent = 60f;
        float timeSpaceShipAlienEvent = 60f;

		/// <summary>
		/// Countdowns in seconds to the next timed event. Each CalcNext method rearms its timer
		/// from the matching interval, and the host tick counts them down.
		/// </summary>
		float timerTimeUpdateEvent;
		float timerBkgExplosionEvent;
		/// <summary>
		/// Explosion variant 0 to 2, chosen when the timer is armed, so the next explosion's sound
		/// is fixed in advance.
		/// </summary>
		int typeBkgExplosionEvent;
		float timerDroneEvent;
		float timerBlackBirdEvent;
		float timerDronePlaneEvent;
		float timerJetPlaneEvent;
		float timerSpaceShipBigEvent;
		float timerSpaceShipAlienEvent;
		/// <summary>
		/// Aliens left in the current burst; while it is above zero, the next alien follows one
		/// second later.
		/// </summary>
		int spawnCounterSpaceShipAlienEvent;
		/// <summary>
		/// Set when clients need a WORLD_UPDATE; SendWorldUpdatePacket sends once and clears it.
		/// </summary>
		bool sendWorldUpdatePacket;
		/// <summary>
		/// Explosion sent to clients as variant plus one, so zero means no explosion;
		/// ReceiveWorldUpdatePacket subtracts the one again before playing it.
		/// </summary>
		int exposionRemoteEvent;
		Vector3 exposionRemotePosition;

		// resource loading sync
		public static WORLDSTATE gameState;
		/// <summary>
		/// Highest asset stage loaded so far. The loader compares LOADED values with &lt; and
		/// &gt;=, so it depends on the enum's declared order from INTRO through MENU and COMM to
		/// GAME.
		/// </summary>
		public static LOADED loadedResources = LOADED.NULL;
		/// <summary>
		/// Stage requested by other code; the loader thread sleeps while loadedResources has
		/// already reached it. GAME_CREATEWORLD also tells the loader to enter CREATEWORLD once
		/// everything is loaded.
		/// </summary>
		public static LOADED loadToResources = LOADED.NULL;
		/// <summary>
		/// Whether this machine does host duties. The RUNNING tick re-reads it from the session on
		/// every pass, so a migrated host starts firing events and deciding wins.
		/// </summary>
		public bool isHost;
		/// <summary>
		/// Seconds the result screen shows before the game-over tick considers a mission retry or
		/// starts gameOverTimeLimit.
		/// </summary>
		public static float gameOverShowDelay;
		/// <summary>
		/// Seconds after the result screen until the lobby loads; zero disables that countdown.
		/// </summary>
		float gameOverTimeLimit;
        /// <summary>
        /// Raised by Dispose to stop the loader between steps; it is also passed by ref into
        /// SvModelItems.LoadContent so that long step can see it.
        /// </summary>
        public static bool exitLoadContentThread;

		// data objects
		public NorroFenMap mapGame;

		// state worker thread
        Thread threadGameWorker;
        /// <summary>
        /// Auto-reset signal the worker waits on between ticks, with a timeout. A Set ends the
        /// current wait early, and a Set with no waiter makes the next wait return at once.
        /// </summary>
        AutoResetEvent eventRunGameWorkerThread;
        /// <summary>
        /// True while WorldWorkerThread runs; CreateWorld polls it to know the old worker has
        /// finished, and the main thread's Update stops reading packets while it is true.
        /// </summary>
        static bool gameWorkerThreadStarted;
        /// <summary>
        /// Exit request for the worker loop, checked after every wait; the worker clears it when it
        /// starts.
        /// </summary>
        public static bool exitGameWorkerThread;

		/// <summary>
		/// Graphics device used for the world's clears and blend states; LoadContent replaces the
		/// value set by the constructor.
		/// </summary>
		GraphicsDevice device;
		public ContentManager content;
		/// <summary>
		/// Separate manager for map assets, so a change of map can unload them without dropping the
		/// shared content the loader thread filled.
		/// </summary>
		private ContentManager mapContent;

		/// <summary>
		/// One writer and one reader serve every packet this class sends or reads; each send resets
		/// Position to 0 before writing.
		/// </summary>
		PacketWriter packetWriter = new PacketWriter();
		PacketReader packetReader = new PacketReader();

		/// <summary>
		/// Winner of the finished round: a team id in missions, a player id otherwise, or -1 for
		/// none.
		/// </summary>
		public short winnerId = -1;

		/*
		==============================================================================

		Game world

		==============================================================================
		*/
		public NorroFenWorld(GraphicsDevice graphicsDevice, ContentManager contentManager)
		{
			device = graphicsDevice;
			// Both managers read from the Content folder through the caller's services, but each
			// keeps its own cache of loaded assets.
			content = new ContentManager(contentManager.ServiceProvider, "Content");
			mapContent = new ContentManager(contentManager.ServiceProvider, "Content");

            // Starts unsignalled, so the worker's first timed wait runs to its timeout unless
            // something calls Set.
            eventRunGameWorkerThread = new AutoResetEvent(false);
		}

		/*
		==============================================================================

		LoadContent

		==============================================================================
		*/
		public void LoadContent(GraphicsDevice graphicsDevice, ContentManager content)
		{
			// Must run before CreateWorld: the worker started there waits until gameState reaches
			// WAITFORCREATE or later, which the loader thread sets when it finishes.
			gameState = WORLDSTATE.LOADCONTENT;

			// NorroFenPlayWorld keeps its own copy of the state; every change of gameState in this
			// class is copied there right after.
			NorroFenPlayWorld.gamePlayWorldState = gameState;

			device = graphicsDevice;

            // Asks the loader for everything up to COMM now; GAME and GAME_CREATEWORLD are
            // requested later through loadToResources.
            loadToResources = LOADED.COMM;

			// load intro and menu content
			SvSoundPlayList.LoadContent(content, 0);

			// The intro sounds are loaded on this thread before the loader starts, so the loader
			// begins at INTRO and, with COMM requested, works through MENU and COMM without
			// waiting.
			loadedResources = LOADED.INTRO;

            // The loader uses the content field, not this method's content parameter, which served
            // only for the intro sounds above.
            threadGameWorker = new Thread(LoadContentWorkerThread);
            threadGameWorker.Start();
		}

        /// <summary>
        /// Loads assets one stage per pass: INTRO loads menu sounds and ranks and reaches MENU,
        /// MENU loads weapon and player basics and reaches COMM, COMM loads the rest and reaches
        /// GAME. Between passes it sleeps until loadToResources is above loadedResources. Example:
        /// with COMM requested it loads MENU and COMM, then idles until a request of GAME or
        /// GAME_CREATEWORLD lets it finish.
        /// </summary>
        void LoadContentWorkerThread()
		{
            // Hardware thread 5, apart from the world worker's 4.
            Thread.CurrentThread.SetProcessorAffinity(5);     // hint only

            bool exitLoading = false;

            // Ends once GAME is loaded or an exit request was seen.
            while (loadedResources < LOADED.GAME && !exitLoading)
			{
                // wait until more resources are requested
                while (loadedResources >= loadToResources)
                {
                    // While idle between stages, the exit flag is polled here every 100 ms; during
                    // a stage it is checked after each load call.
                    if (exitLoadContentThread)
                    {
                        exitLoading = true;
                        break;
                    }
                    Thread.Sleep(100);
                }

                if (exitLoading)
                {
                    break;
                }

                // Each case advances loadedResources by one stage, so the outer loop re-checks the
                // request before starting the next stage.
                switch (loadedResources)
                {
                    default:
                        break;
                    case LOADED.INTRO:

					    // load menu content
					    SvSoundPlayList.LoadContent(content, 1);
                        // A break here leaves only the switch; exitLoading then ends the outer
                        // loop without advancing loadedResources.
                        if (exitLoadContentThread) { exitLoading = true; break; }

                        SvRanks.CreateRankList(content);
                        if (exitLoadContentThread) { exitLoading = true; break; }

					    loadedResources = LOADED.MENU;
                        break;

                    case LOADED.MENU:

					    // load comm content (sync to storage busy)
					    SvWeapon.LoadContent(content, 0);
                        if (exitLoadContentThread) { exitLoading = true; break; }

					    NorroFenPlayer.LoadContent(content, 0);
                        if (exitLoadContentThread) { exitLoading = true; break; }

					    loadedResources = LOADED.COMM;
                        break;

                    // Last stage; it loads everything left and then reaches GAME, unless the exit
                    // flag is raised on the way.
                    case LOADED.COMM:

					    SvWeapon.LoadContent(content, 1);
                        if (exitLoadContentThread) { exitLoading = true; break; }

					    NorroFenPlayer.LoadContent(content, 1);
                        if (exitLoadContentThread) { exitLoading = true; break; }

					    // load general sound, menu and player
					    SvSoundPlayList.LoadContent(content, 2);
                        if (exitLoadContentThread) { exitLoading = true; break; }

					    NorroFenMenu.LoadContent(content);
                        if (exitLoadContentThread) { exitLoading = true; break; }

					    // pre-load models for game items, ed, missile base menu picking
					    SvModelItems.LoadContent(content, false, ref exitLoadContentThread);
                        // The exit flag passed by ref lets the model loader stop partway; the
                        // check here then abandons the stage.
                        if (exitLoadContentThread) { exitLoading = true; break; }

					    SvParticleEffect.LoadContent(content);
                        if (exitLoadContentThread) { exitLoading = true; break; }

					    // load other gem stuff
					    SvGemItem.LoadContent();
					    // Reaching GAME ends the outer loop.
					    loadedResources = LOADED.GAME;
					    break;
				}
			}

            // Collects garbage only after a full load, not after an aborted one.
            if (!exitLoading)
            {
				Thread.Sleep(0);

			    // run garbage collection
			    GC.Collect();

				Thread.Sleep(0);
            }


	        // A world already requested while loading goes straight to CREATEWORLD, and the event
	        // is set so the worker builds the map on its next pass.
	        if (loadToResources == LOADED.GAME_CREATEWORLD)
	        {
			    gameState = WORLDSTATE.CREATEWORLD;

			    NorroFenPlayWorld.gamePlayWorldState = gameState;

                // wait one frame to update world
                eventRunGameWorkerThread.Set();
                // Returning here skips the WAITFORCREATE assignment, which would otherwise undo
                // the CREATEWORLD request.
                return;
	        }

	        // can't run here but must wait until after CreateWorld
	        gameState = WORLDSTATE.WAITFORCREATE;

			// Otherwise the world waits; the worker started by CreateWorld sees WAITFORCREATE and,
			// on the host, moves it to CREATEWORLD itself.
			NorroFenPlayWorld.gamePlayWorldState = gameState;
		}

		/*
		==============================================================================

		Update

		==============================================================================
		*/
		public void Update(float elapsedTimeSeconds)
		{
			// Main-thread step. While the world is loading or being created, this thread reads
			// packets, and in those states the worker does not call ProcessPackets.
			switch(gameState)
			{
				default:
					// nothing
					break;

				case WORLDSTATE.LOADCONTENT:
				case WORLDSTATE.WAITFORCREATE:
				case WORLDSTATE.CREATEWORLD:
					ProcessPackets(elapsedTimeSeconds);
					break;

				case WORLDSTATE.RUNNING_WAITSTART:
				case WORLDSTATE.RUNNING:
				case WORLDSTATE.GAMEOVER:
					// Once started, the worker reads packets in its own tick in these states, so
					// only one thread reads at a time.
					if (!gameWorkerThreadStarted)
					{
						ProcessPackets(elapsedTimeSeconds);
					}
					break;
			}

			// Runs every frame, whatever the state.
			NorroFenPlayer.MainThreadUpdate();
			
		}

		/*
		==============================================================================

		StartCalculateNextFrameUpdates

		==============================================================================
		*/
		public void StartCalculateNextFrameUpdates()
		{
			// Called once per frame. In RUNNING it ends the worker's current wait, so world ticks
			// follow the frame rate; in other states the worker keeps its own timeout.
			switch(gameState)
			{
				default:
					// nothing
					break;

				case WORLDSTATE.RUNNING:
					// wake up update thread for next frame
					eventRunGameWorkerThread.Set();
					break;
			}
		}

		/*
		==============================================================================

		SelectWorldParams.
		Look up map name

		==============================================================================
		*/
		public void SelectWorldParams(GAMETYPE typeOfGame, short mapIndexNumber, short botsCount, short botLevel, short timeLimit, short killLimit)
		{
			// The hide level is not used with a network session; it becomes pacifist before
			// anything reads botLevel.
			if (botLevel == NorroFenPlayer.BOT_LEVEL_HIDE && SvNetworkSession.networkSession != null)
			{
				botLevel = NorroFenPlayer.BOT_LEVEL_PACIFIST;
			}

			// Stores the game type both in the world and in the player settings.
			NorroFenWorld.typeOfGame = typeOfGame;

			NorroFenPlayer.settingTypeOfGame = typeOfGame;
			// Placeholder mission level that carries only the chosen time limit until
			// CreateWorldFromParams builds the real one.
			NorroFenPlayer.missionLevel = new SvMissionLevel(0, timeLimit, 0, 0, 0, 0, MODELITEM.NULL, 0, "", 0, 0);

			// Sets the shared AI tuning for all bots from the chosen level.
			switch(botLevel)
			{
				case NorroFenPlayer.BOT_LEVEL_HIDE:

					NorroFenPlayer.settingRotationSpeed = 1.0f;
					NorroFenPlayer.settingAttackCheck = 0.0f;
					NorroFenPlayer.settingAttackRange = 10.0f;
					NorroFenPlayer.settingAttackSpeed = 0.5f;

					NorroFenPlayer.settingAimLength = 2.0f;
					NorroFenPlayer.settingScope = false;
					NorroFenPlayer.settingHuntPlayers = 0.0f;
					break;

				case NorroFenPlayer.BOT_LEVEL_PACIFIST:

					NorroFenPlayer.settingRotationSpeed = 1.0f;
					NorroFenPlayer.settingAttackCheck = 3.0f;
					NorroFenPlayer.settingAttackRange = 7.0f;
					NorroFenPlayer.settingAttackSpeed = 0.5f;

					NorroFenPlayer.settingAimLength = 2.0f;
					NorroFenPlayer.settingScope = false;
					NorroFenPlayer.settingHuntPlayers = 0.0f;
					break;

				// Unknown levels take these NORMAL values through the default label.
				default:
				case NorroFenPlayer.BOT_LEVEL_NORMAL:
					NorroFenPlayer.settingRotationSpeed = 1.5f;
					NorroFenPlayer.settingAttackCheck = 1.5f;
					NorroFenPlayer.settingAttackRange = 20.0f;
					NorroFenPlayer.settingAttackSpeed = 0.5f;

					NorroFenPlayer.settingAimLength = 5.0f;
					NorroFenPlayer.settingScope = false;
					NorroFenPlayer.settingHuntPlayers = 0.2f;
					break;

				// Higher levels turn faster, check for targets more often, reach farther and use
				// the scope; the sniper level hunts players with the full 1.0 setting.
				case NorroFenPlayer.BOT_LEVEL_ENEMY_HARD:
					NorroFenPlayer.settingRotationSpeed = 2.0f;
					NorroFenPlayer.settingAttackCheck = 0.5f;
					NorroFenPlayer.settingAttackRange = 35.0f;
					NorroFenPlayer.settingAttackSpeed = 1.0f;

					NorroFenPlayer.settingAimLength = 5.0f;
					NorroFenPlayer.settingScope = true;
					NorroFenPlayer.settingHuntPlayers = 0.5f;
					break;

				case NorroFenPlayer.BOT_LEVEL_ENEMY_SNIPER:
					NorroFenPlayer.settingRotationSpeed = 2.5f;
					NorroFenPlayer.settingAttackCheck = 0.3f;
					NorroFenPlayer.settingAttackRange = 50.0f;
					NorroFenPlayer.settingAttackSpeed = 1.0f;

					NorroFenPlayer.settingAimLength = 5.0f;
					NorroFenPlayer.settingScope = true;
					NorroFenPlayer.settingHuntPlayers = 1.0f;
					break;
			}

			// Clears the per-map ground-lighting area and fog, so a map without its own values
			// does not inherit them from the last map.
			SvGemItem.gemItemAddMapHeightCenter = Vector3.Zero;
			SvGemItem.gemItemAddRadius = 0f;

			// Day and no global fog by default; the cases below turn them on.
			worldNight = false;
			NorroFenObject.useGlobalFogEffect = false;

			// Picks the asset name, music, event bits and event intervals per map; an unknown
			// index falls back to the Pellicon town map.
			switch(mapIndexNumber)
			{
				default:
				case NorroFenMap.MAPTYPE_PELLICON_TOWN:
					mapFileName = "Maps/Bunge";

					worldBkgMusic = "bunge_bkg";
					// In trial mode this map leaves out bit 16, the drone plane event.
					if (Guide.IsTrialMode)
					{
						worldEvents = 1 + 2 + 8;
					}
					else
					{
						worldEvents = 1 + 2 + 8 + 16;
					}

					// Intervals are base seconds for the CalcNext methods; for example, 45 here
					// gives a background explosion every 15 to 60 seconds.
					timeBkgExplosionEvent = 45f;

					timeDroneEvent = 60f;
					timeBlackBirdEvent = 20f;
					timeDronePlaneEvent =  60f;
					timeJetPlaneEvent =  120f;

					NorroFenPlayer.concreteStep = false;

					// Missions on this map play at night with other music and no black bird; other
					// modes add bit 4 for the black bird.
					if (typeOfGame == GAMETYPE.MISSION)
					{
						worldNight = true;
						worldBkgMusic = "bunge_night_bkg";
					}
					else
					{
						worldEvents |= (4);
					}
					break;

				case NorroFenMap.MAPTYPE_SHIPMUNT:
					mapFileName = "Maps/Shipmunt";
					worldBkgMusic = "freight_bkg";
					worldEvents = 1 + 2 + 4 + 8 + 16;

					timeBkgExplosionEvent = 45f;

					timeDroneEvent = 60f;
					timeBlackBirdEvent = 20f;
					timeDronePlaneEvent =  60f;
					timeJetPlaneEvent =  60f;

					NorroFenPlayer.concreteStep = true;
					break;

				// Pripyat enables all five basic events; its 90-second black bird base gives black
				// birds every 15 to 105 seconds.
				case NorroFenMap.MAPTYPE_PRIPYAT:
					mapFileName = "Maps/PripyatFinal";
					worldBkgMusic = "pripyat_bkg";
					worldEvents = 1 + 2 + 4 + 8 + 16;

					timeBkgExplosionEvent = 60f;
					timeDroneEvent = 60f;
					timeBlackBirdEvent = 90f;
					timeDronePlaneEvent =  60f;
					timeJetPlaneEvent =  60f;

					NorroFenPlayer.concreteStep = true;
					break;

				// Chimera's drone interval of 30 gives drones every 30 to 60 seconds.
				case NorroFenMap.MAPTYPE_CHIMERA:
					mapFileName = "Maps/Chimera";
					worldBkgMusic = "chimera_bkg";
					worldEvents = 1 + 2 + 4 + 8 + 16;

					timeBkgExplosionEvent = 30f;
					timeDroneEvent = 30f;
					timeBlackBirdEvent = 60f;
					timeDronePlaneEvent =  45f;
					timeJetPlaneEvent =  60f;

					NorroFenPlayer.concreteStep = false;
					break;

				// Navada leaves out black bird bit 4 and adds a lit ground area and white fog from
				// 30 to 300 units.
				case NorroFenMap.MAPTYPE_NAVADA:
					mapFileName = "Maps/Navada";
					worldBkgMusic = "area51_bkg";
					worldEvents = 1 + 2 + 8 + 16;

					timeBkgExplosionEvent = 30f;
					timeDroneEvent = 30f;
					timeBlackBirdEvent = 60f;
					timeDronePlaneEvent =  45f;
					timeJetPlaneEvent =  60f;

					NorroFenPlayer.concreteStep = true;

					// light pixels under spacship
					SvGemItem.gemItemAddMapHeightCenter = new Vector3(-35f, 0f, 0f);
					SvGemItem.gemItemAddRadius = 100f;

					// fog
					NorroFenObject.useGlobalFogEffect = true;
					NorroFenObject.fogGlobalColor = new Color(255, 255, 255).ToVector3();
					NorroFenObject.fogGlobalStart = 30f;
					NorroFenObject.fogGlobalEnd = 300f;

					// Night missions here keep the fog on and add the ship events.
					if (typeOfGame == GAMETYPE.MISSION)
					{
						worldNight = true;
						NorroFenObject.useGlobalFogEffect = true;
						// worldNight is already true here, so this always picks the map's ambient
						// colour for the fog.
						NorroFenObject.fogGlobalColor = worldNight? NorroFenMapBase.ambientColor: new Color(255, 255, 255).ToVector3();
						worldBkgMusic = "area51_night_bkg";
						// Missions add the big space ship (64) and alien (128) events; with the
						// 10-second base, alien bursts come every 10 to 20 seconds.
						worldEvents |= (64 + 128);
						timeSpaceShipAlienEvent = 10f;
					}
					break;

				// Mines starts with explosions, drones and drone planes; non-mission modes add
				// black bird bit 4, and jet bit 8 is never set for this map.
				case NorroFenMap.MAPTYPE_MINES:
					mapFileName = "Maps/Temple";
					worldBkgMusic = "donarium_bkg";
					worldEvents = 1 + 2 + 16;

					timeBkgExplosionEvent = 30f;
					timeDroneEvent = 30f;
					timeBlackBirdEvent = 60f;
					timeDronePlaneEvent =  45f;
					timeJetPlaneEvent =  60f;

					NorroFenPlayer.concreteStep = false;

					// light pixels under middle
					SvGemItem.gemItemAddMapHeightCenter = new Vector3(0f, 9f, 0f);
					SvGemItem.gemItemAddRadius = 100f;

					// Mines missions play at night with other music and no black bird.
					if (typeOfGame == GAMETYPE.MISSION)
					{
						worldNight = true;
						worldBkgMusic = "donarium_night_bkg";
					}
					else
					{
						worldEvents |= (4);
					}
					break;
			}

			// Stores the chosen values through the private overload, which also converts the time
			// limit to seconds.
			SelectWorldParams(mapIndexNumber, mapFileName, worldBkgMusic, worldEvents, botsCount, botLevel, timeLimit, killLimit);
		}

		/*
		==============================================================================

		SelectWorldParams.
		Select map name from end game values to get them in sync.

		==============================================================================
		*/
		void SelectWorldParams(short mapIndexNumber, string mapFileName, string worldBkgMusic, int worldEvents, short botsCount, short botLevel, short timeLimit, short killLimit)
		{
			// Plain store of the selected parameters; botLevel is used again for mission
			// difficulty in CreateWorldFromParams, and botsCount in CheckWorldStartGame.
			this.mapIndexNumber = mapIndexNumber;
			this.mapFileName = mapFileName;
			this.worldBkgMusic = worldBkgMusic;
			this.worldEvents = worldEvents;

			this.botsCount = botsCount;
			this.botLevel = botLevel;
			// Minutes to seconds: a limit of 5 becomes 300 seconds; zero stays zero and means no
			// limit.
			this.timeLimit = timeLimit * 60f;
			this.killLimit = killLimit;
		}


		/*
		==============================================================================

		CreateWorld
		Map chosen and game params valid
        worker thread must be finished

		==============================================================================
		*/
		public void CreateWorld(bool isHost)
		{
			// Starts the world for a map already chosen; the active, local and bot lists are
			// emptied so CheckWorldStartGame or ReceiveWorldStartGame can refill them.
			this.isHost = isHost;

			// The clock starts at the full limit for a countdown, or at zero when there is no
			// limit and it counts up.
			gameTimeCounter = (timeLimit > 0f)? timeLimit: 0f;

			// On the host, joinFromLobby marks who takes part in this round; CheckWorldStartGame
			// waits for those players and adds exactly them.
			if (isHost)
			{
				lock(NorroFenPlayer.playerLobbyList)
				{
					foreach(NorroFenPlayer player in NorroFenPlayer.playerLobbyList)
					{
						player.joinFromLobby = true;
					}
				}
			}

			// Only playerList's lock is taken; it covers the clearing of all three lists.
			lock(NorroFenPlayer.playerList)
			{
				NorroFenPlayer.playerList.Clear();
				NorroFenPlayer.playerLocalList.Clear();
				NorroFenPlayer.playerBotList.Clear();
			}

            // tell thread to exit
            if (gameWorkerThreadStarted)
            {
                // An earlier worker still running is asked to stop; this thread then polls every
                // 100 ms until that worker clears gameWorkerThreadStarted on exit.
                exitGameWorkerThread = true;
            }

            // wait for worker thread
            while (gameWorkerThreadStarted)
            {
                System.Threading.Thread.Sleep(100);
            }

            // run thread again
            threadGameWorker = new Thread(WorldWorkerThread);
            // A fresh worker runs for each world; it first waits for the loader, as
            // WorldWorkerThread shows.
            threadGameWorker.Start();
		}

        /// <summary>
        /// World worker: waits for loading to finish, lets the host move to CREATEWORLD, then loops
        /// over WorldWorkerThreadUpdate, sleeping between ticks for the time the tick returns or
        /// until the event is signalled. On exit it returns the world to WAITFORCREATE.
        /// </summary>
        void WorldWorkerThread()
        {
            Thread.CurrentThread.SetProcessorAffinity(4);     // hint only

            // Marks the worker as live and clears any earlier exit request, so the loop below can
            // run.
            gameWorkerThreadStarted = true;
            exitGameWorkerThread = false;

            // States below WAITFORCREATE mean the loader is still working, so this polls every 100
            // ms and leaves early if asked to exit.
            while (gameState < WORLDSTATE.WAITFORCREATE)
            {
                // try again in a bit
                Thread.Sleep(100);
                if (exitGameWorkerThread)
                {
                    return;
                }
            }

            // Only the host starts creation on its own; a client stays in WAITFORCREATE until a
            // WORLD_CREATE_INFO packet or the loader sets CREATEWORLD.
            if (isHost)
            {
                gameState = WORLDSTATE.CREATEWORLD;
                NorroFenPlayWorld.gamePlayWorldState = gameState;

                // wait one frame to update world
                eventRunGameWorkerThread.Set();
            }

            float elapsedTimeSeconds = 0f;
            // sw is started only after the first measurement, so the first tick sees an elapsed
            // time of zero.
            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();

            System.Diagnostics.Stopwatch.StartNew();
            // Zero skips the wait on the first pass.
            int updateTime = 0;

            // dream on
            while (!exitGameWorkerThread)
            {
                // sleep for a bit
                if (updateTime > 0)
                {
                    // Waits up to updateTime ms; StartCalculateNextFrameUpdates, or a state change
                    // that sets the event, can end the wait early.
                    eventRunGameWorkerThread.WaitOne(updateTime);
                    if (exitGameWorkerThread)
                    {
                        break;
                    }
                }

                // Time since the previous measurement, including the last tick's work and wait;
                // the watch then restarts for the next tick.
                elapsedTimeSeconds = (float)sw.Elapsed.TotalSeconds;
                sw.Reset();
                sw.Start();

                // A tick's graphics calls run on the main thread, which runs them only while it
                // waits for this lock, never while it waits on a player lock this tick holds.
                if (gameState == WORLDSTATE.CREATEWORLD)
                    updateTime = WorldWorkerThreadUpdate(elapsedTimeSeconds);
                else
                    lock (NorroFenLib.lockGDILoadContent)
                        updateTime = WorldWorkerThreadUpdate(elapsedTimeSeconds);
            }


            // Clearing this lets a waiting CreateWorld start the next worker.
            gameWorkerThreadStarted = false;

			// The world leaves any running or game-over state, so DrawWorld stops rendering it.
			gameState = WORLDSTATE.WAITFORCREATE;
			NorroFenPlayWorld.gamePlayWorldState = gameState;
        }

        /// <summary>
        /// One world tick for the current state; returns how many milliseconds the worker waits
        /// before the next tick. Any exception is swallowed, and the tick then reports 250 ms, so
        /// the worker keeps ticking after a failure.
        /// </summary>
        int WorldWorkerThreadUpdate(float elapsedTimeSeconds)
        {
            int updateTime;

            try
            {
                switch (gameState)
                {
                    default:
                        // nothing to do
                        break;

                    // Builds the world. The host first sends the create parameters to each remote
                    // lobby player joining this round, then the map and game lists are created, a
                    // client reports its ready local players to the host, and the state moves to
                    // RUNNING_WAITSTART.
                    case WORLDSTATE.CREATEWORLD:
                        if (isHost)
                        {
                            lock (NorroFenPlayer.playerLobbyList)
                            {
                                foreach (NorroFenPlayer player in NorroFenPlayer.playerLobbyList)
                                {
                                    if (player.joinFromLobby &&
                                        player.networkGamer != null &&
                                        !player.networkGamer.IsLocal)
                                    {
                                        SendWorldCreateInfoPacket(player.networkGamer);
                                    }
                                }
                            }
                        }

                        // Uses the stored map name and night flag, whether they came from
                        // SelectWorldParams or from the host's packet.
                        CreateWorldFromParams(this.mapFileName, this.worldNight);

                        // A full collection after map loading, before play starts.
                        GC.Collect();

                        // Readies local humans; only a client sends the packet.
                        SendPlayerWorldCreatedPacket();

                        // From here DrawWorld renders the world.
                        gameState = WORLDSTATE.RUNNING_WAITSTART;
                        NorroFenPlayWorld.gamePlayWorldState = gameState;

                        // wait one frame to update world
                        eventRunGameWorkerThread.Set();
                        // Falls through to return 250, but the Set above makes the next wait end
                        // at once.
                        break;

                    case WORLDSTATE.RUNNING_WAITSTART:
                        // Packets are read here so a client receives WORLD_START_GAME.
                        ProcessPackets(elapsedTimeSeconds);

                        // Host only: true once everyone is in and the world has been started as
                        // RUNNING; a client always gets false and waits for the host's
                        // WORLD_START_GAME.
                        if (CheckWorldStartGame())
                        {
                            break;
                        }
                        // Polls four times a second while waiting.
                        return 250;

                    case WORLDSTATE.RUNNING:
                        // Reads this tick's packets before any simulation.
                        ProcessPackets(elapsedTimeSeconds);

                        // count live players that are running
                        int numPlayers = 0;
                        // numPlayers counts active entries and numInactivePlayers entries in NULL
                        // state; the alive and dead counts feed mission success and failure.
                        int numInactivePlayers = 0;
                        int numPlayersAlive = 0;
                        int numDeadPlayers = 0;

                        // The list is walked without its own lock; each entry is locked on its
                        // own.
                        foreach (NorroFenPlayer player in NorroFenPlayer.playerList)
                        {
                            // Entries in NULL state are skipped and not updated.
                            if (player.playerState != PLAYERSTATE.NULL)
                            {
                                numPlayers++;

                                // Each player is locked while it updates, so DrawWorld, which
                                // locks the same object, never draws one half-updated.
                                lock (player)
                                {
                                    switch (player.playerType)
                                    {
                                        // Local humans and bots count as alive or dead; remote
                                        // humans count only when alive, and enemies never count.
                                        // Mission failure below therefore needs a dead local human
                                        // or bot.
                                        case PLAYERTYPE.HUMAN_LOCAL:
                                            player.Update(elapsedTimeSeconds, mapGame);

                                            if (isHost)
                                            {
                                                if (player.playerState != PLAYERSTATE.DEAD)
                                                {
                                                    numPlayersAlive++;
                                                    // The win check runs on the host only; if several
                                                    // players pass in one tick, each calls PlayerWinning
                                                    // and the last one sets winnerId.
                                                    if (player.IsPlayerWon(killLimit))
                                                    {
                                                        PlayerWinning(player);
                                                    }
                                                }
                                                else
                                                {
                                                    numDeadPlayers++;
                                                }
                                            }
                                            break;

                                        // Bots get their AI decision before the normal update.
                                        case PLAYERTYPE.BOT_MACHINE:
                                            player.HandleBotAI(elapsedTimeSeconds);
                                            player.Update(elapsedTimeSeconds, mapGame);

                                            if (isHost)
                                            {
                                                if (player.playerState != PLAYERSTATE.DEAD)
                                                {
                                                    numPlayersAlive++;
                                                    if (player.IsPlayerWon(killLimit))
                                                    {
                                                        PlayerWinning(player);
                                                    }
                                                }
                                                else
                                                {
                                                    numDeadPlayers++;
                                                }
                                            }
                                            break;

                                        case PLAYERTYPE.ENEMY_MACHINE:
                                            player.HandleBotAI(elapsedTimeSeconds);
                                            player.Update(elapsedTimeSeconds, mapGame);

                                            if (isHost)
                                            {
                                                if (player.playerState != PLAYERSTATE.DEAD)
                                                {
                                                    if (player.IsPlayerWon(killLimit))
                                                    {
                                                        PlayerWinning(player);
                                                    }
                                                }
                                            }
                                            break;

                                        // Remote humans move from received network state instead
                                        // of local simulation.
                                        case PLAYERTYPE.HUMAN_REMOTE:
                                            player.RemoteUpdate(elapsedTimeSeconds, mapGame);

                                            if (isHost)
                                            {
                                                if (player.playerState != PLAYERSTATE.DEAD)
                                                {
                                                    numPlayersAlive++;
                                                    if (player.IsPlayerWon(killLimit))
                                                    {
                                                        PlayerWinning(player);
                                                    }
                                                }
                                            }
                                            break;
                                    }
                                }
                            }
                            else
                            {
                                // Inactive entries leave room for the HEADQUATERS respawn below.
                                numInactivePlayers++;
                            }
                        }

                        // Host mission rules: a met goal with any survivor wins the level for the
                        // players' team; no survivor and at least one death loses the mission.
                        if (isHost && typeOfGame == GAMETYPE.MISSION)
                        {
                            if (currMissionLevel.MissionLevelSuccess())
                            {
                                if (numPlayersAlive > 0)
                                {

                                    // Stepping past the last level marks the whole mission
                                    // complete; otherwise GAMEOVER later retries with the next
                                    // level.
                                    missionIndex++;
                                    if (missionIndex >= missionLevels.Length)
                                    {
                                        // mission complete
                                        currMissionLevel.missionComplete = true;
                                    }

                                    // The first local player stands in for the team: in missions
                                    // PlayerWinning records its teamId, which is 1 for every
                                    // player.
                                    PlayerWinning(NorroFenPlayer.playerLocalList[0]);
                                }
                            }
                            else
                            {
                                // Loss: winnerId -1 with missionComplete true sends everyone back
                                // to the lobby after the game-over pause instead of a retry.
                                if (numDeadPlayers > 0 && numPlayersAlive == 0)
                                {
                                    currMissionLevel.missionComplete = true;
                                    winnerId = -1;
                                    GameOver();
                                }
                                else
                                {
                                    // still playing countdown
                                    if (currMissionLevel.addExtraMissionTime > 0)
                                    {
                                        // Extra time goes into timeLimit and the running
                                        // gameTimeCounter.
                                        timeLimit += currMissionLevel.addExtraMissionTime;
                                        // Both grow together, so the countdown keeps its place:
                                        // with 30 seconds left and 60 extra, 90 remain. The extra
                                        // is zeroed so it is added only once.
                                        gameTimeCounter += currMissionLevel.addExtraMissionTime;
                                        currMissionLevel.addExtraMissionTime = 0;
                                    }
                                }
                            }
                        }

                        // update static stuff
                        NorroFenPlayer.StaticUpdate(elapsedTimeSeconds);

                        // network
                        if (SvNetworkSession.networkSession != null)
                        {
                            // A session back in Lobby state ends the round here; in Playing, this
                            // machine's updates go out at a fixed rate.
                            switch (SvNetworkSession.networkSession.SessionState)
                            {
                                case NetworkSessionState.Lobby:
                                    // Ends this round and asks the worker to exit, so the loop
                                    // stops after this tick.
                                    EndGameLoadLobbyScreen(SvNetworkSession.LOBBY_INIT);
                                    return 250;

                                case NetworkSessionState.Playing:

                                    // player send network status every 100 ms - 10/second
                                    if (updateNetworkDelay > 0f)
                                    {
                                        updateNetworkDelay -= elapsedTimeSeconds;
                                    }

                                    // Sends at most every 100 ms: with 16 ms ticks the delay
                                    // reaches zero about every seventh tick and is then rearmed to
                                    // 0.100.
                                    if (updateNetworkDelay <= 0f)
                                    {
                                        NorroFenPlayer.SendPlayerUpdatePacket();
                                        SendBulletUpdatePacket();
                                        updateNetworkDelay = 0.100f;
                                    }
                                    break;
                            }

                            // Re-read on every tick so host duties move to this machine after a
                            // migration.
                            isHost = SvNetworkSession.networkSession.IsHost;

                            // health = 0, spawn new random bot if active player is found.
                            // (hiding that the real one is removed)
                            if (isHost && typeOfGame == GAMETYPE.HEADQUATERS && numInactivePlayers > 0 && numPlayers < 8)
                            {
                                // In HEADQUATERS games with fewer than 8 active entries and some
                                // inactive ones, the host respawns each bot in NULL state every
                                // two seconds.
                                playerHideSpawnCheckTimer -= elapsedTimeSeconds;
                                if (playerHideSpawnCheckTimer < 0f)
                                {
                                    foreach (NorroFenPlayer player in NorroFenPlayer.playerList)
                                    {
                                        // Only bots in NULL state are spawned, each under its own
                                        // lock, with a zero position and angle passed to
                                        // PlayerSpawn.
                                        if (player.playerType == PLAYERTYPE.BOT_MACHINE && player.playerState == PLAYERSTATE.NULL)
                                        {
                                            lock (player)
                                            {
                                                player.PlayerSpawn(mapGame, Vector3.Zero, 0f, false);
                                            }
                                        }
                                    }
                                    playerHideSpawnCheckTimer = 2.0f;
                                }
                            }
                        }

                        // update map
                        mapGame.Update(elapsedTimeSeconds);

                        // update lists
                        SvGemItem.ListUpdate(elapsedTimeSeconds, mapGame);
                        SvBulletShot.ListUpdate(elapsedTimeSeconds, mapGame);

                        // update particle effect
                        SvParticleEffect.ListUpdate(elapsedTimeSeconds, mapGame);

                        // host lost, new host must take over
                        if (waitForMigrateSuccess > 0f)
                        {
                            // After a host change: success before the two seconds run out posts
                            // the new host to the hit feed. Otherwise, when the timer runs out,
                            // the feed shows a disconnect, every item is removed, and the rest of
                            // this tick runs with zero elapsed time.
                            if (SvNetworkSession.hostMigrateSuccess)
                            {
                                // new host migration
                                NorroFenPlayer.AddToHitFeed("Host Left, New Host: ", SvNetworkSession.networkSession.Host.Gamertag);
                                // Clearing both values ends the migration wait.
                                waitForMigrateSuccess = 0f;
                                SvNetworkSession.hostMigrateSuccess = false;
                            }
                            else
                            {
                                // pause gameplay
                                waitForMigrateSuccess -= elapsedTimeSeconds;
                                if (waitForMigrateSuccess < 0f)
                                {
                                    NorroFenPlayer.AddToHitFeed("Host Disconnected, New Host: ", SvNetworkSession.networkSession.Host.Gamertag);

                                    SvGemItem.RemoveAllItems();
                                    elapsedTimeSeconds = 0f;
                                    SvNetworkSession.hostMigrateSuccess = false;
                                }
                            }
                        }

                        // Host-only timed world events and status broadcast.
                        if (isHost)
                        {
                            // update remote players with timed data
                            timerTimeUpdateEvent -= elapsedTimeSeconds;
                            // A full WORLD_UPDATE is forced every 10 seconds; between those, the
                            // mission level can ask for one through its own flag.
                            if (timerTimeUpdateEvent < 0f)
                            {
                                sendWorldUpdatePacket = true;
                                timerTimeUpdateEvent = 10f;
                            }
                            else
                            {
                                sendWorldUpdatePacket |= currMissionLevel.sendWorldUpdatePacket;
                            }

                            timerBkgExplosionEvent -= elapsedTimeSeconds;
                            if (timerBkgExplosionEvent < 0)
                            {
                                if ((worldEvents & 1) != 0)
                                {
                                    // Random point on an ellipse centred at the origin, with half
                                    // the map width and depth as radii; for example, an angle of 0
                                    // gives x = mapWidth/2 and z = 0.
                                    float r = (float)(NorroFenLib.random.NextDouble() * 2f * (float)Math.PI);
                                    Vector3 p = Vector3.Zero;
                                    p.X += (float)Math.Cos(r) * NorroFenMapBase.mapWidth * 0.5f;
                                    p.Z += (float)Math.Sin(r) * NorroFenMapBase.mapDepth * 0.5f;
                                    // Height is taken from the terrain so the effect sits on the
                                    // ground.
                                    p.Y = mapGame.mapTerrain.GetClippedHeightAt(p.X, p.Y, 0f);

                                    ActivateBkgExposionEvent(typeBkgExplosionEvent, ref p);

                                    // send remote
                                    sendWorldUpdatePacket = true;
                                    // Kept for the next WORLD_UPDATE; the +1 keeps zero meaning no
                                    // explosion.
                                    exposionRemoteEvent = typeBkgExplosionEvent + 1;
                                    exposionRemotePosition = p;
                                }
                                // The timer is rearmed even when bit 1 is off, so the cycle goes
                                // on without spawning.
                                CalcNextBkgExplosionEvent();
                            }

                            // Same pattern for drones (bit 2), black birds (bit 4), drone planes
                            // (bit 16) and jet planes (bit 8): count down, spawn if the bit is
                            // set, rearm.
                            timerDroneEvent -= elapsedTimeSeconds;
                            if (timerDroneEvent < 0)
                            {
                                if ((worldEvents & 2) != 0)
                                {
                                    // add drone
                                    SvGemItem.AddGemItemDrone(mapGame);
                                }
                                CalcNextDroneEvent();
                            }

                            timerBlackBirdEvent -= elapsedTimeSeconds;
                            if (timerBlackBirdEvent < 0)
                            {
                                if ((worldEvents & 4) != 0)
                                {
                                    // add black bird
                                    SvGemItem.AddGemItemBlackBird(null, Vector3.Zero, 0f, true);
                                }
                                CalcNextBlackBirdEvent();
                            }

                            timerDronePlaneEvent -= elapsedTimeSeconds;
                            if (timerDronePlaneEvent < 0)
                            {
                                if ((worldEvents & 16) != 0)
                                {
                                    // add droneplane
                                    SvGemItem.AddGemItemDronePlane(0);
                                }
                                CalcNextDronePlaneEvent();
                            }

                            timerJetPlaneEvent -= elapsedTimeSeconds;
                            if (timerJetPlaneEvent < 0)
                            {
                                if ((worldEvents & 8) != 0)
                                {
                                    // add jetplane
                                    SvGemItem.AddGemItemJetPlane(0, 0, 0, true);
                                }
                                CalcNextJetPlaneEvent();
                            }

                            // The big ship counts down only when bit 64 is set; its timer starts
                            // at 0, so it appears on the first host tick and then waits 10000
                            // seconds.
                            if ((worldEvents & 64) != 0)
                            {
                                timerSpaceShipBigEvent -= elapsedTimeSeconds;
                                if (timerSpaceShipBigEvent < 0f)
                                {
                                    // space eagle
                                    SvGemItem.AddGemItemSpaceShipBig(mapGame);
                                    timerSpaceShipBigEvent = 10000f;
                                }
                            }

                            if ((worldEvents & 128) != 0)
                            {
                                timerSpaceShipAlienEvent -= elapsedTimeSeconds;
                                // Aliens need the big ship to exist and its SpaceShipBigAttch
                                // check to pass; until then the timer stays negative, and the
                                // spawn happens on the first tick where the condition holds.
                                if (timerSpaceShipAlienEvent < 0f && SvGemItem.gemItemSpaceShipBig != null && SvGemItem.gemItemSpaceShipBig.SpaceShipBigAttch())
                                {
                                    // add alien
                                    SvGemItem.AddGemItemSpaceShipAlien(mapGame);

                                    // Burst handling: a counter of 3 gives three aliens one second
                                    // apart, then CalcNextSpaceShipAlienEvent arms a new burst and
                                    // interval.
                                    spawnCounterSpaceShipAlienEvent--;
                                    if (spawnCounterSpaceShipAlienEvent > 0)
                                    {
                                        timerSpaceShipAlienEvent = 1f;
                                    }
                                    else
                                    {
                                        CalcNextSpaceShipAlienEvent();
                                    }
                                }
                            }

                            // update gem network
                            SvGemItem.SendGemItemUpdatePacket(elapsedTimeSeconds);

                            // send world status
                            SendWorldUpdatePacket();
                        }

                        // update world time limit and check if it's time to stop
                        if (timeLimit > 0)
                        {
                            // Countdown: reaching zero clamps the clock and, on the host, ends the
                            // round; clients only clamp and wait for the host's game-over packet.
                            gameTimeCounter -= elapsedTimeSeconds;
                            if (gameTimeCounter < 0f)
                            {
                                gameTimeCounter = 0f;
                                if (isHost)
                                {
                                    // A mission that runs out of time ends lost, with no winner
                                    // and no retry.
                                    if (typeOfGame == GAMETYPE.MISSION)
                                    {
                                        currMissionLevel.missionComplete = true;
                                        winnerId = -1;
                                        GameOver();
                                    }
                                    else
                                    {
                                        // timeout, find best player
                                        NorroFenPlayer best = null;
                                        foreach (NorroFenPlayer player in NorroFenPlayer.playerList)
                                        {
                                            // Only a strictly greater score replaces the best, so
                                            // on a tie the earliest entry in playerList wins.
                                            if (best == null || player.playerScore > best.playerScore)
                                            {
                                                best = player;
                                            }
                                        }
                                        PlayerWinning(best);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // No time limit: the clock counts up as time played.
                            gameTimeCounter += elapsedTimeSeconds;
                        }

                        // check if it's time to sync world time
                        if (gameTimeDiffCheck != 0f)
                        {
                            // Spreads the host correction over many ticks: each tick adds 5% of
                            // what is left and keeps 95%, so the sum added plus the remainder
                            // always equals the first difference. Example: a difference of 2 s
                            // adds 0.1 s and leaves 1.9; once the rest is under 0.05 s, it is
                            // added at once.
                            gameTimeCounter += gameTimeDiffCheck * 0.05f;

                            gameTimeDiffCheck *= 0.95f;
                            if (Math.Abs(gameTimeDiffCheck) < 0.05f)
                            {
                                gameTimeCounter += gameTimeDiffCheck;
                                gameTimeDiffCheck = 0f;
                            }
                        }

                        // alloc more cpu time
                        updateTime = 32 - (int)(elapsedTimeSeconds * 1000f);
                        // Sleep time is 16 ms plus whatever part of 32 ms the last interval did
                        // not use. Example: 10 ms since the last tick gives 16 + 22 = 38 ms; 40 ms
                        // gives 16 ms.
                        if (updateTime < 0)
                        {
                            updateTime = 0;
                        }
                        return 16 + updateTime;

                    // Result screen phase: first gameOverShowDelay runs down, then either a
                    // mission retry starts or gameOverTimeLimit runs down to the lobby. Players,
                    // items, bullets and effects keep updating meanwhile.
                    case WORLDSTATE.GAMEOVER:
                        ProcessPackets(elapsedTimeSeconds);

                        // player see result screen and then return to game or network lobby
                        if (gameOverShowDelay > 0f)
                        {
                            gameOverShowDelay -= elapsedTimeSeconds;
                            if (gameOverShowDelay < 0f)
                            {
                                // The retry is considered only on the tick the show delay expires;
                                // that tick does not count down gameOverTimeLimit.
                                gameOverShowDelay = 0f;

                                // check mission complete retry
                                if (typeOfGame == GAMETYPE.MISSION &&
                                    winnerId != -1 &&
                                    !currMissionLevel.missionComplete)
                                {
                                    // A won but unfinished mission: clearing gameOverTimeLimit
                                    // stops the lobby countdown, and the host respawns everyone
                                    // for the level now at missionIndex before starting the world
                                    // again.
                                    gameOverTimeLimit = 0f;
                                    winnerId = -1;

                                    if (isHost)
                                    {
                                        // The host randomizes spawn points for the new level index
                                        // before respawning.
                                        mapGame.RandomizeSpawnPoints(1, missionIndex);

                                        foreach (NorroFenPlayer player in NorroFenPlayer.playerList)
                                        {
                                            lock (player)
                                            {
                                                player.PlayerReadyToStartGame();
                                                player.PlayerSpawn(mapGame, Vector3.Zero, 0f, false);
                                            }
                                        }

                                        // Starts the new level and broadcasts WORLD_START_GAME to
                                        // clients.
                                        StartWorldRunning();
                                    }
                                    // Clients stay here until the host's WORLD_START_GAME restarts
                                    // them.
                                    return 250;
                                }
                            }
                        }
                        else if (gameOverTimeLimit > 0f)
                        {
                            // Example: a HEADQUATERS round shows results for 3 s, then waits 7 s
                            // more before the lobby loads; a won final mission waits 4 + 7 s and a
                            // lost one 4 + 4 s.
                            gameOverTimeLimit -= elapsedTimeSeconds;
                            if (gameOverTimeLimit < 0f)
                            {
                                // Flags the end of the session game before loading the lobby,
                                // which also asks this worker to exit.
                                SvNetworkSession.endGame = true;
                                // back to lobby screen under score menu
                                EndGameLoadLobbyScreen(SvNetworkSession.LOBBY_INIT);
                                return 250;
                            }
                        }

                        // Every player's score menu is updated, dead ones included, but only
                        // active players are simulated.
                        foreach (NorroFenPlayer player in NorroFenPlayer.playerList)
                        {
                            // update that also dead player update
                            if (player.playerScoreMenu != null)
                                ((NorroFenMenu)player.playerScoreMenu).Update(elapsedTimeSeconds);

                            if (player.playerState != PLAYERSTATE.NULL)
                            {
                                lock (player)
                                {
                                    switch (player.playerType)
                                    {
                                        case PLAYERTYPE.HUMAN_LOCAL:
                                            player.Update(elapsedTimeSeconds, mapGame);
                                            break;

                                        case PLAYERTYPE.BOT_MACHINE:
                                        case PLAYERTYPE.ENEMY_MACHINE:
                                            player.Update(elapsedTimeSeconds, mapGame);
                                            break;

                                        case PLAYERTYPE.HUMAN_REMOTE:
                                            player.RemoteUpdate(elapsedTimeSeconds, mapGame);
                                            break;
                                    }
                                }
                            }
                        }

                        // update static stuff
                        NorroFenPlayer.StaticUpdate(elapsedTimeSeconds);

                        // update map
                        mapGame.Update(elapsedTimeSeconds);

                        // update lists
                        SvGemItem.ListUpdate(elapsedTimeSeconds, mapGame);
                        SvBulletShot.ListUpdate(elapsedTimeSeconds, mapGame);

                        // update particle effect
                        SvParticleEffect.ListUpdate(elapsedTimeSeconds, mapGame);

                        // alloc more cpu time
                        updateTime = 32 - (int)(elapsedTimeSeconds * 1000f);
                        if (updateTime < 0)
                        {
                            updateTime = 0;
                        }
                        return 16 + updateTime;
                }
            }
            catch (Exception)
            {
                // catch crash
            }

            // Reached by states that break out of the switch and after any caught exception.
            return 250;
        }

		/*
		==============================================================================

		ActivateBkgExposionEvent

		==============================================================================
		*/
		void ActivateBkgExposionEvent(int typeOfExplosion, ref Vector3 position)
		{
			// Variants 0 to 2 share one particle effect and differ in sound; other values play
			// nothing but still shake the players.
			switch(typeOfExplosion)
			{
				case 0:
					SvParticleEffect.RunParticleEffect(PARTICLEEFFECT.EXPLOSION_1, ref position);
					SvSoundPlayList.PlaySoundEffektPlayList("explosion1");
					break;

				case 1:
					SvParticleEffect.RunParticleEffect(PARTICLEEFFECT.EXPLOSION_1, ref position);
					SvSoundPlayList.PlaySoundEffektPlayList("explosion2");
					break;

				case 2:
					SvParticleEffect.RunParticleEffect(PARTICLEEFFECT.EXPLOSION_1, ref position);
					SvSoundPlayList.PlaySoundEffektPlayList("explosion3");
					break;
			}

			// shake local players
			foreach (NorroFenPlayer player in NorroFenPlayer.playerLocalList)
			{
				// Every local player's camera shakes, wherever the explosion is.
				player.ExplosionShake(1.5f, 1.0f, 10f);
			}
		}

		/*
		==============================================================================

		CreateWorldFromParams

		==============================================================================
		*/
		void CreateWorldFromParams(string mapFileName, bool nightSky)
		{
			// Map assets stay loaded when the same map is built again; otherwise they are unloaded
			// while holding lockGDILoadContent.
			if (prevMapFileName != mapFileName)
			{
				lock(NorroFenLib.lockGDILoadContent)
				{
					mapContent.Unload();
				}
			}

	        // A new map object on a 200 by 200 grid each time; its assets come from mapContent and
	        // the shared content.
	        mapGame = new NorroFenMap();
	        mapGame.CreateMap(200, 200);
			mapGame.nightSky = nightSky;
			mapGame.LoadContent(device, content, mapContent, mapFileName);
			mapGame.InitMapCollisionObjects();

			// game classes
			SvGemItem.InitGameStart();
			// Resets item, bullet, effect and player class state, then arms every event timer for
			// the new world.
			SvBulletShot.InitGameStart();
			SvParticleEffect.InitGameStart();
			NorroFenPlayer.InitGameStart();

			// game stuff
			CalcNextBkgExplosionEvent();
			CalcNextDroneEvent();
			CalcNextBlackBirdEvent();
			CalcNextDronePlaneEvent();
			CalcNextJetPlaneEvent();
			CalcNextSpaceShipBigEvent();
			CalcNextSpaceShipAlienEvent();

			// Remembered so the next build can decide whether map assets may stay loaded.
			prevMapFileName = mapFileName;

			// Non-mission games and clients keep this empty level; clients receive mission
			// settings in WORLD_START_GAME.
			currMissionLevel = new SvMissionLevel(0, 0, 0, 0, 0, 0, MODELITEM.NULL, 0, "", 0, 0);
			NorroFenPlayer.missionLevel = currMissionLevel;

			// mission levels
			if (isHost && typeOfGame == GAMETYPE.MISSION)
			{
				// Mission difficulty depends on lobby size and bot level; more players get less
				// extra time.
				int playerCount = 1;
				lock (NorroFenPlayer.playerLobbyList)
				{
					playerCount = NorroFenPlayer.playerLobbyList.Count;
				}

				// default mission params
				missionIndex = 0;

				// diff setup
				int bossCount = 0;
				// timeExtra is in seconds and is added to every level's base time; it can be
				// negative.
				int timeExtra = 0;

				// Example: NORMAL with 2 players gives one boss and 10 - 20 = -10 seconds, so the
				// first Pellicon level gets 290; sniper with 4 players gives no boss and 20 - 120
				// = -100, leaving 200. ENEMY_HARD takes the default branch.
				switch (botLevel)
				{
					case NorroFenPlayer.BOT_LEVEL_HIDE:
					case NorroFenPlayer.BOT_LEVEL_PACIFIST:
						bossCount = 2;
						timeExtra += 35;
						timeExtra -= 5 * playerCount;
						break;

					case NorroFenPlayer.BOT_LEVEL_NORMAL:
						bossCount = 1;
						timeExtra += 10;
						timeExtra -= 10 * playerCount;
						break;

					default:
					case NorroFenPlayer.BOT_LEVEL_ENEMY_SNIPER:
						bossCount = 0;
						timeExtra += 20;
						timeExtra -= 30 * playerCount;
						break;
				}


				// Pellicon has two levels, Navada and Mines three; other map indexes use the
				// Pellicon set.
				switch (mapIndexNumber)
				{
					default:
					case NorroFenMap.MAPTYPE_PELLICON_TOWN:
						// Each entry's second argument is a base time plus timeExtra; only the
						// last level passes a nonzero value and a reward constant in its final two
						// arguments.
						missionLevels = new SvMissionLevel[]{
							new SvMissionLevel(0, 300 + timeExtra , 20,
								0, 9, 0, MODELITEM.WEAPON_AK74, bossCount, "Attack 1/2 done", 0, 0),

							new SvMissionLevel(1, 180 + timeExtra, 20,
								0, 7, 0, MODELITEM.WEAPON_AK74, bossCount, "Mission Success", 500, SvMissionLevel.REWARD_CALENDAR_SHIPMENT)};
						break;

				    case NorroFenMap.MAPTYPE_NAVADA:
						missionLevels = new SvMissionLevel[]{
							new SvMissionLevel(0, 240 + timeExtra , 10,
								0, 6, 0, MODELITEM.WEAPON_FNC, bossCount, "Attack 1/3 done", 0, 0),

							new SvMissionLevel(1, 240 + timeExtra, 15,
								0, 8, 0, MODELITEM.WEAPON_FNC, bossCount, "Attack 2/3 done", 0, 0),

							new SvMissionLevel(2, 300 + timeExtra, 20,
								0, 9, 1, MODELITEM.WEAPON_FNC, bossCount, "Mission Success", 1000, SvMissionLevel.REWARD_CALENDAR_TSUNAMI)};
						break;

				    case NorroFenMap.MAPTYPE_MINES:
						missionLevels = new SvMissionLevel[]{
							new SvMissionLevel(0, 240 + timeExtra , 10,
								0, 5, 0, MODELITEM.WEAPON_FNC_ACOGT, bossCount, "Attack 1/3 done", 0, 0),

							new SvMissionLevel(1, 300 + timeExtra, 15,
								0, 8, 0, MODELITEM.WEAPON_FNC_ACOGT, bossCount, "Attack 2/3 done", 0, 0),

							new SvMissionLevel(2, 300 + timeExtra, 20,
								1, 9, 0, MODELITEM.WEAPON_FNC_ACOGT, bossCount, "Mission Success", 1000, SvMissionLevel.REWARD_CALENDAR_ELKTAPIR)};
						break;
				}

				// The first level becomes current and is shared with the player code.
				currMissionLevel = missionLevels[missionIndex];
				NorroFenPlayer.missionLevel = currMissionLevel;

				// Spawn points are randomized for level index 0.
				mapGame.RandomizeSpawnPoints(1, missionIndex);
			}
		}

		/*
		==============================================================================

		CheckWorldStartGame

		==============================================================================
		*/
		public bool CheckWorldStartGame()
		{
			// Host only: once no lobby player marked joinFromLobby is in a state other than EXIT,
			// it builds playerList from those players, bots and mission enemies, spawns everyone
			// and starts the world. Returns false while still waiting.
			if (!isHost)
			{
				return false;
			}

			// all players are ready
			lock(NorroFenPlayer.playerLobbyList)
			{
				foreach(NorroFenPlayer player in NorroFenPlayer.playerLobbyList)
				{
					if (player.joinFromLobby &&
						player.playerState != PLAYERSTATE.EXIT)
					{
						// not all players joined yet
						return false;
					}
				}
			}

			// The second pass reads playerLobbyList while holding playerList's lock, the lock
			// DrawWorld also takes.
			lock(NorroFenPlayer.playerList)
			{
				foreach(NorroFenPlayer player in NorroFenPlayer.playerLobbyList)
				{
					if (player.joinFromLobby)
					{
						// Only players joining this round enter playerList; other lobby entries
						// stay in the lobby only.
						NorroFenPlayer.playerList.Add(player);

                        // force team id in team based mode
                        if (typeOfGame == GAMETYPE.MISSION)
                        {
                            // In missions, all humans and bots share team 1; the enemies below use
                            // team 10.
                            player.teamId = 1;
                        }
					}
				}

				// add bots if slots available
				long playerListCount = 0;

				// Requested bot count before the slot cap.
				long numBots = botsCount;

                // players + bots <=8, for adding enemies see below
                playerListCount = NorroFenPlayer.playerList.Count;

                // host may have up to 8 players
                int maxPlayers = (typeOfGame == GAMETYPE.MISSION) ? 4 : 8;
                // Caps humans plus bots at 4 in missions and 8 otherwise. Example: 3 humans and 7
                // bots in an 8-slot game give numBots 5.
                if (playerListCount + numBots > maxPlayers)
                {
                    numBots = maxPlayers - playerListCount;
                }

				// add bots if single player or team based. But not on hq-network mode.
				if (SvNetworkSession.networkSession == null || typeOfGame == GAMETYPE.MISSION)
				{
					// The cap reaches botsCount only offline or in missions; networked HEADQUATERS
					// games create the full botsCount and hide the extra bots below.
					botsCount = (short)numBots;
				}

                // Bot profiles are then drawn at random, one per bot.
                SvPlayerProfiles.InitBotGameStart();

                for (int i = 0; i < botsCount; i++)
                {
					SvProfileData profile = SvPlayerProfiles.GetRandomizedBotProfile();

                    // Bot ids are PARENT_ID_BOT plus the loop index, so each bot in a round has
                    // its own id.
                    NorroFenPlayer player = new NorroFenPlayer(content, null, 
					   PLAYERTYPE.BOT_MACHINE, 
					   false,
					   (short)(NorroFenPlayer.PARENT_ID_BOT + i), NorroFenPlayer.PARENT_ID_NULL,
					   profile.name, -1);

                    // force team id in team based mode
                    if (typeOfGame == GAMETYPE.MISSION)
                    {
                        player.teamId = 1;
                    }

					// The bot takes its name and other data from the random profile.
					player.SetProfileData(profile);

					NorroFenPlayer.playerList.Add(player);

                    // single player mode
                    if (SvNetworkSession.networkSession == null && i >= numBots)
                    {
                        break;
                    }
                }

				// Missions always add nine enemies with ids PARENT_ID_ENEMY + 0 to 8; boss roles
				// are set in StartWorldRunning.
				if (typeOfGame == GAMETYPE.MISSION)
				{
					// add enemies
					for (int i = 0; i < 9; i++)
					{
						NorroFenPlayer player = new NorroFenPlayer(content, null, 
							PLAYERTYPE.ENEMY_MACHINE, 
							false,
							(short)(NorroFenPlayer.PARENT_ID_ENEMY + i), NorroFenPlayer.PARENT_ID_NULL,
							"Enemy", -1);

						player.teamId = 10;

						// Normal enemy profile for the map.
						player.SetProfileDataMissionEnemy(mapIndexNumber, false);

						NorroFenPlayer.playerList.Add(player);
					}
				}

				// Every entry, humans included, gets collision callbacks, its hit range and a
				// spawn.
				foreach (NorroFenPlayer player in NorroFenPlayer.playerList)
				{
					// add collision callback to list
					player.AddMoveObjectCollision(player, player.ObjectHitByBulletCallBack, player.BulletOwnerHitObjectCallBack);

					// setup hit range
					player.PlayerReadyToStartGame();

					// create player stats in xna menu and spawn
					player.PlayerSpawn(mapGame, Vector3.Zero, 0f, false);

					// decrease bots on local players to make them hide when game host lost
					if (player.playerType == PLAYERTYPE.BOT_MACHINE &&
						SvNetworkSession.networkSession != null)
					{
						// numBots holds the slots left; each networked bot uses one, and bots
						// beyond that hide until spawned. Example: 5 slots and 7 bots hide the
						// sixth and seventh.
						numBots--;
						if (numBots < 0)
						{
							player.PlayerHideUntilSpawn();
						}
					}
				}
			}

			// Called outside the playerList lock; the state is RUNNING afterwards.
			StartWorldRunning();

			return true;
		}

		/*
		==============================================================================

		StartWorldRunning

		==============================================================================
		*/
		public void StartWorldRunning()
		{
			// Missions reset item, bullet, effect and player class state, event timers and
			// game-over timers on every start, because a retry reuses the same map.
			if (typeOfGame == GAMETYPE.MISSION)
			{
				// clear gems
				SvGemItem.InitGameStart();
				SvBulletShot.InitGameStart();
				SvParticleEffect.InitGameStart();
				NorroFenPlayer.InitGameStart();

				CalcNextBkgExplosionEvent();
				CalcNextDroneEvent();
				CalcNextBlackBirdEvent();
				CalcNextDronePlaneEvent();
				CalcNextJetPlaneEvent();
				CalcNextSpaceShipBigEvent();
				CalcNextSpaceShipAlienEvent();

				gameOverShowDelay = 0f;
				gameOverTimeLimit = 0f;
			}

			// update local list
			NorroFenPlayer.UpdateLocalBotListFromPlayers();

            // Host: selects the current level, sends WORLD_START_GAME while the list is locked,
            // and in missions places the level's weapon pickups and med kits.
            if (isHost)
            {
                if (typeOfGame == GAMETYPE.MISSION)
                {
                    // Re-reads the level at missionIndex, which the GAMEOVER path may have
                    // advanced.
                    currMissionLevel = missionLevels[missionIndex];
                }

				// send start game
				lock (NorroFenPlayer.playerList)
				{
					// Sent under playerList's lock so the player records stay consistent while
					// they are written.
					SendWorldStartGamePacket();
				}

            // create items
            if (typeOfGame == GAMETYPE.MISSION)
            {
				// One weapon per itemMaxCount at random item spawn points; the weapon type per map
				// matches that map's mission table.
				for (int i = 0; i < currMissionLevel.itemMaxCount; i++)
				{
					float yaw = 0f;
					// Each item takes a random point and facing from the map's item spawn points.
					Vector3 p = mapGame.mapSpawnRandomItemPoints.GetRandomSpawnPosition(ref yaw);

					// weapon
					switch(mapIndexNumber)
					{
						default:
						case NorroFenMap.MAPTYPE_PELLICON_TOWN:
							SvGemItem.AddGemItemPickItem(MODELITEM.WEAPON_AK74, ref p, yaw, 1f);
							break;

						case NorroFenMap.MAPTYPE_NAVADA:
							SvGemItem.AddGemItemPickItem(MODELITEM.WEAPON_FNC, ref p, yaw, 1f);
							break;

						case NorroFenMap.MAPTYPE_MINES:
							SvGemItem.AddGemItemPickItem(MODELITEM.WEAPON_FNC_ACOGT, ref p, yaw, 1f);
							break;
					}
				}

				// Med kits use their own set of spawn points.
				for (int i = 0; i < currMissionLevel.medKitCount; i++)
				{
					float yaw = 0f;
					Vector3 p = mapGame.mapSpawnRandomMedKitPoints.GetRandomSpawnPosition(ref yaw);

					// med kit
					SvGemItem.AddGemItemPickItem(MODELITEM.GEMITEM_MED_KIT, ref p, yaw, 1f);
				}
			}
			}

			if (typeOfGame == GAMETYPE.MISSION)
			{
				NorroFenPlayer.missionLevel = currMissionLevel;

				// Missions take the time limit from the current level and restart the clock at it.
				timeLimit = currMissionLevel.timeLimit;
				gameTimeCounter = timeLimit;

				// The first bossCount enemies in list order become bosses, and the rest are set as
				// normal enemies. The id test also catches entries in the enemy id range whose
				// type is not ENEMY_MACHINE.
				int numBoss = currMissionLevel.bossCount;
				foreach(NorroFenPlayer player in NorroFenPlayer.playerList)
				{
					if (player.playerType == PLAYERTYPE.ENEMY_MACHINE ||
						player.playerId >= NorroFenPlayer.PARENT_ID_ENEMY)
					{
						player.SetProfileDataMissionEnemy(mapIndexNumber, (numBoss > 0));
						numBoss--;
					}
				}

				NorroFenPlayer.update3DTextures = true;
			}

	        // Every machine enters RUNNING here; clients arrive through ReceiveWorldStartGame.
	        gameState = WORLDSTATE.RUNNING;
			NorroFenPlayWorld.gamePlayWorldState = gameState;

			// play background music and get all events like explosions validated from local system
			SvSoundPlayList.PlaySoundBackground(worldBkgMusic);

			// The host sends create info to lobby players outside this round, so late joiners can
			// build the world.
			if (SvNetworkSession.networkSession != null && SvNetworkSession.networkSession.IsHost)
			{
				foreach (NorroFenPlayer player in NorroFenPlayer.playerLobbyList)
				{
					if (!player.joinFromLobby &&
						player.networkGamer != null &&
						!player.networkGamer.IsLocal)
					{
						gameWorld.SendWorldCreateInfoPacket(player.networkGamer);
					}
				}
			}
		}

		/*
		==============================================================================

		DrawWorld

		Thread safe, may be drawn but not updated.
		Only basic collison works.

		==============================================================================
		*/
		public void DrawWorld(SpriteBatch spriteBatch, NorroFenPlayer renderPlayer, ref Matrix currentProjectionMatrix, GameTime gameTime)
		{
			// Draws only while the world exists, in RUNNING_WAITSTART, RUNNING and GAMEOVER; other
			// states draw nothing.
			switch(gameState)
			{
				default:
					// black screen
					break;

				case WORLDSTATE.RUNNING_WAITSTART:
				case WORLDSTATE.RUNNING:
				case WORLDSTATE.GAMEOVER:
					// Opaque blend and cleared colour and depth for the solid pass.
					device.BlendState = BlendState.Opaque;
					device.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.Black, 1f, 0);

					// draw map
					mapGame.DrawOpaque(ref renderPlayer.cameraView, ref currentProjectionMatrix, ref renderPlayer.drawingData.playerEye, gameTime);

					// draw other players
					NorroFenPlayer playerView = (renderPlayer.drawingData.teamPlayerCameraView != null)? renderPlayer.drawingData.teamPlayerCameraView: renderPlayer;

					// Opaque pass over the other players, under the same list and per-player locks
					// the worker takes. It skips the player whose eyes the camera uses, which is
					// the team camera target when one is selected.
					lock (NorroFenPlayer.playerList)
					{
						foreach (NorroFenPlayer otherPlayer in NorroFenPlayer.playerList)
						{
							lock (otherPlayer)
							{
								if (otherPlayer != playerView)
								{
									if (otherPlayer.playerState != PLAYERSTATE.NULL)
									{
										otherPlayer.DrawPlayerObject(ref renderPlayer.cameraView, ref currentProjectionMatrix);
									}
								}
							}
						}

						// Mission name labels are drawn alpha-blended for everyone except the
						// viewed player, inactive entries included.
						if (typeOfGame == GAMETYPE.MISSION)
						{
							device.BlendState = BlendState.AlphaBlend;
							foreach (NorroFenPlayer otherPlayer in NorroFenPlayer.playerList)
							{
								if (otherPlayer != playerView)
								{
									otherPlayer.DrawPlayerName3dTexture(ref renderPlayer.cameraView, ref currentProjectionMatrix, renderPlayer.cameraLeftRightAngle);
								}
							}

							device.BlendState = BlendState.Opaque;
						}
					}

					// draw items
					SvGemItem.DrawGemItems(ref renderPlayer.cameraView, ref currentProjectionMatrix, mapGame);

					// draw bullets
					SvBulletShot.DrawBullets(ref renderPlayer.cameraView, ref currentProjectionMatrix, ref renderPlayer.drawingData.playerEye);

					// draw map alpha
					mapGame.DrawAlpha(ref renderPlayer.cameraView, ref currentProjectionMatrix, ref renderPlayer.drawingData.playerEye, gameTime);
					// Map alpha layers follow the solid geometry so transparent parts blend over
					// it.
					mapGame.CalcAfterEffects(ref renderPlayer.cameraView, ref currentProjectionMatrix);

					// draw other players alpha / crosshair
					lock (NorroFenPlayer.playerList)
					{
						foreach (NorroFenPlayer otherPlayer in NorroFenPlayer.playerList)
						{
							lock (otherPlayer)
							{
								if (otherPlayer != playerView)
								{
									if (otherPlayer.playerState != PLAYERSTATE.NULL)
									{
										otherPlayer.DrawPlayerObjectAlpha(ref renderPlayer.cameraView, ref currentProjectionMatrix, ref renderPlayer.drawingData.playerEye);
									}
								}
							}
						}
					}

					// draw particle effects
					SvParticleEffect.DrawParticleEffectsFar(ref renderPlayer.cameraView, ref currentProjectionMatrix, mapGame, ref renderPlayer.drawingData.playerEye);

					// The after-effects computed above are drawn over the scene before the HUD.
					mapGame.DrawAfterEffects();

					// reset this
					device.BlendState = BlendState.Opaque;
					// Restores default blend and depth state before the HUD, whatever the passes
					// above left set.
					device.DepthStencilState = DepthStencilState.Default;

					// draw player HUD
					if (!renderPlayer.showSelectTeamPlayerCameraView)
					{
						// The 3D HUD is hidden while the player is choosing a team camera.
						renderPlayer.DrawLocalPlayerHudGameObject(spriteBatch, ref renderPlayer.cameraView, ref currentProjectionMatrix);
					}

					// draw particle effects
					SvParticleEffect.DrawParticleEffectsNear(ref renderPlayer.cameraView, ref currentProjectionMatrix, mapGame, ref renderPlayer.drawingData.playerEye);

					// draw player 2d
					renderPlayer.DrawLocalPlayerHud(spriteBatch, gameTimeCounter, gameTime);
					break;
			}
		}


		/*
		==============================================================================

		ProcessPackets

		==============================================================================
		*/
		void ProcessPackets(float elapsedTimeSeconds)
		{
			// Drains every queued packet for the first local gamer; the first byte picks the
			// handler, and most types are dropped unless the state and join progress fit. An
			// exception ends this call's loop.
			try
			{
				// The session is pumped first so newly arrived data is visible below.
				SvNetworkSession.Update(elapsedTimeSeconds);

				if (SvNetworkSession.networkSession != null)
				{
					// Only the first local gamer receives; with no local gamer nothing is read.
					if (SvNetworkSession.networkSession.LocalGamers.Count > 0)
					{
						while (SvNetworkSession.networkSession.LocalGamers[0].IsDataAvailable)
						{
							NetworkGamer sender;
							SvNetworkSession.networkSession.LocalGamers[0].ReceiveData(packetReader, out sender);

							// The first byte of every packet is its PACKETTYPES value.
							PACKETTYPES packetType = (PACKETTYPES)packetReader.ReadByte();
							switch (packetType)
							{
								case PACKETTYPES.SERVER_LOBBY_INFO:
									NorroFenPlayer.ReceivePlayerLobbyPacket(packetReader, sender);
									break;

								case PACKETTYPES.WORLD_CREATE_INFO:
									ReceiveWorldCreateInfoPacket(packetReader, sender);
									break;

								case PACKETTYPES.PLAYER_WORLD_CREATED:
									// Created and item-sync packets are ignored while a join is in
									// any other stage.
									if (SvNetworkSession.joinInProgress == SvNetworkSession.JOIN_IN_PROGRESS_NULL ||
										SvNetworkSession.joinInProgress == SvNetworkSession.JOIN_AFTER_GAME_START)
									{
										ReceivePlayerWorldCreatedPacket(packetReader, sender);
									}
									break;

								case PACKETTYPES.WORLD_SERVER_ITEMS:
									if (SvNetworkSession.joinInProgress == SvNetworkSession.JOIN_IN_PROGRESS_NULL ||
										SvNetworkSession.joinInProgress == SvNetworkSession.JOIN_AFTER_GAME_START)
									{
										SvGemItem.ReceiveGemItemUpdateAllPacket(packetReader, sender, mapGame);
									}
									break;

								case PACKETTYPES.WORLD_START_GAME:
									if (SvNetworkSession.joinInProgress == SvNetworkSession.JOIN_IN_PROGRESS_NULL ||
										SvNetworkSession.joinInProgress == SvNetworkSession.JOIN_AFTER_GAME_START &&
										gameState == WORLDSTATE.RUNNING_WAITSTART)
									{
										ReceiveWorldStartGame(packetReader, sender);
									}
									break;

								case PACKETTYPES.WORLD_UPDATE:
									// one of custom game world for host to client... or
									// host lost but new host has been spotted - update players
									if (!SvNetworkSession.networkSession.IsHost &&
										gameState == WORLDSTATE.RUNNING &&
										SvNetworkSession.joinInProgress == SvNetworkSession.JOIN_IN_PROGRESS_NULL)
									{
										// World updates are taken only by clients in RUNNING with
										// no join in progress.
										ReceiveWorldUpdatePacket(packetReader, sender);
									}
									break;

								case PACKETTYPES.PLAYER_UPDATE:
									// Player, bullet, respawn and item updates apply only in
									// RUNNING with no join in progress.
									if (gameState == WORLDSTATE.RUNNING &&
										SvNetworkSession.joinInProgress == SvNetworkSession.JOIN_IN_PROGRESS_NULL)
									{
										NorroFenPlayer.ReceivePlayerUpdatePacket(packetReader, sender, mapGame);
									}
									break;

								case PACKETTYPES.BULLET_UPDATE:
									if (gameState == WORLDSTATE.RUNNING &&
										SvNetworkSession.joinInProgress == SvNetworkSession.JOIN_IN_PROGRESS_NULL)
									{
										ReceiveBulletUpdatePacket(packetReader, sender);
									}
									break;

								case PACKETTYPES.PLAYER_RESPAWN:
									if (gameState == WORLDSTATE.RUNNING &&
										SvNetworkSession.joinInProgress == SvNetworkSession.JOIN_IN_PROGRESS_NULL)
									{
										NorroFenPlayer.PlayerReSpawnPoint(packetReader, sender);
									}
									break;

								case PACKETTYPES.ITEM_ADD:
									// Item adds and pick requests are handled only by the host.
									if (gameState == WORLDSTATE.RUNNING &&
										SvNetworkSession.networkSession.IsHost)
									{
										SvGemItem.AddRemoteGemItem(packetReader, sender);
									}
									break;

								case PACKETTYPES.WORLD_ITEMS:
									if (gameState == WORLDSTATE.RUNNING &&
										SvNetworkSession.joinInProgress == SvNetworkSession.JOIN_IN_PROGRESS_NULL)
									{
										SvGemItem.ReceiveGemItemUpdatePacket(packetReader, sender, mapGame);
									}
									break;

								case PACKETTYPES.ITEM_PICK:
									if (gameState == WORLDSTATE.RUNNING &&
										SvNetworkSession.networkSession.IsHost)
									{
										SvGemItem.CheckRemotePickingItem(packetReader, sender);
									}
									break;

								case PACKETTYPES.PLAYER_GAMEOVER:
									// Only a remote host can end the round; fields are read in the
									// order GameOver writes them, and the high-score list only in
									// HEADQUATERS games.
									if (sender != null && !sender.IsLocal && sender.IsHost)
									{
										winnerId = packetReader.ReadInt16();
										currMissionLevel.missionComplete = packetReader.ReadBoolean();

										if (typeOfGame == GAMETYPE.HEADQUATERS)
										{
											// update high score
											SvHighScoreList.ReadHighScoreList(packetReader);
										}

										GameOver();
									}
									break;

								// Download status and remote-added packets are dropped after their
								// type byte.
								case PACKETTYPES.PLAYER_DOWNLOAD_STATUS:
									break;

								case PACKETTYPES.REMOTE_ADDED:
									break;
							}
						}
					}
				}
			}
			catch (Exception)
			{
				// catch status crash
			}
		}

		/*
		==============================================================================

		SendWorldCreateInfoPacket

		==============================================================================
		*/
		public void SendWorldCreateInfoPacket(NetworkGamer receiver)
		{
			// Sends the world parameters to one gamer, or to the whole session when receiver is
			// null; the field order must match ReceiveWorldCreateInfoPacket.
			if (SvNetworkSession.networkSession == null)
			{
				return;
			}

			// Position 0 discards whatever the shared writer held.
			packetWriter.Position = 0;

			packetWriter.Write((byte)PACKETTYPES.WORLD_CREATE_INFO);
			packetWriter.Write((short)typeOfGame);
			packetWriter.Write(mapIndexNumber);
			packetWriter.Write(mapFileName);
			packetWriter.Write(worldBkgMusic);
			packetWriter.Write((Int64)worldEvents);
			packetWriter.Write(botsCount);
			// The limit goes back as whole minutes: 300 seconds is sent as 5 and read back as 300.
			packetWriter.Write((short)(timeLimit / 60f));
			// The current clock lets a late joiner start at the running time.
			packetWriter.Write(gameTimeCounter);
			packetWriter.Write(killLimit);

			// prepare for sent to client
			if (receiver != null)
			{
				SvNetworkSession.networkSession.LocalGamers[0].SendData(packetWriter, SendDataOptions.Reliable, receiver);
			}
			else
			{
				SvNetworkSession.networkSession.LocalGamers[0].SendData(packetWriter, SendDataOptions.Reliable);
			}
		}

		/*
		==============================================================================

		ReceiveWorldCreateInfoPacket

		==============================================================================
		*/
		public void ReceiveWorldCreateInfoPacket(PacketReader packetReader, NetworkGamer sender)
		{
			// Ignored without a session.
			if (SvNetworkSession.networkSession == null)
			{
				return;
			}

			// Only a client accepts the host's parameters.
			if (sender.IsHost && !isHost)
			{
				// present
				typeOfGame = (GAMETYPE)packetReader.ReadInt16();
				mapIndexNumber = packetReader.ReadInt16();
				mapFileName = packetReader.ReadString();
				worldBkgMusic = packetReader.ReadString();
				worldEvents = (int)packetReader.ReadInt64();
				botsCount = packetReader.ReadInt16();
				timeLimit = packetReader.ReadInt16() * 60;
				gameTimeCounter = packetReader.ReadSingle();
				killLimit = packetReader.ReadInt16();

				// update game mode for menu
				NorroFenPlayer.settingTypeOfGame = typeOfGame;

				// instance create new world on host menu yet?
				if (gameState < WORLDSTATE.WAITFORCREATE)
				{
					// Before the world exists, an interrupted join only records that world info
					// arrived; otherwise the loader is asked to finish and enter CREATEWORLD.
					if (SvNetworkSession.joinInProgress == SvNetworkSession.JOIN_IN_PROGRESS_INTERRUPT_HOST_CONGESTION ||
						SvNetworkSession.joinInProgress == SvNetworkSession.JOIN_INTERRUPT_RECEIVE_WORLD_INFO)
					{
						SvNetworkSession.joinInProgress = SvNetworkSession.JOIN_INTERRUPT_RECEIVE_WORLD_INFO;
					}
					else
					{
						loadToResources = LOADED.GAME_CREATEWORLD;
					}
				}
				else
				{
					// host have lost connection with first host and you have
					// got new host migration - update world loading again
					gameState = WORLDSTATE.CREATEWORLD;
					// World already past loading, such as after a host migration: it is rebuilt,
					// and the worker is woken.
					NorroFenPlayWorld.gamePlayWorldState = gameState;

                    // wait one frame to update world
                    eventRunGameWorkerThread.Set();
				}
			}
		}

		/*
		==============================================================================

		SendPlayerWorldCreatedPacket

		==============================================================================
		*/
		public void SendPlayerWorldCreatedPacket()
		{
			// Every local human in the lobby is made ready; a client then reports their ids to the
			// host, which matches them in ReceivePlayerWorldCreatedPacket.
			short numPlayers = 0;
			foreach(NorroFenPlayer player in NorroFenPlayer.playerLobbyList)
			{
				if (player.playerType == PLAYERTYPE.HUMAN_LOCAL)
				{
					player.PlayerReadyToStartGame();
					numPlayers++;
				}
			}

			if (SvNetworkSession.networkSession != null && !isHost && numPlayers > 0)
			{
				packetWriter.Position = 0;
				packetWriter.Write((byte)PACKETTYPES.PLAYER_WORLD_CREATED);
				packetWriter.Write(numPlayers);
				foreach(NorroFenPlayer player in NorroFenPlayer.playerLobbyList)
				{
					if (player.playerType == PLAYERTYPE.HUMAN_LOCAL)
					{
						packetWriter.Write(player.playerId);
					}
				}
				// Sent reliably to the host only.
				SvNetworkSession.networkSession.LocalGamers[0].SendData(packetWriter, SendDataOptions.Reliable, SvNetworkSession.networkSession.Host);
			}
		}

		/*
		==============================================================================

		ReceivePlayerWorldCreatedPacket

		==============================================================================
		*/
		public void ReceivePlayerWorldCreatedPacket(PacketReader packetReader, NetworkGamer sender)
		{
			// Host only: marks the reported players ready, or, when the world is already RUNNING,
			// joins them in progress and sends them the items and a new WORLD_START_GAME.
			if (SvNetworkSession.networkSession == null || !SvNetworkSession.networkSession.IsHost)
			{
				return;
			}

			List<NorroFenPlayer> joinPlayerList = new List<NorroFenPlayer>();

			// Packet body: a count, then that many 16-bit player ids, as
			// SendPlayerWorldCreatedPacket writes them.
			short numRemotePlayers = packetReader.ReadInt16();
			for (int i = 0; i < numRemotePlayers; i++)
			{
				short playerId = packetReader.ReadInt16();

				foreach(NorroFenPlayer player in NorroFenPlayer.playerLobbyList)
				{
					// Only a ready lobby player with a matching id is taken, once per reported id.
					if (player.playerId == playerId && player.IsReady)
					{
						// new players only
						if (gameState == WORLDSTATE.RUNNING)
						{
							joinPlayerList.Add(player);

							player.UpdatePlayerReadyToStartJoinInProgress(mapGame, true, true, Vector3.Zero, 0f);
						}
						else
						{
							player.PlayerReadyToStartGame();
						}
						break;
					}
				}
			}

			// With any late joiner, the sender gets all items, the joiners enter playerList, and
			// the start packet goes out.
			if (joinPlayerList.Count > 0)
			{
				// send items to player
				SvGemItem.SendGemItemUpdateAllPacket(sender, false);

				lock(NorroFenPlayer.playerList)
				{
					foreach(NorroFenPlayer joinPlayer in joinPlayerList)
					{
						NorroFenPlayer.playerList.Add(joinPlayer);
					}
				}

				// The new start packet lets every client add the joiners.
				SendWorldStartGamePacket();

				// update free network slots
				SvNetworkSession.UpdateSessionValidPlayerSlots(false);
			}
		}

		/*
		==============================================================================

		SendWorldStartGamePacket

		==============================================================================
		*/
		public void SendWorldStartGamePacket()
		{
			// Host only. The packet holds the host tick count, mission settings, a one-byte player
			// count, then each player's full update and extended properties.
			if (SvNetworkSession.networkSession == null || !isHost)
			{
				return;
			}

			packetWriter.Position = 0;
			packetWriter.Write((byte)PACKETTYPES.WORLD_START_GAME);
			// Host tick count; the receiver reads and discards it.
			packetWriter.Write((int)Environment.TickCount);

			// mission setup
			currMissionLevel.WriteMissionSettings(packetWriter);

			// players pos and angles
			packetWriter.Write((byte)NorroFenPlayer.playerList.Count);

			foreach (NorroFenPlayer player in NorroFenPlayer.playerList)
			{
				// Forces a full update record for each player.
				player.updateNetworkFull = true;

				player.WritePlayerUpdatePacket(packetWriter);
				player.WritePlayerExtendedPropPacket(packetWriter);
			}

			// Sent reliably and in order to the whole session.
			SvNetworkSession.networkSession.LocalGamers[0].SendData(packetWriter, 
																	SendDataOptions.InOrder | SendDataOptions.ReliableInOrder);
		}

		/*
		==============================================================================

		ReceiveWorldStartGame

		==============================================================================
		*/
		public void ReceiveWorldStartGame(PacketReader packetReader, NetworkGamer sender)
		{
			// time on host
			packetReader.ReadInt32();

			// read setup for mission
			currMissionLevel.ReadMissionSettings(packetReader);

			// players pos and angles
			int numPlayers = packetReader.ReadByte();

			// start game for first time or retry mission
			if (typeOfGame == GAMETYPE.HEADQUATERS || (typeOfGame == GAMETYPE.MISSION && currMissionLevel.missionIndex == 0))
			{
				// First start, or mission index 0: each record is matched in turn against
				// playerList, then playerLobbyList, then created as a remote entry if its id is at
				// least PARENT_ID_BOT, or else skipped. Every branch consumes the whole record, so
				// the next id is read at the right place.
				lock(NorroFenPlayer.playerList)
				{
					// winnerId is cleared only when starting, not for late-join updates during
					// play.
					if (gameState != WORLDSTATE.RUNNING)
					{
						winnerId = -1;
					}

					for (int i = 0; i < numPlayers; i++)
					{
						short playerId = packetReader.ReadInt16();

						foreach (NorroFenPlayer player in NorroFenPlayer.playerList)
						{
							if (player.playerId == playerId)
							{
								// update existing
								NorroFenPlayer.ReadPlayerDummyUpdatePacket(packetReader);
								NorroFenPlayer.ReadPlayerDummyExtendedPropData(packetReader);

								// -1 marks the record as handled so the later branches skip it.
								playerId = -1;
								break;
							}
						}

						if (playerId != -1)
						{
							foreach (NorroFenPlayer player in NorroFenPlayer.playerLobbyList)
							{
								if (player.playerId == playerId)
								{
									// player are host ok with joined players in progress.
									player.playerState = PLAYERSTATE.DEAD;
									player.ReadPlayerRemoteUpdatePacket(packetReader, mapGame);
									player.ReadPlayerExtendedPropPacket(packetReader);

									// Lobby players found here join in progress when the world
									// already runs; local humans are then flagged for a full
									// network update.
									player.UpdatePlayerReadyToStartJoinInProgress(mapGame, gameState == WORLDSTATE.RUNNING, false, player.simulationState.playerPos, player.simulationState.cameraLeftRightAngle);

									if (player.playerType == PLAYERTYPE.HUMAN_LOCAL)
									{
										player.updateNetworkFull = true;
									}

									NorroFenPlayer.playerList.Add(player);
									playerId = -1;
									break;
								}
							}
						}

						if (playerId != -1)
						{
							if (playerId >= NorroFenPlayer.PARENT_ID_BOT)
							{
								// Unknown ids in the bot range become HUMAN_REMOTE entries that
								// the RUNNING tick moves by RemoteUpdate.
								NorroFenPlayer player = new NorroFenPlayer(content, null, 
								   PLAYERTYPE.HUMAN_REMOTE, 
								   false,
								   (short)playerId, NorroFenPlayer.PARENT_ID_NULL,
								   "", -1);

								player.playerState = PLAYERSTATE.DEAD;
								player.ReadPlayerRemoteUpdatePacket(packetReader, mapGame);
								player.ReadPlayerExtendedPropPacket(packetReader);
								player.UpdatePlayerReadyToStartJoinInProgress(mapGame, false, false, player.simulationState.playerPos, player.cameraLeftRightAngle);
								NorroFenPlayer.playerList.Add(player);
								playerId = -1;
							}
							else
							{
								// Unknown ids below the bot range are skipped with dummy reads.
								NorroFenPlayer.ReadPlayerDummyUpdatePacket(packetReader);
								NorroFenPlayer.ReadPlayerDummyExtendedPropData(packetReader);
							}
						}
					}

					// Only a world not yet running is started; a late-join update leaves it
					// running.
					if (gameState != WORLDSTATE.RUNNING)
					{
						StartWorldRunning();
					}

					// Join tracking is cleared after any start packet in this branch.
					SvNetworkSession.joinInProgress = SvNetworkSession.JOIN_IN_PROGRESS_NULL;
					SvNetworkSession.joinQuickMatch = false;
				}
			}
			else if (typeOfGame == GAMETYPE.MISSION && currMissionLevel.missionIndex > 0)
			{
				// mission retry

				winnerId = -1;
				// Mission retry: known players respawn at the positions the host sent, and each
				// one's enemyBoss flag is cleared for the read and spawn and restored afterwards.
				for (int i = 0; i < numPlayers; i++)
				{
					short playerId = packetReader.ReadInt16();

					foreach (NorroFenPlayer player in NorroFenPlayer.playerList)
					{
						if (player.playerId == playerId)
						{
							// enable back
							if (player.playerType == PLAYERTYPE.HUMAN_LOCAL)
							{
								player.PlayerReadyToStartGame();
							}

							// no wait to enable, only active players are send here
							player.playerState = PLAYERSTATE.DEAD;
							bool enemyBoss = player.enemyBoss;
							player.enemyBoss = false;

							player.ReadPlayerRemoteUpdatePacket(packetReader, mapGame);
							player.ReadPlayerExtendedPropPacket(packetReader);

							player.PlayerSpawn(mapGame, player.simulationState.playerPos, player.simulationState.cameraLeftRightAngle, player.playerType == PLAYERTYPE.HUMAN_REMOTE);
							player.enemyBoss = enemyBoss;

							if (player.playerType == PLAYERTYPE.HUMAN_LOCAL)
							{
								player.updateNetworkFull = true;
							}
							break;
						}
					}
				}

				// On the host, the GAMEOVER tick has already started this level.
				if (!isHost)
				{
					StartWorldRunning();
				}
			}
		}

		/*
		==============================================================================

		SendWorldUpdatePacket

		==============================================================================
		*/
		public void SendWorldUpdatePacket()
		{
			// Sends at most one WORLD_UPDATE per request and clears the request; the fields are
			// clock, explosion code, position and mission status, in the order
			// ReceiveWorldUpdatePacket reads them.
			if (SvNetworkSession.networkSession == null)
			{
				return;
			}

			// world update for timer and longer event updates
			if (!sendWorldUpdatePacket)
			{
				return;
			}
			sendWorldUpdatePacket = false;

			packetWriter.Position = 0;
			packetWriter.Write((byte)PACKETTYPES.WORLD_UPDATE);
			packetWriter.Write(gameTimeCounter);
			packetWriter.Write((short)exposionRemoteEvent);
			packetWriter.Write(exposionRemotePosition);
			currMissionLevel.WriteMissionStatus(packetWriter);

			// Reliable broadcast to the session.
			SvNetworkSession.networkSession.LocalGamers[0].SendData(packetWriter, SendDataOptions.Reliable);
		}

		/*
		==============================================================================

		ReceiveWorldUpdatePacket

		==============================================================================
		*/
		public void ReceiveWorldUpdatePacket(PacketReader packetReader, NetworkGamer sender)
		{
			// Ignores packets from local gamers.
			if (sender == null || sender.IsLocal)
			{
				return;
			}

			// update time to make remote player synced in time
			gameTimeDiffCheck = packetReader.ReadSingle() - gameTimeCounter;

			// event receive
			exposionRemoteEvent = packetReader.ReadInt16();
			exposionRemotePosition = packetReader.ReadVector3();
			currMissionLevel.ReadMissionStatus(packetReader);

			// A nonzero code plays explosion variant code - 1 at the sent position, then the code
			// is cleared.
			if (exposionRemoteEvent > 0)
			{
				ActivateBkgExposionEvent(exposionRemoteEvent - 1, ref exposionRemotePosition);
				exposionRemoteEvent = 0;
			}
		}

		/*
		==============================================================================

		SendBulletUpdatePacket

		==============================================================================
		*/
		public bool SendBulletUpdatePacket()
		{
			// Returns true only when SvBulletShot wrote bullet data; that data then goes out with
			// SendDataOptions.None, without delivery or order guarantees.
			if (SvNetworkSession.networkSession == null)
			{
				return false;
			}

			packetWriter.Position = 0;
			packetWriter.Write((byte)PACKETTYPES.BULLET_UPDATE);
			if (SvBulletShot.SendBulletPacket(packetWriter))
			{
				SvNetworkSession.networkSession.LocalGamers[0].SendData(packetWriter, SendDataOptions.None);
				return true;
			}
			return false;
		}

		/*
		==============================================================================

		ReceiveBulletUpdatePacket

		==============================================================================
		*/
		void ReceiveBulletUpdatePacket(PacketReader packetReader, NetworkGamer sender)
		{
			// Ignores bullets from local gamers; other bullets go to SvBulletShot.
			if (sender == null || sender.IsLocal)
			{
				return;
			}

			SvBulletShot.ReceiveBulletPacket(packetReader);
		}

		/*
		==============================================================================

		PlayerWinning

		==============================================================================
		*/
		public void PlayerWinning(NorroFenPlayer player)
		{
			// Missions record the team, since every player is on team 1; other modes record the
			// player id.
			winnerId = (typeOfGame == GAMETYPE.MISSION)? player.teamId: player.playerId;

			GameOver();
		}

		/*
		==============================================================================

		GameOver

		==============================================================================
		*/
		public void GameOver()
		{
			// Enters GAMEOVER, tells every player the winner, plays the win sound if any local
			// human won and the lose sound otherwise, and sets the result timers; a host also
			// broadcasts the result.
			gameState = WORLDSTATE.GAMEOVER;
			NorroFenPlayWorld.gamePlayWorldState = gameState;

			// The host updates high scores before they are sent with the game-over packet.
			if (isHost)
			{
				// count killz and update local player's rank
				NorroFenPlayer.UpdatePlayerHighScores();
			}

			// update game-over menu
			bool localPlayerWins = false;
			// Each player gets the winner id; the local humans' IsWon then decides the sound.
			foreach (NorroFenPlayer player in NorroFenPlayer.playerList)
			{
				player.GameOver(winnerId);
				if (player.playerType == PLAYERTYPE.HUMAN_LOCAL)
				{
					localPlayerWins |= player.IsWon;
				}
			}

			// play local win or lost sound on all players
			SvSoundPlayList.PlaySoundEffektPlayList(localPlayerWins? "match_won": "match_lost");

			// fast restart or a bit longer for "watch is kill history"
			if (typeOfGame == GAMETYPE.MISSION)
			{
				// Mission timers are shorter after a loss; a won level that is not the last never
				// reaches gameOverTimeLimit, because the retry path clears it.
				gameOverShowDelay = 4f;
				gameOverTimeLimit = localPlayerWins? 7f: 4f;
			}
			else
			{
				gameOverShowDelay = 3f;
				gameOverTimeLimit = 7f;
			}

			// send winnerId to clients
			if (SvNetworkSession.networkSession != null && SvNetworkSession.networkSession.IsHost)
			{
				// This branch runs only when this machine is host, so the cast yields the local
				// host gamer used to send.
				LocalNetworkGamer gamer = SvNetworkSession.networkSession.Host as LocalNetworkGamer;
				packetWriter.Position = 0;

				packetWriter.Write((byte)PACKETTYPES.PLAYER_GAMEOVER);
				packetWriter.Write(winnerId);
				packetWriter.Write(currMissionLevel.missionComplete);
				SvHighScoreList.WriteHighScoreList(packetWriter);
				// Fields follow the PLAYER_GAMEOVER reader in ProcessPackets: winner id, mission
				// complete flag, high-score list.
				gamer.SendData(packetWriter, SendDataOptions.InOrder | SendDataOptions.ReliableInOrder);
			}
		}

		/*
		==============================================================================

		EndGameLoadLobbyScreen

		(Main Thread) 

		==============================================================================
		*/
		public static void EndGameLoadLobbyScreen(int lobbyCause)
		{
            // Leaves the round and opens the network lobby screen. It is called from the worker
            // tick when the session returns to Lobby or the game-over wait ends, and from
            // NetworkSession_SessionEnded. A world past WAITFORCREATE is reset and its worker
            // asked to exit; a pending world creation is cancelled by lowering the request to
            // GAME.
            if (gameState > WORLDSTATE.WAITFORCREATE)
            {
				// reset game
				gameState = WORLDSTATE.WAITFORCREATE;
				NorroFenPlayWorld.gamePlayWorldState = gameState;

                GC.Collect();

                // send worker thread to exit. Must exit here!
                exitGameWorkerThread = true;

                // did it exit creating world?
                if (loadToResources == LOADED.GAME_CREATEWORLD)
                {
                    // return to menu...
                    loadToResources = LOADED.GAME;
                }
			}

            // Uses the gameWorld instance, so that instance must exist before this runs.
            gameWorld.isHost = SvNetworkSession.IsHost();

			if (SvNetworkSession.networkSession != null)
			{
                if (!SvNetworkSession.eventsDone)
                {
                    // Handlers are attached only while eventsDone is false, and eventsDone is then
                    // set, so they are not added twice.
                    SvNetworkSession.networkSession.GamerJoined += NetworkSession_GamerJoined;
                    SvNetworkSession.networkSession.GamerLeft += NetworkSession_GamerLeft;
                    SvNetworkSession.networkSession.GameStarted += NetworkSession_GameStarted;
                    SvNetworkSession.networkSession.GameEnded += NetworkSession_GameEnded;
                    SvNetworkSession.networkSession.SessionEnded += NetworkSession_SessionEnded;
                    SvNetworkSession.networkSession.HostChanged += NetworkSession_HostChanged;
                    SvNetworkSession.eventsDone = true;
                }

				// wait a while to make all have updated statistics
                if (lobbyCause == SvNetworkSession.LOBBY_RETRY)
                {
                    // Retry skips everything below: the lobby list is not rebuilt and no screen
                    // command is sent.
                    SvNetworkSession.joinQuickMatchState = SvNetworkSession.JOIN_QUICK_MATCH_IN_LOBBY_SCREEN;
                    return;
                }
                else
                {
                    // Any cause other than retry ends quick-match mode.
                    SvNetworkSession.joinQuickMatch = false;

                    if (SvNetworkSession.networkSession.IsHost &&
                        SvNetworkSession.networkSession.SessionState == NetworkSessionState.Playing)
                    {
                        // A host under congestion with migration allowed pushes all items, pumps
                        // the session 20 times at 10 ms so packets can leave, and ends the
                        // session; otherwise the host clears the game mode and ends the game but
                        // keeps the session.
                        if (lobbyCause == SvNetworkSession.LOBBY_HOST_CONGESTION && SvNetworkSession.networkSession.AllowHostMigration)
                        {
                            // sync gem items
                            SvGemItem.SendGemItemUpdateAllPacket(null, true);

                            // wait 200ms to let packets flow out from system
                            for (int i = 0; i < 20; i++)
                            {
                                SvNetworkSession.networkSession.Update();
                                System.Threading.Thread.Sleep(10);
                            }

                            // no return to this fail lobby screen by premuse. Clients soon return. Use EndSession with full rights.
                            SvNetworkSession.EndSession();
                        }
                        else
                        {
                            SvNetworkSession.networkSession.SessionProperties[SvNetworkSession.SESSIONPROPS_GAMEMODE] = SvNetworkSession.GAMEMODE_NULL;
                            SvNetworkSession.networkSession.EndGame();
                            SvNetworkSession.endGame = true;
                        }
                    }
                }

                // wait for the last packet to flush
                if (SvNetworkSession.networkSession != null)
                {
                    // Pumps the session up to 30 times at 10 ms, about 300 ms, and stops pumping
                    // if the session goes away meanwhile.
                    for (int i = 0; i < 30; i++)
                    {
                        if (SvNetworkSession.networkSession != null)
                        {
                            SvNetworkSession.networkSession.Update();
                            System.Threading.Thread.Sleep(10);
                        }
                    }
                }
			}

			if (lobbyCause == SvNetworkSession.LOBBY_HOST_CONGESTION)
			{
				// Congestion reaches the lobby screen as a normal lobby entry.
				lobbyCause = SvNetworkSession.LOBBY_INIT;
			}

			// main thread context

			// loose previous sorting prio
			if (NorroFenPlayer.playerList.Count > 0)
			{
				// The lobby list is rebuilt from this round's players with ids below
				// PARENT_ID_BOT, which drops bots, and every camera selection is reset.
				lock(NorroFenPlayer.playerLobbyList)
				{
					NorroFenPlayer.playerLobbyList.Clear();

					lock (NorroFenPlayer.playerList)
					{
						foreach (NorroFenPlayer player in NorroFenPlayer.playerList)
						{
							if (player.playerId < NorroFenPlayer.PARENT_ID_BOT)
							{
								NorroFenPlayer.playerLobbyList.Add(player);
							}

							// reset camera slection for hud 3d map
							player.showSelectTeamPlayerCameraView = false;
							player.selectedTeamPlayerCameraView = null;
						}
					}
				}
			}

			lock(NorroFenPlayer.playerLobbyList)
			{
				// Ready rules: entries with a parentId of 0 or more and remote non-host gamers
				// start ready, the rest not, and local gamers in a Lobby session copy the flag to
				// their network gamer. If that leaves nobody unready, the first lobby entry is
				// made unready.
				if (lobbyCause == SvNetworkSession.LOBBY_INIT || lobbyCause == SvNetworkSession.LOBBY_RETURN)
				{
					bool activeFound = false;
					foreach (NorroFenPlayer player in NorroFenPlayer.playerLobbyList)
					{
						// only host is ready
						player.IsReady = false;

						// child id
						if (player.parentId >= 0)
						{
							player.IsReady = true;
						}
						else if (SvNetworkSession.networkSession != null && player.networkGamer != null)
						{
							if (!player.networkGamer.IsHost)
							{
								player.IsReady = true;
							}

							if (player.networkGamer.IsLocal &&
								SvNetworkSession.networkSession.SessionState == NetworkSessionState.Lobby)
							{
								player.networkGamer.IsReady = player.IsReady;
							}
						}

						// apply profile changes to local players
						SvProfileData profile = SvPlayerProfiles.GetProfileExisting(player.playerName.ToString(), player.playerType);
						// Profile edits are applied to each lobby entry that has a stored profile
						// under its name and type.
						if (profile != null)
						{
							player.GetProfileData(profile);
						}

						if (!player.IsReady)
						{
							activeFound = true;
						}
					}

					if (NorroFenPlayer.playerLobbyList.Count > 0 && !activeFound)
					{
						NorroFenPlayer.playerLobbyList[0].IsReady = false;

						if (SvNetworkSession.networkSession != null &&
							SvNetworkSession.networkSession.SessionState == NetworkSessionState.Lobby &&
							SvNetworkSession.networkSession.LocalGamers.Count > 0)
						{
							SvNetworkSession.networkSession.LocalGamers[0].IsReady = false;
						}
					}
				}

				// Sends the lobby command to the current menu, first popping a screen when the
				// current one is not a menu screen.
				if (SvScreenManager.instance.currentScreen is SvMenuScreen)
				{
					SvScreenManager.instance.currentScreen.OnScreenCmd(SvMenuScreen.CMD_NETWORKLOBBY, lobbyCause);
				}
				else
				{
					SvScreenManager.instance.PopStackScreen(null);
					SvScreenManager.instance.currentScreen.OnScreenCmd(SvMenuScreen.CMD_NETWORKLOBBY, lobbyCause);
				}
			}
		}


		/*
		==============================================================================

		Events

		==============================================================================
		*/
		void CalcNextBkgExplosionEvent()
		{
			// Next explosion in 15 to 15 + interval seconds, with a random variant 0 to 2 for
			// ActivateBkgExposionEvent.
			timerBkgExplosionEvent = (float)NorroFenLib.random.NextDouble() * timeBkgExplosionEvent + 15f;
			typeBkgExplosionEvent = NorroFenLib.random.Next(3);
		}

		void CalcNextDroneEvent()
		{
			// Drone, drone plane and jet plane timers fall between one and two intervals; for a 60
			// s interval, between 60 and 120 s.
			timerDroneEvent = (((float)NorroFenLib.random.NextDouble() * timeDroneEvent) + timeDroneEvent);
		}

		void CalcNextBlackBirdEvent()
		{
			// Black birds come after 15 to 15 + interval seconds.
			timerBlackBirdEvent = (float)NorroFenLib.random.NextDouble() * timeBlackBirdEvent + 15f;
		}

		void CalcNextDronePlaneEvent()
		{
			timerDronePlaneEvent = (((float)NorroFenLib.random.NextDouble() * timeDronePlaneEvent) + timeDronePlaneEvent);
		}

		void CalcNextJetPlaneEvent()
		{
			timerJetPlaneEvent = (((float)NorroFenLib.random.NextDouble() * timeJetPlaneEvent) + timeJetPlaneEvent);
		}

		void CalcNextSpaceShipBigEvent()
		{
			// Zero makes the big ship appear on the first host tick where bit 64 is set.
			timerSpaceShipBigEvent = 0f;
		}

		void CalcNextSpaceShipAlienEvent()
		{
			// Bursts of 2 to 5 aliens, since Next(4) gives 0 to 3; the first alien comes after one
			// to two intervals, 10 to 20 s on a night Navada mission.
			spawnCounterSpaceShipAlienEvent = 2 + SvRandom.random.Next(4);
			timerSpaceShipAlienEvent = ((float)NorroFenLib.random.NextDouble() * timeSpaceShipAlienEvent) + timeSpaceShipAlienEvent;
		}


		/*
		==============================================================================

		NetworkSession

		==============================================================================
		*/
		public static void NetworkSession_GamerJoined(object sender, GamerJoinedEventArgs e)
		{
            // came as remote network gamer if game was already started...
            UpdateVoice();

			// Finds the joined gamer in AllGamers. A host sends every lobby entry to a new remote
			// gamer, then the gamer is set up as a player.
			for (int i = 0; i < SvNetworkSession.networkSession.AllGamers.Count; i++)
			{
				if (SvNetworkSession.networkSession.AllGamers[i] == e.Gamer)
				{
					if (SvNetworkSession.networkSession.IsHost && !e.Gamer.IsLocal)
					{
						// host send lobby info
						foreach(NorroFenPlayer player in NorroFenPlayer.playerLobbyList)
						{
							player.SendPlayerLobbyPacket(e.Gamer, NorroFenPlayer.PLAYER_LOBBY_INFORMED_GAMER_JOINED);
						}
					}

					// setup player class
					UpdatePlayerGamerJoined(gameWorld.content, e.Gamer);
					// Setup runs for local and remote gamers alike.
					break;
				}
			}
		}

        /// <summary>
        /// In a lobby or an interrupted join, a local gamer is matched to an existing local player
        /// by gamertag and given the gamer's id, and a new remote gamer gets a lobby entry unless
        /// one with the same name and id exists. During play, a remote gamer is added, and a
        /// running host sends it the world parameters.
        /// </summary>
        public static void UpdatePlayerGamerJoined(ContentManager content, NetworkGamer gamer)
        {
			if (SvNetworkSession.networkSession.SessionState == NetworkSessionState.Lobby ||
                SvNetworkSession.joinInProgress == SvNetworkSession.JOIN_IN_PROGRESS_INTERRUPT_HOST_CONGESTION ||
                SvNetworkSession.joinInProgress == SvNetworkSession.JOIN_INTERRUPT_RECEIVE_WORLD_INFO)
			{
				lock(NorroFenPlayer.playerLobbyList)
				{
					if (gamer.IsLocal)
					{
						// check for local player already created, use this one if gamertag name found
						foreach (NorroFenPlayer player in NorroFenPlayer.playerLobbyList)
						{
							if (player.playerType == PLAYERTYPE.HUMAN_LOCAL &&
								player.playerName.ToString() == gamer.Gamertag)
							{
								if (player.playerId != gamer.Id)
								{
									// The player's id becomes the network id;
									// UpdatePlayerParentIdetities moves the parent links of child
									// entries over.
									player.networkGamer = gamer;
									short oldPlayerId = player.playerId;
									player.playerId = (short)gamer.Id;
									// Ready state is set only for a plain join, not during join in
									// progress or quick match: a local gamer who joined another
									// session starts ready, and on the host the player takes the
									// gamer's flag.
									if (SvNetworkSession.joinInProgress == SvNetworkSession.JOIN_IN_PROGRESS_NULL && !SvNetworkSession.joinQuickMatch)
									{
										if (gamer.IsLocal && !SvNetworkSession.networkSession.IsHost)
										{
											// local player that has joined system menu invite
											player.IsReady = true;
											if (SvNetworkSession.networkSession.SessionState == NetworkSessionState.Lobby)
											{
												gamer.IsReady = true;
											}
										}
										else
										{
											// host pick changed player type
											player.IsReady = gamer.IsReady;
										}
									}

									NorroFenPlayer.UpdatePlayerParentIdetities(oldPlayerId, (short)gamer.Id);
								}
								// A gamertag match ends the search, even when the id was already
								// right.
								return;
							}
						}
					}
					else
					{
						if (!gamer.IsLocal)
						{
							foreach (NorroFenPlayer player in NorroFenPlayer.playerLobbyList)
							{
								if (player.playerType == PLAYERTYPE.HUMAN_REMOTE &&
									player.playerName.ToString() == gamer.Gamertag &&
									player.playerId == (short)gamer.Id)
								{
									// existing
									return;
								}
							}

							// A new remote lobby entry copies the gamer's ready flag.
							NorroFenPlayer newPlayer = new NorroFenPlayer(content, gamer, 
								PLAYERTYPE.HUMAN_REMOTE, 
								false, (short)gamer.Id, NorroFenPlayer.PARENT_ID_NULL, gamer.Gamertag, -1);

							newPlayer.IsReady = gamer.IsReady;
							NorroFenPlayer.playerLobbyList.Add(newPlayer);
						}
					}
				}
			}
			else if (SvNetworkSession.networkSession.SessionState == NetworkSessionState.Playing)
			{
				// Local gamers joining during play get no entry here.
				if (!gamer.IsLocal)
				{
					// game in progress, remote player are allowed to join. Use the "Last known state" packet to get in sync
					NorroFenPlayer player = new NorroFenPlayer(content, gamer, 
						PLAYERTYPE.HUMAN_REMOTE, 
						false, (short)gamer.Id, NorroFenPlayer.PARENT_ID_NULL, gamer.Gamertag, -1);

					lock(NorroFenPlayer.playerLobbyList)
					{
						// reset parent id:s for local players invite by QuickMatch
						foreach (NorroFenPlayer localPlayer in NorroFenPlayer.playerLobbyList)
						{
							// Lobby entries holding the newcomer's id, as their own or as parent,
							// get their playerId reset to PARENT_ID_NULL.
							if (localPlayer.playerId == gamer.Id || localPlayer.parentId == gamer.Id)
							{
								localPlayer.playerId = NorroFenPlayer.PARENT_ID_NULL;
							}
						}

						NorroFenPlayer.playerLobbyList.Add(player);
					}

					if (gameState == WORLDSTATE.RUNNING && SvNetworkSession.networkSession.IsHost)
					{
						// send hq-mode info
						gameWorld.SendWorldCreateInfoPacket(gamer);
					}
				}
			}
		}

        /// <summary>
        /// Turns off outgoing voice from every local gamer to every remote gamer; errors are
        /// ignored.
        /// </summary>
        static void UpdateVoice()
        {
            try
            {
                foreach (LocalNetworkGamer localGamer in SvNetworkSession.networkSession.LocalGamers)
                {
                    foreach (NetworkGamer otherGamer in SvNetworkSession.networkSession.RemoteGamers)
                    {
                        localGamer.EnableSendVoice(otherGamer, false);
                    }
                }
            }
            catch (Exception) { /*ignore*/ }
        }

		public static void NetworkSession_GamerLeft(object sender, GamerLeftEventArgs e)
		{
			// The running flag tells the player code whether the leaver was in play.
			NorroFenPlayer.UpdatePlayerGamerLeft(e.Gamer, 
				gameWorld != null && gameState == WORLDSTATE.RUNNING);

			// all gamers has left, release the session
			if (SvNetworkSession.networkSession != null &&
				SvNetworkSession.networkSession.AllGamers.Count == 0)
			{
				// The last gamer leaving ends the session and drops host status.
				SvNetworkSession.EndSession();

				if (gameWorld != null)
				{
					gameWorld.isHost = false;
				}
			}

			// update free network slots
			SvNetworkSession.UpdateSessionValidPlayerSlots((gameState != WORLDSTATE.RUNNING));
		}

		public static void NetworkSession_GameStarted(object sender, GameStartedEventArgs e)
		{
		}

		public static void NetworkSession_GameEnded(object sender, GameEndedEventArgs e)
		{
		}

		public static void NetworkSession_SessionEnded(object sender, NetworkSessionEndedEventArgs e)
		{
			// A closed session is ended locally and, if a world exists, the lobby screen is
			// loaded.
			SvNetworkSession.EndSession();
 
			if (gameWorld != null)
			{
				gameWorld.isHost = false;

				// return to lobby
				EndGameLoadLobbyScreen(SvNetworkSession.LOBBY_RETURN);
			}
		}

		/// <summary>
		/// In a lobby, a local new host's entry is set unready and nothing else changes. Outside a
		/// running world the session is ended. During play, a new local host takes over bots and
		/// enemies by id range, and every machine gives the new host two seconds to report
		/// migration success.
		/// </summary>
		public static void NetworkSession_HostChanged(object sender, HostChangedEventArgs e)
		{
			// something went wrong - network closed
			if (SvNetworkSession.networkSession == null)
			{
				return;
			}

			// network object change
			if (SvNetworkSession.networkSession.SessionState == NetworkSessionState.Lobby)
			{
				if (e.NewHost.IsLocal)
				{
					lock(NorroFenPlayer.playerLobbyList)
					{
						// host send ready command
						foreach (NorroFenPlayer player in NorroFenPlayer.playerLobbyList)
						{
							if (player.networkGamer != null)
							{
								try
								{
									// follow in lobby screen
									if (player.networkGamer == e.NewHost)
									{
										player.networkGamer.IsReady = false;
										player.IsReady = false;
										return;
									}
								}
								catch (Exception) {/*may have been removed*/}
							}
						}
					}
				}
				return;
			}

			if (gameWorld == null || gameState != WORLDSTATE.RUNNING)
			{
				// session closed on clients
				SvNetworkSession.EndSession();
				return;
			}

			gameWorld.isHost = SvNetworkSession.IsHost();

			// this is intressting; HOST has closed and network are migrated to this player.
			// we need to change some params first time game are started from menu
			// first time
			if (SvNetworkSession.IsHost())
			{
				// host migration or host congestion... stop xbot start and convert team bot to enemy
			    SvNetworkSession.joinInProgress = SvNetworkSession.JOIN_IN_PROGRESS_NULL;

				// update type of players that are remote-gamer and bot
				lock (NorroFenPlayer.playerList)
				{
					foreach (NorroFenPlayer player in NorroFenPlayer.playerList)
					{
						// Entries in the enemy id range become ENEMY_MACHINE and those in the bot
						// range BOT_MACHINE, so this host's RUNNING tick runs their AI.
						if (player.playerId >= NorroFenPlayer.PARENT_ID_ENEMY &&
							player.playerType != PLAYERTYPE.ENEMY_MACHINE)
						{
							player.playerType = PLAYERTYPE.ENEMY_MACHINE;
						}
						else if (player.playerId >= NorroFenPlayer.PARENT_ID_BOT &&
							player.playerType != PLAYERTYPE.BOT_MACHINE)
						{
							player.playerType = PLAYERTYPE.BOT_MACHINE;
						}
					}
				}

				// Rebuilds the local bot list from the new player types.
				NorroFenPlayer.UpdateLocalBotListFromPlayers();
			}

			// host have 1-2 second to finish saving position. We will resync if
			// position vary to much
			gameWorld.waitForMigrateSuccess = 2f;
		}

		/*
		==============================================================================

		ShowErrorMessageBox

		==============================================================================
		*/
		public static void ShowErrorMessageBox(string message)
		{
			// Shows the message as a pop-up screen.
			SvMessageBoxScreen messageBox = new SvMessageBoxScreen(message);
			SvScreenManager.instance.AddPopUpScreen(messageBox);
		}

		/// <summary>
		/// Event handler that ignores failures.
		/// </summary>
		public static void FailedMessageBox(object sender, EventArgs e)
		{
			// ignore error
		}

		/// <summary>
		/// Callback for an accepted invite: shows a busy screen while joining, with
		/// SvNetworkSession.InvitedSessionJoined run on completion, or an error box when invites
		/// are not valid here.
		/// </summary>
		public static void showMessageInviteAccept(IAsyncResult asyncResult)
		{
			if (SvNetworkSession.inviteIsValid)
			{
				// busy here to lock start up game by user "SYSTEM SIGN IN"
				SvNetworkBusyScreen networkSessionBusyScreen;

				networkSessionBusyScreen = new SvNetworkBusyScreen("Joining the session...", asyncResult);

				networkSessionBusyScreen.OperationCompleted += SvNetworkSession.InvitedSessionJoined;

				SvScreenManager.instance.AddPopUpScreen(networkSessionBusyScreen);
			}
			else
			{
				ShowErrorMessageBox("Invite not accepted in this menu");
			}
		}


        /// <summary>
        /// Finalizer path: Dispose(false) does nothing in this class, since only the disposing
        /// branch has work.
        /// </summary>
        ~NorroFenWorld()
        {
            // Do not re-create Dispose clean-up code here.  
            // Call Dispose(false) or Dispose(true) if needed.
            Dispose(false);
        }

        public void Dispose()
        {
            // Waits until the loader leaves LOADCONTENT, raising the exit request every 100 ms;
            // the loader sets gameState on its way out, which ends this loop.
            while (gameState == WORLDSTATE.LOADCONTENT)
            {
                exitLoadContentThread = true;

                Thread.Sleep(100);
            }

            // Disposes the managed parts, then skips the finalizer.
            Dispose(true);

            GC.SuppressFinalize(this);
        }

		protected virtual void Dispose(bool disposing)
		{
			// Asks the worker to exit and waits 100 ms under this object's lock before closing the
			// shared packet reader and writer.
			if (disposing) 
			{
				lock (this)
				{
					// ask worker thread to exit
					exitGameWorkerThread = true;
					Thread.Sleep(100);

					// dispose AFTER worker has exited
					if (packetReader != null)
                    {
                        packetReader.Close();
                        packetReader = null;
                    }
                    if (packetWriter != null)
                    {
                        packetWriter.Close();
                        packetWriter = null;
                    }
				}
            }
        }
	}
}
