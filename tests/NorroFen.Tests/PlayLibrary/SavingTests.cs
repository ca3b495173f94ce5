/*
 * Writes game options and player profiles through the file store into a throwaway temp folder and
 * reads them back, waiting on each background work item before using it. It also checks that an
 * out-of-range option is replaced on load, that trial mode blocks the profile save, and that only
 * the local profile is stored. The finally block restores the store folder and the trial flag that
 * other tests share.
 */
using System.IO;
using System.Threading;
using LanveLio;
using Microsoft.Xna.Framework.GamerServices;
using NorroFenPlayLibrary;
using Xunit;

namespace NorroFen.Tests.PlayLibrary
{
    [Collection("LanveLio map")]
    public class SavingTests
    {
        /// <summary>
        /// Spins under the work object's lock until its workDone flag is set. It gives up after 5 s
        /// and returns the work either way.
        /// </summary>
        static SvFileStoreWork WaitFor(SvFileStoreWork work)
        {
            Assert.NotNull(work);
            SpinWait.SpinUntil(() => { lock (work) return work.workDone; }, 5000);
            return work;
        }

        [Fact]
        public void OptionsAndProfilesAreWrittenAndReadBack()
        {
            string userFolder = NorroFenFileStore.storeFolder;
            // A random folder name keeps the test away from the real store and from leftovers of
            // any earlier run.
            NorroFenFileStore.storeFolder = Path.Combine(Path.GetTempPath(), "norrofen-play-" + Path.GetRandomFileName());
            try
            {
                NorroFenOptions options = new NorroFenOptions(40);
                options.volumeSoundEffect = 0.25f;
                options.gameMapIndex = 3;
                options.gameBotLevel = 4;
                options.gameMissionAddBots = true;
                options.gameKillLimit = 250;        // out of range: read back as 10
                WaitFor(NorroFenOptions.SaveGameOptionsToFile(options, null));
                NorroFenOptions read = NorroFenOptions.LoadGameOptionsFromStreamWork(WaitFor(NorroFenOptions.StartLoadGameOptionsFromFile()), 0);
                Assert.Equal(0.25f, read.volumeSoundEffect);
                Assert.Equal(3, read.gameMapIndex);
                Assert.Equal(4, read.gameBotLevel);
                Assert.True(read.gameMissionAddBots);
                Assert.Equal(10, read.gameKillLimit);

                SvPlayerProfiles.playersProfileList.Clear();
                SvProfileData local = SvPlayerProfiles.GetProfileForLocalPlayer("Gamer", PLAYERTYPE.LOCAL);
                local.playerRank = 12;
                local.playerMedals = (int)(RANK_MEDALS.BUNGE | RANK_MEDALS.DONARIUM);
                local.playerOverAllScore = 4321;
                SvPlayerProfiles.GetProfileForRemotePlayer("Visitor");
                Assert.True(Guide.IsTrialMode);
                // Trial mode is on at this point, so the save returns null instead of a work item.
                Assert.Null(SvPlayerProfiles.SavePlayerProfilesToFile(null));      // a trial saves nothing
                Guide.SimulateTrialMode = false;
                WaitFor(SvPlayerProfiles.SavePlayerProfilesToFile(null));

                SvPlayerProfiles.LoadPlayerProfilesFromStreamWork(WaitFor(SvPlayerProfiles.StartLoadPlayerProfilesFromFile()));
                SvProfileData back = Assert.Single(SvPlayerProfiles.playersProfileList);     // remote profiles stay unsaved
                Assert.Equal("Gamer", back.name);
                Assert.Equal(12, back.playerRank);
                Assert.Equal(5, back.playerMedals);
                Assert.Equal(4321, back.playerOverAllScore);
            }
            finally
            {
                // Trial mode goes back on even when an assertion fails, so the static flag is left
                // as other tests found it.
                Guide.SimulateTrialMode = true;
                Directory.Delete(NorroFenFileStore.storeFolder, true);
                NorroFenFileStore.storeFolder = userFolder;
            }
        }
    }
}
