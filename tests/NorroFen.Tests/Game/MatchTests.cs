using System;
using System.Linq;
using LanveLio;
using NorroFen;
using NorroFenPlayLibrary;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;
using static NorroFen.Tests.Start.GameDriver;

namespace NorroFen.Tests.Start
{
    public class MatchTests
    {
        /// <summary>A bullet of shooter hits victim at this height (percent), as SvBulletShot reports it.</summary>
        /// <summary>Then runs check before the world ticks again.</summary>
        static void Shoot(NorroFenPlayer shooter, NorroFenPlayer victim, byte hitPoint, short damage, Action check = null)
        {
            short id = 0;
            GameDriver.InWorld(() => { lock (victim) victim.ObjectHitByBulletCallBack(shooter, (int)MODELITEM.BULLET, hitPoint, ref id, damage); check?.Invoke(); });
        }

        /// <summary>Until both stand on the ground after their spawn.</summary>
        static void Standing(SvMainGame game, params NorroFenPlayer[] players) =>
            GameDriver.RunUntil(game, () => players.All(p => p.playerState != PLAYERSTATE.DEAD && p.playerState != PLAYERSTATE.JUMP && p.position.Y > -5), 20);

        // Kill limit 1 with one bot; the first kill wins, "Victory", game over, and after
        // the results the game returns to the lobby. X there starts the next match, which the time
        // limit ends: the best score (the bot's, for a shot target) wins.
        [Fact]
        public void KillLimitAndTimeLimitEndMatchesWithResultsBackToTheLobby()
        {
            using (SvMainGame game = GameDriver.StartLocalDeathmatch(g =>
            {
                Setting(g, MenuId.BotsCount, Keys.Left, 6);
                Setting(g, MenuId.TimeLimit, Keys.Left, 4);
                Setting(g, MenuId.KillLimit, Keys.Left, 29);
            }))
            {
                GameDriver.Frames(game, 30);
                NorroFenPlayer bot = Assert.Single(NorroFenPlayer.playerBotList);
                Standing(game, Me, bot);
                Shoot(Me, bot, 90, 100);
                GameDriver.RunUntil(game, () => InWorld(() => NorroFenWorld.gameState == WORLDSTATE.GAMEOVER), 5);   // read between ticks: the tick sets the texts after the state
                Assert.Equal(1, Me.playerKills);
                Assert.Equal(Me.playerId, NorroFenWorld.gameWorld.winnerId);
                Assert.Equal("Victory", GameDriver.Field(Me, "gameOverText"));
                Assert.StartsWith("Defeated by ", (string)GameDriver.Field(bot, "gameOverText"));
                GameDriver.RunUntil(game, () => SvScreenManager.instance.currentScreen is SvMenuScreen, 20);
                GameDriver.Frames(game, 10);
                Assert.Equal(MenuId.Lobby, MenuPage.menuId);

                GameDriver.Press(game, Keys.X);
                GameDriver.RunUntil(game, () => NorroFenWorld.gameState == WORLDSTATE.RUNNING && SvScreenManager.instance.currentScreen.GetType().Name == "NorroFenPlayScreen", 120);
                bot = Assert.Single(NorroFenPlayer.playerBotList);
                Assert.InRange(NorroFenWorld.gameTimeCounter, 1f, 60f);
                GameDriver.InWorld(() => { bot.AddScore("", 150, false, false); NorroFenWorld.gameTimeCounter = 0.5f; });
                GameDriver.RunUntil(game, () => InWorld(() => NorroFenWorld.gameState == WORLDSTATE.GAMEOVER), 5);
                Assert.Equal(bot.playerId, NorroFenWorld.gameWorld.winnerId);
                Assert.Equal("Defeated by " + bot.playerName, GameDriver.Field(Me, "gameOverText"));
            }
        }

        // A hit takes HP and flashes the damage overlay; a head kill scores 50 and a
        // kill, pops "+50" and puts killer, victim and headshot in the feed; the dead respawn
        // after 2.5 s with full HP, a death counted.
        [Fact]
        public void HitsKillScoreFeedAndRespawn()
        {
            using (SvMainGame game = GameDriver.StartLocalDeathmatch(g => Setting(g, MenuId.BotsCount, Keys.Left, 6)))
            {
                GameDriver.Frames(game, 30);
                GameDriver.Press(game, Keys.B);
                NorroFenPlayer bot = Assert.Single(NorroFenPlayer.playerBotList);
                Standing(game, Me, bot);
                int hp = 100;
                Shoot(bot, Me, 50, 5, () =>
                {
                    Assert.Equal(hp - 15, Me.playerHP);
                    Assert.True((float)GameDriver.Field(Me, "damagedShow") > 0, "damage overlay");
                });

                long score = Me.playerScore, kills = Me.playerKills, deaths = Me.playerDeaths;
                Shoot(Me, bot, 90, 100, () =>
                {
                    Assert.Equal(PLAYERSTATE.DEAD, bot.playerState);
                    Assert.Equal(score + 50, Me.playerScore);
                    Assert.Equal(kills + 1, Me.playerKills);
                    Assert.Equal("+50", GameDriver.Field(Me, "hitScoreText"));
                    NorroFenHitInfo feed = NorroFenPlayer.hitFeed[0];
                    Assert.Equal((Me.playerName.ToString(), bot.playerName.ToString(), true), (feed.feedPlayer, feed.feedVictim, feed.headShot));
                });

                Shoot(bot, Me, 50, 200, () =>
                {
                    Assert.Equal(PLAYERSTATE.DEAD, Me.playerState);
                    Assert.Equal(deaths + 1, Me.playerDeaths);
                });
                GameDriver.RunUntil(game, () => Me.playerState != PLAYERSTATE.DEAD && bot.playerState != PLAYERSTATE.DEAD, 10);
                Assert.Equal(hp, Me.playerHP);
                Assert.Equal("NorroFenPlayScreen", SvScreenManager.instance.currentScreen.GetType().Name);
            }
        }

        // Esc shows the live scoreboard (the killer first), B closes it; Space opens
        // the player menu, Respawn kills and respawns (a death and a feed entry), Exit Game leaves
        // the match for the lobby.
        [Fact]
        public void ScoreboardPlayerMenuRespawnAndExitGame()
        {
            using (SvMainGame game = GameDriver.StartLocalDeathmatch(g => Setting(g, MenuId.BotsCount, Keys.Left, 6)))
            {
                GameDriver.Frames(game, 30);
                NorroFenPlayer bot = Assert.Single(NorroFenPlayer.playerBotList);
                Standing(game, Me, bot);
                if (Me.inGameMenu == PLAYERMENU.START)     // opens by itself at the first spawn
                    GameDriver.Press(game, Keys.B);
                Shoot(Me, bot, 90, 100);
                GameDriver.Press(game, Keys.Escape);
                Assert.Equal(PLAYERMENU.SCORE, Me.inGameMenu);
                Assert.Equal(new[] { Me.playerId, bot.playerId }, SvHighScoreList.highScoreList.Select(h => h.playerId));
                GameDriver.Press(game, Keys.B);
                Assert.Equal(PLAYERMENU.PLAY, Me.inGameMenu);

                Standing(game, Me);
                long deaths = Me.playerDeaths;
                GameDriver.Press(game, Keys.Space);
                Assert.Equal(PLAYERMENU.START, Me.inGameMenu);
                GameDriver.SelectMenuOf(game, Me, 2);
                Assert.Equal(deaths + 1, Me.playerDeaths);
                Assert.Equal(("", Me.playerName.ToString()), (NorroFenPlayer.hitFeed[0].feedPlayer, NorroFenPlayer.hitFeed[0].feedVictim));    // a skull
                GameDriver.RunUntil(game, () => Me.playerState != PLAYERSTATE.DEAD, 10);

                GameDriver.Press(game, Keys.Space);
                Assert.Equal(PLAYERMENU.START, Me.inGameMenu);
                GameDriver.SelectMenuOf(game, Me, 2);    // the focus stays on Respawn
                GameDriver.RunUntil(game, () => SvScreenManager.instance.currentScreen is SvMenuScreen, 10);
                GameDriver.Frames(game, 10);
                Assert.Equal(MenuId.Lobby, MenuPage.menuId);
            }
        }

        // Walking onto an ammo box refills the primary's spare rounds, an axe and a grenade
        // ("+10"); at a med kit the HUD offers it, and its pick (the pad's X, below the read) heals
        // to full. A thrown axe lands and, walked onto, is picked up again ("Picked Axe"); at a
        // grenade on the ground the HUD offers it, and its pick (the pad's RB) adds one.
        [Fact]
        public void PlayerPicksUpAmmoAxeGrenadeAndMedKit()
        {
            using (SvMainGame game = GameDriver.StartLocalDeathmatch(g => Setting(g, MenuId.BotsCount, Keys.Left, 7)))
            {
                GameDriver.Frames(game, 30);
                Standing(game, Me);
                SvWeapon weapon = Me.playerWeapon;
                int primary = (int)weapon.weaponNumber - 1, axe = (int)WEAPONITEM.WEAPON_HAND_THROWAXE - 1, grenade = (int)WEAPONITEM.WEAPON_HAND_GRENADE - 1;
                GameDriver.InWorld(() =>
                {
                    weapon.bulletSpareCount[primary] = weapon.bulletLoadedCount[axe] = weapon.bulletLoadedCount[grenade] = 0;
                    weapon.bulletsFull[primary] = weapon.bulletsFull[axe] = weapon.bulletsFull[grenade] = false;
                    Vector3 at = Me.position;
                    SvGemItem.AddGemItemAmmoBox(ref at, 0f, SvWeapon.CombineBulletsToInt16(10, 1, 1));
                });
                GameDriver.RunUntil(game, () => weapon.bulletSpareCount[primary] > 0, 5);
                Assert.Equal((10, 1, 1), (weapon.bulletSpareCount[primary], weapon.bulletLoadedCount[axe], weapon.bulletLoadedCount[grenade]));
                Assert.Equal("+10", GameDriver.Field(Me, "addAmmoText"));

                Standing(game, Me);
                GameDriver.InWorld(() =>
                {
                    Me.playerHP = 40;
                    Vector3 at = Me.position;
                    SvGemItem.AddGemItemPickItem(MODELITEM.MEDKIT, ref at, 0f, 1f);
                });
                GameDriver.RunUntil(game, () => Me.ItemToPick == MODELITEM.MEDKIT, 5);
                GameDriver.InWorld(() => { lock (Me) Me.AddPickItem(MODELITEM.MEDKIT); });
                GameDriver.RunUntil(game, () => Me.playerHP == Me.playerMaxHP, 10);

                if (Me.inGameMenu == PLAYERMENU.START)
                    GameDriver.Press(game, Keys.B);
                SvGemItem Lying(MODELITEM type) => SvGemItem.gemItemList.FirstOrDefault(g => (MODELITEM)GameDriver.Field(g, "gemItemType") == type);
                GameDriver.RunUntil(game, () => { Pad(Me, extra: 1); return weapon.bulletLoadedCount[axe] == 0; }, 10);
                GameDriver.RunUntil(game, () => Lying(MODELITEM.THROWAXE) != null, 20);
                GameDriver.InWorld(() => Me.MovePlayerPosition(new Vector3(Lying(MODELITEM.THROWAXE).position.X, Me.position.Y, Lying(MODELITEM.THROWAXE).position.Z)));
                GameDriver.RunUntil(game, () => weapon.bulletLoadedCount[axe] == 1, 5);
                Assert.Null(Lying(MODELITEM.THROWAXE));
                Assert.Equal("Picked Axe", GameDriver.Field(Me, "addAmmoText"));

                GameDriver.InWorld(() =>
                {
                    Vector3 at = Me.position, turn = Vector3.Zero;
                    SvGemItem.AddGemItemGrenade(ref at, ref turn, 10f, Me.playerId, 0);
                });
                GameDriver.RunUntil(game, () => Me.ItemToPick == MODELITEM.GRENADE, 5);
                GameDriver.InWorld(() => { lock (Me) Me.AddExtraWeaponPicked(WEAPONITEM.WEAPON_HAND_GRENADE, 10f); });
                Assert.Equal((2, "Picked Grenade"), (weapon.bulletLoadedCount[grenade], GameDriver.Field(Me, "addAmmoText")));
            }
        }

        // A player spawned at any of the map's spawn points lands and stays on the terrain
        // (a character of the placeholder's old 1-unit size got a 4 mm collision ellipsoid, which
        // sank through the terrain at some of them and died of the fall).
        [Fact]
        public void EverySpawnPointHoldsAPlayerOnTheTerrain()
        {
            using (SvMainGame game = GameDriver.StartLocalDeathmatch(g => Setting(g, MenuId.BotsCount, Keys.Left, 7)))
            {
                NorroFenMap map = NorroFenWorld.gameWorld.mapGame;
                foreach (SvSpawnPoint point in map.mapSpawnPlayerPoints)
                    GameDriver.InWorld(() =>
                    {
                        Me.PlayerSpawn(map, point.position, point.rotation, false);
                        for (int i = 0; i < 120; i++)
                            Me.Update(1 / 60f, map);
                        Assert.InRange(Me.position.Y - map.mapTerrain.GetTerrainHeight(Me.position.X, Me.position.Z), 0f, 0.01f);
                    });
            }
        }

        /// <summary>Draws the bots' per-tick lucky number (of 1000) as 0, which starts none of their random
        /// actions (run, jump, reload, swap, throw, a shot at nothing).</summary>
        class NoLuck : Random
        {
            public override int Next(int max) => max == 1000 ? 0 : base.Next(max);
        }

        // A bot set 8 m from the player, looking past it, finds it by its line-of-sight scan,
        // turns to it, fires its primary at it and moves (its own AI on the world's ticks).
        [Fact]
        public void BotMovesAimsAndShoots()
        {
            Random random = NorroFenLib.random;
            NorroFenLib.random = new NoLuck();
            using (SvMainGame game = GameDriver.StartLocalDeathmatch(g => Setting(g, MenuId.BotsCount, Keys.Left, 6)))
            {
                GameDriver.Frames(game, 30);
                NorroFenPlayer bot = Assert.Single(NorroFenPlayer.playerBotList);
                Standing(game, Me, bot);
                if (Me.inGameMenu == PLAYERMENU.START)
                    GameDriver.Press(game, Keys.B);
                GameDriver.Hold(game, 5, Keys.Down);     // any input ends the hidden spawn
                Vector3 start = Vector3.Zero;
                int primary = 0, rounds = 0;
                GameDriver.InWorld(() =>
                {
                    Vector3 outward = Vector3.Normalize(new Vector3(Me.position.X, 0, Me.position.Z));
                    start = Me.position + outward * 8;
                    bot.PlayerSpawn(NorroFenWorld.gameWorld.mapGame, start, (float)Math.Atan2(-outward.Z, outward.X), false);
                    foreach (var (name, value) in new (string, object)[] { ("botAction", 0), ("botAttackCheck", 0.01f) })
                        bot.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(bot, value);
                    primary = (int)bot.playerWeapon.weaponNumber - 1;
                    rounds = bot.playerWeapon.bulletLoadedCount[primary];
                });
                float Facing() => Vector3.Dot(bot.cameraLookAtFront, Vector3.Normalize(Me.position - bot.position));
                Assert.InRange(Facing(), -0.1f, 0.1f);
                GameDriver.RunUntil(game, () => bot.playerWeapon.bulletLoadedCount[primary] < rounds, 60);
                Assert.True(Facing() > 0.7f, "turned to the player");
                GameDriver.RunUntil(game, () => Vector3.Distance(start, bot.position) > 1f, 20);
            }
            NorroFenLib.random = random;
        }

        // Three more players join the lobby (the Start of pads 2-4, below the pad read, as the
        // lobby adds them); the match shows four views in a 2x2 grid. The play screen picks its layout
        // from the local player count and the 3D-display option: 2 and 3 players stacked (the third
        // beside the second), 3D side by side with a score menu for each half, or a quarter per eye.
        [Fact]
        public void LocalPlayersSplitTheScreenAndThe3DModesDoubleIt()
        {
            using (SvMainGame game = GameDriver.StartLocalDeathmatch(g => Setting(g, MenuId.BotsCount, Keys.Left, 7), g =>
            {
                for (int j = 1; j < 4; j++)
                    NorroFenPlayer.AddPlayerToLobbyList(NorroFenWorld.gameWorld.content, (short)j, NorroFenPlayer.playerLobbyList[0].playerId, SvPlayerStatus.GetSignedInGamerTag((PlayerIndex)j), j);
                GameDriver.Frames(g, 10);
            }))
            {
                GameDriver.Frames(game, 30);
                Assert.Equal(4, NorroFenPlayer.playerLocalList.Count);
                SvScreenBase screen = SvScreenManager.instance.currentScreen;
                Assert.Equal(NorroFenRenderTarget.VIEWOPTION._004_VIEWPORT_4_SPLITTED_MATRIXED, GameDriver.Field(GameDriver.Field(screen, "renderTarget"), "typeOfView"));

                Rectangle s = NorroFenLib.titleSafeArea;
                int w = NorroFenLib.device.PresentationParameters.BackBufferWidth / 2, h = NorroFenLib.device.PresentationParameters.BackBufferHeight / 2;
                Rectangle Quarter(int x, int y) => new Rectangle(x, y, s.Width / 2, s.Height / 2);
                Rectangle top = new Rectangle(s.X, s.Y, s.Width, s.Height / 2), left = new Rectangle(0, 0, w, 2 * h), right = new Rectangle(w, 0, w, 2 * h);
                var players = NorroFenPlayer.playerLocalList.ToList();
                foreach (var (count, mode, view, views) in new[] {
                    (2, 0, NorroFenRenderTarget.VIEWOPTION._002_VIEWPORT_2_SPLITTED_HORIZONTALLY, new[] { top, new Rectangle(s.X, h, s.Width, s.Height / 2) }),
                    (3, 0, NorroFenRenderTarget.VIEWOPTION._003_VIEWPORT_3_SPLITTED_HORIZONTALLY, new[] { top, Quarter(s.X, h), Quarter(w, h) }),
                    (1, 1, NorroFenRenderTarget.VIEWOPTION._010_DOUBLEVIEW_MIRROR_VERTICALLY_SPLIT_TO_2_VIEWPORTS, new[] { left, right }),
                    (2, 1, NorroFenRenderTarget.VIEWOPTION._011_DOUBLEVIEW_MIRROR_TRIANGLE_VERTICALLY_SPLIT_TO_2_VIEWPORTS, new[] { Quarter(s.X, s.Y), Quarter(w, s.Y), Quarter(s.X, h), Quarter(w, h) }),
                    (2, 2, NorroFenRenderTarget.VIEWOPTION._012_DUALVIEW_VERTICALLY_SPLIT_TO_2_VIEWPORTS, new[] { left, right }) })
                    GameDriver.InWorld(() =>
                    {
                        NorroFenOptions.gameOptions.typeOf3DView = mode;
                        NorroFenPlayer.playerLocalList.Clear();
                        NorroFenPlayer.playerLocalList.AddRange(players.Take(count));
                        screen.LoadContent();
                        object target = GameDriver.Field(screen, "renderTarget");
                        Assert.Equal(view, GameDriver.Field(target, "typeOfView"));
                        Assert.Equal(views, GameDriver.Field(target, "rectRenderTarget"));
                        Assert.Equal(mode > 0, GameDriver.Field(screen, "scoreMenuRight") != null);
                    });
                NorroFenOptions.gameOptions.typeOf3DView = 0;
            }
        }
    }
}
