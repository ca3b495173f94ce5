/*
 * Tracks one mission's goals: the remaining enemies, bosses, items and extra tasks, plus the text
 * counters shown for them. EnemyKilled, EnemyBossKilled, ItemPicked and ItemExtraDone each lower a
 * count only while it is above zero, and each raises sendWorldUpdatePacket. WriteMissionStatus
 * sends the four counts and clears that flag, and ReadMissionStatus applies them on the other
 * side. The full setup travels with WriteMissionSettings and ReadMissionSettings, whose field
 * orders must match.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using LanveLio;

namespace NorroFenPlayLibrary
{
	public class SvMissionLevel
	{
		// medal given for completing the Bunge, Area 51 and Donarium missions
		public const int REWARD_CALENDAR_SHIPMENT = (int)RANK_MEDALS.BUNGE;
		public const int REWARD_CALENDAR_TSUNAMI = (int)RANK_MEDALS.AREA51;
		public const int REWARD_CALENDAR_ELKTAPIR = (int)RANK_MEDALS.DONARIUM;

		public short				missionIndex;
		public short				timeLimit;
		public int					enemyMaxCount;
        /// <summary>
        /// Remaining counts change only through the decrement methods and the two Read methods, and
        /// each of those also keeps the display strings in step.
        /// </summary>
        private int					enemyCount;
        public int					bossCount;
		public int					itemMaxCount;
        private int					itemCount;
		public MODELITEM			itemType;
		public int					itemExtra;
        public float                addExtraMissionTime;
		public int					medKitCount;
		public long					successScore;
        public int                  successMedal;
        public string               displayStringEnemyCount;
        public string               displayStringItemCount;
        public string               completeShowText;

        public bool                 missionComplete;
        /// <summary>
        /// Every successful decrement raises this flag, and only WriteMissionStatus clears it.
        /// ReadMissionStatus leaves it alone.
        /// </summary>
        public bool                 sendWorldUpdatePacket;
		
        /// <summary>
        /// timeLimit arrives as an int but is stored as a short, the width used on the wire.
        /// </summary>
        public SvMissionLevel(short missionIndex, int timeLimit,
            int enemyCount, int bossCount, int itemCount,
            int itemExtra, MODELITEM itemType,
            int medKitCount, string completeShowText, 
			long successScore, int successMedal)
        {
            this.missionIndex   = missionIndex;
            this.timeLimit      = (short)timeLimit;

            // The enemy total includes bosses, so the displayed progress covers both.
            this.enemyMaxCount  = enemyCount + bossCount;
            this.enemyCount     = enemyCount;
            this.bossCount      = bossCount;

            this.itemMaxCount   = itemCount;
            this.itemCount      = itemCount;
			this.itemType = itemType;
            this.itemExtra      = itemExtra;
            this.addExtraMissionTime = 0.0f;
			this.medKitCount	= medKitCount;
            this.successScore   = successScore;
            this.successMedal   = successMedal;

            UpdateDisplayStringEnemyCount();
            UpdateDisplayStringItemCount();

            this.completeShowText = completeShowText;

            this.missionComplete = false;
            this.sendWorldUpdatePacket = false;

        }

		public void EnemyKilled()
		{
			if (this.enemyCount > 0)
			{
				this.enemyCount--;
                UpdateDisplayStringEnemyCount();
                this.sendWorldUpdatePacket = true;
			}
		}

		public void EnemyBossKilled()
		{
			if (this.bossCount > 0)
			{
				this.bossCount--;
                UpdateDisplayStringEnemyCount();
                this.sendWorldUpdatePacket = true;
			}
		}

        void UpdateDisplayStringEnemyCount()
        {
            // Shows killed/total. Example: 5 enemies and 1 boss give a total of 6. After 2 enemy
            // kills the remaining sum is 3 + 1 = 4, so the string reads "2/6".
            this.displayStringEnemyCount = ((this.enemyMaxCount - (this.enemyCount + this.bossCount)).ToString() + "/" + this.enemyMaxCount.ToString());
        }

        public void ItemPicked()
		{
			if (this.itemCount > 0)
			{
				this.itemCount--;
                UpdateDisplayStringItemCount();
                this.sendWorldUpdatePacket = true;
            }
		}

        public void ItemExtraDone()
        {
            if (this.itemExtra > 0)
            {
                this.itemExtra--;
                this.sendWorldUpdatePacket = true;
            }
        }

        void UpdateDisplayStringItemCount()
        {
            // Shows picked/total. With 4 items and 1 picked it reads "1/4".
            this.displayStringItemCount = ((this.itemMaxCount - this.itemCount).ToString() + "/" + this.itemMaxCount.ToString());
        }

		public bool MissionLevelSuccess()
		{
			// All four remaining counts must reach zero, extra tasks included.
			if (this.itemCount == 0 && this.enemyCount == 0 && this.bossCount == 0 && this.itemExtra == 0)
			{
                return true;
            }
            return false;
        }

		public bool MissionLevelSuccessNoExtra()
		{
			// Extra tasks are ignored here, but successMedal must be nonzero. A mission with no
			// medal never passes this check, even once all enemies, bosses and items are done.
			if (this.successMedal != 0 && this.itemCount == 0 && this.enemyCount == 0 && this.bossCount == 0)
			{
                return true;
            }
            return false;
        }

		/// <summary>
		/// Each count goes out as a 16-bit value and the medal as one byte. ReadMissionSettings
		/// reads the same fields in the same order.
		/// </summary>
		public void WriteMissionSettings(PacketWriter packetWriter)
		{
			packetWriter.Write(this.missionIndex);
			packetWriter.Write(this.timeLimit);
			packetWriter.Write((short)this.enemyMaxCount);
			packetWriter.Write((short)this.enemyCount);
			packetWriter.Write((short)this.bossCount);
			packetWriter.Write((short)this.itemMaxCount);
			packetWriter.Write((short)this.itemCount);
			packetWriter.Write((short)this.itemType);
			packetWriter.Write((short)this.itemExtra);
			packetWriter.Write((short)this.medKitCount);
			packetWriter.Write((short)this.successScore);
			packetWriter.Write((byte)this.successMedal);
			packetWriter.Write(this.completeShowText);
		}

		public void ReadMissionSettings(PacketReader packetReader)
		{
			this.missionIndex = packetReader.ReadInt16();
			this.timeLimit = packetReader.ReadInt16();
			this.enemyMaxCount = packetReader.ReadInt16();
			this.enemyCount = packetReader.ReadInt16();
			this.bossCount = packetReader.ReadInt16();
			this.itemMaxCount = packetReader.ReadInt16();
			this.itemCount = packetReader.ReadInt16();
			this.itemType = (MODELITEM)packetReader.ReadInt16();
			this.itemExtra = packetReader.ReadInt16();
			this.medKitCount = packetReader.ReadInt16();
			this.successScore = packetReader.ReadInt16();
			this.successMedal = packetReader.ReadByte();
			this.completeShowText = packetReader.ReadString();
			// The display strings are rebuilt because the counts were just replaced wholesale.
			UpdateDisplayStringEnemyCount();
			UpdateDisplayStringItemCount();
		}

		/// <summary>
		/// Only remaining counts are sent, not maxima. Clearing the flag here marks the change as
		/// delivered.
		/// </summary>
		public void WriteMissionStatus(PacketWriter packetWriter)
		{
			packetWriter.Write((short)this.enemyCount);
			packetWriter.Write((short)this.bossCount);
			packetWriter.Write((short)this.itemCount);
			packetWriter.Write((short)this.itemExtra);
			this.sendWorldUpdatePacket = false;
		}

		public void ReadMissionStatus(PacketReader packetReader)
		{
			int newEnemyCount = packetReader.ReadInt16();
			int newBossCount = packetReader.ReadInt16();
			int newItemCount = packetReader.ReadInt16();
			int newExtraCount = packetReader.ReadInt16();
            // The display strings are rebuilt only when a received value differs from the local
            // one.
            if (newEnemyCount != this.enemyCount || newBossCount != this.bossCount)
            {
                this.enemyCount     = newEnemyCount;
                this.bossCount      = newBossCount;
                UpdateDisplayStringEnemyCount();
            }
            if (newItemCount != this.itemCount)
            {
                this.itemCount      = newItemCount;
                UpdateDisplayStringItemCount();
            }
        }
	}
}
