namespace NorroFen
{
	/// <summary>
	/// Map indexes as stored in the options and the session properties; the same numbers as
	/// NorroFenMap.MAPTYPE_*.
	/// </summary>
	public enum MapListOrder
	{
		Bunge,
		Freight,
		Pripyat,
		Chimera,
		Area_51,
		Donarium_Fort
	};
}
