/*
 * Hits one player twice through the bullet callback. It checks how the hit height scales damage,
 * what a kill changes in health, state, deaths, the shooter's score and kills, and the hit feed,
 * and that a dead player refuses further hits.
 */
using System.Collections.Generic;
using NorroFenPlayLibrary;
using Xunit;

namespace NorroFen.Tests.PlayLibrary
{
    [Collection("PlayLibrary statics")]
    public class CombatTests
    {
        [Fact]
        public void BodyHitCostsHealthAndHeadshotKillsForFiftyPoints()
        {
            NorroFenPlayer.settingTypeOfGame = GAMETYPE.DEATHMATCH;
            // The game type and the hit feed are static, so both are reset here, and the first
            // entry in the feed is this test's kill.
            NorroFenPlayer.hitFeed = new List<NorroFenHitInfo>();
            NorroFenPlayer shooter = TestPlayers.Make(PLAYERTYPE.BOT, 2);
            NorroFenPlayer victim = TestPlayers.Make(PLAYERTYPE.REMOTE, 1);
            short hitId = -1;

            // body height (31..80): three times the damage
            Assert.True(victim.ObjectHitByBulletCallBack(shooter, (int)MODELITEM.BULLET, 50, ref hitId, 10));
            // 10 damage × 3 = 30, so health drops from 100 to 70.
            Assert.Equal(70, victim.playerHP);
            Assert.Equal(PLAYERSTATE.IDLE, victim.playerState);
            Assert.Equal(1, hitId);

            // head height (above 80): five times the damage
            Assert.True(victim.ObjectHitByBulletCallBack(shooter, (int)MODELITEM.BULLET, 90, ref hitId, 20));
            Assert.Equal(0, victim.playerHP);
            Assert.Equal(PLAYERSTATE.DEAD, victim.playerState);
            Assert.Equal(1, victim.playerDeaths);
            Assert.Equal(50, shooter.playerScore);
            Assert.Equal(1, shooter.playerKills);
            Assert.True(NorroFenPlayer.hitFeed[0].headShot);

            // a corpse takes no more hits
            Assert.False(victim.ObjectHitByBulletCallBack(shooter, (int)MODELITEM.BULLET, 50, ref hitId, 10));
        }
    }
}
