/*
 * Keeps one process-wide, static high-score table and moves it over the network. The sender clears
 * the table, adds entries, sorts them best-first with SortHighScoreList and writes them with
 * WriteHighScoreList. ReadHighScoreList replaces the receiver's table with the entries in the
 * order they were sent and returns the first one as the winner. The write and read field orders
 * and types must stay identical.
 */
using System;
using System.Text;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using LanveLio;

namespace NorroFenPlayLibrary
{
	public class SvHighScoreList
	{
		public short                    playerId;
		public int                      playerRank;
		public string                   playerName                      = "";
		public long                     playerScore;
		public long						playerKills;
		public long						playerDeaths;

		/// <summary>
		/// Shared by every caller. ReadHighScoreList clears and refills it, so entries added
		/// locally before a read are lost.
		/// </summary>
		public static List<SvHighScoreList>         highScoreList               = new List<SvHighScoreList>();

		public SvHighScoreList(short playerId, int playerRank,
							   string playerName, long playerScore,
							   long playerKills, long playerDeaths)
        {
            this.playerId                   = playerId;
			this.playerRank                 = playerRank;
			this.playerName                 = playerName;
			this.playerScore                = playerScore;
			this.playerKills				= playerKills;
			this.playerDeaths				= playerDeaths;
        }

		public static void ClearPlayerToHighScoreList()
		{
            highScoreList.Clear();
		}

		/// <summary>
		/// The builder's text is copied through ToString when the entry is made, so later edits to
		/// the builder don't change the stored name.
		/// </summary>
		public static void AddPlayerToHighScoreList(short playerId, int playerRank, 
			StringBuilder playerName, long playerScore,
			long playerKills, long playerDeaths)
		{
			SvHighScoreList svHighScoreData = new SvHighScoreList(playerId, playerRank,
				playerName.ToString(), playerScore, playerKills, playerDeaths);

			highScoreList.Add(svHighScoreData);
			
		}

		public static void AddPlayerToHighScoreList(short playerId, int playerRank, 
			string playerName, long playerScore,
			long playerKills, long playerDeaths)
		{
			SvHighScoreList svHighScoreData = new SvHighScoreList(playerId, playerRank,
				playerName, playerScore, playerKills, playerDeaths);

			highScoreList.Add(svHighScoreData);
			
		}

		public static void SortHighScoreList()
		{
			// With ComparePlayersScore the list ends up best-first, so index 0 is the entry that
			// ReadHighScoreList later reports as the winner.
			highScoreList.Sort(ComparePlayersScore);
		}

		/// <summary>
		/// Sort passes its first element as y and its second as x. Returning 1 when x has more
		/// kills therefore puts the higher-kill entry first. Ties fall through to fewer deaths,
		/// then higher score, then lower rank, and only full equality returns 0. Example: kills 5
		/// and 5 with deaths 2 and 3 put the 2-death entry first. Null entries sort after non-null
		/// ones.
		/// </summary>
		private static int ComparePlayersScore(SvHighScoreList y, SvHighScoreList x)
		{
			if (y == null)
			{
				if (x == null)
				{
					// Если x равно null и y равно null, то они равны. 
					return 0;
				}
				else
				{
					return 1;
				}
			}
			else
			{
				if (x != null)
				{
					if (x.playerKills > y.playerKills)
					{
						return 1;
					}
					else if (x.playerKills == y.playerKills)
					{
						if (x.playerDeaths < y.playerDeaths)
						{
							return 1;
						}
						else if (x.playerDeaths == y.playerDeaths)
						{
							if (x.playerScore > y.playerScore)
							{
								return 1;
							}
							else if (x.playerScore == y.playerScore)
							{
								if (x.playerRank < y.playerRank)
								{
									return 1;
								}
								else if (x.playerRank == y.playerRank)
								{
									return 0;
								}
								
							}

						}

					}
				}

				return -1;
			}
		}

		public static void WriteHighScoreList(PacketWriter packetWriter)
		{
			// The count goes out as one byte, to match ReadByte in ReadHighScoreList, followed by
			// the six fields of each entry in this order.
			packetWriter.Write((byte)highScoreList.Count);
			foreach (SvHighScoreList highScoreData in highScoreList)
			{
					packetWriter.Write(highScoreData.playerId);
					packetWriter.Write(highScoreData.playerRank);						
					packetWriter.Write(highScoreData.playerName);
					packetWriter.Write(highScoreData.playerScore);
					packetWriter.Write(highScoreData.playerKills);
					packetWriter.Write(highScoreData.playerDeaths);
			}
		}

		public static short ReadHighScoreList(PacketReader packetReader)
		{

			int itemCount = packetReader.ReadByte();
			ClearPlayerToHighScoreList();
			for (int index = 0; index < itemCount; index++)
			{
				short playerId = packetReader.ReadInt16();
				int playerRank = packetReader.ReadInt32();

				string playerName = packetReader.ReadString();
				long playerScore = packetReader.ReadInt64();
								
				long playerKills = packetReader.ReadInt64();
				long playerDeaths = packetReader.ReadInt64();
				AddPlayerToHighScoreList(playerId, playerRank, playerName, playerScore, playerKills, playerDeaths);
			}

			//
			// Return the ID of the winner.
			//
			if (highScoreList.Count > 0)
			{
                // The winner is whichever entry was sent first, so the sender must sort before
                // writing. A result of -1 means the table is empty.
                return highScoreList[0].playerId;
			}

			return (-1);
		}

	}
}
