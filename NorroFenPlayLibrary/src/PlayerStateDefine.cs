/*
 * Defines enums for player kind, player state, death cause and menu; several members are aliases
 * that share another name's value.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace NorroFenPlayLibrary
{
	public enum PLAYERTYPE
	{
		NONE,
		LOCAL,
		REMOTE,
		BOT,
		ENEMY,

		HUMAN_LOCAL = LOCAL,
		HUMAN_REMOTE = REMOTE,
		BOT_MACHINE = BOT,
		ENEMY_MACHINE = ENEMY,
		Local = LOCAL,
		Remote = REMOTE
	};

	public enum PLAYERSTATE
	{
		NONE,
		LOBBY,
		LOBBY_READY,
		READYTOSTART,
		IDLE,
		GAMEOVER,

		WALK = 10,
		RUN = 11,
		JUMP = 12,
		SLID = 13,
		DEAD = 14,
		DYING = 15,
		ENDURINGPLEASURE = 16,
		/// <summary>
		/// EXIT shares READYTOSTART's value, so a switch cannot tell them apart and cannot list
		/// both as cases.
		/// </summary>
		EXIT = READYTOSTART,

		NULL = NONE,
		WON = GAMEOVER,
		WaitForSelection = IDLE
	};

	public enum PLAYERDEAD
	{
		ALIVE,
		RESPAWN,
		KILLED,
		KILLED_HEADSHOOT,
		FALL
	};

	public enum PLAYERMENU
	{
		PLAY,
		START,
		SCORE,
		LOBBY
	};
}
