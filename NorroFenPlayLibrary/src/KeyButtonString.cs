namespace NorroFenPlayLibrary
{
	/// <summary>
	/// Button glyphs for help text, in the "¤" controller-font escape that NorroFenMenu.DrawControlText reads.
	/// </summary>
	public static class KeyButtonString
	{
		public const string Select = "¤25" + NorroFenMenu.ct_A;
		public const string Escape = "¤25" + NorroFenMenu.ct_B;
	}
}
