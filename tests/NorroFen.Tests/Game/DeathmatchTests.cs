using System;
using LanveLio;
using NorroFen;
using NorroFenPlayLibrary;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace NorroFen.Tests.Start
{
    public class DeathmatchTests
    {
        // J18/J24: DeathMatch > Local > Start DeathMatch > lobby > X > loading > the match runs.
        [Fact]
        public void KeysReachALocalDeathmatchWithBots()
        {
            using (SvMainGame game = GameDriver.StartLocalDeathmatch())
            {
                GameDriver.Frames(game, 60);
                Assert.Equal("NorroFenPlayScreen", SvScreenManager.instance.currentScreen.GetType().Name);
                Assert.Equal(WORLDSTATE.RUNNING, NorroFenWorld.gameState);
                Assert.Single(NorroFenPlayer.playerLocalList);
                Assert.Equal(7, NorroFenPlayer.playerBotList.Count);
            }
        }
    }
}
