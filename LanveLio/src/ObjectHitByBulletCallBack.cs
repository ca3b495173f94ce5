/*
 * Declares a bool-returning callback type for a bullet hit; hitPlayerId is passed by ref, so a
 * handler can read it and also change it.
 */
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace LanveLio
{
    public delegate bool ObjectHitByBulletCallBack(
        object playerObject, 
        int bulletType, 
        byte hitPoint, 
        ref short hitPlayerId, 
        short bulletDamage
        );
}
