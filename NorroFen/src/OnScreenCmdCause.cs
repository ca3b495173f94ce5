using NorroFenPlayLibrary;

namespace NorroFen
{
	/// <summary>
	/// Lobby causes the menu tests in OnScreenCmd; the same numbering as GAMESTATE and
	/// SvNetworkSession.LOBBY_*.
	/// </summary>
	public enum OnScreenCmdCause
	{
		CAUSE_JOINING_STARTED = (int)GAMESTATE.LOAD_LOBBY_FOUND_GAMESESSION,
		CAUSE_JOINING_CANCELED_START = (int)GAMESTATE.LOAD_LOBBY_FOUND_GAMESESSION	// a join that found the game started
	};
}
