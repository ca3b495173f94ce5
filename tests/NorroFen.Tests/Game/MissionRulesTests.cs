/*
 * Tests mission and game-mode rules on players, items and the world built directly in code, with
 * no screens or game loop. Each test first sets the shared statics it relies on, such as the game
 * type, mission level, hit feed and player list, and then drives the real hit, pick-up and input
 * methods. The xUnit collection attribute makes these tests run one at a time, apart from others
 * in the same collection, because they all share that static state.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using LanveLio;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using NorroFen;
using NorroFen.Tests.PlayLibrary;
using NorroFenPlayLibrary;
using Xunit;

namespace NorroFen.Tests.Start
{
    [Collection("PlayLibrary statics")]
    public class MissionRulesTests
    {
        /// <summary>
        /// Builds a test player and puts it on a team. Here team 1 holds the local player and the
        /// bots, and team 10 holds the enemies, so whether a hit counts depends on this value.
        /// </summary>
        static NorroFenPlayer Member(PLAYERTYPE type, short id, byte team)
        {
            NorroFenPlayer player = TestPlayers.Make(type, id);
            player.teamId = team;
            return player;
        }

        [Fact]
        public void StageIsDoneOnlyWhenEnemiesBossItemsAndExtraAreDone()
        {
            NorroFenPlayer.settingTypeOfGame = GAMETYPE.MISSION;
            NorroFenPlayer.hitFeed = new List<NorroFenHitInfo>();
            // Assigned to the static mission level, because the hit and pick-up calls below update
            // the stage's counters through that static.
            SvMissionLevel stage = NorroFenPlayer.missionLevel = new SvMissionLevel(2, 300, 1, 1, 1, 1, MODELITEM.WEAPON_FNC, 0,
                "Mission Success", 1000, SvMissionLevel.REWARD_CALENDAR_TSUNAMI);
            NorroFenPlayer me = Member(PLAYERTYPE.LOCAL, 0, 1), bot = Member(PLAYERTYPE.BOT, NorroFenPlayer.PARENT_ID_BOT, 1);
            NorroFenPlayer enemy = Member(PLAYERTYPE.ENEMY, NorroFenPlayer.PARENT_ID_ENEMY, 10);
            NorroFenPlayer boss = Member(PLAYERTYPE.ENEMY, NorroFenPlayer.PARENT_ID_ENEMY + 1, 10);
            boss.enemyBoss = true;
            // Passed by ref to every hit call below; -1 is its starting value.
            short hitId = -1;

            // The bot and the local player are both on team 1, so the hit is refused.
            Assert.False(bot.ObjectHitByBulletCallBack(me, (int)MODELITEM.BULLET, 90, ref hitId, 100));    // no friendly fire
            Assert.True(enemy.ObjectHitByBulletCallBack(bot, (int)MODELITEM.BULLET, 90, ref hitId, 100));
            Assert.Equal("1/2", stage.displayStringEnemyCount);
            Assert.True(boss.ObjectHitByBulletCallBack(bot, (int)MODELITEM.BULLET, 90, ref hitId, 100));
            Assert.Equal("2/2", stage.displayStringEnemyCount);
            Assert.Equal(0, bot.playerScore);                                                                 // no kill score
            // Both enemies are down, but the item is still missing, so the stage is not yet
            // complete.
            Assert.False(stage.MissionLevelSuccessNoExtra());

            bot.AddPickItem(MODELITEM.WEAPON_FNC);
            Assert.Equal("1/1", stage.displayStringItemCount);
            Assert.True(stage.MissionLevelSuccessNoExtra());      // brings the big ship down
            // The full check also needs the extra objective, which ItemExtraDone marks as done.
            Assert.False(stage.MissionLevelSuccess());
            stage.ItemExtraDone();
            Assert.True(stage.MissionLevelSuccess());
        }

        // worldEvents bits: 1 explosions, 2 drones, 4 birds, 8 jets, 16 drone planes, 64 big ship, 128 aliens.
        [Theory]
        [InlineData(GAMETYPE.DEATHMATCH, NorroFenMap.MAPTYPE_PELLICON_TOWN, 1 + 2 + 4 + 8, false)]
        [InlineData(GAMETYPE.MISSION, NorroFenMap.MAPTYPE_PELLICON_TOWN, 1 + 2 + 8, true)]
        [InlineData(GAMETYPE.MISSION, NorroFenMap.MAPTYPE_NAVADA, 1 + 2 + 8 + 16 + 64 + 128, true)]
        public void MapAndGameTypeSwitchTheWorldEventsAndNightOn(GAMETYPE type, short map, int events, bool night)
        {
            // The constructor is skipped, so only the fields that SelectWorldParams sets are
            // meaningful; the private results are then read by name.
            NorroFenWorld world = (NorroFenWorld)RuntimeHelpers.GetUninitializedObject(typeof(NorroFenWorld));
            world.SelectWorldParams(type, map, 3, 2, 0, 0);
            Assert.Equal(events, (int)GameDriver.Field(world, "worldEvents"));
            Assert.Equal(night, (bool)GameDriver.Field(world, "worldNight"));
            // Resets a static flag that the Navada case switches on, so later tests do not inherit
            // it.
            NorroFenObject.useGlobalFogEffect = false;      // Area-51's fog is static
        }

        [Fact]
        public void DroneShotDownInDeathmatchScoresForTheLocalPlayer()
        {
            NorroFenPlayer.settingTypeOfGame = GAMETYPE.DEATHMATCH;
            NorroFenPlayer me = TestPlayers.Make(PLAYERTYPE.LOCAL, 0);
            me.playerRank = 25;        // top rank: no rank-up sound
            // An uninitialized drone with only the fields the hit path reads set by hand.
            SvGemItem drone = (SvGemItem)RuntimeHelpers.GetUninitializedObject(typeof(SvGemItem));
            drone.gemItemType = MODELITEM.DRONE;
            drone.gemItemState = GEMITEMSTATE.ACTIVE;
            drone.itemHP = 100;
            short hitId = -1;

            Assert.True(drone.ObjectHitByBulletCallBack(me, (int)MODELITEM.BULLET, 50, ref hitId, 200));
            Assert.Equal(2, drone.itemHit);        // falls
            // The drone kill is credited to the shooter's score in deathmatch.
            Assert.Equal(150, me.playerScore);
        }

        // Pad-only: RB while dead steps the camera through the living team-mates; the pad read is set below.
        [Fact]
        public void DeadPlayerSpectatesTeamMatesWithRightBumper()
        {
            NorroFenPlayer dead = Member(PLAYERTYPE.LOCAL, 0, 1);
            NorroFenPlayer enemy = Member(PLAYERTYPE.ENEMY, NorroFenPlayer.PARENT_ID_ENEMY, 10);
            NorroFenPlayer first = Member(PLAYERTYPE.BOT, NorroFenPlayer.PARENT_ID_BOT, 1), second = Member(PLAYERTYPE.BOT, NorroFenPlayer.PARENT_ID_BOT + 1, 1);
            // The list order is dead, enemy, first, second. Stepping skips the enemy on team 10,
            // so the first press selects first and the next press selects second.
            NorroFenPlayer.playerList.Clear();
            NorroFenPlayer.playerList.AddRange(new[] { dead, enemy, first, second });
            dead.playerState = PLAYERSTATE.DEAD;
            dead.showSelectTeamPlayerCameraView = true;
            dead.playerInput = (NorroFenInput)RuntimeHelpers.GetUninitializedObject(typeof(NorroFenInput));
            // The private pad state is replaced so that HandleInputCommon reads the right bumper
            // as held.
            FieldInfo pad = typeof(NorroFenInput).GetField("padState", BindingFlags.Instance | BindingFlags.NonPublic);
            pad.SetValue(dead.playerInput, new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, Buttons.RightShoulder));

            Vector2 move = Vector2.Zero, view = Vector2.Zero;
            dead.HandleInputCommon(ref move, ref view, false, false, false, false, 0, 0, 0, 0.02f);
            Assert.Same(first, dead.selectedTeamPlayerCameraView);
            // The button is still held, yet this second call still advances the selection by one
            // more team-mate.
            dead.HandleInputCommon(ref move, ref view, false, false, false, false, 0, 0, 0, 0.02f);
            Assert.Same(second, dead.selectedTeamPlayerCameraView);
            // Empties the shared static list so that later tests start with no players.
            NorroFenPlayer.playerList.Clear();
        }
    }
}
