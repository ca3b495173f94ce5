/*
 * Places one mission pick-up at the origin and lets two overlapping players try for it in turn. It
 * checks that only the first takes it and that the mission count rises once.
 */
using System.Runtime.CompilerServices;
using LanveLio;
using Microsoft.Xna.Framework;
using NorroFenPlayLibrary;
using Xunit;

namespace NorroFen.Tests.PlayLibrary
{
    [Collection("PlayLibrary statics")]
    public class ItemTests
    {
        [Fact]
        public void MissionItemIsPickedUpOnce()
        {
            NorroFenPlayer.missionLevel = new SvMissionLevel(0, 300, 0, 0, 2, 0, MODELITEM.ASTECGOLD_PYRAMID, 0, "", 0, 0);
            // These objects are made without running constructors, so only the fields set here
            // hold values.
            SvGemItem gold = (SvGemItem)RuntimeHelpers.GetUninitializedObject(typeof(SvGemItem));
            gold.gemItemType = MODELITEM.PICKITEM;
            gold.pickItemModelType = MODELITEM.ASTECGOLD_PYRAMID;
            gold.gemItemState = GEMITEMSTATE.ACTIVE;
            gold.collision = (NorroFenCollisionObject)RuntimeHelpers.GetUninitializedObject(typeof(NorroFenCollisionObject));
            // A unit sphere at the origin overlaps the box that each player is given below.
            gold.collision.boundingSphere = new BoundingSphere(Vector3.Zero, 1f);
            SvGemItem.gemItemList.Clear();
            SvGemItem.gemItemList.Add(gold);

            NorroFenPlayer first = TestPlayers.Make(PLAYERTYPE.BOT, 5);
            NorroFenPlayer second = TestPlayers.Make(PLAYERTYPE.BOT, 6);
            foreach (NorroFenPlayer player in new[] { first, second })
            {
                player.collision.boundingBox = new BoundingBox(new Vector3(-0.5f, 0, -0.5f), new Vector3(0.5f, 2, 0.5f));
                // The second player finds the list already empty, so the pick stays with player 5
                // and the count reads 1 of 2.
                SvGemItem.CheckPickItem(player);
            }

            Assert.Equal(GEMITEMSTATE.PICKED, gold.gemItemState);
            Assert.Equal(5, gold.pickedPlayerId);
            Assert.Empty(SvGemItem.gemItemList);
            Assert.Equal("1/2", NorroFenPlayer.missionLevel.displayStringItemCount);
        }
    }
}
