using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace LanveLio
{
    /// <summary>
    /// Input and output of one collision check; InitForCollisionCheck resets it so one instance can
    /// be reused.
    /// </summary>
    public class CollisionResult
    {
        /// <summary>
        /// Defines the distance that represents 'no collision'.
        /// </summary>
        public float maxDistance;

        // ### in
        /// <summary>
        /// Defines which vertices layers are taken into the collision detection.
        /// </summary>
        public int collMask;

        // ### out
        /// <summary>
        /// Defines the distance of the bullet to the collition object.
        /// </summary>
        public float distance;

        /// <summary>
        /// Defines the bullet hit point normal.
        /// </summary>
        public Vector3 collPlaneNormal;

        /// <summary>
        /// Defines how hard the hit collision plane is.
        /// 0 = soft, 1 = hard
        /// </summary>
        public float hardness;

        /// <summary>
        /// Defines the object which was the shooter of a bullet.
        /// </summary>
        public NorroFenCollisionObject ShooterObject;

        /// <summary>
        /// Defines the bullet type (0 = not a bullet)
        /// </summary>
        public int bulletType;

        /// <summary>
        /// Defines the hit point of the player.
        /// </summary>
        public byte hitPoint;

        /// <summary>
        /// Defines the hit player.
        /// </summary>
        public short hitPlayerId;

        /// <summary>
        /// Defines if the player has ben hit (true/false)
        /// </summary>
        public bool hitPlayer;

        /// <summary>
        /// Defines the bullet damage.
        /// </summary>
        public short bulletDamage;

        public object hitObject;

        public CollisionResult(float maxDistance)
        {
            InitForCollisionCheck(maxDistance);
        }

        public void InitForCollisionCheck(float maxDistance)
        {
            this.maxDistance     = maxDistance;
            collMask             = 1;
            // Distance starts at maxDistance, so a result still equal to it means no collision was
            // found.
            distance             = maxDistance;
            collPlaneNormal      = Vector3.Zero;
            // -1 lies outside the 0 to 1 hardness range and marks that no plane was hit.
            hardness             = -1f;
            ShooterObject        = null;
            bulletType           = 0;
            hitPoint             = 0;
            // -1 marks that no player was hit.
            hitPlayerId          = -1;
            hitPlayer            = false;
            hitObject            = null;
        }
    }
}
