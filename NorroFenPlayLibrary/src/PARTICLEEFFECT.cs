/*
 * Enumerates particle effect kinds, from explosions and smoke to blood and dirt, with NONE as
 * zero.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace NorroFenPlayLibrary
{
	public enum PARTICLEEFFECT
    {
        NONE,

        // all other real effects
        EXPLOSION,
        LARGEEXPLOSION,
        EXPLOSIONSMOKE,
        LARGEEXPLOSIONSMOKE,
        SMOKE,
        FIRE,
        PROJECTILE,
        
        BLOODHIT,
        BLOODHEAD,

        SMALLSMOKE,
        SMALLDIRT,
        DIRT,
        LARGEDIRT,

        /// <summary>
        /// An alias that shares EXPLOSION's value, so the two names compare equal.
        /// </summary>
        EXPLOSION_1 = EXPLOSION
	};
}
