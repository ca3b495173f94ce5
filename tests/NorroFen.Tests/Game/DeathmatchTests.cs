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
    public class DeathmatchTests
    {
        static void NoBots(SvMainGame game) => Setting(game, MenuId.BotsCount, Keys.Left, 7);

        // DeathMatch > Local > Start DeathMatch > lobby > X > loading > the match runs.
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

        // B in the lobby (the keyboard reads as the first pad, whose B is the menu's back) leaves
        // it for the match settings, all local players with it: the next lobby holds only the first.
        [Fact]
        public void BLeavesTheLobbyForTheSettings()
        {
            using (SvMainGame game = GameDriver.StartToMainMenu())
            {
                GameDriver.SelectMenu(game, MenuId.DeathMatch);
                GameDriver.SelectMenu(game, MenuId.LocalPlay);
                GameDriver.SelectMenu(game, MenuId.StartGameLocal);
                NorroFenPlayer.AddPlayerToLobbyList(NorroFenWorld.gameWorld.content, 1, NorroFenPlayer.playerLobbyList[0].playerId, SvPlayerStatus.GetSignedInGamerTag(PlayerIndex.Two), 1);
                GameDriver.Frames(game, 10);
                Assert.Equal(MenuId.Lobby, GameDriver.MenuPage.menuId);
                GameDriver.Press(game, Keys.B);
                Assert.Equal(MenuId.LocalPlay, GameDriver.MenuPage.menuId);
                GameDriver.SelectMenu(game, MenuId.StartGameLocal);
                Assert.Equal(MenuId.Lobby, GameDriver.MenuPage.menuId);
                Assert.Equal(0, Assert.Single(NorroFenPlayer.playerLobbyList).playerIndex);
            }
        }

        // A map starts from the rank its entry names: Chimera, "Unlocks at Rank 4", at rank 4.
        [Fact]
        public void MapStartsFromTheRankItsEntryNames()
        {
            using (SvMainGame game = GameDriver.StartToMainMenu())
            {
                SvPlayerProfiles.GetProfileForLocalPlayer(SvPlayerStatus.GetSignedInGamerTag(), PLAYERTYPE.LOCAL).playerRank = 4;
                GameDriver.SelectMenu(game, MenuId.DeathMatch);
                GameDriver.SelectMenu(game, MenuId.LocalPlay);
                Setting(game, MenuId.GameMap, Keys.Right, 3);
                Assert.Equal((short)MapListOrder.Chimera, NorroFenOptions.gameOptions.gameMapIndex);
                GameDriver.SelectMenu(game, MenuId.StartGameLocal);
                Assert.Equal(MenuId.Lobby, GameDriver.MenuPage.menuId);
            }
        }

        // Moving, looking and jumping on the terrain; firing, zoom, reload; Y swaps the
        // weapon, the in-game menu queues a loadout; axe, grenade and knife.
        [Fact]
        public void PlayerMovesLooksJumpsShootsSwitchesAndThrows()
        {
            using (SvMainGame game = GameDriver.StartLocalDeathmatch(NoBots))
            {
                GameDriver.Frames(game, 10);
                Assert.Equal(PLAYERMENU.START, Me.inGameMenu);     // opens by itself at the first spawn
                GameDriver.Press(game, Keys.B);
                Assert.Equal(PLAYERMENU.PLAY, Me.inGameMenu);
                Vector3 start = Me.position;
                GameDriver.Hold(game, 40, Keys.Up);
                Assert.True(Vector3.Distance(start, Me.position) > 0.5f, "walked");
                float yaw = Me.cameraLeftRightAngle;
                GameDriver.Hold(game, 20, Keys.LeftShift, Keys.Left);
                Assert.NotEqual(yaw, Me.cameraLeftRightAngle);
                GameDriver.RunUntil(game, () => { Pad(Me, jump: true); return Me.playerState == PLAYERSTATE.JUMP; }, 10);
                GameDriver.Frames(game, 60);

                // Loadout: the menu (Space) queues the next primary, Respawn (Enter) equips it.
                Me.playerRank = 5;
                GameDriver.Press(game, Keys.Space);
                Assert.Equal(PLAYERMENU.START, Me.inGameMenu);
                GameDriver.Press(game, Keys.Right);
                GameDriver.Press(game, Keys.Right);
                Assert.Equal(WEAPONITEM.WEAPON_SNIPER, Me.nextPrimaryValidWeapon);
                GameDriver.SelectMenuOf(game, Me, 2);
                GameDriver.RunUntil(game, () => Me.playerState != PLAYERSTATE.DEAD && Me.playerWeapon.weaponNumber == WEAPONITEM.WEAPON_SNIPER, 20);
                if (Me.inGameMenu == PLAYERMENU.START)
                    GameDriver.Press(game, Keys.B);
                GameDriver.Hold(game, 30, Keys.Down);    // any input ends the hidden spawn
                SvWeapon weapon = Me.playerWeapon;
                int Loaded(WEAPONITEM w) => weapon.bulletLoadedCount[(int)w - 1];

                int full = Loaded(WEAPONITEM.WEAPON_SNIPER);
                GameDriver.RunUntil(game, () => { Pad(Me, fire: 2); return Loaded(WEAPONITEM.WEAPON_SNIPER) == full - 1; }, 5);
                Assert.NotEmpty(SvBulletShot.bulletList);
                GameDriver.Frames(game, 30);
                float fov = Me.cameraFieldOfViewAngle;
                for (int i = 0; i < 8; i++) Pad(Me, zoom: 1);     // the trigger held over 8 reads
                Assert.True(Me.cameraFieldOfViewAngle < fov * 0.5f, "zoomed");
                GameDriver.Frames(game, 20);
                GameDriver.Press(game, Keys.X);
                GameDriver.RunUntil(game, () => Loaded(WEAPONITEM.WEAPON_SNIPER) == full, 10);
                GameDriver.Frames(game, 60);

                GameDriver.Press(game, Keys.Y);
                GameDriver.Frames(game, 60);
                Assert.Equal(WEAPONITEM.WEAPON_PISTOL, weapon.weaponNumber);

                // Axe, grenade, knife: held down until the throw is ready, let go by the frame's own read.
                foreach (var (button, item) in new[] { (1, WEAPONITEM.WEAPON_HAND_THROWAXE), (2, WEAPONITEM.WEAPON_HAND_GRENADE), (3, WEAPONITEM.WEAPON_HAND_KNIFE) })
                {
                    int count = Loaded(item), i = 0;
                    Func<bool> done = () => SvBulletShot.bulletList.Count > 0 || GameDriver.Field(weapon, "animState").ToString().StartsWith("STAB");
                    for (; i < 60 && !done(); i++) { Pad(Me, extra: button); GameDriver.Frames(game, 1); }
                    Assert.True(i < 60, item + " thrown");
                    if (count > 0)
                        Assert.Equal(count - 1, Loaded(item));
                    GameDriver.RunUntil(game, () => SvBulletShot.bulletList.Count == 0, 10);
                }
            }
        }
    }
}
