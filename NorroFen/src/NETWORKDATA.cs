namespace NorroFen
{
	/// <summary>
	/// Lobby change byte of the lobby packet: NorroFenPlayer.ReceivePlayerLobbyPacket adds a player
	/// on 0 and removes it on 1.
	/// </summary>
	public enum NETWORKDATA
	{
		ADD = 0,
		REMOVE = 1
	};
}
