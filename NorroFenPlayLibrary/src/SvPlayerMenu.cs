/*
 * Builds the in-game pause menu and the scoreboard popup, and keeps the shared list of player
 * profiles used for local, bot and remote players. SvPlayerGameMenu gets its items in the
 * constructor and is seeded from a profile by Show. Each frame it is polled by UpdateGameInput and
 * drawn by Draw, and the caller acts on the item type returned. SvPlayerProfiles holds one static
 * profile list: name lookups reuse an entry or append a new one, bots draw names from a pool
 * refilled by InitBotGameStart, and profiles are saved and loaded as block-framed binary data
 * through SvFileStoreWork jobs. SvProfileData serializes one player's settings and totals for that
 * file and for network packets, in two different field orders, while SvPlayerScoreMenu draws
 * SvHighScoreList.highScoreList and keeps the viewer's row in a fixed number of slots.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;
using LanveLio;
using Microsoft.Xna.Framework.GamerServices;

namespace NorroFenPlayLibrary
{
    #region SvPlayerGameMenu
    /// <summary>
    /// Modal pause menu drawn over the game: the constructor lays out a window centred from
    /// menuTexture's size and the view scale and adds the five rows, and each Show call restarts
    /// the 0.25 s fade-in.
    /// </summary>
    public class SvPlayerGameMenu : NorroFenMenu
    {
        /// <summary>
        /// Ids passed to MenuItemAdd that double as UpdateGameInput's return codes; None means no
        /// action this frame, and Continue has no row of its own but tells the caller to close the
        /// menu.
        /// </summary>
        public enum MenuListItemType
        {
            None,
            PrimaryWeapon,
            ReSpawn,
            RotationSensitivity,
            Exit,
            Continue,
            SecondaryWeapon,
        }
        #region Fields
         #endregion Fields

        #region Initialize

        /// <summary>
        /// Centres the window from the texture size: for a 1280-wide view, an 800-pixel-wide
        /// texture and scale 1, X is (1280 - 800) / 2 = 240. The button area and text anchors are
        /// unscaled pixel offsets multiplied by viewPortScale, so their spacing grows and shrinks
        /// with the view.
        /// </summary>
        public SvPlayerGameMenu(Rectangle viewPort, Vector2 viewPortScale)
            : base(viewPort, viewPortScale, viewPort, new Color(33, 33, 33, 255), new Color(184, 184, 184, 255), new Color(33,33,33,255))
        {
            rectWindow.X = (int)((viewPort.Width - menuTexture.Width * viewPortScale.X)  / 2.0f);
            rectWindow.Y = (int)((viewPort.Height - menuTexture.Height* viewPortScale.Y) / 2.0f);
            rectWindow.Width = (int)(menuTexture.Width * viewPortScale.X);
            rectWindow.Height = (int)(menuTexture.Height * viewPortScale.Y);
            // The button area is inset 90 scaled pixels on each side, which is why its width is
            // the window width less 180 scaled pixels.
            rectMenuButton = new Rectangle((int)(90 * viewPortScale.X),
                                           (int)(130 * viewPortScale.Y),
                                           (int)(rectWindow.Width - 180 * viewPortScale.X),
                                           (int)(100 * viewPortScale.Y));
            scaleMenuFont = 0.55f;
            scaleHelpFont = 0.45f;
            // Help text anchor: horizontal centre of the window, 90 scaled pixels above its bottom
            // edge.
            helpTextPos = new Vector2(rectWindow.Left + rectWindow.Width / 2, rectWindow.Top + rectWindow.Height - 90 * viewPortScale.Y);
            {   // Set rank and rank text positions
                // The rank title sits 115 scaled pixels right of the icon and 20 lower.
                rankTexturePos = new Vector2(rectWindow.X + 90 * viewPortScale.X, rectWindow.Y + 60 * viewPortScale.Y);
                rankTextPos = new Vector2(rectWindow.X + 205 * viewPortScale.X, rectWindow.Y + 80 * viewPortScale.Y);
            }
            centerMenu = false;
            pulsMenuColor = false;
            // Ids are the enum values cast to int, which is what lets UpdateGameInput cast
            // MenuSelected() straight back to MenuListItemType; rows are added as primary,
            // secondary, respawn, rotation, exit.
            MenuItemAdd((int)MenuListItemType.PrimaryWeapon, "Primary Weapon", "Change left/right, Press '" + KeyButtonString.Select + "' to Play", MenuValueType.List, SvWeapon.GetWeaponMenuList(WEAPONTYPE.PRIMARY, 0.8f), -30);
            MenuItemAdd((int)MenuListItemType.SecondaryWeapon, "Secondary Weapon", "Change left/right, Press '" + KeyButtonString.Select + "' to Play", MenuValueType.List, SvWeapon.GetWeaponMenuList(WEAPONTYPE.SECONDARY, 0.6f), 60);
            MenuItemAdd((int)MenuListItemType.ReSpawn, "Respawn", "Press '" + KeyButtonString.Select + "' to Respawn player");
            // The float row is given 0.5f, 2.0f and 1.0f; 1.0f equals the sensitivity a new
            // SvProfileData starts with.
            MenuItemAdd((int)MenuListItemType.RotationSensitivity, "Rotation (slow - fast)", "Change left/right, Press '" + KeyButtonString.Select + "' to Play", MenuValueType.Float, 0.5f, 2.0f, 1.0f);
            MenuItemAdd((int)MenuListItemType.Exit, "Exit Game", "Press '" + KeyButtonString.Select + "' to Quit");

            transitionOnTime = TimeSpan.FromSeconds(0.25);
            transitionOffTime = TimeSpan.FromSeconds(0.25);
        }
        /// <summary>
        /// Built by Show and reused by every Draw until the next Show; drawn only while the rank is
        /// below SvRanks.maxRank.
        /// </summary>
        private string textScoreToNextRank;

        /// <summary>
        /// Called on each opening: rebuilds the points text, restarts the fade by setting
        /// TransitionOn, and moves the weapon and rotation rows to this player's stored values so
        /// the previous player's selections don't carry over.
        /// </summary>
        public void Show(int playerRank, long scoreToNextRank, int playerPrimaryWeapon, int playerSecondaryWeapon, float playerRotationSensitivity)
        {
            // Inside Draw the playerRank parameter hides this field, so Draw works from the rank
            // passed to it.
            this.playerRank = playerRank;
            textScoreToNextRank = "Points to next rank: " + scoreToNextRank.ToString();

            transitionOnTime = TimeSpan.FromSeconds(0.25);
            menuState = MenuState.TransitionOn;
            {   // Set Menu to the players profile settings -----------
                // Weapons are selected by their index in the lists built by GetWeaponMenuList, the
                // sensitivity by its value.
                MenuSetSelectedSubItem((int)MenuListItemType.PrimaryWeapon, playerPrimaryWeapon);
                MenuSetSelectedSubItem((int)MenuListItemType.SecondaryWeapon, playerSecondaryWeapon);
                MenuSetSelectedSubItem((int)MenuListItemType.RotationSensitivity, playerRotationSensitivity);
            }
        }

        #endregion Initialize

        // On input event and we move the menu item selection
        public MenuListItemType UpdateGameInput(NorroFenInput playerInput, float elapsedTimeSeconds, ref float selectedValue)
        {
            // The else-if chain acts on one input per frame in priority order: exit or start,
            // select, up, down, right, left; a frame with both MenuSelect and MenuDown only acts
            // on the select.
            MenuListItemType returnValue = MenuListItemType.None;

            // Check for exit menu events
            if (playerInput.MenuExit || playerInput.GameStart)
            {
                // Exit and start close the menu without looking at the highlighted row.
                return MenuListItemType.Continue; ;
            }
            else if (playerInput.MenuSelect)
            {
                // Only Respawn and Exit are reported as themselves; selecting a weapon or the
                // rotation row returns Continue, so the caller just closes the menu.
                MenuListItemType selected = (MenuListItemType)MenuSelected();
                switch (selected)
                {
                    case MenuListItemType.ReSpawn:
                    case MenuListItemType.Exit:
                        {
                            returnValue = selected;
                        }
                        break;
                    default:
                        {
                            returnValue = MenuListItemType.Continue;
                        }
                        break;
                }
            }
            else if (playerInput.MenuUp)
            {
                MenuSelectUp();
            }
            else if (playerInput.MenuDown)
            {
                MenuSelectDown();
            }
            else if (playerInput.MenuRight)
            {
                // Whatever id MenuSelectRight returns is reported as the item type, with
                // selectedValue passed on by ref to it; the left branch below works the same way.
                returnValue = (MenuListItemType)MenuSelectRight(ref selectedValue);
            }
            else if (playerInput.MenuLeft)
            {
                returnValue = (MenuListItemType)MenuSelectLeft(ref selectedValue);
            }
            // None after up or down, or when no handled input arrived.
            return returnValue;
        }
        /// <summary>
        /// Anchors for the rank icon and its text, set once in the constructor.
        /// </summary>
        private Vector2 rankTexturePos;
        private Vector2 rankTextPos;

        /// <summary>
        /// Draws in one Begin/End batch: the fade, the window texture scaled by viewPortScale, the
        /// rank icon with its title and points text, the rank number over the icon, then the base
        /// menu rows on top.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch, int playerRank, GameTime gameTime)
        {
            // Make sure our font is set before we draw
            spriteBatch.Begin();

            // Always fade the game screen behind a popup dialog
            FadeBackBufferToBlack(spriteBatch, TransitionAlpha * 2 / 3);

            // 255.0f * TransitionAlpha / 255.0f reduces to TransitionAlpha cast to a byte, so the
            // window texture fades with the menu while the rank icon below is drawn in full white.
            Color colorTransition = new Color(255, 255, 255, (int)(Byte)(255.0f * TransitionAlpha / 255.0f));
            spriteBatch.Draw(menuTexture, new Vector2(rectWindow.X, rectWindow.Y), null, colorTransition, 0.0f, Vector2.Zero, viewPortScale, SpriteEffects.None, 0.0f);
            {   // Draw rank texture and draw text info
                string text;
                // Returns the icon and, through text, the rank title drawn beside it.
                Texture2D rankIconTexture = SvRanks.GetTextureFromRank(playerRank, out text);
                spriteBatch.Draw(
                    rankIconTexture,
                    rankTexturePos,
                    null,
                    Color.White,
                    0.0f,
                    Vector2.Zero,
                    0.8f * viewPortScale,
                    SpriteEffects.None,
                    0.0f);
                spriteBatch.DrawString(menuFont, text, rankTextPos, Color.Beige, 0.0f, Vector2.Zero, scaleMenuFont * viewPortScale, SpriteEffects.None, 0.0f);
                // At the top rank there is no next rank, so the points line is left out.
                if (playerRank < SvRanks.maxRank)
                {
                    spriteBatch.DrawString(menuFont, textScoreToNextRank, rankTextPos + new Vector2(0,35.0f), Color.Beige, 0.0f, Vector2.Zero, scaleMenuFont * viewPortScale * 0.7f, SpriteEffects.None, 0.0f);
                }
                // Rank 0 gets no number on its icon. The number is drawn twice, first in
                // rankBkgColor, then 2 scaled pixels right and down in rankFrgColor as a shadow.
                // textSize is half the drawn size, so subtracting it centres the text on (40, 62)
                // in icon pixels: a string measuring 20x30 at scale 1 gives textSize (8, 12) and
                // the front copy starts at (32, 50).
                if (playerRank > 0)
                {
                    text = playerRank.ToString();
                    Vector2 textSize = menuFont.MeasureString(text) * 0.8f * viewPortScale * 0.5f;                
                    spriteBatch.DrawString(menuFont, text, rankTexturePos + new Vector2((38 - textSize.X) * viewPortScale.X, (60 - textSize.Y) * viewPortScale.Y), SvRanks.rankBkgColor, 0.0f, Vector2.Zero, 0.8f * viewPortScale, SpriteEffects.None, 0.0f);
                    spriteBatch.DrawString(menuFont, text, rankTexturePos + new Vector2((40 - textSize.X) * viewPortScale.X, (62 - textSize.Y) * viewPortScale.Y), SvRanks.rankFrgColor, 0.0f, Vector2.Zero, 0.8f * viewPortScale, SpriteEffects.None, 0.0f);
                }
            }
            // Rows are drawn last so they sit over the window texture and rank info.
            DrawMenu(spriteBatch, gameTime);

            spriteBatch.End();

        }
    }
    #endregion SvPlayerGameMenu

    #region SvPlayerProfiles

    // Used for load/save local player settings/status 
    public class SvPlayerProfiles
    {
        #region BOT Player profiles handling
        /// <summary>
        /// Names still free for the current game; GetRandomizedBotProfile removes each one it hands
        /// out, so no two bots share a name until InitBotGameStart refills the list.
        /// </summary>
        public static List<string> botRandomizeList = new List<string>();
        public static string botPrefix = "Bot-";
        /// <summary>
        /// 18 names, so at most 18 bots can be drawn between refills.
        /// </summary>
        public static string[] botNames = {
                                              "Maverick", "Captain", "Eisenhower", "Henry", 
                                              "Vincent", "Ranger", "Viper", "Nomad", 
                                              "Gator", "Reborn", "Foxtrot", "Tango", 
                                              "Yankee", "Zulu","Echo", "Alfa", "Smith", "Striker"
                                          };
        // PC name suffix list on Xbox Live 
        public static string[] localGamerTagNames =
            {
                "-Junior",
                "-Caddy",
                "-Butler",
                "-Staff"
            };

        /// <summary>
        /// Call before adding bots: clears and refills the pool so names used last game come back.
        /// After a call the list holds 18 entries, each "Bot-" followed by a name.
        /// </summary>
        public static void InitBotGameStart()
        {
            botRandomizeList.Clear();
            for (int index = 0; index < botNames.Length; index++)
            {
                botRandomizeList.Add(botPrefix + botNames[index]);
            }
        }
        #endregion

        /// <summary>
        /// Holds local, bot and remote profiles alike; lookups are linear scans by name and the
        /// first match wins.
        /// </summary>
        public static List<SvProfileData> playersProfileList = new List<SvProfileData>();

        #region Profile handling
        // ------------------- Profile handling
        public static SvProfileData GetProfileForLocalPlayer(string playerName, PLAYERTYPE playerType)
        {
            // A local name containing a suffix from localGamerTagNames is replaced by the name at
            // the same index in SvPlayerStatus.localProfileNames, e.g. a name containing "-Caddy"
            // becomes localProfileNames[1]; the first suffix found wins and other player types
            // keep their name.
            if (playerType == PLAYERTYPE.LOCAL)
            {
                for (int index = 0; index < localGamerTagNames.Length; index++)
                {
                    if (playerName.Contains(localGamerTagNames[index]))
                    {
                        playerName = SvPlayerStatus.localProfileNames[index];
                        break;
                    }
                }
            }
            // Matching ignores isRemote, so a remote entry with the same name is returned too. A
            // missing name gets a new profile with skin 0 appended to the list, so repeated calls
            // for one name return the same object.
            foreach (SvProfileData profileData in playersProfileList)
            {
                if (profileData.name == playerName)
                {
                    return profileData;
                }
            }
            SvProfileData profileNew = new SvProfileData(playerName, 0);
            playersProfileList.Add(profileNew);
            return profileNew;
        }

        /// <summary>
        /// Precondition: botRandomizeList is not empty; with it empty Next(0) returns 0 and
        /// indexing the list throws. A bot whose name already has a profile keeps its stats and
        /// skin, while a new one gets a random skin from 0 to 7 via Next(8).
        /// </summary>
        public static SvProfileData GetRandomizedBotProfile()
        {
            int index = NorroFenLib.random.Next(botRandomizeList.Count);
            string name = botRandomizeList[index];
            botRandomizeList.RemoveAt(index);
            foreach (SvProfileData botData in playersProfileList)
            {
                if (botData.name == name)
                {
                    return botData;
                }
            }
            SvProfileData profileNew = new SvProfileData(name, NorroFenLib.random.Next(8));
            playersProfileList.Add(profileNew);
            return profileNew;
        }

        /// <summary>
        /// Requires isRemote as well as the name, so a remote player sharing a local player's name
        /// gets a separate entry, which SavePlayerProfilesToFile then leaves out.
        /// </summary>
        public static SvProfileData GetProfileForRemotePlayer(string playerName)
        {
            foreach (SvProfileData profileData in playersProfileList)
            {
                if ((profileData.name == playerName) && (profileData.isRemote))
                {
                    return profileData;
                }
            }
            SvProfileData profileNew = new SvProfileData(playerName, 0);
            profileNew.isRemote = true;
            playersProfileList.Add(profileNew);
            return profileNew;
        }
        /// <summary>
        /// Same name mapping as GetProfileForLocalPlayer, but returns null for an unknown name and
        /// leaves the list unchanged.
        /// </summary>
        public static SvProfileData GetProfileExisting(string playerName, PLAYERTYPE playerType)
        {
            if (playerType == PLAYERTYPE.LOCAL)
            {
                for (int index = 0; index < localGamerTagNames.Length; index++)
                {
                    if (playerName.Contains(localGamerTagNames[index]))
                    {
                        playerName = SvPlayerStatus.localProfileNames[index];
                        break;
                    }
                }
            }
            foreach (SvProfileData profileData in playersProfileList)
            {
                if (profileData.name == playerName)
                {
                    return profileData;
                }
            }
            return null;
        }
        #endregion

        #region Save / Load player profile handling
        // ------------------- Save / Load player profile handling 

        enum PROFILEFILEBLOCK
        {
            /// <summary>
            /// Stored as the int32 type tag of each file block, so NONE is 0 and PLAYER_PROFILE is
            /// 1; reordering these changes how saved files are read.
            /// </summary>
            NONE,
            PLAYER_PROFILE,
        }
        /// <summary>
        /// First step of loading: queues a LOAD job for "PlayerProfiles" into an empty MemoryStream
        /// and returns it, or null if the file store doesn't start it or throws. The caller later
        /// passes the same job to LoadPlayerProfilesFromStreamWork.
        /// </summary>
        public static SvFileStoreWork StartLoadPlayerProfilesFromFile()
        {
            try  // to open a stream and check it
            {
                SvFileStoreWork streamFileWork;
                streamFileWork = new SvFileStoreWork(STORAGE_WORK.LOAD, "PlayerProfiles", new MemoryStream(), null);
                if (NorroFenFileStore.StartStreamWorkToFile(streamFileWork, false))
                {
                    return streamFileWork;
                }
            }
            catch (Exception)
            {
            }// try
            return null;
        }
        public static void LoadPlayerProfilesFromStreamWork(SvFileStoreWork streamFileWork)
        {
            // The list is cleared before the workDone check, so a call on an unfinished job
            // returns with no profiles loaded.
            lock (playersProfileList)
            {
                playersProfileList.Clear();
            }
            lock (streamFileWork)
            {
                if (!streamFileWork.workDone)   // Only works if we havent started another work before we finished the old one
                {
                    return;
                }
                try
                {
                    // File layout: int32 version 100, then blocks of [int32 size][int32 type][size
                    // bytes], closed by an int32 size of 0. A wrong version throws into the catch
                    // below and the list stays empty.
                    BinaryReader memoryReader = new BinaryReader(streamFileWork.memoryStream);
                    MemoryStream memoryStream = new MemoryStream();
                    BinaryReader blockReader = new BinaryReader(memoryStream);
                    if (memoryReader.ReadInt32() != 100)
                    {
                        throw (new SystemException("Wrong profile file version"));
                    }
                    // E.g. a 60-byte profile block reads as size 60, type 1, then 60 bytes; the
                    // next int32 is either the next block's size or the 0 terminator.
                    int blockSize = memoryReader.ReadInt32();
                    while (blockSize > 0)
                    {   // Take a new copy of the block and make it the blockdata
                        PROFILEFILEBLOCK fb = (PROFILEFILEBLOCK)memoryReader.ReadInt32();
                        // Each block is copied into the reused memoryStream and rewound, so
                        // blockReader can only read that block's bytes and an overlong profile
                        // read fails inside ReadProfileFromStream instead of running into the next
                        // block.
                        byte[] blockArray = new byte[blockSize];
                        memoryReader.Read(blockArray, 0, blockSize);
                        memoryStream.SetLength(0);
                        memoryStream.Write(blockArray, 0, blockSize);
                        memoryStream.Position = 0;
                        switch (fb)
                        {   // We know which block we have meet
                            case PROFILEFILEBLOCK.PLAYER_PROFILE:
                                lock (playersProfileList)
                                {
                                    playersProfileList.Add(SvProfileData.ReadProfileFromStream(blockReader));
                                }
                                break;
                            // Unknown block types are skipped: their bytes were already consumed
                            // above, so the next size is still read from the right place.
                            default:
                                {
                                }
                                break;
                        }// switch
                        Thread.Sleep(0);
                        blockSize = memoryReader.ReadInt32();
                    }
                }// try
                catch (Exception)
                {
                    // Any read error, including a truncated file, ends the load with the profiles
                    // added so far.
                    return;
                }// catch
            }
        }

        /// <summary>
        /// Serializes into the job's MemoryStream before queuing the SAVE job, and returns the job.
        /// It returns null in trial mode, when the store doesn't start the job, or on any
        /// exception. Remote profiles are left out, so only local and bot profiles reach the file.
        /// </summary>
        public static SvFileStoreWork SavePlayerProfilesToFile(FileSaving_Delegate fileSaveEvent)
        {
            try  // to open a stream and check it
            {
                if (Guide.IsTrialMode)
                {
                    return null;
                }
                SvFileStoreWork streamFileWork;
                streamFileWork = new SvFileStoreWork(STORAGE_WORK.SAVE, "PlayerProfiles", new MemoryStream(), fileSaveEvent);
                BinaryWriter memoryWriter = new BinaryWriter(streamFileWork.memoryStream);
                // Each profile is first written to this scratch stream so its length is known
                // before the block header; SetLength(0) empties it for every profile.
                MemoryStream memoryStream = new MemoryStream();
                BinaryWriter blockWriter = new BinaryWriter(memoryStream);
                memoryWriter.Write(100);
                foreach (SvProfileData profileData in playersProfileList)
                {
                    if (!profileData.isRemote)
                    {   // We have a block of data, the profile data
                        memoryStream.SetLength(0);
                        profileData.AddToMemoryStream(blockWriter);
                        // Header order is size then type, matching the read loop; swapping them
                        // would misread every block.
                        memoryWriter.Write((int)memoryStream.Length);
                        memoryWriter.Write((int)PROFILEFILEBLOCK.PLAYER_PROFILE);
                        memoryWriter.Write(memoryStream.ToArray());
                    }
                }
                // Write end block (0)
                memoryWriter.Write(0);

                if (NorroFenFileStore.StartStreamWorkToFile(streamFileWork, false))
                {
                    return streamFileWork;
                }
            }
            catch (Exception)
            {
            }// try
            return null;
        }

        #endregion

    }
    // An object loaded from disk
    public class SvProfileData
    {
        /// <summary>
        /// Key for every lookup in SvPlayerProfiles; not part of network packets.
        /// </summary>
        public string name;
                
        public float playerRotationSensitivity;
        public bool  playerUpDownInvert;
        public bool playerVibration;
        public int playerSkinType;
        public int playerLastPrimaryWeapon;
        public int playerLastSecondaryWeapon;
        /// <summary>
        /// Rank and medals share one Int16 on disk and in packets, rank in the low byte and medals
        /// in the high byte, so each has to stay within 0 to 255 to round-trip.
        /// </summary>
        public int playerRank;
        public int playerMedals;
        public Int64 playerOverAllScore;
        public Int64 playerOverAllKills;
        public Int64 playerOverAllDeaths;
        // Flag on profile belong to remote player
        public bool isRemote = false;

        /// <summary>
        /// Defaults for a new profile: sensitivity 1.0, vibration on, primary weapon 2, secondary 1
        /// and all counters 0; only name and skin come from the caller.
        /// </summary>
        public SvProfileData(string name, int skinType)
        {
            // Add new profile settings
            this.name = name;
            playerRotationSensitivity = 1.0f;
            playerUpDownInvert = false;
            playerVibration = true;
            playerSkinType = skinType;
            playerLastPrimaryWeapon = 2;
            playerLastSecondaryWeapon = 1;
            playerRank = 0;
            playerMedals = 0;
            playerOverAllScore = 0;
            playerOverAllKills = 0;
            playerOverAllDeaths = 0;
            isRemote = false;
        }

        // Read a profile from stream
        public static SvProfileData ReadProfileFromStream(BinaryReader memoryReader)
        {
            // Starts from a default profile named "Error"; if the block ends early the catch keeps
            // the fields already read, so a short block yields a partly filled profile whose later
            // fields keep their defaults.
            SvProfileData readWorkAdd = new SvProfileData("Error", 0);
            try
            {   // Read all data from file
                // Field order must match AddToMemoryStream exactly: one byte each for skin and
                // weapons, the packed Int16, three Int64 totals, and the secondary weapon last.
                readWorkAdd.name = memoryReader.ReadString();
                readWorkAdd.playerRotationSensitivity = memoryReader.ReadSingle();
                readWorkAdd.playerUpDownInvert = memoryReader.ReadBoolean();
                readWorkAdd.playerSkinType = memoryReader.ReadByte();
                readWorkAdd.playerLastPrimaryWeapon = memoryReader.ReadByte();
                // E.g. Int16 773 (0x0305) gives medals 3 and rank 5. Masking with 0xFF00 before
                // the shift drops the sign extension ReadInt16 gives when medals are 128 or more.
                readWorkAdd.playerRank = memoryReader.ReadInt16();
                readWorkAdd.playerMedals = (readWorkAdd.playerRank & 0xFF00) >> 8;
                readWorkAdd.playerRank &= 0x00FF;
                readWorkAdd.playerOverAllScore = memoryReader.ReadInt64();
                readWorkAdd.playerOverAllKills = memoryReader.ReadInt64();
                readWorkAdd.playerOverAllDeaths = memoryReader.ReadInt64();
                readWorkAdd.playerVibration = memoryReader.ReadBoolean();
                readWorkAdd.playerLastSecondaryWeapon = memoryReader.ReadByte();
            }// try
            catch (Exception)
            {
            }// catch
            return readWorkAdd;
        }
        // Add profile data to file block
        public void AddToMemoryStream(BinaryWriter binaryWriter)
        {
            // Write all data into block
            binaryWriter.Write(name);
            binaryWriter.Write(playerRotationSensitivity);
            binaryWriter.Write(playerUpDownInvert);
            // Skin and weapon indices are cast to byte, so only values from 0 to 255 survive
            // unchanged.
            binaryWriter.Write((byte)playerSkinType);
            binaryWriter.Write((byte)playerLastPrimaryWeapon);
            // Packs rank into the low byte and medals into the high byte: rank 5 with 3 medals
            // writes 5 | 768 = 773.
            binaryWriter.Write((Int16)(playerRank | (playerMedals << 8)));
            binaryWriter.Write(playerOverAllScore);
            binaryWriter.Write(playerOverAllKills);
            binaryWriter.Write(playerOverAllDeaths);
            binaryWriter.Write(playerVibration);
            binaryWriter.Write((byte)playerLastSecondaryWeapon);
        }

        // Receive a profile data from a network packet
        public void ReceiveFromPacket(PacketReader packetReader)
        {
            // Reads in SendToPacket's order, which differs from the file order because the
            // secondary weapon follows the primary here. Only settings and totals arrive; name and
            // isRemote keep their current values on this object.
            playerRotationSensitivity = packetReader.ReadSingle();
            playerUpDownInvert = packetReader.ReadBoolean();       
            playerSkinType = packetReader.ReadByte();
            playerLastPrimaryWeapon = packetReader.ReadByte();
            playerLastSecondaryWeapon = packetReader.ReadByte();
            // Same unpacking of rank and medals as ReadProfileFromStream.
            playerRank = packetReader.ReadInt16();
            playerMedals = (playerRank & 0xFF00)>>8;
            playerRank &= 0x00FF;
            playerOverAllScore = packetReader.ReadInt64();       
            playerOverAllKills = packetReader.ReadInt64();       
            playerOverAllDeaths = packetReader.ReadInt64();
            playerVibration = packetReader.ReadBoolean();
        }

        // Output profile data to a network packet
        public void SendToPacket(PacketWriter packetWriter)
        {
            // Neither side writes tags or lengths, so any field added here needs its matching read
            // at the same position in ReceiveFromPacket.
            packetWriter.Write(playerRotationSensitivity);
            packetWriter.Write(playerUpDownInvert);
            packetWriter.Write((byte)playerSkinType);
            packetWriter.Write((byte)playerLastPrimaryWeapon);
            packetWriter.Write((byte)playerLastSecondaryWeapon);
            packetWriter.Write((Int16)(playerRank|(playerMedals<<8)));
            packetWriter.Write(playerOverAllScore);
            packetWriter.Write(playerOverAllKills);
            packetWriter.Write(playerOverAllDeaths);
            packetWriter.Write(playerVibration);
        }

    }

    #endregion

    #region SvPlayerScoreMenu
    /// <summary>
    /// Scoreboard popup with a single Continue row; Show records the viewer's playerId, and Draw
    /// lists SvHighScoreList.highScoreList while keeping that player's row visible.
    /// </summary>
    public class SvPlayerScoreMenu : NorroFenMenu
    {
        #region Fields
        // Input value
        public enum ScoreListItemType
        {
            /// <summary>
            /// Continue is 1, the same id MenuItemAdd gives the single row below.
            /// </summary>
            None,
            Continue,
        }

        /// <summary>
        /// Compared with each high-score row's playerId to decide which row takes the last visible
        /// slot.
        /// </summary>
        private short playerId;
        private bool gameOver;
        private bool isWon;
        #endregion Fields

        #region Initialize

        /// <summary>
        /// With scale.Y exactly 1.0 the window fills the view height, is 700 pixels times scale.X
        /// wide and holds 10 rows; any other Y scale gives a fixed 700x400 window with 5 rows,
        /// centred both ways. E.g. a 1280x720 view at X 0 and scale (1, 1) gives width 700, X =
        /// (1280 - 700) / 2 = 290 and Y = 0.
        /// </summary>
        public SvPlayerScoreMenu(Rectangle viewPort, Vector2 scale)
            : base(viewPort, scale, viewPort, new Color(33, 33, 33, 255), new Color(184, 184, 184, 255), Color.Black)
        {
            if (scale.Y == 1.0f)
            {
                rowScale = new Vector2(scale.X, 1.0f);
                rectWindow.Width = (int)(700 * rowScale.X);
                rectWindow.Height = (int)(viewPort.Height * 1.0f);
                rectWindow.X = viewPort.X + (viewPort.Width - rectWindow.Width) / 2;
                rectWindow.Y = (viewPort.Height - rectWindow.Height) / 2;
                showCount = 10;
            }
            else
            {
                rowScale = new Vector2(1.0f, 1.0f);
                rectWindow.Width = 700;
                rectWindow.Height = 400;
                rectWindow.X = viewPort.X + (viewPort.Width - rectWindow.Width) / 2;
                rectWindow.Y = (viewPort.Height - rectWindow.Height) / 2;
                showCount = 5;
            }
            // Close button Continue, adjusted for Half Full screen
            rectMenuButton = new Rectangle(40,
                                           150,
                                           (int)(400 * rowScale.X),
                                           100);
            centerMenu = false;
            // Id 1 lines up with ScoreListItemType.Continue.
            MenuItemAdd(1 , "Continue Game", "Press '" + KeyButtonString.Escape + "' to Return");
            
            transitionOnTime = TimeSpan.FromSeconds(0.25);
            transitionOffTime = TimeSpan.FromSeconds(0.25);
        }

        /// <summary>
        /// Stores who is viewing and the game result and restarts the fade-in; call before Draw so
        /// playerId matches the intended row.
        /// </summary>
        public void Show(short playerId, bool gameOver, bool isWon)
        {
            this.playerId  = playerId;
            this.gameOver  = gameOver;
            this.isWon     = isWon;
            transitionOnTime = TimeSpan.FromSeconds(0.25);
            menuState = MenuState.TransitionOn;
        }
        #endregion Initialize

        // On input event and we move the menu item selection
        public ScoreListItemType UpdateGameInput(NorroFenInput playerInput, float elapsedTimeSeconds)
        {
            // Check for exit menu events
            if (playerInput.MenuExit || playerInput.GameExit || playerInput.MenuSelect)
            {
                // Exit, game exit or select all close the board, since it has only one row.
                return ScoreListItemType.Continue;
            }
            else if (playerInput.MenuUp)
            {                        
            }
            else if (playerInput.MenuDown)
            {
            }
            // None keeps the board open.
            return ScoreListItemType.None;
        }
        /// <summary>
        /// Horizontal stretch for the row layout: scale.X in the full-height layout, 1 otherwise;
        /// its Y part stays 1.
        /// </summary>
        private Vector2 rowScale;
        /// <summary>
        /// Rows available below the header: 10 or 5, chosen in the constructor.
        /// </summary>
        private int showCount;
        // Draw the high score list
        public void Draw(SpriteBatch spriteBatch, GameTime gameTime)
        {
            int margin;

            // Make sure our font is set before we draw
            spriteBatch.Begin();

            // Always fade the game screen behind a popup dialog
            FadeBackBufferToBlack(spriteBatch, TransitionAlpha * 2 / 3);

            // Alpha works out to TransitionAlpha as a byte, the same as in the pause menu.
            Color colorTransition = new Color(255, 255, 255, (int)(Byte)(255.0f * TransitionAlpha / 255.0f));
            spriteBatch.Draw(menuTexture, rectWindow, colorTransition);
            {
                string text;
                Texture2D textTexture;
                // The header row sits 57 pixels down per 400 pixels of window height: 57 for the
                // 400-high window, 102 for a 720-high one (57 × 1.8 = 102.6, truncated).
                Rectangle rectRow = new Rectangle(rectWindow.X + (int)(73 * rowScale.X), rectWindow.Y + (int)(57 * ((float)rectWindow.Height / 400.0f)), (int)(560 * rowScale.X), 38);
                float rowTextScale = 0.45f;
                margin = 7;
                spriteBatch.Draw(grayTexture, rectRow, colorTransition);
                spriteBatch.DrawString(menuFont, "PLAYER", new Vector2(rectRow.X + 120 * rowScale.X, rectRow.Y + 4), Color.Beige, 0.0f, Vector2.Zero, rowTextScale * rowScale, SpriteEffects.None, 0.0f);
                spriteBatch.DrawString(menuFont, "KILLS", new Vector2(rectRow.X + 405 * rowScale.X, rectRow.Y + 4), Color.Beige, 0.0f, Vector2.Zero, rowTextScale * rowScale, SpriteEffects.None, 0.0f);
                spriteBatch.DrawString(menuFont, "DEATHS", new Vector2(rectRow.X + 475 * rowScale.X, rectRow.Y + 4), Color.Beige, 0.0f, Vector2.Zero, rowTextScale * rowScale, SpriteEffects.None, 0.0f);
                // Data rows start one margin below the header and are 41 pixels tall before any
                // shrinking.
                rectRow = new Rectangle(rectRow.X, rectRow.Y + rectRow.Height + margin, rectRow.Width, 41);                
                
                rowTextScale = 0.52f;
                float rowScaleY = 1.0f;

                bool playerTop10 = false;
                int iMax = showCount;
                // In the 10-row layout with 10 or more entries every entry is drawn, shrunk into
                // the space of 10: for 16 entries rowScaleY is 0.625, rows become 25 pixels, the
                // margin 4 and the text scale 0.325.
                if ((showCount == 10) && (SvHighScoreList.highScoreList.Count >= iMax))
                {                
                    rowScaleY = (float)iMax / SvHighScoreList.highScoreList.Count;
                    iMax = SvHighScoreList.highScoreList.Count;
                    rowTextScale = rowTextScale * rowScaleY;
                    rectRow.Height = (int)(rectRow.Height * rowScaleY);
                    margin = (int)(margin * rowScaleY);
                    playerTop10 = true;
                }
                // Turns true at the viewer's row and stays true for the rest of the loop.
                bool insertedPlayer = false;
                int drawCount = 0;
                for (int drawRow = 0; drawRow < SvHighScoreList.highScoreList.Count; drawRow++)
                {                    
                    SvHighScoreList hstData = SvHighScoreList.highScoreList[drawRow];
                    if (playerId == hstData.playerId)
                    {
                        insertedPlayer = true;
                    }
                    // Otherwise the first iMax - 1 rows are always drawn and the last slot is held
                    // for the viewer: with 5 slots and the viewer at index 7, rows 0 to 3 are
                    // drawn, 4 to 6 skipped, and row 7 fills the fifth slot as "8."; if the viewer
                    // is in the first four, the fifth slot takes the next row, and if the viewer's
                    // id is absent only iMax - 1 rows appear.
                    if (playerTop10 || ((drawCount < iMax - 1) || ((insertedPlayer) && (drawCount < iMax))))
                    {
                        textTexture = SvRanks.GetTextureFromRank(hstData.playerRank, out text);
                        spriteBatch.Draw(grayTexture, rectRow, colorTransition);
                        // The place number comes from drawRow, so a row moved up into the last
                        // slot keeps its true position.
                        spriteBatch.DrawString(menuFont, (drawRow + 1).ToString() + ".", new Vector2(rectRow.X + 30 * rowScale.X, rectRow.Y + 5.0f * rowScaleY), Color.Beige, 0.0f, Vector2.Zero, rowTextScale * rowScale, SpriteEffects.None, 0.0f);
                        spriteBatch.Draw(
                            textTexture,
                            new Vector2(rectRow.X + 70.0f * rowScale.X, rectRow.Y + 4.0f * rowScaleY),
                            null,
                            Color.White,
                            0.0f,
                            Vector2.Zero,
                            0.35f * rowScaleY * rowScale,
                            SpriteEffects.None,
                            0.0f);
                        // Same two-pass shadowed rank number as the pause menu, centred on (88,
                        // 30) in row units.
                        if (hstData.playerRank > 0)
                        {
                            text = hstData.playerRank.ToString();
                            Vector2 textSize = menuFont.MeasureString(text) * 0.6f * rowTextScale * 0.5f;
                            spriteBatch.DrawString(menuFont, text, new Vector2(rectRow.X + (86 - textSize.X) * rowScale.X, rectRow.Y + (28.0f - textSize.Y) * rowScaleY), SvRanks.rankBkgColor, 0.0f, Vector2.Zero, 0.6f * rowTextScale * rowScale, SpriteEffects.None, 0.0f);
                            spriteBatch.DrawString(menuFont, text, new Vector2(rectRow.X + (88 - textSize.X) * rowScale.X, rectRow.Y + (30.0f - textSize.Y) * rowScaleY), SvRanks.rankFrgColor, 0.0f, Vector2.Zero, 0.6f * rowTextScale * rowScale, SpriteEffects.None, 0.0f);
                        }
                        spriteBatch.DrawString(menuFont, hstData.playerName, new Vector2(rectRow.X + 120 * rowScale.X, rectRow.Y + 5 * rowScaleY), Color.Beige, 0.0f, Vector2.Zero, rowTextScale * rowScale, SpriteEffects.None, 0.0f);
                        spriteBatch.DrawString(menuFont, hstData.playerKills.ToString(), new Vector2(rectRow.X + 440 * rowScale.X, rectRow.Y + 5 * rowScaleY), Color.Beige, 0.0f, Vector2.Zero, rowTextScale * rowScale, SpriteEffects.None, 0.0f);
                        spriteBatch.DrawString(menuFont, hstData.playerDeaths.ToString(), new Vector2(rectRow.X + 520 * rowScale.X, rectRow.Y + 5 * rowScaleY), Color.Beige, 0.0f, Vector2.Zero, rowTextScale * rowScale, SpriteEffects.None, 0.0f);
                        // Advance by one row plus margin; drawCount counts only rows actually
                        // drawn, which is what the slot test above compares.
                        rectRow.Y += rectRow.Height + margin;
                        drawCount++;
                    }
                }
            }

            spriteBatch.End();

        }

    }
    #endregion
}
