/*
 * Declares a void callback type that receives a moved object, a bullet type, a hit point and a
 * bullet damage value.
 */
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace LanveLio
{
    public delegate void BulletOwnerHitObjectCallBack(
        object moveObject,
        int bulletType, 
        byte hitPoint,
        short bulletDamage
        );
}
