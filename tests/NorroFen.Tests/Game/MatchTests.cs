using System;
using System.Linq;
using LanveLio;
using NorroFen;
using NorroFenPlayLibrary;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace NorroFen.Tests.Start
{
    public class MatchTests
    {
        static NorroFenPlayer Me => NorroFenPlayer.playerLocalList[0];

        static void Setting(SvMainGame game, MenuId row, Keys key, int times)
        {
            GameDriver.SelectMenu(game, row);
            for (int i = 0; i < times; i++)
                GameDriver.Press(game, key);
        }

        /// <summary>A bullet of shooter hits victim at this height (percent), as SvBulletShot reports it.</summary>
        static void Shoot(NorroFenPlayer shooter, NorroFenPlayer victim, byte hitPoint, short damage)
        {
            short id = 0;
            GameDriver.InWorld(() => { lock (victim) victim.ObjectHitByBulletCallBack(shooter, (int)MODELITEM.BULLET, hitPoint, ref id, damage); });
        }

        // J37+J38: kill limit 1 with one bot; the first kill wins, "Victory", game over, and after
        // the results the game returns to the lobby.
        [Fact]
        public void KillLimitEndsTheMatchWithResultsAndReturnsToTheLobby()
        {
            using (SvMainGame game = GameDriver.StartLocalDeathmatch(g =>
            {
                Setting(g, MenuId.BotsCount, Keys.Left, 6);
                Setting(g, MenuId.KillLimit, Keys.Left, 29);
            }))
            {
                GameDriver.Frames(game, 30);
                NorroFenPlayer bot = Assert.Single(NorroFenPlayer.playerBotList);
                Shoot(Me, bot, 90, 100);
                GameDriver.RunUntil(game, () => NorroFenWorld.gameState == WORLDSTATE.GAMEOVER, 5);
                Assert.Equal(1, Me.playerKills);
                Assert.Equal(Me.playerId, NorroFenWorld.gameWorld.winnerId);
                Assert.Equal("Victory", GameDriver.Field(Me, "gameOverText"));
                Assert.StartsWith("Defeated by ", (string)GameDriver.Field(bot, "gameOverText"));
                GameDriver.RunUntil(game, () => SvScreenManager.instance.currentScreen is SvMenuScreen, 20);
                GameDriver.Frames(game, 10);
                Assert.Equal(MenuId.Lobby, GameDriver.MenuPage.menuId);
            }
        }
    }
}
