namespace NorroFen
{
	/// <summary>
	/// Ordered stages of the background content loader. The loader stops at loadToResources; COMM
	/// is enough for the menus, GAME is everything, and GAME_CREATEWORLD asks for everything and
	/// then world creation.
	/// </summary>
	public enum LOADED
	{
		NULL,
		INTRO,
		MENU,
		COMM,
		GAME,
		GAME_CREATEWORLD
	};
}
