namespace NorroFen
{
	/// <summary>
	/// Names are the keys of SvSoundPlayList.
	/// </summary>
	public enum GameSound
	{
		title_bkg,
		button_select,
		menu_focus
	};
}
