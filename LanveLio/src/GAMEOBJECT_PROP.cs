using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace LanveLio
{
    /// <summary>
    /// Bit flags that are combined in one value, for example 3 means visible and colliding.
    /// </summary>
    public enum GAMEOBJECT_PROP
    {
        VISIBLE = 1,        //Show..
        COLLISION = 2,      //Collisiondetecion..
        SLIDE_UP_VALID = 4, //Slide up steep Mesh Content on Collision detecion to compute Terrain positions etc.
        CULL_NONE = 8,      //Cull None also draw back facings..
        NO_PER_PIXEL_LIGHT = 16, //avoid Per-Pixel Lighting..
    };

    /// <summary>
    /// These are sequential values, not flags, and must not be combined.
    /// </summary>
    public enum GAMEOBJECT_TYPE
    {
        COLLISION,      //A part of a map a level etc.
        PLAYER_ELLIPSE, //Player - Collission with an "Ellipsoid"
        NO_COLLISION,   //No Collission here, Decoration or..
        INVISIBLE,      //transparent, usefull for Climbing, "Level Exit", Start Places etc..
        SPAWNPOINT,     //such a blue transparent wall, were you spawn (enemy/ Player)
        COLLISION_BOX,  //not supported
        // Names the play library uses for the types above.
        NO_OBSTACLE = SPAWNPOINT,
        LOW_OBSTACLE = COLLISION,
        INVIS_OBSTACLE = INVISIBLE,
        CHARACTER = PLAYER_ELLIPSE,
        SKINNED = PLAYER_ELLIPSE,
        BULLET = NO_COLLISION,
        MISSILE = NO_COLLISION,
        TYPE_TARGET_SEARCH_BULLET = COLLISION,
        ANY = NO_COLLISION,
    };
}
