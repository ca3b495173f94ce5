/*
 * Adds score to one player and checks the rank reached, the score still needed for the next rank
 * and the cap at the highest rank. It also checks that a low score does not lower a rank already
 * held.
 */
using NorroFenPlayLibrary;
using Xunit;

namespace NorroFen.Tests.PlayLibrary
{
    [Collection("PlayLibrary statics")]
    public class RankTests
    {
        [Fact]
        public void RankRisesWithTheOverallScoreAndNeverFalls()
        {
            NorroFenPlayer.settingTypeOfGame = GAMETYPE.DEATHMATCH;
            SvRanks.CreateRankList(new NoContent());
            NorroFenPlayer player = TestPlayers.Make(PLAYERTYPE.BOT, 3);

            player.AddScore("", 99, false, false);
            Assert.Equal(0, player.playerRank);
            player.AddScore("", 1001, false, false);     // 1100: past Sergeant (1000), short of 1200
            Assert.Equal(5, player.playerRank);
            Assert.Equal(100, SvRanks.GetScoreToNextRank(player.playerOverAllScore));
            player.AddScore("", 20000, false, false);
            Assert.Equal(SvRanks.maxRank, player.playerRank);

            // A current rank of 7 with a score of 0 is expected to stay at 7.
            Assert.Equal(7, SvRanks.GetRankFromScore(7, 0));
        }
    }
}
