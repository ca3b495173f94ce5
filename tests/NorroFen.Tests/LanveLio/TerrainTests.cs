/*
 * Builds a 3 × 3 terrain from bytes written by the map-file test helper and checks heights read at
 * points on and off it. It then puts the terrain into a fresh collision quad tree and drops an
 * ellipsoid onto it, to see that it comes to rest on the same surface.
 */
using System.IO;
using LanveLio;
using Microsoft.Xna.Framework;
using Xunit;

namespace NorroFen.Tests.LanveLio
{
    [Collection("LanveLio map")]
    public class TerrainTests
    {
        [Fact]
        public void HeightAtAPointIsWhereAFallingEllipsoidLands()
        {
            // 3 x 3 vertices, 10 units apart, centred on the origin; only the middle vertex is raised.
            MemoryStream block = new MemoryStream();
            MapFileTests.Terrain(3, 10f, (x, z) => x == 1 && z == 1 ? 1f : 0f)(new BinaryWriter(block));
            block.Position = 0;
            NorroFenMap map = new NorroFenMap();
            map.mapTerrain = new NorroFenTerrain(new BinaryReader(block));

            Assert.Equal(1f, map.mapTerrain.GetTerrainHeight(0, 0), 4);
            // A quarter of a cell in from the raised vertex along each axis, toward the corner at
            // (-10, -10), the expected height is half the peak.
            Assert.Equal(0.5f, map.mapTerrain.GetTerrainHeight(-2.5f, -2.5f), 4);
            // (50, 50) lies outside the grid's span of -10 to 10, and the expected result equals
            // the third argument.
            Assert.Equal(1f, map.mapTerrain.GetClippedHeightAt(50, 50, 1f), 4);

            NorroFenCollisionObject.listStaticCollisions.Clear();
            NorroFenCollisionObject.listMoveCollisions.Clear();
            map.quadCollTree = new SvQuadTreeCollNode(-15, -15, 30, 30);
            map.quadCollTree.CalQuadTreeNodes(true);
            map.mapTerrain.AddCollisionObject();

            SvEllipsoidColStatus status = new SvEllipsoidColStatus();
            status.InitForCollisionCheck();
            status.eRadius = new Vector3(0.5f, 1f, 0.5f);
            status.R3Position = new Vector3(-2.5f, 8f, -2.5f);
            status.R3Velocity = new Vector3(0, -10f, 0);
            status.maxSloap = -1;
            NorroFenCollisionObject.CheckSphereWithCollision(map, ref status);

            Assert.True(status.collisionActive);
            // The centre of the ellipsoid should rest on the 0.5 surface plus its 1-unit vertical
            // radius, within a small tolerance.
            Assert.InRange(status.R3Position.Y, 1.45f, 1.56f);
        }
    }
}
