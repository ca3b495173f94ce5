/*
 * Values run from 0 in declaration order, so inserting a member renumbers every member after it,
 * including in any value stored as a number.
 */
namespace NorroFen
{
	/// <summary>
	/// Empty is 0, so a new menu item is the root menu.
	/// </summary>
	public enum MenuId
	{
		Empty,
		Back,
		BackSilent,
		Exit,
		DeathMatch,
		Mission,
		NetworkPlay,
		Customize,
		Options,
		CreditMenu,
		Credits,
		TellAFriend,
		ReviewGame,
		UnlockFullGame,
		SignIn,
		XboxLIVENetwork,
		LocalNetwork,
		LocalPlay,
		QuickMatch,
		JoinGameLive,
		JoinGameLink,
		JoinInvited,
		CreateGameLive,
		CreateGameLink,
		StartGameLive,
		StartGameLink,
		StartGameLocal,
		Lobby,
		ScreenSafeArea,
		Audio,
		Controls,
		DDDDisplay,
		EraseGame,
		GameMap,
		PrivateSlots,
		BotsCount,
		BotLevel,
		TimeLimit,
		KillLimit,
		Invite,
		MissionMap,
		MissionLevel,
		MissionAddBots
	};
}
