using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace LanveLio
{
    public enum COLLISION_TYPE
    {
        NO_COLLISION = 0,       //no collision
        MESH_TRIANGLES = 1,     //Triangle Shape of Mesh - to be stored..
        ELLIPSE = 2,            //Ellipsoid Shape based on min max box from Mesh
        BOUNDBOX = 3,           //Box Shape based on min max box from Mesh

        /// <summary>
        /// Kept far from the other values. Only its own comment marks it as internal.
        /// </summary>
        TERRAIN = 100,          //internal, last and always collidating
    };
}
