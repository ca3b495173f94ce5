using System;
using System.IO;
using System.Linq;
using System.Reflection;
using LanveLio;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using NorroFen;
using NorroFenPlayLibrary;
using Xunit;
using static NorroFen.Tests.Start.GameDriver;

namespace NorroFen.Tests.Start
{
    public class MissionTests
    {
        static bool Running => SvScreenManager.instance.currentScreen?.GetType().Name == "NorroFenPlayScreen" && NorroFenWorld.gameState == WORLDSTATE.RUNNING;

        /// <summary>
        /// Mission, Local, each setting row moved right the given times, Start Mission, X in the lobby;
        /// first, if asked, the deathmatch map is left on Freight (locked at rank 0).
        /// </summary>
        static SvMainGame StartLocalMission(string folder, int mapRight, int levelRight, int botsRight, bool lockedDeathmatchMap = false)
        {
            SvMainGame game = GameDriver.StartToMainMenu(folder);
            if (lockedDeathmatchMap)
            {
                GameDriver.SelectMenu(game, MenuId.DeathMatch);
                GameDriver.SelectMenu(game, MenuId.LocalPlay);
                GameDriver.SelectMenu(game, MenuId.GameMap);
                GameDriver.Press(game, Keys.Right);
                GameDriver.Press(game, Keys.B);
                GameDriver.Press(game, Keys.B);
                Assert.Equal((short)MapListOrder.Freight, NorroFenOptions.gameOptions.gameMapIndex);
            }
            GameDriver.SelectMenu(game, MenuId.Mission);
            GameDriver.SelectMenu(game, MenuId.LocalPlay);
            foreach ((MenuId row, int right) in new[] { (MenuId.MissionMap, mapRight), (MenuId.MissionLevel, levelRight), (MenuId.MissionAddBots, botsRight) })
                Setting(game, row, Keys.Right, right);
            GameDriver.SelectMenu(game, MenuId.StartGameLocal);
            Assert.Equal(MenuId.Lobby, MenuPage.menuId);
            GameDriver.Press(game, Keys.X);
            GameDriver.RunUntil(game, () => Running, 120);
            return game;
        }

        static bool OnTeamSpawnPoint(NorroFenPlayer player, int stage)
        {
            return NorroFenWorld.gameWorld.mapGame.mapSpawnPlayerPoints.Any(s => s.optionTeam == stage + 1 &&
                Math.Abs(s.position.X - player.playerPos.X) < 0.01f && Math.Abs(s.position.Z - player.playerPos.Z) < 0.01f);
        }

        /// <summary>
        /// The local player, kept at full health, shoots the enemies (through the bullet hit call) and
        /// walks onto the objectives until the stage ends. The world's worker ticks under the lock taken here.
        /// </summary>
        static void PlayStage(SvMainGame game)
        {
            GameDriver.RunUntil(game, () => InWorld(() =>
                {
                    if (NorroFenWorld.gameState != WORLDSTATE.RUNNING)
                        return true;
                    Me.playerHP = Me.playerMaxHP;       // the enemies' fire is not to end the mission first
                    NorroFenPlayer enemy = NorroFenPlayer.playerList.FirstOrDefault(p => p.playerType == PLAYERTYPE.ENEMY && p.playerState != PLAYERSTATE.DEAD && p.collision.objectActive);
                    short hitId = -1;
                    enemy?.ObjectHitByBulletCallBack(Me, (int)MODELITEM.BULLET, 90, ref hitId, 1000);
                    SvGemItem item = SvGemItem.gemItemList.FirstOrDefault(g => g.gemItemType == MODELITEM.PICKITEM && g.pickItemModelType == NorroFenPlayer.missionLevel.itemType && g.gemItemState == GEMITEMSTATE.ACTIVE);
                    if (item != null)
                        Me.MovePlayerPosition(item.position);
                    return false;
                }), 180);
        }

        // Bunge, Normal, 3 bots; two stages of enemies and bomb charges; the medal is
        // saved to the profile out of trial mode and the game returns to the lobby.
        [Fact]
        public void LocalMissionIsPlayedThroughItsStagesToTheMedal()
        {
            string folder = Path.Combine(Path.GetTempPath(), "NorroFenTests", Guid.NewGuid().ToString("N"));
            try
            {
                Guide.SimulateTrialMode = false;
                using (SvMainGame game = StartLocalMission(folder, 0, 1, 1))
                {
                    NorroFenWorld world = NorroFenWorld.gameWorld;
                    Assert.Equal((GAMETYPE.MISSION, "Maps/Bunge", true, (short)NorroFenPlayer.BOT_LEVEL_NORMAL), (NorroFenWorld.typeOfGame,
                        (string)GameDriver.Field(world, "mapFileName"), (bool)GameDriver.Field(world, "worldNight"), (short)GameDriver.Field(world, "botLevel")));
                    Assert.Equal(new[] { PLAYERTYPE.LOCAL, PLAYERTYPE.BOT, PLAYERTYPE.BOT, PLAYERTYPE.BOT }, NorroFenPlayer.playerList.Where(p => p.teamId == 1 && p.playerMaxHP == 1000).Select(p => p.playerType));
                    Assert.Equal(9, NorroFenPlayer.playerList.Count(p => p.playerType == PLAYERTYPE.ENEMY && p.teamId == 10));
                    Assert.True(OnTeamSpawnPoint(Me, 0));
                    Assert.Equal(("0/20", "0/9"), (NorroFenPlayer.missionLevel.displayStringEnemyCount, NorroFenPlayer.missionLevel.displayStringItemCount));

                    // An enemy brought near the team takes a team-mate in sight as its target and fires.
                    NorroFenPlayer enemy = NorroFenPlayer.playerList.First(p => p.playerType == PLAYERTYPE.ENEMY);
                    InWorld(() => enemy.MovePlayerPosition(NorroFenPlayer.playerList[1].playerPos + new Vector3(8, 0, 0)));
                    GameDriver.RunUntil(game, () => (GameDriver.Field(enemy, "botAttackPlayer") as NorroFenPlayer)?.teamId == 1 && SvBulletShot.bulletList.Count > 0, 30);
                    // Its bullet, shot level from its eye as it aims, hits a team-mate in the head.
                    Assert.Equal(-50, InWorld(() =>
                    {
                        int health = Me.playerHP;
                        enemy.cameraLeftRightAngle = -MathHelper.PiOver2;       // facing +X
                        enemy.cameraUpDownAngle = 0;
                        enemy.MovePlayerPosition(Me.playerPos - new Vector3(5, 0, 0));
                        Vector3 eye = enemy.playerEye, still = Vector3.Zero;
                        SvBulletShot.InitGameStart();
                        SvBulletShot.FireNewBulletShot(MODELITEM.BULLET, ref eye, enemy.cameraLeftRightAngle, 0, 1, 0, 10, enemy, enemy.playerId, 1, ref still, 0, 1, 0);
                        SvBulletShot.ListUpdate(0.02f, NorroFenMap.gameMap);
                        return Me.playerHP - health;
                    }));

                    PlayStage(game);
                    Assert.Equal("Attack 1/2 done", GameDriver.Field(Me, "gameOverText"));
                    GameDriver.RunUntil(game, () => Running, 15);
                    Assert.Equal((1, "0/7"), (NorroFenPlayer.missionLevel.missionIndex, NorroFenPlayer.missionLevel.displayStringItemCount));
                    Assert.True(OnTeamSpawnPoint(Me, 1));

                    PlayStage(game);
                    Assert.Equal("Mission Success", GameDriver.Field(Me, "gameOverText"));
                    Assert.Equal((int)RANK_MEDALS.BUNGE, Me.playerMedals);
                    Assert.Equal(500, Me.playerOverAllScore);
                    GameDriver.RunUntil(game, () => SvScreenManager.instance.currentScreen is SvMenuScreen && MenuPage.menuId == MenuId.Lobby, 20);
                    GameDriver.RunUntil(game, () => File.Exists(Path.Combine(folder, "PlayerProfiles")), 5);
                    Assert.Equal((int)RANK_MEDALS.BUNGE, SvPlayerProfiles.GetProfileExisting("Control1", PLAYERTYPE.LOCAL).playerMedals);
                }
            }
            finally
            {
                Guide.SimulateTrialMode = true;
            }
        }

        // Donarium's last stage (reached from the first, the stage index set ahead) has
        // one boss of 500 HP; shot dead it counts as the boss and respawns as a plain soldier. The
        // player, dead, watches the team-mates and its keys are still read.
        [Fact]
        public void DonariumBossRespawnsAsSoldierAndTheDeadPlayerSpectates()
        {
            using (SvMainGame game = StartLocalMission(null, 2, 1, 1))
            {
                InWorld(() => typeof(NorroFenWorld).GetField("missionIndex", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(NorroFenWorld.gameWorld, 1));
                PlayStage(game);
                GameDriver.RunUntil(game, () => Running, 15);
                NorroFenPlayer boss = NorroFenPlayer.playerList.Single(p => p.enemyBoss);
                Assert.Equal((2, 500, 10), (NorroFenPlayer.missionLevel.missionIndex, boss.playerHP, boss.playerSkinType));
                short hitId = -1;
                InWorld(() => boss.ObjectHitByBulletCallBack(Me, (int)MODELITEM.BULLET, 90, ref hitId, 1000));
                Assert.Equal("1/21", NorroFenPlayer.missionLevel.displayStringEnemyCount);
                GameDriver.RunUntil(game, () => boss.playerState != PLAYERSTATE.DEAD, 30);
                Assert.Equal((false, 100, 8), (boss.enemyBoss, boss.playerHP, boss.playerSkinType));

                InWorld(() => Me.ObjectHitByBulletCallBack(boss, (int)MODELITEM.BULLET, 90, ref hitId, 1000));
                GameDriver.RunUntil(game, () => Me.showSelectTeamPlayerCameraView, 10);
                PLAYERMENU menu = Me.inGameMenu;
                GameDriver.Press(game, Keys.Space);        // the in-game menu opens or closes
                Assert.NotEqual(menu, Me.inGameMenu);
                Assert.True(Running);
            }
        }

        // On the Area-51 mission (started while the deathmatch map is a locked one) the
        // world's events come when due, the big ship and its aliens too, and are shot down; with the
        // whole team dead the mission is lost, back to the lobby.
        [Fact]
        public void MissionEventsAreShotDownAndTheMissionIsLostWhenTheTeamIsDead()
        {
            using (SvMainGame game = StartLocalMission(null, 1, 0, 0, true))
            {
                NorroFenWorld world = NorroFenWorld.gameWorld;
                Assert.Equal("Maps/Navada", GameDriver.Field(world, "mapFileName"));
                InWorld(() =>
                {
                    Me.playerHP = 1000000;     // the enemies' fire, which hits, is not to end the mission before its time
                    foreach (string timer in new[] { "timerBkgExplosionEvent", "timerDroneEvent", "timerDronePlaneEvent", "timerJetPlaneEvent", "timerSpaceShipBigEvent", "timerSpaceShipAlienEvent" })
                        typeof(NorroFenWorld).GetField(timer, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(world, 0f);
                });
                MODELITEM[] events = { MODELITEM.DRONE, MODELITEM.DRONEPLANE, MODELITEM.JETPLANE, MODELITEM.SPACESHIP_BIG };
                GameDriver.RunUntil(game, () => events.All(e => SvGemItem.gemItemList.ToArray().Any(g => g.gemItemType == e)), 20);
                InWorld(() => SvGemItem.gemItemSpaceShipBig.animTimer = 0f);     // the ship stops over the map
                GameDriver.RunUntil(game, () => SvGemItem.gemItemList.ToArray().Any(g => g.gemItemType == MODELITEM.SPACESHIP_ALIEN), 20);

                foreach (MODELITEM shot in new[] { MODELITEM.DRONE, MODELITEM.SPACESHIP_ALIEN })
                {
                    SvGemItem target = SvGemItem.gemItemList.ToArray().First(g => g.gemItemType == shot);
                    short hitId = -1;
                    Assert.True(InWorld(() => target.ObjectHitByBulletCallBack(Me, (int)MODELITEM.BULLET, 50, ref hitId, 1000)));
                    GameDriver.RunUntil(game, () => !SvGemItem.gemItemList.Contains(target), 20);
                }

                // The big ship's descent gives the team 30 s more on the running clock.
                float left = InWorld(() => { NorroFenPlayer.missionLevel.addExtraMissionTime = 30f; return NorroFenWorld.gameTimeCounter; });
                GameDriver.RunUntil(game, () => NorroFenPlayer.missionLevel.addExtraMissionTime == 0, 5);
                Assert.InRange(NorroFenWorld.gameTimeCounter, left + 25, left + 30);

                NorroFenPlayer enemy = NorroFenPlayer.playerList.First(p => p.playerType == PLAYERTYPE.ENEMY);
                InWorld(() => { short hitId = -1; Me.playerHP = Me.playerMaxHP; return Me.ObjectHitByBulletCallBack(enemy, (int)MODELITEM.BULLET, 90, ref hitId, 1000); });
                GameDriver.RunUntil(game, () => InWorld(() => NorroFenWorld.gameState == WORLDSTATE.GAMEOVER), 5);   // read between ticks: the tick sets the texts after the state
                Assert.Equal("Mission failed", GameDriver.Field(Me, "gameOverText"));
                Assert.Equal(PLAYERSTATE.DEAD, Me.playerState);
                GameDriver.RunUntil(game, () => SvScreenManager.instance.currentScreen is SvMenuScreen && MenuPage.menuId == MenuId.Lobby, 20);
            }
            NorroFenObject.useGlobalFogEffect = false;      // Area-51's fog is static
        }
    }
}
