namespace NorroFenPlayLibrary
{
	/// <summary>
	/// Lobby causes passed to LoadLobbyCallbackEvent. One numbering serves SvNetworkSession.LOBBY_* and the menu's OnScreenCmdCause.
	/// </summary>
	public enum GAMESTATE
	{
		LOAD_LOBBY_SCREEN = 0,				// SvNetworkSession.LOBBY_INIT
		LOAD_QUICK_MATCH_INIT = 1,			// SvNetworkSession.LOBBY_RETRY
		LOAD_LOBBY_RETURN = 2,				// SvNetworkSession.LOBBY_RETURN
		LOAD_LOBBY_HOST_CONGESTION = 3,		// SvNetworkSession.LOBBY_HOST_CONGESTION
		LOAD_LOBBY_FOUND_GAMESESSION = 4	// OnScreenCmdCause.CAUSE_JOINING_STARTED, CAUSE_JOINING_CANCELED_START
	};
}
