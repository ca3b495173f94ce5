/*
 * Builds map files in memory and loads them through the map's private loader, to test version
 * checks, the skipping of unknown blocks and the sorting of spawn points. MapBytes writes a
 * version int, then each block as its body length, its type and its body, and ends with a zero
 * length. Terrain and Spawn write block bodies. Load invokes LoadMapFromFile by reflection and
 * rethrows the inner exception, so asserts see the loader's own exception type. The map keeps
 * width and other state in statics, so these tests share the non-parallel collection.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using LanveLio;
using Microsoft.Xna.Framework;
using Xunit;

namespace NorroFen.Tests.LanveLio
{
    // The map classes keep their state in statics, so these tests never run side by side.
    [CollectionDefinition("LanveLio map", DisableParallelization = true)]
    public class LanveLioMapCollection { }

    [Collection("LanveLio map")]
    public class MapFileTests
    {
        internal static byte[] MapBytes(int version, params (int type, Action<BinaryWriter> write)[] blocks)
        {
            MemoryStream file = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(file);
            writer.Write(version);
            foreach (var block in blocks)
            {
                MemoryStream data = new MemoryStream();
                block.write(new BinaryWriter(data));
                // The length counts the body only, which lets a reader step over a block whose
                // type it doesn't know.
                writer.Write((int)data.Length);
                writer.Write(block.type);
                writer.Write(data.ToArray());
            }
            writer.Write(0);
            return file.ToArray();
        }

        internal static Action<BinaryWriter> Terrain(int size, float scale, Func<int, int, float> height)
        {
            return w =>
            {
                // Width and depth both take size, followed by the scale, an empty string and a
                // float of 1, then size × size heights row by row with x varying fastest.
                w.Write(size); w.Write(size); w.Write(scale); w.Write(""); w.Write(1f);
                for (int z = 0; z < size; z++)
                    for (int x = 0; x < size; x++)
                        w.Write(height(x, z));
            };
        }

        internal static void Spawn(BinaryWriter w, float x, float z, byte type, byte team)
        {
            // Each spawn is written as x, a zero y, z and a fourth zero float, then the type and
            // team bytes and three zero bytes.
            w.Write(x); w.Write(0f); w.Write(z); w.Write(0f);
            w.Write(type); w.Write(team); w.Write((byte)0); w.Write((byte)0); w.Write((byte)0);
        }

        internal static NorroFenMap Load(byte[] bytes)
        {
            NorroFenMap map = new NorroFenMap();
            try
            {
                typeof(NorroFenMap).GetMethod("LoadMapFromFile", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(map, new object[] { bytes, NorroFenLib.device, NorroFenLib.mapContent });
            }
            catch (TargetInvocationException e)
            {
                // Capture and Throw unwrap the reflection wrapper while keeping the inner
                // exception's stack trace.
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
            return map;
        }

        [Fact]
        public void WrongVersionIsRefused()
        {
            // Assert.Throws checks the exact type, so the loader must throw a plain
            // SystemException for version 99, while the other tests use 100.
            Assert.Throws<SystemException>(() => Load(MapBytes(99, (1, Terrain(3, 1, (x, z) => 0)))));
        }

        [Fact]
        public void UnknownBlockIsSkippedAndTheNextBlocksAreRead()
        {
            NorroFenMap map = Load(MapBytes(100,
                (77, w => w.Write(new byte[] { 1, 2, 3, 4, 5, 6, 7 })),
                (1, Terrain(9, 2f, (x, z) => 3f)),
                (10, w => { w.Write(1); Spawn(w, 4, 4, 0, 0); })));

            // A 9-point terrain at scale 2 gives a width of 18, which shows the terrain block
            // after the seven unknown bytes was read in place.
            Assert.Equal(18, NorroFenMapBase.mapWidth);
            Assert.Equal(3f, map.mapTerrain.GetTerrainHeight(1, 1));
            Assert.Single(map.mapSpawnPlayerPoints);
        }

        [Fact]
        public void SpawnPointsAreFilteredByTypeAndTeam()
        {
            NorroFenMap map = Load(MapBytes(100, (10, w =>
            {
                w.Write(7);
                Spawn(w, 1, 0, 0, 0);    // player, free-for-all
                Spawn(w, 2, 0, 0, 2);    // player, mission 1 team
                Spawn(w, 3, 0, 1, 0);    // item
                Spawn(w, 4, 0, 1, 1);    // med kit
                Spawn(w, 5, 0, 2, 2);    // enemy kept out of mission 1
                Spawn(w, 6, 0, 2, 0);    // enemy
                Spawn(w, 7, 0, 9, 0);    // unknown type, dropped
            })));
            // Types 0, 1 and 2 fill the player, item and enemy lists, two each; the spawn of type
            // 9 lands in none of them.
            Assert.Equal(new[] { 2, 2, 2 }, new[] { map.mapSpawnPlayerPoints.Count, map.mapSpawnItemPoints.Count, map.mapSpawnEnemyPoints.Count });

            // With (1, 1), each random pool is left with one candidate: the team-2 player, the
            // team-0 item, the team-1 med kit and the team-0 enemy. Three draws in a row therefore
            // return the same x.
            map.RandomizeSpawnPoints(1, 1);
            float rotation = 0;
            for (int i = 0; i < 3; i++)
            {
                Assert.Equal(2, map.mapSpawnRandomPlayerPoints.GetRandomSpawnPosition(ref rotation).X);
                Assert.Equal(3, map.mapSpawnRandomItemPoints.GetRandomSpawnPosition(ref rotation).X);
                Assert.Equal(4, map.mapSpawnRandomMedKitPoints.GetRandomSpawnPosition(ref rotation).X);
                Assert.Equal(6, map.mapSpawnRandomEnemyPoints.GetRandomSpawnPosition(ref rotation).X);
            }
            // With 0 as the first argument, the free-for-all player at x 1 is the one drawn.
            map.RandomizeSpawnPoints(0, 1);
            Assert.Equal(1, map.mapSpawnRandomPlayerPoints.GetRandomSpawnPosition(ref rotation).X);
        }
    }
}
