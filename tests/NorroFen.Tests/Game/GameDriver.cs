using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using LanveLio;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using NorroFenPlayLibrary;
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
        // Each game's window hands MonoGame a new list.
        static List<Keys> heldKeys => (List<Keys>)typeof(Keyboard)
            .GetField("_keys", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);

        /// <summary>Runs to the root menu; a first start's Screen Area page is left with B.</summary>
        public static SvMainGame StartToMainMenu(string folder = null)
        {
            SvMainGame game = Start(folder);
            RunUntil(game, () => SvScreenManager.instance.currentScreen is SvMenuScreen, 90);
            if ((bool)Field(SvScreenManager.instance.currentScreen, "showScreenSafeAreFirstTime"))
                Press(game, Keys.B);
            return game;
        }

        /// <summary>Makes the game and runs its first frame (Initialize, LoadContent); the files are
        /// kept in folder (a new one if null).</summary>
        public static SvMainGame Start(string folder = null)
        {
            NorroFenFileStore.storeFolder = folder ?? Path.Combine(Path.GetTempPath(), "NorroFenTests", Guid.NewGuid().ToString("N"));
            // A game run earlier in this process left the loader stopped and its resources marked
            // loaded (with the content of its own device), the profiles read and gamers signed in.
            NorroFenWorld.exitLoadContentThread = false;
            NorroFenWorld.loadedResources = NorroFenWorld.loadToResources = LOADED.NULL;
            foreach (Type loader in new[] { typeof(SvWeapon), typeof(NorroFenPlayer), typeof(SvSoundPlayList) })
                loader.GetField("contentLoadStage", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, -1);
            typeof(SvMenuScreen).GetField("playerProfilesLoaded", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
            typeof(Gamer).GetField("signedIn", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null,
                Activator.CreateInstance(typeof(SignedInGamerCollection), BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { new SignedInGamer[0] }, null));
            // The menu adds its invite handler to the stand-in's static event at each start.
            typeof(Microsoft.Xna.Framework.Net.NetworkSession).GetField("InviteAccepted", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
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

        /// <summary>A private field of obj, read by reflection.</summary>
        public static object Field(object obj, string name)
        {
            return obj.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(obj);
        }

        /// <summary>The menu page on show.</summary>
        public static SvMenuItem MenuPage => (SvMenuItem)Field(SvScreenManager.instance.currentScreen, "selectedMenu");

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

        /// <summary>The first local player.</summary>
        public static NorroFenPlayer Me => NorroFenPlayer.playerLocalList[0];

        /// <summary>Moves the focus to a setting row and presses the key on it this many times.</summary>
        public static void Setting(SvMainGame game, MenuId row, Keys key, int times)
        {
            SelectMenu(game, row);
            for (int i = 0; i < times; i++)
                Press(game, key);
        }

        /// <summary>Runs one pad action through the code the pad read calls (HandleInputCommon).</summary>
        public static void Pad(NorroFenPlayer player, bool jump = false, int fire = 0, float zoom = 0, int extra = 0)
        {
            Vector2 move = Vector2.Zero, look = Vector2.Zero;
            InWorld(() => { lock (player) player.HandleInputCommon(ref move, ref look, false, jump, false, false, fire, zoom, extra, 1 / 60f); });
        }

        /// <summary>Moves the in-game menu of this player down to the entry and selects it (Enter).</summary>
        public static void SelectMenuOf(SvMainGame game, NorroFenPlayer player, int entry)
        {
            for (int i = 0; i < entry; i++)
                Press(game, Keys.Down);
            Press(game, Keys.Enter);
        }

        /// <summary>Runs code on the match as a frame does: holding the lock the world worker ticks under.</summary>
        public static void InWorld(Action action) => InWorld(() => { action(); return 0; });

        public static T InWorld<T>(Func<T> action)
        {
            typeof(SvMainGame).GetMethod("EnterLoadContentLock", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
            try { return action(); }
            finally { System.Threading.Monitor.Exit(NorroFenLib.lockGDILoadContent); }
        }

        /// <summary>Holds the keys down for this many frames, then lets them go.</summary>
        public static void Hold(SvMainGame game, int frames, params Keys[] keys)
        {
            heldKeys.AddRange(keys);
            Frames(game, frames);
            heldKeys.Clear();
            Frames(game, 3);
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
