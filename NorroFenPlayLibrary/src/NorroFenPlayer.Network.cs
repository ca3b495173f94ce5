/*
 * Keeps the static player lists for the lobby and the match, and moves player data across an XNA
 * network session. Lobby packets create, update or remove remote players in playerLobbyList.
 * Update packets batch every player from playerLocalList and playerBotList into one message, which
 * receivers decode record by record into each player's simulationState.
 * UpdateLocalBotListFromPlayers rebuilds those two lists from playerList, so it has to run after
 * playerList changes. Hit, kill, respawn and item packets share the per-instance packetWriter, and
 * the hit feed gets entries for joins, departures and free text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using SkinnedModel;
using LanveLio;

namespace NorroFenPlayLibrary
{
    public partial class NorroFenPlayer : NorroFenObject
    {
		//Global Static Data
		
		static int contentLoadStage = -1;

		/// <summary>
		/// Every player known to the lobby, including entries whose parentId points at another
		/// player; lobby packets add, update and remove entries here, and GetParentPlayer searches
		/// it.
		/// </summary>
		public static List<NorroFenPlayer> playerLobbyList = new List<NorroFenPlayer>();

		/// <summary>
		/// Players taking part in the current match; the local and bot lists below are rebuilt from
		/// it.
		/// </summary>
		public static List<NorroFenPlayer> playerList = new List<NorroFenPlayer>();
		
		/// <summary>
		/// Filled from playerList by UpdateLocalBotListFromPlayers and holds only LOCAL players.
		/// </summary>
		public static List<NorroFenPlayer> playerLocalList = new List<NorroFenPlayer>();
		
		/// <summary>
		/// Filled the same way and holds both ENEMY and BOT players, all of which this machine
		/// writes into update packets.
		/// </summary>
		public static List<NorroFenPlayer> playerBotList = new List<NorroFenPlayer>();


		/// <summary>
		/// Look sensitivities kept in radians, converted from 200 degrees for left/right and 120
		/// degrees for up/down.
		/// </summary>
		private static float LEFTRIGHT_SESITIVITY = MathHelper.ToRadians(200);

		private static float UPDOWN_SENSITIVITY = MathHelper.ToRadians(120);

		public static bool concreteStep = false;


        public static float settingRotationSpeed = 2;

        public static float settingAttackCheck = 3;

        public static float settingAttackRange = 5;

        public static float settingAttackSpeed = 0.2f;

        public static float settingAimLength = 3;
		
		public static bool settingScope = false;
		
		public static float settingHuntPlayers = 0;

		/// <summary>
		/// Fixed rotations about the Y axis in pairs of 20, 40 and 120 degrees; the positive angle
		/// is the left one and the matching negative angle the right one.
		/// </summary>
		private static Matrix matrixLeft20 = Matrix.CreateRotationY(MathHelper.ToRadians(20));

		private static Matrix matrixRight20 = Matrix.CreateRotationY(MathHelper.ToRadians(-20));

		private static Matrix matrixLeft40 = Matrix.CreateRotationY(MathHelper.ToRadians(40));

		private static Matrix matrixRight40 = Matrix.CreateRotationY(MathHelper.ToRadians(-40));
		
		private static Matrix matrixLeft120 = Matrix.CreateRotationY(MathHelper.ToRadians(120));

		private static Matrix matrixRight120 = Matrix.CreateRotationY(MathHelper.ToRadians(-120));

		private static float CHESTROTATE = MathHelper.ToRadians(15);

		/// <summary>
		/// Shifts 2 units along +X.
		/// </summary>
		private static Matrix matrixAdjustWalk = Matrix.CreateTranslation(Vector3.Right * 2);

		/// <summary>
		/// A pure roll of -0.4 radians, with no yaw or pitch.
		/// </summary>
		private static Matrix matrixAdjustRunning = Matrix.CreateFromYawPitchRoll(0.0f, 0f, -0.4f);



		//Position the view of the camera
		private static Vector3 cameraViewReference = new Vector3(0, 0, -1);

		private static Vector3 cameraUpReference = new Vector3(0, 1, -1);

		/// <summary>
		/// Near and far distances for the camera projection.
		/// </summary>
		private static float nearClip = 0.1f;

		private static float farClip = 2000f;



		/// <summary>
		/// Shared writer for the batched player update packet, kept apart from the per-instance
		/// packetWriter that the other send methods use.
		/// </summary>
		private static PacketWriter packetAllWriter = new PacketWriter();



		private static float hitScoreShowTime = 1.6f;

		private static float addAmmoShowTime = 2f;

		public static bool update3DTextures = false;

		/// <summary>
		/// Removes every in-game and lobby entry whose playerId or parentId matches the departing
		/// gamer's Id, so a gamer and the entries it owns leave together, then rebuilds the local
		/// and bot lists.
		/// </summary>
		public static void UpdatePlayerGamerLeft(NetworkGamer gamer, bool showHitFeed)
		{
			// Matches are collected first because removing from a list inside its own foreach
			// would throw.
			List<NorroFenPlayer> removeList = new List<NorroFenPlayer>();
			

			lock (playerList) //Remove players in the Ingame Screen
			{
				foreach (NorroFenPlayer player in playerList)
				{
					if (player.playerId == gamer.Id || player.parentId == gamer.Id) //Allow Towers to be removed also
					{
						removeList.Add(player);

						if (showHitFeed)
						{
							// Uses typeOfFeed 2 with the player's rank texture; alpha clamps 1 to
							// 1, so the entry starts fully opaque.
							NorroFenHitInfo hitInfo = new NorroFenHitInfo()
							{
								timeCreated = Environment.TickCount,
								typeOfFeed = 2,
								feedPlayer = "Left the game ",
								feedWeaponTexture = player.rankTexture,
								feedVictim = player.playerName.ToString(),
								headShot = false,
								noRealScore = false,
								alpha = MathHelper.Clamp(1f, 0f, 1f)
							};
							
							lock (hitFeed)
							{
								hitFeed.Insert(0, hitInfo);
							}
						}
					}
				}

				foreach (NorroFenPlayer player in removeList)
				{
					playerList.Remove(player);
				}
			}

			
			// removeList still holds the entries taken from playerList, so those are also removed
			// from the lobby list and cleaned up here, together with the lobby matches.
			lock (playerLobbyList)
			{
				foreach (NorroFenPlayer player in playerLobbyList)
				{
					if (player.playerId == gamer.Id || player.parentId == gamer.Id) //Allow Towers to be removed also
					{
						removeList.Add(player);
					}
				}

				foreach (NorroFenPlayer player in removeList)
				{
					playerLobbyList.Remove(player);
					// CleanUp runs only in this lobby pass, once per collected entry.
					player.CleanUp();
				}
			}

			removeList.Clear();

			// Keeps playerLocalList and playerBotList in step with the shortened playerList.
			UpdateLocalBotListFromPlayers();
		}

		/// <summary>
		/// Rebuilds both lists from scratch under the playerList lock; REMOTE players and any other
		/// type go into neither list, so SendPlayerUpdatePacket never writes them.
		/// </summary>
		public static void UpdateLocalBotListFromPlayers()
		{
			lock (playerList)
			{
				playerLocalList.Clear();
				
				playerBotList.Clear();
				
				foreach (NorroFenPlayer player in playerList)
				{
					switch (player.playerType)
					{
						case PLAYERTYPE.LOCAL:
							playerLocalList.Add(player);
							break;
						case PLAYERTYPE.ENEMY:
						case PLAYERTYPE.BOT:
							playerBotList.Add(player);
							break;
					}
				}
			}
		}

		/// <summary>
		/// Registers the player for bullet collision with its two callbacks, optionally marks it
		/// ready, spawns it at the given point and angle, and posts a join entry to the hit feed;
		/// the last PlayerSpawn argument is true only for REMOTE players.
		/// </summary>
		public void UpdatePlayerReadyToStartJoinInProgress
			(NorroFenMap mapGame, bool showHitFeed, bool readyToStart,
			Vector3 startPos, float startLeftRightAngle)
		{
			AddMoveObjectCollision
				(this, 
				new LanveLio.ObjectHitByBulletCallBack(ObjectHitByBulletCallBack),
				new LanveLio.BulletOwnerHitObjectCallBack(BulletOwnerHitObjectCallBack));
			
			if (readyToStart)
			{
				PlayerReadyToStartGame();
			}

			PlayerSpawn(mapGame, startPos, startLeftRightAngle, playerType == PLAYERTYPE.REMOTE);
			
			if (showHitFeed)
			{
				// typeOfFeed 1 marks a join, against 2 for departures and free text.
				NorroFenHitInfo hitInfo = new NorroFenHitInfo()
				{
					timeCreated = Environment.TickCount,
					typeOfFeed = 1,
					feedPlayer = "Joined the game ",
					feedWeaponTexture = rankTexture,
					feedVictim = playerName.ToString(),
					headShot = false,
					noRealScore = false,
					alpha = MathHelper.Clamp(1f, 0f, 1f)
				};

				lock (hitFeed)
				{
					hitFeed.Insert(0, hitInfo);
				}
			}
		}

		/// <summary>
		/// Adds a free-text entry with no texture; the newest entries always go at index 0.
		/// </summary>
		public static void AddToHitFeed(string leftText, string rightText)
		{
			NorroFenHitInfo hitInfo = new NorroFenHitInfo()
			{
				timeCreated = Environment.TickCount,
				typeOfFeed = 2,
				feedPlayer = leftText,
				feedWeaponTexture = null,
				feedVictim = rightText,
				headShot = false,
				noRealScore = false,
				alpha = MathHelper.Clamp(1f, 0f, 1f)
			};

			lock (hitFeed)
			{
				hitFeed.Insert(0, hitInfo);
			}
		}

		/// <summary>
		/// Linear search of the lobby list by playerId; returns null when no entry has that id.
		/// </summary>
		public static NorroFenPlayer GetParentPlayer(short parentId)
		{
			lock (playerLobbyList)
			{
				foreach (NorroFenPlayer playerLobby in playerLobbyList)
				{
					if (playerLobby.playerId == parentId)
					{
						return playerLobby;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Moves every child entry from currentId to newId, skipping the entry whose own playerId
		/// is currentId; equal ids leave everything unchanged.
		/// </summary>
		public static void UpdatePlayerParentIdetities(short currentId, short newId)
		{
			if (currentId != newId) //Was a Host
			{
				lock (playerLobbyList) //Update all the children
				{
					foreach (NorroFenPlayer playerLobby in playerLobbyList)
					{
						if (playerLobby.playerId != currentId && playerLobby.parentId == currentId)
						{
							playerLobby.parentId = newId;
						}
					}
				}
			}
		}

		/// <summary>
		/// Rebuilds the high score list from playerList without locking it, and sorts it once all
		/// players are added.
		/// </summary>
		public static void UpdatePlayerHighScores()
		{
			SvHighScoreList.ClearPlayerToHighScoreList();

			foreach (NorroFenPlayer player in NorroFenPlayer.playerList)
			{
				SvHighScoreList.AddPlayerToHighScoreList(player.playerId, player.playerRank, player.playerName, player.playerScore, player.playerKills, player.playerDeaths);
			}

			SvHighScoreList.SortHighScoreList();
		}

		/// <summary>
		/// Lobby packet layout: type byte, lobbyChange, playerId, parentId, state byte, one
		/// name-length byte, the name chars, then the profile. ReceivePlayerLobbyPacket reads the
		/// fields after the type byte in this same order.
		/// </summary>
		public void SendPlayerLobbyPacket(byte lobbyChange)
		{
			packetWriter.Position = 0;

			packetWriter.Write((byte)GAMEPACKET.LOBBY_D);

			packetWriter.Write(lobbyChange);

			packetWriter.Write(playerId);

			packetWriter.Write(parentId);

			packetWriter.Write((byte)playerState);
			
			// The cast keeps only the low 8 bits of the length, so the length goes out in one byte
			// and the loop writes exactly that many chars.
			byte nameLength = (byte)playerName.Length;

			packetWriter.Write(nameLength);

			for (int i = 0; i < nameLength; i++)
			{
				packetWriter.Write(playerName[i]);
			}
			
			SvPlayerProfiles.GetProfileForLocalPlayer(playerName.ToString(), playerType).SendToPacket(packetWriter);
			
			// Sent reliably and in order to every gamer, through the first local gamer.
			SvNetworkSession.networkSession.LocalGamers[0].SendData(packetWriter, SendDataOptions.ReliableInOrder);
		}

		/// <summary>
		/// Same layout as the overload above, but delivered only to the given gamer.
		/// </summary>
		public void SendPlayerLobbyPacket(NetworkGamer gamer, byte lobbyChange)
		{
			packetWriter.Position = 0;

			packetWriter.Write((byte)GAMEPACKET.LOBBY_D);

			packetWriter.Write(lobbyChange);

			packetWriter.Write(playerId);

			packetWriter.Write(parentId);

			packetWriter.Write((byte)playerState);
			
			byte nameLength = (byte)playerName.Length;

			packetWriter.Write(nameLength);

			for (int i = 0; i < nameLength; i++)
			{
				packetWriter.Write(playerName[i]);
			}

			SvPlayerProfiles.GetProfileForLocalPlayer(playerName.ToString(), playerType).SendToPacket(packetWriter);

			SvNetworkSession.networkSession.LocalGamers[0].SendData(packetWriter, SendDataOptions.ReliableInOrder, gamer); //Used to Create All Players
		}

		/// <summary>
		/// Ignores packets with no sender or from a local gamer, so a machine never applies its own
		/// lobby data.
		/// </summary>
		public static void ReceivePlayerLobbyPacket(PacketReader packetReader, NetworkGamer sender)
		{
			if (sender == null || sender.IsLocal)
			{
				return;
			}

			byte lobbyChange = packetReader.ReadByte();

			short uniqueId = packetReader.ReadInt16();

			short serverId = packetReader.ReadInt16();

			byte state = packetReader.ReadByte();

			byte nameLength = packetReader.ReadByte();
			
			StringBuilder nameString = new StringBuilder(30);
			nameString.Length = 0;
			nameString.Append(packetReader.ReadChars(nameLength));
			
			// The profile is read before any lookup, so the reader is past every field of the
			// packet whichever branch runs.
			SvProfileData newProfileData = new SvProfileData("", 0);
			newProfileData.ReceiveFromPacket(packetReader);
		
			List<NorroFenPlayer> removePlayers = new List<NorroFenPlayer>();

			NorroFenPlayer oldPlayer = null;

			lock (playerLobbyList)
			{
				foreach (NorroFenPlayer player in playerLobbyList)
				{
					if (player.playerId == uniqueId)
					{
						oldPlayer = player;
						break;
					}
				}

				//Create a new player 
				if (oldPlayer == null)
				{
					// An unknown id creates a REMOTE player only for the joined notification; any
					// other change for an unknown id is dropped.
					if (lobbyChange == PLAYER_LOBBY_INFORMED_GAMER_JOINED)
					{
						oldPlayer = new NorroFenPlayer(NorroFenLib.content, null, PLAYERTYPE.REMOTE, false, uniqueId, serverId, nameString.ToString(), -1);

						oldPlayer.SetProfileData(newProfileData);

						playerLobbyList.Add(oldPlayer);
					}
				}
				else //Lobby changes for in Lobby
				{
					// lobbyChange 1 removes the player and then every entry whose parentId is that
					// id; the inner lock re-enters the lock already held, which Monitor allows on
					// the same thread.
					if (lobbyChange == 1)
					{
						playerLobbyList.Remove(oldPlayer);

						//Delete orphaned Towers with author(PLAYER ID is gone)
						foreach (NorroFenPlayer player in playerLobbyList)
						{
							if (player.parentId == uniqueId)
							{
								removePlayers.Add(player);
							}
						}

						if (removePlayers.Count > 0)
						{
							lock (playerLobbyList)
							{
								foreach (NorroFenPlayer player in removePlayers)
								{
									playerLobbyList.Remove(player);
								}
							}
						}
					}
					else
					{
						// Any other change for a known id overwrites its ids, state, name and
						// profile with the received values.
						oldPlayer.playerId = uniqueId;

						oldPlayer.parentId = serverId;

						oldPlayer.playerState = (PLAYERSTATE)state;

						// The player now holds the StringBuilder built for this packet.
						oldPlayer.playerName = nameString;

						oldPlayer.SetProfileData(newProfileData);
					}
				}
			}
		}

		/// <summary>
		/// Writes the record count in one byte, then each local record followed by each bot record,
		/// all in the form WritePlayerUpdatePacket uses. For example, 2 local players and 3 bots
		/// give a count of 5. InOrder delivery is ordered but not reliable.
		/// </summary>
		public static void SendPlayerUpdatePacket()
		{
			packetAllWriter.Position = 0;

			packetAllWriter.Write((byte)GAMEPACKET.PLAYER_UPDATE_D);

			packetAllWriter.Write((byte)(playerLocalList.Count + playerBotList.Count));
			
			//Write LOCAL Data
			foreach (NorroFenPlayer player in playerLocalList)
			{
				player.WritePlayerUpdatePacket(packetAllWriter);
			}
			
			//Write BOT Data
			foreach (NorroFenPlayer player in playerBotList)
			{
				player.WritePlayerUpdatePacket(packetAllWriter);
			}

			SvNetworkSession.networkSession.LocalGamers[0].SendData(packetAllWriter, SendDataOptions.InOrder);
		}

		/// <summary>
		/// One record holds the id, a packed state byte, position, speed, two camera angles, move
		/// and view input, three weapon angles, then a marker byte.
		/// </summary>
		public void WritePlayerUpdatePacket(PacketWriter packetWriter)
		{
			packetWriter.Write(playerId);

			// The low 6 bits carry playerState; 128 is added when the object is invisible and 64
			// when collision is inactive. For example, state 3, hidden, with active collision
			// gives 131, and the reader gets 3 back with a mask of 63.
			byte state = (byte)((byte)playerState + (ObjectVisible ? (byte)0 : (byte)128) + (collision.objectActive ? (byte)0 : (byte)64));

			packetWriter.Write(state);

			packetWriter.Write(playerPos);

			packetWriter.Write(playerSpeed);

			packetWriter.Write(cameraLeftRightAngle);

			packetWriter.Write(cameraUpDownAngle);

			packetWriter.Write(playerMoveInput);

			packetWriter.Write(playerViewInput);

			packetWriter.Write(playerWeapon.animAngle);

			packetWriter.Write(playerWeapon.throwAngle);

			packetWriter.Write(playerWeapon.stabAngle);
			
			// Marker 6 means the stats block follows (HP, score, kills, deaths, rank, weapon);
			// marker 0 means it does not. Clearing updateNetworkFull sends the block only once per
			// request.
			if (updateNetworkFull)
			{
				packetWriter.Write((byte)6);

				packetWriter.Write((short)playerHP);

				packetWriter.Write(playerScore);

				packetWriter.Write((short)playerKills);

				packetWriter.Write((short)playerDeaths);

				packetWriter.Write((byte)playerRank);

				packetWriter.Write((short)playerWeapon.weaponNumber);

				updateNetworkFull = false;
			}
			else
			{
				packetWriter.Write((byte)0);
            }
        }

		/// <summary>
		/// Extended record: teamId, name-length byte, name chars, skin byte;
		/// ReadPlayerExtendedPropPacket reads it back and ReadPlayerDummyExtendedPropData skips it.
		/// </summary>
		public void WritePlayerExtendedPropPacket(PacketWriter packetWriter)
		{
			packetWriter.Write(teamId);

			byte nameLength = (byte)playerName.Length;

			packetWriter.Write(nameLength);

			for (int i = 0; i < nameLength; i++)
			{
				packetWriter.Write(playerName[i]);
			}
			
			packetWriter.Write((byte)playerSkinType);
		}

		/// <summary>
		/// Reads the count byte, then one record per player. Records carry no length prefix, so a
		/// record with an unknown id still has to be read through by the dummy reader; otherwise
		/// the next record would not start at the right byte.
		/// </summary>
		public static void ReceivePlayerUpdatePacket(PacketReader packetReader, NetworkGamer sender, NorroFenMap mapGame)
		{
			if (sender == null || sender.IsLocal)
			{
				return;
			}

			byte playerCount = packetReader.ReadByte();

			for (int i = 0; i < playerCount; i++)
			{
				short playerId = packetReader.ReadInt16();

				NorroFenPlayer player = NorroFenPlayer.GetPlayerFromListByPlayerId(playerId);

				if (player != null)
				{
					player.ReadPlayerRemoteUpdatePacket(packetReader, mapGame);
				}
				else
				{
					ReadPlayerDummyUpdatePacket(packetReader);
				}
			}
		}

		/// <summary>
		/// Reads and discards one record in the exact field order WritePlayerUpdatePacket writes,
		/// including the stats block that follows marker 6.
		/// </summary>
		public static void ReadPlayerDummyUpdatePacket(PacketReader packetReader)
		{
			byte playerState = packetReader.ReadByte();

			Vector3 position = packetReader.ReadVector3();

			Vector3 speed = packetReader.ReadVector3();

			float cameraLeftRightAngle = packetReader.ReadSingle();

			float cameraUpDownAngle = packetReader.ReadSingle();

			Vector2 inputMove = packetReader.ReadVector2();

			Vector2 inputView = packetReader.ReadVector2();

			float animAngle = packetReader.ReadSingle();

			float throwAngle = packetReader.ReadSingle();

			float stabAngle = packetReader.ReadSingle();

			byte type = packetReader.ReadByte();

			if (type == 6)
			{
				short hp = packetReader.ReadInt16();

				// The score is read as 8 bytes, matching the remote reader.
				long score = packetReader.ReadInt64();

				short kills = packetReader.ReadInt16();

				short deaths = packetReader.ReadInt16();

				byte rank = packetReader.ReadByte();

				short weapon = packetReader.ReadInt16();
			}
		}

		/// <summary>
		/// Consumes one extended record without storing any of it.
		/// </summary>
		public static void ReadPlayerDummyExtendedPropData(PacketReader packetReader)
		{
			byte teamId = packetReader.ReadByte();

			byte nameLength = packetReader.ReadByte();

			StringBuilder name = new StringBuilder(30); //Max 30 Chars
			name.Length = 0;
			name.Append(packetReader.ReadChars(nameLength));

			byte skinType = packetReader.ReadByte();
		}

		/// <summary>
		/// Applies one record to a remote copy. The last displayed state becomes previousState and
		/// smoothPos resets to 1, while the received values go into simulationState as the target
		/// to smooth toward.
		/// </summary>
		public void ReadPlayerRemoteUpdatePacket(PacketReader packetReader, NorroFenMap mapGame)
		{
			previousState = displayState;

			smoothPos = 1;

			PLAYERSTATE previousPlayerState = playerState;

			byte state = packetReader.ReadByte();

			// Decodes the flags packed by WritePlayerUpdatePacket: bit 128 hides the object, bit
			// 64 deactivates collision, and the low 6 bits are the state.
			ObjectVisible = (state & (byte)128) != 0 ? false : true;

			collision.objectActive = (state & (byte)64) != 0 ? false : true;

			playerState = (PLAYERSTATE)(state & (byte)63);

			//Read from Remote Player
			simulationState.playerPos = packetReader.ReadVector3();

			simulationState.playerSpeed = packetReader.ReadVector3();

			simulationState.cameraLeftRightAngle = packetReader.ReadSingle();

			simulationState.cameraUpDownAngle = packetReader.ReadSingle();

			simulationState.playerMoveInput = packetReader.ReadVector2();

			simulationState.playerViewInput = packetReader.ReadVector2();

			simulationState.animAngle = packetReader.ReadSingle();

			simulationState.throwAngle = packetReader.ReadSingle();

			simulationState.stabAngle = packetReader.ReadSingle();

			byte type = packetReader.ReadByte();

			if (type == 6)
			{
				// A LOCAL player keeps its own stats; the block is still read and dropped so the
				// reader stays aligned.
				if (playerType != PLAYERTYPE.LOCAL)
				{
					playerHP = packetReader.ReadInt16();

					playerScore = packetReader.ReadInt64();

					playerKills = packetReader.ReadInt16();

					playerDeaths = packetReader.ReadInt16();

					playerRank = packetReader.ReadByte();

					WEAPONITEM weapon = (WEAPONITEM)packetReader.ReadInt16();

					// The weapon is changed only when it differs from the current one.
					if (weapon != playerWeapon.weaponNumber)
					{
						playerWeapon.SetChangedWeapon(weapon, false);
					}
				}
				else
				{
					packetReader.ReadInt16();

					packetReader.ReadInt64();

					packetReader.ReadInt16();

					packetReader.ReadInt16();

					packetReader.ReadByte();

					packetReader.ReadInt16();
				}
			}
			
			//Reset from Dead/Sitting etc
			if (previousPlayerState == PLAYERSTATE.DEAD && playerState != PLAYERSTATE.DEAD)
			{
				// Leaving DEAD respawns the copy and snaps previous and display state to the
				// received state, so the player appears at the new spot instead of sliding from
				// where it died.
				PlayerSpawn(mapGame, Vector3.One, 0, true);
				
				previousState = simulationState;
				
				displayState = simulationState;
				
				smoothPos = 1;
				
				// A pending boss flag is used up here: skin 8, rifle and pistol as last weapons,
				// 100 max HP, scale 1.75 and a cleared tag texture.
				if (this.enemyBoss)
				{
					this.enemyBoss = false;

					this.playerSkinType = 8; //The Boss

					playerLastPrimaryWeapon = WEAPONITEM.WEAPON_RIFLE;

					playerLastSecondaryWeapon = WEAPONITEM.WEAPON_PISTOL;

					playerMaxHP = 100;

					this.Scale = Vector3.One * 1.75f; //Boss Scale

					tagName3DTexture = null;
				}
			}

			// Unwraps the yaw so the step to the new angle is at most pi. For example, previous
			// 3.0 and new -3.0 differ by -6.0, so previous becomes 3.0 - 2pi = -3.28 and the step
			// shrinks to about 0.28.
			previousState.cameraLeftRightAngle = MathHelper.WrapAngle(previousState.cameraLeftRightAngle);
			
			if (simulationState.cameraLeftRightAngle - previousState.cameraLeftRightAngle > MathHelper.Pi)
			{
				previousState.cameraLeftRightAngle += MathHelper.TwoPi;
			}
			else if (simulationState.cameraLeftRightAngle - previousState.cameraLeftRightAngle < -MathHelper.Pi)
			{
				previousState.cameraLeftRightAngle -= MathHelper.TwoPi;
			}
		}

		/// <summary>
		/// Overwrites team, name and skin from an extended record; the name reuses the existing
		/// StringBuilder.
		/// </summary>
		public void ReadPlayerExtendedPropPacket(PacketReader packetReader)
		{
			teamId = packetReader.ReadByte();

			byte nameLength = packetReader.ReadByte();

			playerName.Length = 0;

			playerName.Append(packetReader.ReadChars(nameLength));

			playerSkinType = packetReader.ReadByte();
		}

		/// <summary>
		/// Hit packet: type byte, two short constants, bullet type, shooter id, hit point, hit
		/// player id and damage. The kill packet below uses the same type byte and layout, but its
		/// second constant is 3 instead of 2 and it carries the kill score instead of damage.
		/// </summary>
		public void SendBulletHitPacket(MODELITEM bulletType, short playerId, byte hitPoint, short hitPlayerId, short bulletDamage)
		{
			packetWriter.Position = 0;

			packetWriter.Write((byte)GAMEPACKET.BULLETHIT_D); //Byte

			packetWriter.Write((short)1);//Agressor Original Player = Parrent

			packetWriter.Write((short)2);//Agressor Current Player = Tower

			packetWriter.Write((short)bulletType); //short

			packetWriter.Write(playerId); //short

			packetWriter.Write(hitPoint); //byte

			packetWriter.Write(hitPlayerId); //short

			packetWriter.Write(bulletDamage); //short

			// Sent reliably to every gamer, without ordering.
			SvNetworkSession.networkSession.LocalGamers[0].SendData(packetWriter, SendDataOptions.Reliable);
		}

		public void SendBulletKilledPacket(MODELITEM bulletType, short playerId, byte hitPoint, short hitPlayerId, short killScore)
		{
			packetWriter.Position = 0;

			packetWriter.Write((byte)GAMEPACKET.BULLETHIT_D); //Byte

			packetWriter.Write((short)1);//Author original  Player

			packetWriter.Write((short)3);//Author current Player

			packetWriter.Write((short)bulletType); //short

			packetWriter.Write(playerId); //short

			packetWriter.Write(hitPoint); //byte

			packetWriter.Write(hitPlayerId); //short

			packetWriter.Write(killScore); //short

			SvNetworkSession.networkSession.LocalGamers[0].SendData(packetWriter, SendDataOptions.Reliable);
		}

		/// <summary>
		/// The killer may be null. DeathAddHitFeedInfo is skipped when the dead player is already
		/// DEAD. A REMOTE victim also gets a respawn point, which SendPlayerReSpawnPoint sends only
		/// when this machine is host.
		/// </summary>
		public static void RemoteOtherKilledEnemy
			(short playerId, MODELITEM bulletType, short hitPlayerId, short killScore)
		{
			NorroFenPlayer killerPlayer = NorroFenPlayer.GetPlayerFromListByPlayerId(playerId);

			//First Kill Dead Player
			NorroFenPlayer deadPlayer = NorroFenPlayer.GetPlayerFromListByPlayerId(hitPlayerId);

			if (deadPlayer != null)
			{
				if (deadPlayer.playerState != PLAYERSTATE.DEAD)
				{
					//This gets the kills and dying up to date for all players
					deadPlayer.DeathAddHitFeedInfo(bulletType, killerPlayer, killScore);
				}

				if (deadPlayer.playerType == PLAYERTYPE.REMOTE) //Only The Host Has this Set
				{
					//Remote Guy has been killed so send a re-spawn packet.
					deadPlayer.SendPlayerReSpawnPoint();
				}
			}
		}

		/// <summary>
		/// Only the host picks a spawn point and angle for this player on the current map, then
		/// broadcasts the id, position and angle reliably and in order.
		/// </summary>
		public void SendPlayerReSpawnPoint()
		{
			if (SvNetworkSession.networkSession != null && SvNetworkSession.networkSession.IsHost)
			{
				float spawnLeftRight = 0;

				Vector3 spawnTemp = GetPlayerSpawnPoint(NorroFenMap.gameMap, ref spawnLeftRight);

				packetWriter.Position = 0;

				packetWriter.Write((byte)GAMEPACKET.REMOTE_RESPAWN_D);

				packetWriter.Write(playerId);

				packetWriter.Write(spawnTemp);

				packetWriter.Write(spawnLeftRight);

				SvNetworkSession.networkSession.LocalGamers[0].SendData(packetWriter, SendDataOptions.ReliableInOrder);
			}
		}

		/// <summary>
		/// Stores the received point and angle on the matching player; when no player has that id,
		/// the remaining fields are left unread.
		/// </summary>
		public static void PlayerReSpawnPoint(PacketReader packetReader, NetworkGamer sender)
		{
			short playerId = packetReader.ReadInt16();

			NorroFenPlayer playerOne = NorroFenPlayer.GetPlayerFromListByPlayerId(playerId);

			if (playerOne != null)
			{
				playerOne.remoteSpawnPoint = packetReader.ReadVector3();

				playerOne.remoteSpawnLeftRightAngle = packetReader.ReadSingle();
			}
		}

		/// <summary>
		/// Item packet, sent reliably to the host only: type byte, item type, owner id and
		/// position, then a tail that depends on the item. THROWAXE adds rotation and bullet id;
		/// GRENADE adds rotation, explode time and bullet id; AMMOBOX adds the Y rotation and the
		/// ammo count as a short; any other item adds nothing. Nothing is sent without a session.
		/// </summary>
		public void SendPlayerAddGemItem(MODELITEM gemItemType, ref Vector3 position, ref Vector3 rotation, float explodeTimeOrRotationY, int combinedBulletCount, byte bulletId)
		{
			if (SvNetworkSession.networkSession != null)
			{
				packetWriter.Position = 0;

				packetWriter.Write((byte)GAMEPACKET.ADD_ITEM_D);

				packetWriter.Write((short)gemItemType);

				packetWriter.Write(playerId);

				packetWriter.Write(position);

				switch (gemItemType)
				{
					case MODELITEM.THROWAXE:
						packetWriter.Write(rotation);

						packetWriter.Write(bulletId); //Bullet id
						break;
					case MODELITEM.GRENADE:
						packetWriter.Write(rotation);

						packetWriter.Write(explodeTimeOrRotationY); //Explode time

						packetWriter.Write(bulletId); //Bullet id
						break;
					case MODELITEM.AMMOBOX:
						packetWriter.Write(explodeTimeOrRotationY); //Rotation Y

						packetWriter.Write((short)combinedBulletCount); //How Much Ammo to Deliver
						break;
				}

				SvNetworkSession.networkSession.LocalGamers[0].SendData(packetWriter, SendDataOptions.Reliable, SvNetworkSession.networkSession.Host);
			}
		}
    }
}
