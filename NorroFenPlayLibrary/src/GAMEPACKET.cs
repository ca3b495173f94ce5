namespace NorroFenPlayLibrary
{
	/// <summary>
	/// First byte of the packets NorroFenPlayer sends; each equals the PACKETTYPES value its receiver reads.
	/// </summary>
	public enum GAMEPACKET : byte
	{
		LOBBY_D = (byte)PACKETTYPES.PLAYER_LOBBY,
		PLAYER_UPDATE_D = (byte)PACKETTYPES.PLAYER_UPDATE,
		BULLETHIT_D = (byte)PACKETTYPES.BULLET_UPDATE,
		REMOTE_RESPAWN_D = (byte)PACKETTYPES.PLAYER_SPAWNPOINT,
		ADD_ITEM_D = (byte)PACKETTYPES.ITEM_ADD
	};
}
