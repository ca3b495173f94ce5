/*
 * Holds the game's rank ladder as a shared static list of rank entries and answers lookups against
 * it. CreateRankList fills the list and the medal textures, and it must run before the other
 * static methods, which index rankList directly. Each entry pairs a rank number with the overall
 * score that reaches it, a badge texture, a name and unlock text. The score lookups walk the list
 * in order and rely on the triggers rising from one entry to the next.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Net;

using LanveLio;


namespace NorroFenPlayLibrary
{
    public class SvRanks
    {
        /// <summary>
        /// Index i holds the entry whose rankLevel is i because CreateRankList adds ranks 0 to 25
        /// in order. GetTextureFromRank and GetUnlockedItemTextFromRank use a rank number directly
        /// as the index.
        /// </summary>
        public static List<SvRanks> rankList = new List<SvRanks>();
        public static Color rankFrgColor = Color.Beige; // rank name and number color
        public static Color rankBkgColor = new Color(40,40,40); //rank background short name color
        public static Color rankTextColor = Color.DarkRed; // rank name color

        /// <summary>
        /// CreateRankList sets this to 25 by hand to match the last entry it adds. It is not
        /// derived from rankList.Count, so it must change whenever ranks are added or removed.
        /// </summary>
        public static int maxRank;

        public int rankLevel;
        /// <summary>
        /// The lookups stop at the first trigger above the score, so triggers must rise with
        /// rankLevel.
        /// </summary>
        public long rankScoreTrigger;
        public Texture2D rankTexture;
        public string rankText;
        public string unlockText;

        public static Texture2D medalBungeTexture;
        public static Texture2D medalArea51Texture;
        public static Texture2D medalDonariumTexture;
        
        
        /// <summary>
        /// Clearing first makes a second call rebuild the list instead of appending a second ladder
        /// after the first.
        /// </summary>
        public static void CreateRankList(ContentManager content)
        {
            if (rankList.Count > 0)
            {
                rankList.Clear();
            }
            
            // Rank 0 is reached with a score of 0 and has a badge but no name or unlock text.
            rankList.Add(new SvRanks(content, 0, 0, "misc/ranks/0", "", ""));

            rankList.Add(new SvRanks(content, 1, 100, "misc/ranks/1", "Private", "Unlocked Rifle"));
            rankList.Add(new SvRanks(content, 2, 300, "misc/ranks/2", "First Private", "Unlocked Map Freight"));
            rankList.Add(new SvRanks(content, 3, 500, "misc/ranks/3", "Corporal", "Unlocked Map Chimera"));
            rankList.Add(new SvRanks(content, 4, 700, "misc/ranks/4", "First Corporal", "Unlocked Map Pripyat"));
            rankList.Add(new SvRanks(content, 5, 1000, "misc/ranks/5", "Sergeant", "Unlocked Sniper"));
            rankList.Add(new SvRanks(content, 6, 1200, "misc/ranks/6", "Staff Sergeant", ""));
            rankList.Add(new SvRanks(content, 7, 1500, "misc/ranks/7", "Sergeant First Class", "Unlocked Map Area51"));
            rankList.Add(new SvRanks(content, 8, 1900, "misc/ranks/8", "Master Sergeant", ""));
            rankList.Add(new SvRanks(content, 9, 2500, "misc/ranks/9", "Second Sergeant", ""));
            rankList.Add(new SvRanks(content, 10, 3000, "misc/ranks/10", "First Sergeant", "Unlocked BMCR"));
            rankList.Add(new SvRanks(content, 11, 3500, "misc/ranks/11", "Sergeant Major", ""));
            rankList.Add(new SvRanks(content, 12, 4000, "misc/ranks/12", "Command Sergeant Major", "Unlocked Map Donarium"));
            rankList.Add(new SvRanks(content, 13, 4500, "misc/ranks/13", "Sergeant Major of the Army", ""));
            rankList.Add(new SvRanks(content, 14, 5000,"misc/ranks/14", "Lieutenant", ""));
            rankList.Add(new SvRanks(content, 15, 5500, "misc/ranks/15", "Master Lieutenant", "Unlocked Hecate"));
            rankList.Add(new SvRanks(content, 16, 6000, "misc/ranks/16", "First Lieutenant", ""));
            rankList.Add(new SvRanks(content, 17, 6500, "misc/ranks/17", "Captain", ""));
            rankList.Add(new SvRanks(content, 18, 7000, "misc/ranks/18", "Major", ""));
            rankList.Add(new SvRanks(content, 19, 7500, "misc/ranks/19", "Lieutenant Colonel", ""));
            rankList.Add(new SvRanks(content, 20, 8000, "misc/ranks/20", "Colonel", "Unlocked Revolver"));
            rankList.Add(new SvRanks(content, 21, 9000, "misc/ranks/21", "Brigadier General", ""));
            rankList.Add(new SvRanks(content, 22, 10000, "misc/ranks/22", "Major General", ""));
            rankList.Add(new SvRanks(content, 23, 11000, "misc/ranks/23", "Lieutenant General", ""));
            rankList.Add(new SvRanks(content, 24, 12000, "misc/ranks/24", "General", ""));
            rankList.Add(new SvRanks(content, 25, 15000, "misc/ranks/25", "General of the Army", "Unlocked L96"));

            maxRank = 25;
            
            medalBungeTexture = NorroFenLib.LoadTextureThreadSafe(content, "misc/ranks/medal_bunge");
            medalArea51Texture = NorroFenLib.LoadTextureThreadSafe(content, "misc/ranks/medal_area51");
            medalDonariumTexture = NorroFenLib.LoadTextureThreadSafe(content, "misc/ranks/medal_jungle");
        }

        /// <summary>
        /// Returns the highest rank whose trigger the score meets, searching only above playerRank,
        /// so the result is never below playerRank. With playerRank 3 and score 1250, ranks 4
        /// (700), 5 (1000) and 6 (1200) pass, rank 7 (1500) stops the walk, and 6 is returned. A
        /// score of 15000 or more reaches 25. A playerRank of 25 or higher skips the loop and is
        /// returned unchanged.
        /// </summary>
        public static int GetRankFromScore(int playerRank, long playerOverAllScore)
        {
            int newRanknumber = playerRank + 1;
            // only ranking up works, ranking down is impossible
            while (newRanknumber < rankList.Count)
            {
                if (playerOverAllScore < rankList[newRanknumber].rankScoreTrigger)
                {
                    return newRanknumber - 1;
                }
                newRanknumber++;
            }
            return newRanknumber - 1;
        }

        /// <summary>
        /// Once the list is built, an out-of-range rank falls back to rank 0's badge with an empty
        /// name, so callers still get a texture.
        /// </summary>
        public static Texture2D GetTextureFromRank(int playerRank, out string rankText)
        {
            if (playerRank >= 0 && playerRank <= rankList.Count-1)
            {
                rankText = rankList[playerRank].rankText;
                return rankList[playerRank].rankTexture;
            }
            rankText = "";
            return rankList[0].rankTexture;
        }

        /// <summary>
        /// Any RANK_MEDALS value without a case here yields null, so callers must handle a missing
        /// texture.
        /// </summary>
        public static Texture2D GetTextureFromMedal(RANK_MEDALS playerMedal)
        {
            switch (playerMedal)
            {
                case RANK_MEDALS.BUNGE:
                    return medalBungeTexture;
                case RANK_MEDALS.AREA51:
                    return medalArea51Texture;
                case RANK_MEDALS.DONARIUM:
                    return medalDonariumTexture;
            }
            return null;
        }

        /// <summary>
        /// The label comes from the number alone, so 5 gives "Unlocks at Rank 5". Rank 0 or below
        /// gives an empty string.
        /// </summary>
        public static string GetUnlockTextFromRank(int rankLevel)
        {
            if (rankLevel > 0)
            {
                return "Unlocks at Rank " + rankLevel.ToString();
            }
            return "";
        }

        /// <summary>
        /// There is no range check, so rankLevel must lie between 0 and rankList.Count - 1, or the
        /// List indexer throws ArgumentOutOfRangeException.
        /// </summary>
        public static string GetUnlockedItemTextFromRank(int rankLevel)
        {
            return rankList[rankLevel].unlockText;
        }

        /// <summary>
        /// Finds the first trigger above the score, starting at rank 1, and returns the gap; the
        /// player's stored rank plays no part. A score of 1250 first falls short of rank 7's 1500,
        /// giving 250. At or above 15000 no entry qualifies and 0 is returned.
        /// </summary>
        public static Int64 GetScoreToNextRank(Int64 playerOverAllScore)
        {
            for (int level = 1; level < rankList.Count; level++)
            {
                if (playerOverAllScore < rankList[level].rankScoreTrigger)
                {
                    return rankList[level].rankScoreTrigger - playerOverAllScore;
                }
            }
            return 0;
        }

        public SvRanks(ContentManager content, int rankLevel, long rankScoreTrigger, string textureContentName, string rankText, string unlockText)
        {
            this.rankLevel =  rankLevel;
            this.rankScoreTrigger = rankScoreTrigger;
            this.rankText = rankText;
            this.unlockText = unlockText;
            // An empty name skips loading and leaves rankTexture null.
            if (textureContentName != "")
            {
                this.rankTexture = NorroFenLib.LoadTextureThreadSafe(content, textureContentName);
            }
        }
    }
}
