using System;
using System.Diagnostics;
using System.IO;
using LanveLio;
using Xunit;

namespace NorroFen.Tests.Start
{
    public class StartTests
    {
        // The start runs in real time: the black screen, the splash (3 s), the title (6 s, after
        // the loader has reached COMM) and the fades between them.
        [Fact]
        public void StartGoesFromBlackScreenThroughSplashAndTitleToMainMenu()
        {
            using (SvMainGame game = GameDriver.Start())
            {
                bool splashSeen = false, titleSeen = false;
                GameDriver.RunUntil(game, () =>
                {
                    splashSeen |= SvScreenManager.instance.currentScreen is SvSplashScreen;
                    titleSeen |= SvScreenManager.instance.currentScreen?.GetType().Name == "SvTitleScreen";
                    return SvScreenManager.instance.currentScreen is SvMenuScreen;
                }, 90);
                Assert.True(splashSeen && titleSeen);
                Assert.IsType<SvMenuScreen>(SvScreenManager.instance.currentScreen);
                Assert.True(NorroFenWorld.loadedResources >= LOADED.COMM);
                // The menu itself, past its loading page, runs and draws.
                for (int i = 0; i < 30; i++)
                    game.RunOneFrame();
            }
        }
    }
}
