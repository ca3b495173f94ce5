using Microsoft.Xna.Framework;

namespace LanveLio
{
    /// <summary>
    /// Input and output of one ellipsoid move through the world. The caller sets eRadius,
    /// R3Position, R3Velocity, maxSloap and optionally hardness after InitForCollisionCheck;
    /// the solver leaves the new position in R3Position and the hit details in the other fields.
    /// Fields, not properties, because the solver passes several of them by ref.
    /// </summary>
    public class SvEllipsoidColStatus
    {
        // ### in
        public Vector3 eRadius;
        public Vector3 R3Position;
        public Vector3 R3Velocity;
        /// <summary>
        /// -1 stops at the first hit, 0 slides without a slope rule, above 0 is the steepest
        /// planeSloap that can be walked up.
        /// </summary>
        public float maxSloap;
        /// <summary>
        /// The slope limit used instead of maxSloap for edge and vertex hits.
        /// </summary>
        public float maxSloapEdge;
        /// <summary>
        /// The body being moved, skipped when the moving shapes are gathered.
        /// </summary>
        public NorroFenCollisionObject movingObject;

        // ### in and out
        /// <summary>
        /// In: -1 takes every object, any other value skips objects of hardness 0 or below.
        /// Out: the hardness of the last surface hit.
        /// </summary>
        public float hardness;

        // ### shapes gathered for the solver
        public int triangleCount;
        public SvTriangle[] triangles;
        public int ellipsodiusCount;
        public SvEllipsodius[] ellipsodiuses;

        // ### solver state, in unit-sphere space
        public Vector3 velocity;
        public Vector3 normalizedVelocity;
        public Vector3 basePoint;
        public bool foundCollision;
        public float nearestDistance;
        public Vector3 intersectionPoint;

        // ### out
        public Vector3 collPlaneNormal;
        public float planeSloap;
        public bool edgeCollision;
        public bool slideupValid;
        public bool collisionActive;

        /// <summary>
        /// True when a hit changed the path of the move, so R3Position is not simply the start
        /// plus the velocity.
        /// </summary>
        public bool isPositionChanged
        {
            get { return collisionActive; }
        }

        public void InitForCollisionCheck()
        {
            hardness = -1;
            maxSloap = 0;
            maxSloapEdge = 0.5f;
            foundCollision = false;
            nearestDistance = 0;
            collPlaneNormal = Vector3.Zero;
            planeSloap = 0;
            edgeCollision = false;
            slideupValid = false;
            collisionActive = false;
            triangleCount = 0;
            ellipsodiusCount = 0;
        }
    }
}
