/*
 * A plain value struct for one billboard: identity, position, four 2D corners, rotation, scale and
 * a selection flag. It has no behavior of its own.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace LanveLio
{
    public struct NorroFenBillboardItem
    {
        public int identity;
        public Vector3 position;

        public Vector2 corner1;
        public Vector2 corner2;
        public Vector2 corner3;
        public Vector2 corner4;

        public Vector3 rotation;
        public Vector3 scale;

        public bool selected;
    }
}
