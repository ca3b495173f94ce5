using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using LanveLio;
using NorroFen;
using Microsoft.Xna.Framework.Input;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NorroFen.Tests.Start
{
    /// <summary>
    /// Runs SvMainGame frame by frame under Xvfb and types on its keyboard: MonoGame keeps the keys
    /// held down in Keyboard._keys, which its SDL loop fills from the window's key events.
    /// </summary>
    public static class GameDriver
    {
        static readonly List<Keys> heldKeys = (List<Keys>)typeof(Keyboard)
            .GetField("_keys", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);

        public static SvMainGame StartToMainMenu()
        {
            SvMainGame game = Start();
            RunUntil(game, () => SvScreenManager.instance.currentScreen is SvMenuScreen, 90);
            return game;
        }

        /// <summary>Makes the game and runs its first frame (Initialize, LoadContent).</summary>
        public static SvMainGame Start()
        {
            NorroFenFileStore.storeFolder = Path.Combine(Path.GetTempPath(), "NorroFenTests", Guid.NewGuid().ToString("N"));
            // A game run earlier in this process left the loader stopped and its resources marked loaded.
            NorroFenWorld.exitLoadContentThread = false;
            NorroFenWorld.loadedResources = NorroFenWorld.loadToResources = LOADED.NULL;
            SvMainGame game = new SvMainGame();
            game.RunOneFrame();
            return game;
        }

        public static void RunUntil(SvMainGame game, Func<bool> done, double seconds)
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (!done())
            {
                Assert.True(clock.Elapsed < TimeSpan.FromSeconds(seconds), "timed out");
                game.RunOneFrame();
            }
        }

        public static void Frames(SvMainGame game, int count)
        {
            for (int i = 0; i < count; i++)
                game.RunOneFrame();
        }

        static T Field<T>(object owner, string name) => (T)owner.GetType()
            .GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(owner);

        /// <summary>The menu page on show.</summary>
        public static SvMenuItem MenuPage => Field<SvMenuItem>(SvScreenManager.instance.currentScreen, "selectedMenu");

        /// <summary>Moves the focus down to the entry with this id and, unless it is a setting row, selects it.</summary>
        public static void SelectMenu(SvMainGame game, MenuId id)
        {
            for (int i = 0; MenuPage.focusMenuId != id; i++)
            {
                Assert.True(i < 20, "no menu entry " + id);
                Press(game, Keys.Down);
            }
            if (MenuPage.MenuItemExist(id).itemType != MenuItemType.Setting)
                Press(game, Keys.Enter);
        }

        /// <summary>
        /// From the program's start by keys: DeathMatch, Local, the settings (sets these, then Start
        /// DeathMatch), the lobby, X for ready, then the loading until the play screen runs.
        /// </summary>
        public static SvMainGame StartLocalDeathmatch(Action<SvMainGame> settings = null, Action<SvMainGame> lobby = null)
        {
            SvMainGame game = StartToMainMenu();
            SelectMenu(game, MenuId.DeathMatch);
            SelectMenu(game, MenuId.LocalPlay);
            settings?.Invoke(game);
            SelectMenu(game, MenuId.StartGameLocal);
            Assert.Equal(MenuId.Lobby, MenuPage.menuId);
            lobby?.Invoke(game);
            Press(game, Keys.X);
            RunUntil(game, () => SvScreenManager.instance.currentScreen?.GetType().Name == "NorroFenPlayScreen", 120);
            return game;
        }

        /// <summary>Holds the keys down for a few frames, then lets them go.</summary>
        public static void Press(SvMainGame game, params Keys[] keys)
        {
            heldKeys.AddRange(keys);
            Frames(game, 3);
            heldKeys.Clear();
            Frames(game, 3);
        }
    }
}
