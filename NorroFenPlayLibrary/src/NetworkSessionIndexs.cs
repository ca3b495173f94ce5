namespace NorroFenPlayLibrary
{
	/// <summary>
	/// Slots of the session properties (0 to 7). BOTS holds the bot count plus the bot level shifted left by 8.
	/// </summary>
	public enum NetworkSessionIndexs
	{
		MAP_ID = 0,
		TIME = 1,
		KILLS = 2,
		JOIN_IN_PROGRESS = 3,
		MAX_PLAYERS = 4,
		STARTED = 5,
		BOTS = 6,
		TYPE_OF_GAME = 7
	};
}
