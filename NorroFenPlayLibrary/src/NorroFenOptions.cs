/*
 * Keeps the player's settings and the match setup in one value-type record and moves it to and
 * from a stored "GameOptions" binary record through storage work objects. Loading takes two calls.
 * StartLoadGameOptionsFromFile queues a read into a memory stream and returns the work object at
 * once. LoadGameOptionsFromStreamWork then takes a lock on that object, decodes the fields if the
 * work reports done, and resets out-of-range values. SaveGameOptionsToFile encodes the fields into
 * a memory stream in the same fixed order before queuing the write, and the format has no tags or
 * version, so the read and write orders must stay identical.
 */
using System;
using System.IO;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using LanveLio;

namespace NorroFenPlayLibrary
{
    public struct NorroFenOptions
    {
        /// <summary>
        /// The constructor stores the given margin negated, while a value loaded from the file is
        /// kept only when it lies in 0 up to the default.
        /// </summary>
        public int titleSafeAreaX;
        public float volumeSoundBackground;
        public float volumeSoundEffect;
        public float playerRotationSensitivity;
        public bool playerUpDownInvert;
        /// <summary>
        /// Neither written nor read by the save and load methods, so after a load it always holds
        /// the constructor default of true.
        /// </summary>
        public bool playerVibration;
        /// <summary>
        /// Held as an int but saved as 16 bits, and it is not range-checked on load.
        /// </summary>
        public int typeOf3DView;
        public short gameTypeOfGame;
        public short gameMapIndex;
        public short gameBotsCount;
        public short gameBotLevel;
        public short gameTimeLimit;
        public short gameKillLimit;
        public short gamePrivateGamerSlots;
        public bool gameAllowHostMigration;
        public bool gameAllowJoinInProgress;
        public short gameMissionMapIndex;
        public short gameMissionLevel;
        public bool gameMissionAddBots;

        /// <summary>
        /// Static shared copy that none of these methods read or write, so a loaded result takes
        /// effect only once a caller assigns it here.
        /// </summary>
        public static NorroFenOptions gameOptions;

        public NorroFenOptions(int titleSafeAreaX)
        {
            // With a default of 40 this stores -40, and the load check maps any out-of-range value
            // back to this same negated default.
            this.titleSafeAreaX = titleSafeAreaX * -1;
            this.volumeSoundBackground = 0.5f;
            this.volumeSoundEffect = 0.5f;
            this.playerRotationSensitivity = 1.0f;
            this.playerUpDownInvert = false;
            this.playerVibration = true;
            this.typeOf3DView = 0;
            this.gameMapIndex = (short)0;
            this.gameBotsCount = (short)7;
            this.gameBotLevel = NorroFenPlayer.BOT_LEVEL_NORMAL;
            this.gameTimeLimit = (short)5;
            this.gameKillLimit = (short)30;
            this.gamePrivateGamerSlots = (short)0;
            this.gameTypeOfGame = (short)0;
            this.gameAllowHostMigration = false;
            this.gameAllowJoinInProgress = true;
            this.gameMissionMapIndex = (short)0;
            this.gameMissionLevel = (short)0;
            this.gameMissionAddBots = false;
        }

        public static SvFileStoreWork StartLoadGameOptionsFromFile()
        {
            // Starts the streamFileWork to LOAD the "File.GameOptions" as a work stream
            // Returns immediatly with no Delay waiting for the file load
            try
            {
                // A load request with an empty MemoryStream to receive the bytes and no completion
                // delegate.
                SvFileStoreWork streamFileWork = new SvFileStoreWork(
                    LanveLio.STORAGE_WORK.STORAGE_WORK_LOAD,
                    "GameOptions", new MemoryStream(), null);
                // A refused start or any exception yields null, so callers must check for null
                // before passing the result on to LoadGameOptionsFromStreamWork.
                if (NorroFenFileStore.StartStreamWorkToFile(streamFileWork, false))
                {
                    return streamFileWork;
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        public static NorroFenOptions LoadGameOptionsFromStreamWork(
            SvFileStoreWork streamFileWork, int DefaultTitleSafeAreaX)
        {
            // Defaults are filled in first, so an unfinished load or a short record still returns
            // a complete set of values.
            NorroFenOptions savedGameOptions = new NorroFenOptions(DefaultTitleSafeAreaX);

            // This could be call BEFORE the LOAD of  the "File.GameOptions" is completed
            // if you don't wait until it is completed before calling this.
            // So lock this and wait if done from within th function

            SvFileStoreWork key = streamFileWork;
            // Monitor.Enter throws ArgumentNullException on null, so a null from
            // StartLoadGameOptionsFromFile must not reach this point; the lock is held until the
            // finally block.
            Monitor.Enter(key);
            try
            {

                // If the work is not done when the lock is taken, decoding and checks are skipped
                // and plain constructor defaults come back; this method does not poll for
                // completion.
                if (streamFileWork.workDone)
                {
                    // A short or damaged record throws partway through; fields read so far keep
                    // their file values, the rest keep defaults, and the range checks below still
                    // run.
                    try
                    {
                        // Reads begin at the stream's current position and must follow
                        // SaveGameOptionsToFile's write order exactly; 16-bit values widen to the
                        // field types and doubles narrow back to float.
                        BinaryReader gameOptionsBinaryReader = new BinaryReader(streamFileWork.memoryStream);
                        savedGameOptions.titleSafeAreaX = gameOptionsBinaryReader.ReadInt16();
                        savedGameOptions.volumeSoundBackground = (float)gameOptionsBinaryReader.ReadDouble();
                        savedGameOptions.volumeSoundEffect = (float)gameOptionsBinaryReader.ReadDouble();
                        savedGameOptions.playerRotationSensitivity = (float)gameOptionsBinaryReader.ReadDouble();
                        savedGameOptions.playerUpDownInvert = gameOptionsBinaryReader.ReadBoolean();
                        savedGameOptions.typeOf3DView = gameOptionsBinaryReader.ReadInt16();
                        savedGameOptions.gameMapIndex = gameOptionsBinaryReader.ReadInt16();
                        savedGameOptions.gameBotsCount = gameOptionsBinaryReader.ReadInt16();
                        savedGameOptions.gameTimeLimit = gameOptionsBinaryReader.ReadInt16();
                        savedGameOptions.gameKillLimit = gameOptionsBinaryReader.ReadInt16();
                        savedGameOptions.gamePrivateGamerSlots = gameOptionsBinaryReader.ReadInt16();
                        savedGameOptions.gameTypeOfGame = gameOptionsBinaryReader.ReadInt16();
                        savedGameOptions.gameAllowHostMigration = gameOptionsBinaryReader.ReadBoolean();
                        savedGameOptions.gameAllowJoinInProgress = gameOptionsBinaryReader.ReadBoolean();
                        savedGameOptions.gameBotLevel = gameOptionsBinaryReader.ReadInt16();
                        savedGameOptions.gameMissionMapIndex = gameOptionsBinaryReader.ReadInt16();
                        savedGameOptions.gameMissionLevel = gameOptionsBinaryReader.ReadInt16();
                        savedGameOptions.gameMissionAddBots = gameOptionsBinaryReader.ReadBoolean();

                    }
                    catch (Exception)
                    {
                    }

                    // With a default of 40, a stored 25 is kept, while 60 or -40 both become -40.
                    if (savedGameOptions.titleSafeAreaX < 0
                        || savedGameOptions.titleSafeAreaX > DefaultTitleSafeAreaX)
                    {
                        savedGameOptions.titleSafeAreaX = DefaultTitleSafeAreaX;
                        savedGameOptions.titleSafeAreaX *= -1;
                    }

                    // Both volumes are valid from 0 to 1 inclusive, and anything else falls back
                    // to 0.5.
                    if (savedGameOptions.volumeSoundBackground < 0.0f
                        || savedGameOptions.volumeSoundBackground > 1.0f)
                    {
                        savedGameOptions.volumeSoundBackground = 0.5f;
                    }
                    if (savedGameOptions.volumeSoundEffect < 0.0f
                        || savedGameOptions.volumeSoundEffect > 1.0f)
                    {
                        savedGameOptions.volumeSoundEffect = 0.5f;
                    }
                    // Sensitivity must lie in 0.5 to 2.0 inclusive, or it resets to 1.0.
                    if (savedGameOptions.playerRotationSensitivity < 0.5f
                        || savedGameOptions.playerRotationSensitivity > 2.0f)
                    {
                        savedGameOptions.playerRotationSensitivity = 1.0f;
                    }
                    if (savedGameOptions.gameMapIndex < 0
                        || savedGameOptions.gameMapIndex > 5)
                    {
                        savedGameOptions.gameMapIndex = 0;
                    }
                    // An out-of-range count resets to 7, the top of the allowed range.
                    if (savedGameOptions.gameBotsCount < 0
                        || savedGameOptions.gameBotsCount > 7)
                    {
                        savedGameOptions.gameBotsCount = 7;
                    }
                    // The reset value is BOT_LEVEL_PACIFIST, not the constructor's
                    // BOT_LEVEL_NORMAL.
                    if (savedGameOptions.gameBotLevel < NorroFenPlayer.BOT_LEVEL_HIDE
                        || savedGameOptions.gameBotLevel > NorroFenPlayer.BOT_LEVEL_ENEMY_SNIPER)
                    {
                        savedGameOptions.gameBotLevel = NorroFenPlayer.BOT_LEVEL_PACIFIST;
                    }

                    // The upper bound is exclusive here, so 59 is kept and 60 becomes 5.
                    if (savedGameOptions.gameTimeLimit < 0
                        || savedGameOptions.gameTimeLimit >= 60)
                    {
                        savedGameOptions.gameTimeLimit = 5;
                    }
                    // The reset value of 10 differs from the constructor default of 30, and 100 or
                    // more is rejected.
                    if (savedGameOptions.gameKillLimit < 0
                        || savedGameOptions.gameKillLimit >= 100)
                    {
                        savedGameOptions.gameKillLimit = 10;
                    }

                    // Valid slot counts run from 0 to 7.
                    if (savedGameOptions.gamePrivateGamerSlots < 0
                        || savedGameOptions.gamePrivateGamerSlots >= 8)
                    {
                        savedGameOptions.gamePrivateGamerSlots = 0;
                    }
                    if (savedGameOptions.gameTypeOfGame < 0
                        || savedGameOptions.gameTypeOfGame > 1)
                    {
                        savedGameOptions.gameTypeOfGame = 0;
                    }

                    if (savedGameOptions.gameMissionMapIndex < 0
                        || savedGameOptions.gameMissionMapIndex > 5)
                    {
                        savedGameOptions.gameMissionMapIndex = 0;
                    }
                    // Mission level must be 0, 1 or 2; typeOf3DView and the boolean flags get no
                    // check at all.
                    if (savedGameOptions.gameMissionLevel < 0
                        || savedGameOptions.gameMissionLevel > 2)
                    {
                        savedGameOptions.gameMissionLevel = 0;
                    }
                }
            }
            finally
            {
                // Releasing in finally frees the lock even if something above throws.
                Monitor.Exit(key);
            }
            // The struct is returned by value, so the caller has to store it, for example in
            // gameOptions.
            return savedGameOptions;
        }

        public static SvFileStoreWork SaveGameOptionsToFile(NorroFenOptions gameOptions,
            LanveLio.FileSaving_Delegate fileSaveEvent)
        {
            // Starts the streamFileWork to SAVE the gameOptions to "File.GameOptions" as a work stream
            // Returns immediatly with no Delay waiting for the file save
            try
            {
                // fileSaveEvent is handed to the work object, and when it runs is decided by the
                // file store.
                SvFileStoreWork streamFileWork = new SvFileStoreWork(
                    LanveLio.STORAGE_WORK.STORAGE_WORK_SAVE,
                    "GameOptions", new MemoryStream(), fileSaveEvent);
                BinaryWriter gameOptionsBinaryWriter = new BinaryWriter(streamFileWork.memoryStream);
                // titleSafeAreaX and typeOf3DView are narrowed to 16 bits, so values outside the
                // short range wrap.
                gameOptionsBinaryWriter.Write((short)gameOptions.titleSafeAreaX);
                // Floats are widened to double, and the load narrows them back, so each value
                // round-trips exactly.
                gameOptionsBinaryWriter.Write((double)gameOptions.volumeSoundBackground);
                gameOptionsBinaryWriter.Write((double)gameOptions.volumeSoundEffect);
                gameOptionsBinaryWriter.Write((double)gameOptions.playerRotationSensitivity);
                gameOptionsBinaryWriter.Write(gameOptions.playerUpDownInvert);
                gameOptionsBinaryWriter.Write((short)gameOptions.typeOf3DView);
                gameOptionsBinaryWriter.Write(gameOptions.gameMapIndex);
                gameOptionsBinaryWriter.Write(gameOptions.gameBotsCount);
                gameOptionsBinaryWriter.Write(gameOptions.gameTimeLimit);
                gameOptionsBinaryWriter.Write(gameOptions.gameKillLimit);
                gameOptionsBinaryWriter.Write(gameOptions.gamePrivateGamerSlots);
                gameOptionsBinaryWriter.Write(gameOptions.gameTypeOfGame);
                gameOptionsBinaryWriter.Write(gameOptions.gameAllowHostMigration);
                gameOptionsBinaryWriter.Write(gameOptions.gameAllowJoinInProgress);
                gameOptionsBinaryWriter.Write(gameOptions.gameBotLevel);
                gameOptionsBinaryWriter.Write(gameOptions.gameMissionMapIndex);
                gameOptionsBinaryWriter.Write(gameOptions.gameMissionLevel);
                gameOptionsBinaryWriter.Write(gameOptions.gameMissionAddBots);
                // The whole record is in memory before the store is asked to start; a refused
                // start or any exception returns null.
                if (NorroFenFileStore.StartStreamWorkToFile(streamFileWork, false))
                {
                    return streamFileWork;
                }
            }
            catch (Exception)
            {
            }
            return null;
        }
    }
}
