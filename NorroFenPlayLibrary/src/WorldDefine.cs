using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace NorroFenPlayLibrary
{
	// Important game constants
	public static class GameConstants
	{
		/// <summary>
		/// Limits are Int16 constants, so they can be used wherever a compile-time value is needed.
		/// </summary>
		public const Int16 MAX_TOTAL_PLAYERS = 8;
		public const Int16 MAX_LOCAL_PLAYERS = 4;
		public const Int16 MAX_TEAM_PLAYERS = 4;
		public const Int16 MAX_ENEMY_PLAYERS = 9;
		public const Int16 MAX_TIME_LIMIT = 60;
		public const Int16 MAX_KILL_LIMIT = 100;
		public const Int16 MAX_MAPS = 6;
	};

	public enum GAMETYPE
	{
		DEATHMATCH,
		MISSION,

		NORMAL = DEATHMATCH,
		HEADQUATERS = DEATHMATCH
	};

	/// <summary>
	/// NONE is pinned to 0, so a default WORLDSTATE is NONE.
	/// </summary>
	public enum WORLDSTATE
	{
		NONE = 0,
		RESOURCES,
		IDLE,
		CREATE_WORLD,
		WAIT_PLAYERS,
		RUNNING,
		GAMEOVER,
		GAMEOVER_SCORE,

		// The names NorroFenWorld and SvMenuScreen use for the same stages.
		LOADCONTENT = RESOURCES,
		WAITFORCREATE = IDLE,
		CREATEWORLD = CREATE_WORLD,
		LOADWORLDCELLS = CREATE_WORLD,
		RUNNING_WAITSTART = WAIT_PLAYERS,
		CREATEPLAYERSUPDATE = RUNNING
	};

	/// <summary>
	/// Values are explicit. 10 and 11 are not used, and GAMEOVER stands apart at 100. Changing a
	/// value changes the number every user of the type sees.
	/// </summary>
	public enum PACKETTYPES
	{
		PLAYER_LOBBY = 1,

		WORLD_CREATE_INFO = 2,
		PLAYER_WORLD_CREATED = 3,

		WORLD_START_GAME = 4,

		WORLD_UPDATE = 5,

		PLAYER_UPDATE = 6,

		BULLET_UPDATE = 7,

		PLAYER_SPAWNPOINT = 8,

		// Add New Item only server
		ITEM_ADD = 9,

		// check the item is picked
		ITEM_ISPICKED = 12,
		
		// item state update (remoted)
		ITEM_UPDATE = 13,
		
		// check itm active update during wait gameover score
		ITEM_UPDATE_ALL = 14,

		// END GAME
		GAMEOVER = 100,

		SERVER_LOBBY_INFO = PLAYER_LOBBY,
		PLAYER_RESPAWN = PLAYER_SPAWNPOINT,
		ITEM_PICK = ITEM_ISPICKED,
		WORLD_ITEMS = ITEM_UPDATE,
		WORLD_SERVER_ITEMS = ITEM_UPDATE_ALL,
		PLAYER_GAMEOVER = GAMEOVER,
		PLAYER_DOWNLOAD_STATUS = 10,
		REMOTE_ADDED = 11
	};
}
