/*
 * These tests drive the game's front end through GameDriver. Each test starts its own game in a
 * using block, runs it frame by frame, types keys and reads private fields by reflection, then
 * asserts which screen or menu page is on show. The options and customize tests start the game
 * twice on one folder, so the second start reads what the first one saved. The trial flag on Guide
 * is static, so the test that clears it sets it back in a finally block.
 */
using System;
using System.Reflection;
using System.IO;
using System.Linq;
using LanveLio;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using NorroFenPlayLibrary;
using Xunit;

namespace NorroFen.Tests.Start
{
    public class FrontEndTests
    {
        /// <summary>
        /// Read anew on each access, so after a transition this returns the new screen rather than
        /// the one seen earlier.
        /// </summary>
        static SvScreenBase Screen => SvScreenManager.instance.currentScreen;
        /// <summary>
        /// Only works while the current screen has a selectedMenu field, which means a menu screen;
        /// the cast gives the page on show.
        /// </summary>
        static SvMenuItem Menu => (SvMenuItem)GameDriver.Field(Screen, "selectedMenu");
        /// <summary>
        /// A new folder on each call. A test that calls this once and starts twice on the result
        /// shares its files only between those starts.
        /// </summary>
        static string TempFolder() => Path.Combine(Path.GetTempPath(), "NorroFenTests", Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Presses each key in turn, each with its own hold and release. GameDriver.Press with
        /// several keys would hold them all at once as one chord.
        /// </summary>
        static void Press(SvMainGame game, params Keys[] keys)
        {
            foreach (Keys key in keys)
                GameDriver.Press(game, key);
        }

        // Each screen tells a key from its time-out (splash 3 s, title 6 s) by the time it has
        // counted; the test holds that count at zero until the key, so only the key can move on.
        [Fact]
        public void SplashAndTitleGoOnWhenSpaceIsPressed()
        {
            using (SvMainGame game = GameDriver.Start())
            {
                // The splash screen keeps its elapsed time in this private field.
                FieldInfo counted = typeof(SvSplashScreen).GetField("timoutScreen", BindingFlags.Instance | BindingFlags.NonPublic);
                // Waits until that count is above zero, which shows the splash itself is running
                // and counting, with a 30 second bound.
                GameDriver.RunUntil(game, () => Screen is SvSplashScreen && (TimeSpan)counted.GetValue(Screen) > TimeSpan.Zero, 30);
                SvScreenBase splash = Screen;
                // With the count at zero, the time-out cannot fire during the frames of the key
                // press.
                counted.SetValue(splash, TimeSpan.Zero);
                GameDriver.Press(game, Keys.Space);
                // Space has only queued the title in the manager's newScreen, and the current
                // screen has not changed yet.
                Assert.Equal("SvTitleScreen", GameDriver.Field(SvScreenManager.instance, "newScreen").GetType().Name);
                // The count was still under the 3 second time-out, so the key and not the timer
                // moved the splash on.
                Assert.True(((TimeSpan)counted.GetValue(splash)).Seconds < 3);
                GameDriver.RunUntil(game, () => Screen.GetType().Name == "SvTitleScreen", 30);

                SvScreenBase title = Screen;
                // Looked up on the title's own runtime type, because the field read before belongs
                // to SvSplashScreen.
                counted = title.GetType().GetField("timoutScreen", BindingFlags.Instance | BindingFlags.NonPublic);
                GameDriver.RunUntil(game, () =>
                {
                    // Zeroed on every frame while the loader works, up to 90 seconds, so the title
                    // cannot time out before the resources reach COMM.
                    counted.SetValue(title, TimeSpan.Zero);
                    return NorroFenWorld.loadedResources >= LOADED.COMM;
                }, 90);
                // Two spare frames: if the title moved on by itself, the Same check below would
                // fail.
                GameDriver.Frames(game, 2);
                Assert.Same(title, Screen);
                GameDriver.Press(game, Keys.Space);
                Assert.IsType<SvMenuScreen>(Screen);
                Assert.True(((TimeSpan)counted.GetValue(title)).Seconds < 6);
            }
        }

        // One session: the root menu moves and wraps, enters Credit and its pages and comes back,
        // and Escape at the root opens the exit page, where Space quits.
        [Fact]
        public void MenuMovesEntersCreditPagesBacksOutAndExitQuits()
        {
            // StartToMainMenu has already left a first start's Screen Area page, so the root list
            // is on show.
            using (SvMainGame game = GameDriver.StartToMainMenu())
            {
                bool exiting = false;
                game.Exiting += (sender, args) => exiting = true;
                // The root order while in trial mode and signed out; the focus starts on the first
                // entry.
                Assert.Equal(new[] { MenuId.UnlockFullGame, MenuId.DeathMatch, MenuId.Mission, MenuId.Customize, MenuId.Options, MenuId.CreditMenu, MenuId.Exit },
                    Menu.childMenuItems.Select(item => item.menuId));
                Assert.Equal(MenuId.UnlockFullGame, Menu.focusMenuId);
                Press(game, Keys.Down);
                Assert.Equal(MenuId.DeathMatch, Menu.focusMenuId);
                // Up from DeathMatch reaches Get Full Game, and the second Up wraps to the last
                // entry, Exit.
                Press(game, Keys.Up, Keys.Up);
                Assert.Equal(MenuId.Exit, Menu.focusMenuId);

                // Credits scrolls, Review Game is a page; B goes back one level.
                Press(game, Keys.Up, Keys.Enter, Keys.Enter);
                // Up from Exit gives Credit, the first Enter opens it and the second opens
                // Credits, its first entry.
                Assert.Equal(MenuId.Credits, Menu.menuId);
                // The credit text scrolls upward, so its Y drops over the 10 frames.
                float top = ((Vector2)GameDriver.Field(Screen, "creditPosition")).Y;
                GameDriver.Frames(game, 10);
                Assert.True(((Vector2)GameDriver.Field(Screen, "creditPosition")).Y < top);
                Press(game, Keys.B);
                Assert.Equal(MenuId.CreditMenu, Menu.menuId);

                // Tell A Friend signs a LIVE gamer in first (which rebuilds the root menu), then
                // opens the message and comes straight back to Credit.
                Press(game, Keys.Down, Keys.Enter);
                // Down moves to Tell A Friend; entering it signed in a LIVE gamer on pad one.
                Assert.True(Gamer.SignedInGamers[PlayerIndex.One].IsSignedInToLive);
                // Signing in rebuilt the root menu, and the page with id Empty is on show.
                Assert.Equal(MenuId.Empty, Menu.menuId);
                // Up twice reaches Credit on the rebuilt root, and Down, Enter picks Tell A Friend
                // again, which returns to Credit with its focus kept.
                Press(game, Keys.Up, Keys.Up, Keys.Enter, Keys.Down, Keys.Enter);
                Assert.Equal(MenuId.CreditMenu, Menu.menuId);
                Assert.Equal(MenuId.TellAFriend, Menu.focusMenuId);
                Press(game, Keys.Down, Keys.Enter);
                Assert.Equal(MenuId.ReviewGame, Menu.menuId);
                // A few frames so the Review Game page draws before B leaves it.
                GameDriver.Frames(game, 5);
                // After B, the entry below Review Game, once entered, leads back to the root.
                Press(game, Keys.B, Keys.Down, Keys.Enter);
                Assert.Equal(MenuId.Empty, Menu.menuId);

                // Escape at the root opens the exit page without quitting; only Space there raises
                // Exiting.
                Press(game, Keys.Escape);
                Assert.Equal(MenuId.Exit, Menu.menuId);
                Assert.False(exiting);
                Press(game, Keys.Space);
                Assert.True(exiting);
            }
        }

        // Sign In (DeathMatch, shown while signed out) signs a local gamer in; Get Full Game opens
        // the marketplace, which buys nothing, so the trial and its locks stay.
        [Fact]
        public void SignInSignsAGamerInAndGetFullGameLeavesTheTrial()
        {
            using (SvMainGame game = GameDriver.StartToMainMenu())
            {
                // Down moves to the DeathMatch slot. Entering it while signed out shows a page
                // focused on Sign In.
                Press(game, Keys.Down, Keys.Enter);
                Assert.Equal(MenuId.SignIn, Menu.focusMenuId);
                Press(game, Keys.Enter);
                // The sign-in is local, not LIVE, and the first gamer tag is Gamer1.
                Assert.False(Gamer.SignedInGamers[PlayerIndex.One].IsSignedInToLive);
                Assert.Equal("Gamer1", SvPlayerStatus.GetSignedInGamerTag());
                Assert.Equal(MenuId.Empty, Menu.menuId);
                // Once signed in, the DeathMatch page focuses its network entry instead.
                Press(game, Keys.Down, Keys.Enter);
                Assert.Equal(MenuId.XboxLIVENetwork, Menu.focusMenuId);

                // B leaves, and Up and Enter open Get Full Game. The marketplace buys nothing, so
                // trial mode holds and the root returns with the same focus.
                Press(game, Keys.B, Keys.Up, Keys.Enter);
                Assert.True(Guide.IsTrialMode);
                Assert.Equal(MenuId.Empty, Menu.menuId);
                Assert.Equal(MenuId.UnlockFullGame, Menu.focusMenuId);
                // The key sequence ends on the root with the focus again on Get Full Game.
                Press(game, Keys.Down, Keys.Enter, Keys.Enter);
                Assert.Equal(MenuId.Empty, Menu.menuId);
                Assert.Equal(MenuId.UnlockFullGame, Menu.focusMenuId);
            }
        }

        // The first start finds no options, so Screen Area opens by itself at the widest margin.
        // Screen Area and Audio save on B; the 3D mode goes with that save. The next start uses them.
        [Fact]
        public void OptionsPagesChangeSaveAndAreUsedAtTheNextStart()
        {
            // One folder for both starts, so the second start reads the first start's saved
            // options.
            string folder = TempFolder();
            int margin;
            using (SvMainGame game = GameDriver.Start(folder))
            {
                GameDriver.RunUntil(game, () => Screen is SvMenuScreen, 90);
                Assert.Equal(MenuId.ScreenSafeArea, Menu.menuId);
                // The page is the Hide type, so its settings page is drawn rather than an empty
                // list.
                Assert.Equal(MenuItemType.Hide, Menu.itemType);     // drawn as its page, not as an empty list
                // A start with no saved options uses the widest margin, 128.
                Assert.Equal(128, SvScreenManager.instance.titleSafeArea.X);
                // Left lowers the margin, which widens NorroFenLib's safe area past 1024.
                Press(game, Keys.Up, Keys.Left);
                int grown = SvScreenManager.instance.titleSafeArea.X;
                Assert.True(grown < 128 && NorroFenLib.titleSafeArea.Width > 1024);
                Press(game, Keys.Down);
                // Down raises the margin again, above the grown value; this value is the one
                // saved.
                margin = SvScreenManager.instance.titleSafeArea.X;
                Assert.True(margin > grown);
                Press(game, Keys.B);
                Assert.Equal(MenuId.Empty, Menu.menuId);

                // Four Downs from Get Full Game reach Options (index 4); three more inside it
                // reach the 3D display row.
                Press(game, Keys.Down, Keys.Down, Keys.Down, Keys.Down, Keys.Enter, Keys.Down, Keys.Down, Keys.Down, Keys.Enter);
                Assert.Equal(MenuId.DDDDisplay, Menu.menuId);
                Press(game, Keys.Down);
                // Down on the 3D page selects mode 1; the save on B later carries it.
                Assert.Equal(1, NorroFenOptions.gameOptions.typeOf3DView);
                Press(game, Keys.B, Keys.Up, Keys.Enter);
                Assert.Equal(MenuId.Controls, Menu.menuId);
                GameDriver.Frames(game, 5);
                // B, Up and Enter open Audio. Left lowers one volume, then Down moves to the next
                // row and Right raises it twice.
                Press(game, Keys.B, Keys.Up, Keys.Enter, Keys.Left, Keys.Down, Keys.Right, Keys.Right);
                Assert.Equal(MenuId.Audio, Menu.menuId);
                Assert.Equal(0.45f, SvSoundPlayList.volumeSoundBackground, 3);
                Assert.Equal(0.6f, SvSoundPlayList.volumeSoundEffect, 3);
                // B saves both volumes and returns to the Options list.
                Press(game, Keys.B);
                Assert.Equal(MenuId.Options, Menu.menuId);
            }
            using (SvMainGame game = GameDriver.Start(folder))
            {
                GameDriver.RunUntil(game, () => Screen is SvMenuScreen, 90);
                // Saved options were found, so this start opens the root directly.
                Assert.Equal(MenuId.Empty, Menu.menuId);
                Assert.Equal(margin, NorroFenLib.titleSafeArea.X);
                Assert.Equal(0.45f, NorroFenOptions.gameOptions.volumeSoundBackground, 3);
                Assert.Equal(0.6f, SvSoundPlayList.volumeSoundEffect, 3);
                Assert.Equal(1, NorroFenOptions.gameOptions.typeOf3DView);

                // The play screen lays its views out by the mode: one local player gets a stereo pair
                // of half-width views, inside the saved margin.
                SvScreenBase play = (SvScreenBase)Activator.CreateInstance(typeof(SvMenuScreen).Assembly.GetType("NorroFen.NorroFenPlayScreen"));
                play.screenManager = SvScreenManager.instance;
                play.LoadContent();
                NorroFenRenderTarget target = (NorroFenRenderTarget)GameDriver.Field(play, "renderTarget");
                // Mode 1 with one local player gives the stereo pair layout.
                Assert.Equal(NorroFenRenderTarget.VIEWOPTION.ONEPLAYER_3D_VLVR, GameDriver.Field(target, "typeOfView"));
                Assert.Equal(640, target.playerViewPort[0].viewPort.Width);
                // Each eye's view takes half the saved margin, with integer division; for example,
                // a margin of 120 gives 60.
                Assert.Equal(margin / 2, target.playerViewPort[0].safeArea.X);
            }
        }

        // Customize writes to the gamer's profile, saved on B only out of trial mode; the next start
        // reads it back, and Erase (A, Y, A) clears and saves options and profiles.
        [Fact]
        public void CustomizeSavesTheProfileOutOfTrialAndEraseClearsIt()
        {
            string folder = TempFolder();
            // The finally restores trial mode, which is static and would otherwise stay off for
            // later tests.
            try
            {
                using (SvMainGame game = GameDriver.StartToMainMenu(folder))
                {
                    // Three Downs reach Customize from Get Full Game.
                    Press(game, Keys.Down, Keys.Down, Keys.Down, Keys.Enter);
                    Assert.Equal(MenuId.Customize, Menu.menuId);
                    // The page edits this profile object in place, so the asserts below read the
                    // edits directly.
                    SvProfileData profile = (SvProfileData)GameDriver.Field(Screen, "currentProfile");
                    Assert.Equal("Control1", profile.name);
                    // Right, Down, Left and Right change four rows in turn: sensitivity, invert,
                    // vibration and skin. B then leaves the page.
                    Press(game, Keys.Right, Keys.Down, Keys.Right, Keys.Down, Keys.Left, Keys.Down, Keys.Right, Keys.B);
                    Assert.Equal(1.05f, profile.playerRotationSensitivity, 3);
                    Assert.True(profile.playerUpDownInvert);
                    Assert.False(profile.playerVibration);
                    Assert.Equal(1, profile.playerSkinType);
                    GameDriver.Frames(game, 30);
                    // Thirty frames pass without a profiles file, because B saves nothing in trial
                    // mode.
                    Assert.False(File.Exists(Path.Combine(folder, "PlayerProfiles")));

                    // Out of trial the root loses Get Full Game and keeps the focus. The page draws
                    // the rank and medals too.
                    Guide.SimulateTrialMode = false;
                    // Set directly so the page has a rank, medals and score to draw, and the save
                    // has them to carry.
                    profile.playerRank = 12;
                    // The combined flags come back as 5 after the reload.
                    profile.playerMedals = (int)(RANK_MEDALS.BUNGE | RANK_MEDALS.DONARIUM);
                    profile.playerOverAllScore = 4321;
                    GameDriver.Frames(game, 2);
                    // Out of trial the root drops Get Full Game, but the focus stays on Customize.
                    Assert.Equal(MenuId.Customize, Menu.focusMenuId);
                    Press(game, Keys.Enter);
                    GameDriver.Frames(game, 5);
                    Press(game, Keys.B);
                    // The save may complete over later frames, so this waits up to 5 seconds for
                    // the file.
                    GameDriver.RunUntil(game, () => File.Exists(Path.Combine(folder, "PlayerProfiles")), 5);
                }
                using (SvMainGame game = GameDriver.StartToMainMenu(folder))
                {
                    GameDriver.Frames(game, 2);
                    // The second start has loaded the saved profiles, and this reads the one named
                    // Control1.
                    SvProfileData back = SvPlayerProfiles.GetProfileExisting("Control1", PLAYERTYPE.LOCAL);
                    Assert.Equal(1.05f, back.playerRotationSensitivity, 3);
                    Assert.Equal((true, false, 1), (back.playerUpDownInvert, back.playerVibration, back.playerSkinType));
                    Assert.Equal((12, 5, 4321), (back.playerRank, back.playerMedals, back.playerOverAllScore));
                    Press(game, Keys.Down, Keys.Down, Keys.Enter);
                    // Entering Customize copies the profile's invert setting into the game
                    // options.
                    Assert.True(NorroFenOptions.gameOptions.playerUpDownInvert);

                    Press(game, Keys.B, Keys.Down, Keys.Enter, Keys.Down, Keys.Down, Keys.Down, Keys.Down, Keys.Enter, Keys.Space, Keys.Y);
                    Assert.Equal(MenuId.EraseGame, Menu.menuId);
                    // Before the confirming Space the erase has changed nothing, and the same
                    // profile object is still held.
                    Assert.Same(back, SvPlayerProfiles.GetProfileExisting("Control1", PLAYERTYPE.LOCAL));
                    Press(game, Keys.Space);
                    Assert.Equal(MenuId.Options, Menu.menuId);
                    // Confirming resets the profile in place and clears the safe area margin to 0.
                    Assert.Equal(0, SvPlayerProfiles.GetProfileExisting("Control1", PLAYERTYPE.LOCAL).playerRank);
                    Assert.Equal(0, NorroFenLib.titleSafeArea.X);
                }
                // With the game disposed, the files are read straight from the store to check what
                // the erase saved.
                SvPlayerProfiles.LoadPlayerProfilesFromStreamWork(Loaded(SvPlayerProfiles.StartLoadPlayerProfilesFromFile()));
                Assert.Empty(SvPlayerProfiles.playersProfileList);
                // The reloaded options carry the cleared margin of 0.
                Assert.Equal(0, NorroFenOptions.LoadGameOptionsFromStreamWork(Loaded(NorroFenOptions.StartLoadGameOptionsFromFile()), 128).titleSafeAreaX);
            }
            finally
            {
                Guide.SimulateTrialMode = true;
            }
        }

        /// <summary>
        /// Waits up to 5 seconds for the store's worker to mark the work done, reading the flag
        /// under the work's own lock. The work is returned even if that time runs out.
        /// </summary>
        static SvFileStoreWork Loaded(SvFileStoreWork work)
        {
            System.Threading.SpinWait.SpinUntil(() => { lock (work) return work.workDone; }, 5000);
            return work;
        }
    }
}
