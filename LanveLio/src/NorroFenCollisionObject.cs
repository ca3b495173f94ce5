/*
 * Stores collision shapes for the game world and answers two kinds of query against them: sweeping
 * an ellipsoid through the scene, and casting rays such as bullets. Objects are built from a
 * model's triangles (indexed in an octree), from terrain, or as an ellipsoid or box. Terrain and
 * triangle-mesh objects register in listStaticCollisions, and moving objects are read from
 * listMoveCollisions, which no constructor here fills. Queries gather candidates from the map's
 * quad tree, the map terrain object and the moving list, copy triangles into shared static
 * buffers, and report the nearest hit through the status or result object they are given. Because
 * those buffers and the ray scratch objects are static, each query overwrites what the previous
 * one left behind.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace LanveLio
{
    public class NorroFenCollisionObject
    {
        /// <summary>
        /// Only the terrain constructor and the MESH_TRIANGLES branch of the model constructor add
        /// to this list; the copy constructor and the ellipse and box branches do not.
        /// </summary>
        public static List<NorroFenCollisionObject> listStaticCollisions = new List<NorroFenCollisionObject>();
        /// <summary>
        /// Ellipsoid sweeps use only its ELLIPSE entries, while ray casts use ELLIPSE and BOUNDBOX
        /// entries.
        /// </summary>
        public static List<NorroFenCollisionObject> listMoveCollisions = new List<NorroFenCollisionObject>();
        /// <summary>
        /// Scratch buffer that the map quad tree fills by reference; the queries then write the
        /// terrain object into the slot just past the returned count.
        /// </summary>
        private static NorroFenCollisionObject[] collCheckArray = new NorroFenCollisionObject[0];
        private static Vector3[] arrayPoints = new Vector3[2];
        /// <summary>
        /// Its GetPosition turns a filled status into the ellipsoid's resolved position.
        /// </summary>
        private static SvEllipsoidCollision elippsoidCollision = new SvEllipsoidCollision();
        /// <summary>
        /// Triangle buffer shared by every query; it is passed by reference with a start index so
        /// the terrain and octree helpers can resize it and return the new count.
        /// </summary>
        private static SvTriangle[] triangleArrayStatic = new SvTriangle[0];
        /// <summary>
        /// Grows by one slot whenever more ellipsoids are needed and never shrinks, so its length
        /// can exceed the count stored alongside it.
        /// </summary>
        private static SvEllipsodius[] ellipsodiusArrayStatic = new SvEllipsodius[0];

        /// <summary>
        /// Per-object scratch result for ray tests, initialized from the caller's current best
        /// distance before each object's triangles are tested.
        /// </summary>
        private static CollisionResult collCheck = new CollisionResult(1.0f);
        /// <summary>
        /// Used only for the ray-box test against BOUNDBOX objects.
        /// </summary>
        private static Ray collRay = new Ray();

        /// <summary>
        /// Inactive objects are skipped in the moving-object loops; the static-object loops do not
        /// read this flag.
        /// </summary>
        public bool objectActive = true;
        /// <summary>
        /// Ray casts AND this with CollisionResult.collMask and ignore the object when the two
        /// share no bit; ellipsoid sweeps do not filter on it.
        /// </summary>
        public int collMask = 1;

        public SvOctTreeColl octCollTree = null;
        public NorroFenTerrain terrainColl = null;

        public BoundingBox boundingBox = new BoundingBox(Vector3.Zero, Vector3.Zero);
        public BoundingSphere boundingSphere = new BoundingSphere(Vector3.Zero, 10);
        public const float veryCloseDistance = 0.005f;

        public COLLISION_TYPE collisionType = COLLISION_TYPE.MESH_TRIANGLES;
        private bool objectSlideUpValid;
        /// <summary>
        /// When a query's hardness is anything other than -1, objects with hardness zero or below
        /// are skipped; a ray hit copies this value into the result's hardness.
        /// </summary>
        public float objectHardness;
        public Vector3 position;
        /// <summary>
        /// Ellipsoid half-extents for ELLIPSE objects; the model constructor makes X and Z equal.
        /// </summary>
        public Vector3 eRadius = Vector3.Zero;

        /// <summary>
        /// Each triangle's origin already includes this object's position.
        /// </summary>
        List<SvTriangle> listTriangles = new List<SvTriangle>();
        private object moveObject;
        private ObjectHitByBulletCallBack objectHitByBulletCallBack;
        private BulletOwnerHitObjectCallBack bulletOwnerHitObjectCallBack;
        public SvCylinderPrimitive collCyl = null;

        /// <summary>
        /// Clones another object at a new position by shifting its triangles and both bounds by the
        /// difference between the two positions. For example, copying a source at (0,0,0) to
        /// (5,0,2) moves every triangle origin and both bounds by (5,0,2). The clone joins neither
        /// static list and builds no octree of its own.
        /// </summary>
        public NorroFenCollisionObject(NorroFenCollisionObject collision, Vector3 position)
        {
            collisionType = collision.collisionType;
            objectSlideUpValid = collision.objectSlideUpValid;
            objectHardness = collision.objectHardness;

            boundingBox = collision.boundingBox;
            boundingSphere = collision.boundingSphere;
            eRadius = collision.eRadius;
            this.position = position;

            SvTriangle triangle;
            for (int i = 0; i < collision.listTriangles.Count; i++)
            {
                triangle = collision.listTriangles[i];
                triangle.origin += position - collision.position;
                listTriangles.Add(triangle);
            }

            boundingSphere.Center += position - collision.position;
            boundingBox.Min += position - collision.position;
            boundingBox.Max += position - collision.position;
        }

        // Terrain collision
        public NorroFenCollisionObject(NorroFenTerrain terrainColl, BoundingBox boundingBox, float objectHardness)
        {
            this.terrainColl = terrainColl;
            this.boundingBox = boundingBox;
            this.objectHardness = objectHardness;
            this.collisionType = COLLISION_TYPE.TERRAIN;

            // Registering here makes terrain reachable through listStaticCollisions, although the
            // queries take terrain from mapGame.mapTerrain.collisionObject.
            listStaticCollisions.Add(this);
        }

        /// <summary>
        /// Builds a collision object from a model placed with the given scale and rotation, then
        /// prepares it according to collisionType. BoundingCalculate returns triangles already
        /// offset by position but bounds without it, which is why every branch below adds position
        /// to the bounds itself.
        /// </summary>
        public NorroFenCollisionObject(Model model, Vector3 position, Vector3 scale, Vector3 rotation,
            COLLISION_TYPE collisionType, bool objectSlideUpValid, float objectHardness)
        {
            this.position = position;
            this.collisionType = collisionType;
            this.objectSlideUpValid = objectSlideUpValid;
            this.objectHardness = objectHardness;

            try
            {
                List<Vector3> listPoints = new List<Vector3>();
                BoundingCalculate(model, ref position, ref scale, ref rotation, 
                    objectSlideUpValid, objectHardness, listPoints, listTriangles, ref boundingBox, ref boundingSphere);

                // предварительный расчет occtree
                switch (collisionType)
                {
                    // The octree is built over the world-space box, so position has to be added to
                    // the box before the tree is created.
                    case COLLISION_TYPE.MESH_TRIANGLES:
                        listStaticCollisions.Add(this);
                        boundingSphere.Center += position;
                        boundingBox.Min += position;
                        boundingBox.Max += position;
                        octCollTree = new SvOctTreeColl(boundingBox);
                        octCollTree.AddCollisionTriangles(listTriangles);
                        octCollTree.CalOctTreeNodes();
                        break;

                    case COLLISION_TYPE.ELLIPSE:
                        {
                            boundingBox.Min += position;
                            boundingBox.Max += position;
                            boundingSphere.Center += position;

                            // The half-extents of the placed box become the ellipsoid radii; for
                            // Min (9,0,9) and Max (11,4,11) they are (1,2,1).
                            eRadius.Y = (boundingBox.Max.Y-boundingBox.Min.Y)/2.0f;
                            eRadius.Z = (boundingBox.Max.Z-boundingBox.Min.Z)/2.0f;
                            eRadius.X = (boundingBox.Max.X-boundingBox.Min.X)/2.0f;

                            // diff is minus the box centre in X and Z, taken before the radii are
                            // equalized. With the box above it is (-10,0,-10), and after the shift
                            // the box spans (-1,0,-1) to (1,4,1) with the sphere centred at
                            // (0,2,0), so only Y keeps the placement offset.
                            Vector3 diff = new Vector3(eRadius.X - boundingBox.Max.X, 0, eRadius.Z - boundingBox.Max.Z);
                            // Recentres the sphere on the box middle while keeping the radius that
                            // BoundingCalculate produced.
                            boundingSphere.Center = boundingBox.Min + eRadius;

                            // X and Z both take the smaller of the two values, giving a round
                            // footprint; radii (3,2,1) become (1,2,1).
                            if (eRadius.Z > eRadius.X) eRadius.Z = eRadius.X;
                            else eRadius.X = eRadius.Z;

                            boundingBox.Min += diff;
                            boundingBox.Max += diff;
                            boundingSphere.Center += diff;
                        }
                        break;

                    // Box objects keep their model bounds, moved to the placement.
                    case COLLISION_TYPE.BOUNDBOX:
                        boundingSphere.Center += position;
                        boundingBox.Min += position;
                        boundingBox.Max += position;
                        break;
                }

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Reads every mesh part's positions and indices and transforms them by the bone transform,
        /// scale and rotation, with no translation. It fills listTriangles with one triangle per
        /// index triple, each origin then offset by position. The box and sphere come from the
        /// transformed vertices only, without position, built one mesh at a time and merged across
        /// meshes. listTriangles is cleared first, so afterwards it holds only this model's
        /// triangles.
        /// </summary>
        public static void BoundingCalculate(
            Model model, ref Vector3 position, ref Vector3 scale, ref Vector3 rotation,
            bool objectSlideUpValid, float objectHardness, List<Vector3> listPoints, List<SvTriangle> listTriangles,
            ref BoundingBox boundingBox, ref BoundingSphere boundingSphere)
        {
            listPoints = new List<Vector3>();
            // Yaw takes rotation.Y, pitch rotation.X and roll rotation.Z; scaling is applied
            // before rotation.
            Matrix worldTransform = Matrix.CreateScale(scale) *
                        Matrix.CreateFromYawPitchRoll(rotation.Y, rotation.X, rotation.Z);

            Matrix[] boneTransforms = new Matrix[model.Bones.Count];
            model.CopyAbsoluteBoneTransformsTo(boneTransforms);
            listTriangles.Clear();

            SvTriangle trianglecandidate = new SvTriangle();
            Vector3[] verts;
            int[] indices;
            BoundingBox boxToAdd;
            BoundingSphere boundingSphereToAdd;
            BoundingSphere boundingSphereTest;
            // The first mesh sets the bounds outright and later meshes merge into them, so the
            // incoming values are replaced whenever the model has a mesh.
            bool firstBoundingCalc = true;

            // Model space to world space
            // 1 Load from model
            // 2.1 Transform verticies (apply world)
            // 2.2 Transform triangle points (apply world)
            // Absolute is the same as the model's root
            foreach (ModelMesh mesh in model.Meshes)
            {
                // World
                Matrix localWorld = boneTransforms[mesh.ParentBone.Index] * worldTransform;
                // Points are collected per mesh, so each mesh gets its own bounds before merging.
                listPoints.Clear();
                foreach (ModelMeshPart meshPart in mesh.MeshParts)
                {
                    // 1 Get veto's into local, model space
                    verts = GetVertexElementArray(meshPart, VertexElementUsage.Position);
                    // A part without a Vector3 position element yields null; its triangles then
                    // fail inside the try below and are skipped.
                    if (verts != null)
                    {
                        for (int i = 0; i < verts.Length; i++)
                        {
                            // 2.1 Transform verts from model into world space
                            verts[i] = Vector3.Transform(verts[i], localWorld);
                            listPoints.Add(verts[i]);
                        }
                    }
                    // 1 Get indices in model space
                    indices = GetIndexArray(meshPart);
                    // 2.2 transform triangle points in world space
                    for (int i = 0; i < indices.Length; i += 3)
                    {
                        // A missing vertex array or an index outside the part's vertices throws
                        // here; the catch drops only that triangle and the loop continues.
                        try
                        {
                            // Indices count from the part's first vertex, matching
                            // GetVertexElementArray, which starts reading at VertexOffset.
                            trianglecandidate.SetFromPoints(ref verts[indices[i + 0]], ref verts[indices[i + 1]], ref verts[indices[i + 2]]);
                            // Only the triangles receive the translation; the bounds built below
                            // stay untranslated.
                            trianglecandidate.origin += position;
                            trianglecandidate.hardness = objectHardness;
                            trianglecandidate.slideupvalid = objectSlideUpValid;
                            listTriangles.Add(trianglecandidate);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }

                boxToAdd = BoundingBox.CreateFromPoints(listPoints);
                boundingSphereToAdd = BoundingSphere.CreateFromPoints(listPoints);
                boundingSphereTest = BoundingSphere.CreateFromBoundingBox(boxToAdd);

                // Keeps whichever sphere is smaller: the one fitted to the points or the one
                // enclosing their box.
                if (boundingSphereTest.Radius < boundingSphereToAdd.Radius)
                    boundingSphereToAdd = boundingSphereTest;

                if (firstBoundingCalc)
                {
                    firstBoundingCalc = false;
                    boundingSphere = boundingSphereToAdd;
                    boundingBox = boxToAdd;
                }
                else
                {
                    boundingSphere = BoundingSphere.CreateMerged(boundingSphere, boundingSphereToAdd);
                    boundingBox = BoundingBox.CreateMerged(boundingBox, boxToAdd);
                }
            }
        }

        /// <summary>
        /// Links this object to a game object and to the two callbacks the ray cast invokes on a
        /// bullet hit; the stored object is what those callbacks receive as shooter or victim.
        /// </summary>
        public void SetHitCallBack(object playerObject, ObjectHitByBulletCallBack objectHitByBulletCallBack, BulletOwnerHitObjectCallBack bulletOwnerHitObjectCallBack)
        {
            moveObject = playerObject;
            this.objectHitByBulletCallBack = objectHitByBulletCallBack;
            this.bulletOwnerHitObjectCallBack = bulletOwnerHitObjectCallBack;
        }

        /// <summary>
        /// Moves by the difference from the current position, so the bounds keep their offset from
        /// position; going from (1,0,0) to (4,0,2) shifts both bounds by (3,0,2).
        /// </summary>
        public void MoveToPosition(ref Vector3 newPosition)
        {
            boundingSphere.Center += newPosition - position;
            boundingBox.Min += newPosition - position; boundingBox.Max += newPosition - position;
            position = newPosition;
        }

        /// <summary>
        /// Adds moveVector to this object's position and bounds and also to the caller's variable
        /// passed as position, so both advance together.
        /// </summary>
        public void MoveRelative(ref Vector3 position, ref Vector3 moveVector)
        {
            boundingSphere.Center += moveVector;
            boundingBox.Min += moveVector; boundingBox.Max += moveVector;
            this.position += moveVector;
            position = position + moveVector;
        }

        /// <summary>
        /// Places the sphere at position plus moveVector and rebuilds the box as the cube around
        /// that sphere, so any earlier box shape is lost. The stored position is position alone,
        /// without moveVector.
        /// </summary>
        public void SetRelativePosition(ref Vector3 position, ref Vector3 moveVector)
        {
            boundingSphere.Center = position + moveVector;
            BoundingBox.CreateFromSphere(ref boundingSphere, out boundingBox);
            this.position = position;
        }

        /// <summary>
        /// Sweeps a moving ellipsoid. The search box covers the ellipsoid at its start and at start
        /// plus velocity; for example, position (0,0,0), radii (1,2,1) and velocity (3,0,0) give a
        /// box from (-1,-2,-1) to (4,2,1). CheckSphereCollision then fills the status and updates
        /// its position.
        /// </summary>
        public static void CheckSphereWithCollision(NorroFenMap mapGame, ref SvEllipsoidColStatus collisionStatus)
        {
            BoundingBox checkBox = new BoundingBox(
                new Vector3(collisionStatus.R3Position.X - collisionStatus.eRadius.X,
                        collisionStatus.R3Position.Y - collisionStatus.eRadius.Y, collisionStatus.R3Position.Z - collisionStatus.eRadius.Z),
                new Vector3(collisionStatus.R3Position.X + collisionStatus.eRadius.X,
                        collisionStatus.R3Position.Y + collisionStatus.eRadius.Y, collisionStatus.R3Position.Z + collisionStatus.eRadius.Z));

            checkBox = BoundingBox.CreateMerged(checkBox, new BoundingBox(checkBox.Min + collisionStatus.R3Velocity,
                checkBox.Max + collisionStatus.R3Velocity));

            CheckSphereCollision(ref checkBox, mapGame, ref collisionStatus);
        }

        /// <summary>
        /// Collects every ellipsoid and triangle the sweep could touch into the shared static
        /// arrays, stores their counts and arrays in collisionStatus, then lets the ellipsoid
        /// solver compute the resolved R3Position. The arrays stay owned by this class, so the
        /// status holds current data only until the next query.
        /// </summary>
        public static void CheckSphereCollision(ref BoundingBox checkBox, NorroFenMap mapGame, ref SvEllipsoidColStatus collisionStatus)
        {
            // move objects collision checking
            int ellipsodiusIndex = 0;

            foreach (NorroFenCollisionObject obj in listMoveCollisions)
            {
                if (obj.objectActive == false)
                    continue;
                // A query hardness of -1 takes every object; any other value ignores objects whose
                // hardness is zero or less.
                if (collisionStatus.hardness != -1 && obj.objectHardness <= 0)
                    continue;

                if (checkBox.Intersects(obj.boundingBox))
                {
                    // The sweeping ellipsoid is never tested against its own collision object.
                    if (collisionStatus.movingObject == obj)
                        continue;

                    switch (obj.collisionType)
                    {
                        case COLLISION_TYPE.ELLIPSE:
                            {
                                // Grows by exactly one slot when the next index runs past the end;
                                // earlier entries are copied over, and later calls reuse the
                                // larger array.
                                if (ellipsodiusArrayStatic.Length - ellipsodiusIndex < 1)
                                {
                                    SvEllipsodius[] newArray = new SvEllipsodius[ellipsodiusArrayStatic.Length + 1];
                                    ellipsodiusArrayStatic.CopyTo(newArray, 0);
                                    ellipsodiusArrayStatic = newArray;
                                }
                                // The ellipsoid is built from the object's sphere centre and
                                // eRadius, not from its box.
                                ellipsodiusArrayStatic[ellipsodiusIndex++].FromVectors(obj.boundingSphere.Center, obj.eRadius);

                                break;
                            }
                    }
                }
            }
            // Only the first ellipsodiusCount entries are current; entries beyond that hold data
            // from earlier queries.
            collisionStatus.ellipsodiusCount = ellipsodiusIndex;
            collisionStatus.ellipsodiuses = ellipsodiusArrayStatic;

            // quad tree static collision static terrain objects
            int count = mapGame.quadCollTree.GetGameCollisionArray(ref checkBox, ref collCheckArray);
            // The map terrain is appended as one extra candidate after the quad tree results.
            collCheckArray[count] = mapGame.mapTerrain.collisionObject;
            count++;

            // Unlike in the ray cast, one running index is carried across objects, so triangles
            // from all candidates accumulate in the same buffer.
            int iTriangle = 0;

            for (int i = 0; i < count; i++)
            {
                NorroFenCollisionObject obj = collCheckArray[i];

                if (collisionStatus.hardness != -1 && obj.objectHardness <= 0)
                    continue;

                if (checkBox.Intersects(obj.boundingBox))
                {
                    switch (obj.collisionType)
                    {
                        case COLLISION_TYPE.TERRAIN:
                            // Each helper writes triangles from iTriangle onward and returns the
                            // new end, which becomes the start for the next object.
                            iTriangle = obj.terrainColl.GetTerrainTriangleArray(ref checkBox, iTriangle, ref triangleArrayStatic);
                            break;
                        default:
                            iTriangle = obj.octCollTree.GetNodeTriangleArray(ref checkBox, iTriangle, ref triangleArrayStatic);
                            break;
                    }
                }
            }

            collisionStatus.triangleCount = iTriangle;
            collisionStatus.triangles = triangleArrayStatic;

            // The resolved position overwrites R3Position in the caller's status.
            collisionStatus.R3Position = elippsoidCollision.GetPosition(ref collisionStatus);
        }

        /// <summary>
        /// Casts the same move from every point in position and reports whether any of them hit.
        /// All casts share collResult, whose distance only shrinks on a hit, so afterwards it
        /// describes the nearest hit among all the points.
        /// </summary>
        public static bool CheckRayWithCollision(Vector3[] position, ref Vector3 moveVector, 
            NorroFenMap mapGame, CollisionResult collResult)
        {
            Vector3 moveVectorNormalized = moveVector;
            moveVectorNormalized.Normalize();

            bool hit = false;
            {
                for (int i = 0; i < position.Length; i++)
                {
                    arrayPoints[0] = position[i];
                    // The search box reaches 10% past the end of the move; a move of (10,0,0) from
                    // the origin spans x from 0 to 11.
                    arrayPoints[1] = position[i] + moveVector * 1.1f;
                    BoundingBox checkBox = BoundingBox.CreateFromPoints(arrayPoints);
                    if (CheckRayCollision(ref checkBox, ref position[i], ref moveVectorNormalized, mapGame, collResult) == true)
                    {
                        hit = true;
                    }
                }
            }
            return hit;
        }

        /// <summary>
        /// Single-point form of the cast above, with the same 10% margin on the search box.
        /// </summary>
        public static bool CheckRayWithCollision(ref Vector3 position, ref Vector3 moveVector, NorroFenMap mapGame, CollisionResult collResult)
        {
            Vector3 moveVectorNormalized = moveVector;
            moveVectorNormalized.Normalize();

            arrayPoints[0] = position;
            arrayPoints[1] = position + moveVector * 1.1f;
            BoundingBox checkBox = BoundingBox.CreateFromPoints(arrayPoints);

            return CheckRayCollision(ref checkBox, ref position, ref moveVectorNormalized, mapGame, collResult);
        }

        /// <summary>
        /// Finds the nearest hit along the ray, first among static candidates (quad tree results
        /// plus terrain) and then among moving objects. Every accepted hit must be closer than the
        /// current collResult.distance, so the starting distance acts as the ray's length and the
        /// final values describe the nearest hit. For moving targets it also fills the hit point,
        /// hit object and flags, and runs the bullet callbacks.
        /// </summary>
        public static bool CheckRayCollision(ref BoundingBox checkBox, 
            ref Vector3 position, ref Vector3 moveVectorNormalized, NorroFenMap mapGame, CollisionResult collResult)
        {
            bool hit = false;

            // quad tree static collision static terrain objects
            collCheck.InitForCollisionCheck(collResult.distance);
            collRay.Position = position;
            collRay.Direction = moveVectorNormalized;

            float? interval;
            int count = mapGame.quadCollTree.GetGameCollisionArray(ref checkBox, ref collCheckArray);
            // Terrain is appended only when the map has a collision object for it.
            if(mapGame.mapTerrain.collisionObject != null)
            {
                collCheckArray[count] = mapGame.mapTerrain.collisionObject;
                count++;
            }

            for (int i = 0; i < count; i++)
            {
                NorroFenCollisionObject obj = collCheckArray[i];
                // Objects that share no mask bit with the query are invisible to this ray.
                if ((collResult.collMask & obj.collMask) == 0)
                    continue;

                if (collResult.hardness != -1 && obj.objectHardness <= 0)
                    continue;

                if (checkBox.Intersects(obj.boundingBox))
                {
                    // Each static object fills the triangle buffer from index 0, so only that
                    // object's own triangles are tested.
                    int iTriangle = 0;
                    switch (obj.collisionType)
                    {
                        case COLLISION_TYPE.TERRAIN:
                            iTriangle = obj.terrainColl.GetTerrainTriangleArray(ref checkBox, iTriangle, ref triangleArrayStatic);
                            break;
                        default:
                            iTriangle = obj.octCollTree.GetNodeTriangleArray(ref checkBox, iTriangle, ref triangleArrayStatic);
                            break;
                    }

                    // Re-initializes the scratch result with the current best distance before this
                    // object's triangles are tested.
                    collCheck.InitForCollisionCheck(collResult.distance);
                    if (RayIntersectTriangle(ref position, ref moveVectorNormalized, ref triangleArrayStatic, iTriangle, collCheck) == true)
                    {
                        // Only a positive distance nearer than the current best replaces the
                        // result.
                        if (collCheck.distance > 0 && collCheck.distance < collResult.distance)
                        {
                            collResult.distance = collCheck.distance;
                            collResult.collPlaneNormal = collCheck.collPlaneNormal;
                            if (collResult.hardness != -1)
                                collResult.hardness = obj.objectHardness;
                            hit = true;
                        }
                    }
                }
            }

            // Because each hit must beat the current best distance, a moving object behind a
            // nearer wall or terrain triangle is not reported.
            foreach (NorroFenCollisionObject obj in listMoveCollisions)
            {
                if (obj.objectActive == false)
                    continue;
                if ((collResult.collMask & obj.collMask) == 0)
                    continue;

                if (collResult.hardness != -1 && obj.objectHardness <= 0)
                    continue;

                if (checkBox.Intersects(obj.boundingBox))
                {
                    switch (obj.collisionType)
                    {
                        case COLLISION_TYPE.ELLIPSE:
                            // Tested as an ellipsoid around the sphere centre, with eRadius as
                            // half-extents.
                            if (RayIntersectSphere(ref position, ref moveVectorNormalized,
                                ref obj.boundingSphere.Center, ref obj.eRadius, collCheck) == true)
                            {
                                if (collCheck.distance > 0 && collCheck.distance < collResult.distance)
                                {
                                    collResult.distance = collCheck.distance;
                                    collResult.collPlaneNormal = collCheck.collPlaneNormal;
                                    if (collResult.hardness != -1)
                                        collResult.hardness = obj.objectHardness;

                                    // A hit on any object other than the shooter's own computes
                                    // the hit height and may notify both sides; hitting the
                                    // shooter's own object only marks the hit.
                                    if (collResult.ShooterObject != obj)
                                    {
                                        // Height of the hit point above the ellipsoid's bottom as
                                        // a fraction of its full height. With centre Y 1, radius Y
                                        // 1 and a hit at y 1.5 it is 1.5 / 2 = 0.75, stored as
                                        // hitPoint 75 after clamping to 0..1.
                                        float hitHeight = (((position + moveVectorNormalized * collResult.distance).Y - (obj.boundingSphere.Center.Y - obj.eRadius.Y)) / (2.0f * obj.eRadius.Y));

                                        hitHeight = MathHelper.Clamp(hitHeight, 0, 1);
                                        collResult.hitPoint = (byte)(100.0f * hitHeight);

                                        // The victim's callback runs only when both shooter and
                                        // victim have linked objects, and it may set hitPlayerId
                                        // through the reference. The shooter's callback runs only
                                        // if the victim's callback returned true.
                                        if (collResult.ShooterObject != null && collResult.ShooterObject.moveObject != null)
                                            if (obj.moveObject != null)
                                                if (obj.objectHitByBulletCallBack != null)
                                                    if (obj.objectHitByBulletCallBack(collResult.ShooterObject.moveObject,
                                                        collResult.bulletType, collResult.hitPoint, ref collResult.hitPlayerId, collResult.bulletDamage))
                                                        if (collResult.ShooterObject.bulletOwnerHitObjectCallBack != null)
                                                            collResult.ShooterObject.bulletOwnerHitObjectCallBack(obj.moveObject,
                                                                collResult.bulletType, collResult.hitPoint, collResult.bulletDamage);
                                        // hitObject and hitPlayer are set even when no callback
                                        // ran.
                                        collResult.hitObject = obj.moveObject;
                                        collResult.hitPlayer = true;
                                    }
                                    else
                                    {
                                        // hit self
                                        collResult.hitObject = obj.moveObject;
                                        collResult.hitPlayer = true;
                                    }
                                    hit = true;
                                }
                            }
                            break;

                        case COLLISION_TYPE.BOUNDBOX:
                            {
                                // Обработка попадания пули в бокс игрока
                                collRay.Intersects(ref obj.boundingBox, out interval);
                                if (interval != null)
                                {
                                    if (interval > 0)
                                        if (interval < collResult.distance)
                                        {
                                            collResult.distance = (float)interval;
                                            // Box hits report a fixed upward normal and a fixed
                                            // hitPoint of 50, the middle of the 0..100 scale used
                                            // for ellipsoids.
                                            collResult.collPlaneNormal = Vector3.Up;
                                            if (collResult.hardness != -1)
                                                collResult.hardness = obj.objectHardness;

                                            collResult.hitPoint = 50;

                                            // The callbacks follow the same conditions and order
                                            // as in the ellipsoid case.
                                            if (collResult.ShooterObject != null && collResult.ShooterObject.moveObject != null)
                                                if (obj.moveObject != null)
                                                    if (obj.objectHitByBulletCallBack != null)
                                                        if (obj.objectHitByBulletCallBack(collResult.ShooterObject.moveObject,
                                                            collResult.bulletType, collResult.hitPoint, ref collResult.hitPlayerId, collResult.bulletDamage))
                                                            if (collResult.ShooterObject.bulletOwnerHitObjectCallBack != null)
                                                                collResult.ShooterObject.bulletOwnerHitObjectCallBack(obj.moveObject,
                                                                    collResult.bulletType, collResult.hitPoint, collResult.bulletDamage);
                                            collResult.hitObject = obj.moveObject;
                                            collResult.hitPlayer = true;
                                            hit = true;
                                        }
                                }
                            }
                            break;
                    }
                }
            }

            return hit;
        }

        /// <summary>
        /// Scans the first triangleCount triangles for the nearest positive hit and writes its
        /// distance and normal into collResult on each improvement. It does not compare against
        /// collResult's incoming distance; callers do that. Returns true when any triangle was hit
        /// in front of the ray start.
        /// </summary>
        public static bool RayIntersectTriangle(ref Vector3 rayPosition, ref Vector3 rayDirectionNormalized,
            ref SvTriangle[] triangleArray, int triangleCount, CollisionResult collResult)
        {
            float nearestDist = float.MaxValue;
            float pickdistance = 0;
            SvTriangle triangle;

            for(int i = 0; i < triangleCount; i ++)
            {
                triangle = triangleArray[i];
                if (RayIntersectTriangle(ref rayPosition, ref rayDirectionNormalized, ref triangle, ref pickdistance) == true)
                {
                    if (pickdistance > 0 && pickdistance < nearestDist)
                    {
                        nearestDist = pickdistance;
                        collResult.distance = pickdistance;
                        collResult.collPlaneNormal = triangle.normal;
                    }
                }
            }

            return (nearestDist != float.MaxValue);
        }

        /// <summary>
        /// Ray-triangle test in the Möller-Trumbore style that defers the division: u and v are
        /// compared against det rather than against 1, and only the final distance is divided. A
        /// det below 1e-6 rejects rays parallel to the triangle and triangles of one winding, so
        /// only one side of a triangle can be hit. A triangle behind the ray start yields a
        /// negative distance but is still reported as a hit.
        /// </summary>
        public static bool RayIntersectTriangle(ref Vector3 rayPosition, ref Vector3 rayDirectionNormalized,
            ref SvTriangle triangle, ref float pickDistance)
        {
            Vector3 pvec = Vector3.Cross(rayDirectionNormalized, triangle.edge1);
            float det = Vector3.Dot(triangle.edge2, pvec);
            if (det < 0.000001f)
            {
                return false;
            }
            Vector3 tvec = rayPosition - triangle.origin;
            float u = Vector3.Dot(tvec, pvec);
            if (u < 0f || u > det)
            {
                return false;
            }
            Vector3 qvec = Vector3.Cross(tvec, triangle.edge2);
            float v = Vector3.Dot(rayDirectionNormalized, qvec);
            if (v < 0f || u + v > det)
            {
                return false;
            }
            // With a normalized direction, this value divided by det is the distance along the ray
            // in world units.
            pickDistance = Vector3.Dot(triangle.edge1, qvec);
            float invDet = 1f / det;
            pickDistance = pickDistance * invDet;
            return true;
        }

        /// <summary>
        /// Scales space by 1/eRadius so the ellipsoid becomes a unit sphere, intersects there, then
        /// scales the hit offset back by eRadius to get the world distance. A hit counts only if it
        /// lies in front of the ray start and nearer than collResult.distance; its normal is
        /// reported as zero.
        /// </summary>
        public static bool RayIntersectSphere(ref Vector3 rayPosition, ref Vector3 rayDirectionNormalized,
            ref Vector3 SphereCenter, ref Vector3 eRadius, CollisionResult collResult)
        {
            Vector3 eclipsePosition = rayPosition / eRadius;
            Vector3 eclipseDirection = rayDirectionNormalized / eRadius;
            // Dividing by unequal radii changes the direction's length, so it is renormalized
            // before the unit-sphere test.
            eclipseDirection.Normalize();
            Vector3 spherePosition = SphereCenter / eRadius;

            float projFactor = intersectRaySphere(ref eclipsePosition, ref eclipseDirection, ref spherePosition, 1.0f);
            
            // When the ray starts inside the ellipsoid, the nearer root is negative and no hit is
            // reported.
            if (projFactor > 0)
            {
                // projFactor is a length in scaled space; turning it into an offset and
                // multiplying by eRadius gives the same offset in world space, whose length is the
                // world distance.
                eclipseDirection *= projFactor;
                eclipseDirection *= eRadius;

                projFactor = eclipseDirection.Length();
                if (projFactor < collResult.distance)
                {
                    collResult.distance = projFactor;
                    collResult.collPlaneNormal = Vector3.Zero;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the distance to the nearer intersection of a ray with normalized direction and a
        /// sphere, or -1 on a miss. For a ray from the origin along (1,0,0) and a unit sphere at
        /// (5,0,0): the projection is 5, d = 1 - (25 - 25) = 1, and the result is 5 - 1 = 4.
        /// </summary>
        private static float intersectRaySphere(ref Vector3 rO, ref Vector3 rV, ref Vector3 sO, float sR)
        {
            Vector3 frO = sO - rO;
            
            float prOrV = Vector3.Dot(frO, rV);

            // d is the squared half-chord: the radius squared minus the squared distance from the
            // sphere centre to the ray line.
            float d = (sR * sR) - (frO.LengthSquared() - (prOrV * prOrV));
            
            if (d < 0.0) return -1;
            return prOrV - (float)Math.Sqrt(d);
        }

        /// <summary>
        /// Reads one Vector3 attribute of a mesh part straight from its vertex buffer, starting at
        /// the part's first vertex plus the element's offset and stepping by the vertex stride.
        /// Returns null when the declaration has no Vector3 element with that usage; when there are
        /// several, the first one is used.
        /// </summary>
        private static Vector3[] GetVertexElementArray(ModelMeshPart meshPart, VertexElementUsage usage)
        {
            VertexDeclaration decl = meshPart.VertexBuffer.VertexDeclaration;
            VertexElement[] elements = decl.GetVertexElements();

            if (!elements.Any(ve => ve.VertexElementUsage == usage && ve.VertexElementFormat == VertexElementFormat.Vector3))
                return null;

            VertexElement position = elements.First(ve => ve.VertexElementUsage == usage && ve.VertexElementFormat == VertexElementFormat.Vector3);
            Vector3[] verts = new Vector3[meshPart.NumVertices];
            meshPart.VertexBuffer.GetData(meshPart.VertexOffset * decl.VertexStride + position.Offset, verts, 0, verts.Length, decl.VertexStride);

            return verts;
        }

        private static int[] GetIndexArray(ModelMeshPart meshPart)
        {
            // Takes three indices per primitive, as in a triangle list.
            int[] indexArray = new int[meshPart.PrimitiveCount * 3];
            // StartIndex counts indices, so it is multiplied by the index size in bytes (2 or 4)
            // to get the byte offset; 16-bit indices are widened to int.
            if (meshPart.IndexBuffer.IndexElementSize == IndexElementSize.SixteenBits)
            {
                ushort[] tarray = new ushort[indexArray.Length];
                meshPart.IndexBuffer.GetData(meshPart.StartIndex * 2, tarray, 0, tarray.Length);
                for (int i = 0; i < tarray.Length; i++)
                    indexArray[i] = (int)tarray[i];
            }
            else
            {
                meshPart.IndexBuffer.GetData(meshPart.StartIndex * 4, indexArray, 0, indexArray.Length);
            }
            return indexArray;
        }
    }
}
