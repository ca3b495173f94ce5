namespace NorroFenPlayLibrary
{
	/// <summary>
	/// Rank 0 is unranked; SvRanks numbers the ranks above it.
	/// </summary>
	public enum RANK_NAMES
	{
		NONE = 0
	};
}
