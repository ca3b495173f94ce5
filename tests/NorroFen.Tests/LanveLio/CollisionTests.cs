/*
 * Checks that the ellipsoid collision resolver stops an ellipsoid at a wall. Two triangles form a
 * square in the plane x = 2, and the ellipsoid starts at the origin moving 5 along x. GetPosition
 * must then report a collision and return an end point short of the wall, with no drift in z.
 */
using LanveLio;
using Microsoft.Xna.Framework;
using Xunit;

namespace NorroFen.Tests.LanveLio
{
    public class CollisionTests
    {
        [Fact]
        public void EllipsoidIsStoppedByAWall()
        {
            // A wall in the plane x = 2, facing the ellipsoid coming from the origin.
            Vector3 a = new Vector3(2, -10, -10), b = new Vector3(2, 10, -10), c = new Vector3(2, -10, 10), d = new Vector3(2, 10, 10);
            SvEllipsoidColStatus status = new SvEllipsoidColStatus();
            status.InitForCollisionCheck();
            status.triangles = new[] { new SvTriangle(a, b, c), new SvTriangle(b, d, c) };
            status.triangleCount = 2;
            status.ellipsodiuses = new SvEllipsodius[0];
            status.eRadius = new Vector3(0.5f, 1f, 0.5f);
            status.R3Position = Vector3.Zero;
            status.R3Velocity = new Vector3(5, 0, 0);

            Vector3 end = new SvEllipsoidCollision().GetPosition(ref status);

            Assert.True(status.collisionActive);
            // With a radius of 0.5 along x, the centre can get no nearer the plane x = 2 than x =
            // 1.5, so the end X must lie between 1.4 and 1.5.
            Assert.InRange(end.X, 1.4f, 1.5f);
            Assert.Equal(0f, end.Z, 3);
        }
    }
}
