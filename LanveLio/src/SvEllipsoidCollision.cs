/*
 * Moves an ellipsoid through a list of triangles and other ellipsoids by sweeping it along its
 * velocity and sliding it along whatever it hits. GetPosition divides position and velocity by the
 * ellipsoid's radii so the mover becomes a unit sphere, then calls CollideWithWorld. That method
 * tests every triangle and every ellipsoid, keeps the nearest contact in the shared status object,
 * stops just short of it, projects the rest of the motion onto a sliding plane, adjusts that
 * motion by slope rules and recurses. The status object, the two PLANE fields and the scratch
 * vectors are overwritten on each pass, so sweeps on one instance must not overlap.
 */
using Microsoft.Xna.Framework;
using System;

namespace LanveLio
{
    public class SvEllipsoidCollision
    {
        /// <summary>
        /// Rebuilt on every collision pass from the contact point and the direction back to the
        /// stopped position.
        /// </summary>
        PLANE slidingPlane = new PLANE();                   // where everything will collide with 
        /// <summary>
        /// Reused for each triangle in turn, so its contents are only meaningful inside the loop
        /// iteration that built it.
        /// </summary>
        PLANE trianglePlane = new PLANE();                  // this is a helper to see if a sphere collides a triangle
        /// <summary>
        /// Gap, in unit-sphere space, kept between the mover and a contact; also the threshold for
        /// counting upward motion in the no-slide-up branch.
        /// </summary>
        public const float veryCloseDistance = 0.005f;      // minimum distance from other polygon
        /// <summary>
        /// Reset by GetPosition and increased before each recursive call; once it exceeds 3 the
        /// next pass returns without testing, so at most four collision passes run per call.
        /// </summary>
        int collisionRecursionDepth = 0;                    // the depth of recursion assemblies


        /// <summary>
        /// Dividing by eRadius componentwise makes the mover a unit sphere, and the result is
        /// scaled back by the same radii; a zero radius yields infinities. Example: radii (1,2,1)
        /// turn position (0,4,0) into (0,2,0).
        /// </summary>
        public Vector3 GetPosition(ref SvEllipsoidColStatus collisionStatus)
        {
            // get the position and velocity relative to the elipsoid not the world            
            Vector3 pos = collisionStatus.R3Position / collisionStatus.eRadius;
            Vector3 vel = collisionStatus.R3Velocity / collisionStatus.eRadius;

            // set the recursion flag and other stuff back to zero
            collisionRecursionDepth = 0;

            // call the world collider with this
            pos = CollideWithWorld(ref collisionStatus, ref pos, ref vel);
            pos.X *= collisionStatus.eRadius.X;                      // get back into world coords
            pos.Y *= collisionStatus.eRadius.Y;                      // get back into world coords
            pos.Z *= collisionStatus.eRadius.Z;                      // get back into world coords            

            return pos;
        }        
        Vector3 slidePlaneOrigin;
        Vector3 slidePlaneNormal;
        Vector3 newDestinationPoint;
        Vector3 newVelocityVector;
        // Recursive function
        private Vector3 CollideWithWorld(ref SvEllipsoidColStatus collisionStatus, ref Vector3 pos, ref Vector3 vel)
        {
            // At the depth limit the current position is returned and the remaining velocity is
            // discarded.
            if(collisionRecursionDepth > 3) {
                return pos;
            }

            // Both checkers read velocity, normalizedVelocity and basePoint from the status, so
            // these must be set before they run; clearing foundCollision makes their nearest-hit
            // comparison start fresh.
            collisionStatus.velocity = vel;
            collisionStatus.normalizedVelocity = vel;
            collisionStatus.normalizedVelocity.Normalize();
            collisionStatus.basePoint = pos;
            collisionStatus.foundCollision = false;

            // Triangles run first and ellipsoids second, and each replaces the stored hit only
            // when strictly nearer, so a tie keeps the triangle.
            CheckCollisionTriangles(ref collisionStatus, collisionStatus.triangleCount, collisionStatus.triangles);
            CheckCollisionEllipsodiuses(ref collisionStatus, collisionStatus.ellipsodiusCount, collisionStatus.ellipsodiuses);

            // if no collision we just move along the velocity
            if (!collisionStatus.foundCollision)
            {
                // With no hit the full move is applied and the recursion ends here.
                return pos + vel;
            }
            // *** Collision occured ***

            // The original destination point
            Vector3 destinationPoint = pos + vel;
            // When already within veryCloseDistance of the hit, the base point stays where it is.
            Vector3 newBasePoint = pos;

            // only update if we are not already very close
            // and if so we only move very close to intersection..not
            // to the exact spot.
            if (collisionStatus.nearestDistance >= veryCloseDistance) {
                Vector3 v = vel;
                v.Normalize();
                Vector3 vn = v;
                // Moves the sphere to 0.005 short of the contact: a hit 0.5 units away advances it
                // 0.495 along the velocity direction.
                v *= (collisionStatus.nearestDistance - veryCloseDistance);
                newBasePoint = collisionStatus.basePoint + v;
                // Adjust polygon intersection point (so sliding
                // plane will be unaffected by the fact that we
                // move slightly less than collision tells us)
                collisionStatus.intersectionPoint = collisionStatus.intersectionPoint - veryCloseDistance * vn;
            }

            // 摺動平面：　Ｒ３平面にうつした、ポリゴン平面
            // Determine the sliding plane
            slidePlaneOrigin = collisionStatus.intersectionPoint;
            // The plane normal points from the contact back toward the sphere centre, whether the
            // hit was on a face, an edge or a vertex.
            slidePlaneNormal = newBasePoint - collisionStatus.intersectionPoint;
            slidePlaneNormal.Normalize();
            collisionStatus.collPlaneNormal = slidePlaneNormal;

            slidingPlane.PlaneFromNormal(ref slidePlaneOrigin, ref slidePlaneNormal);


            // Calculate sliding plane
            newDestinationPoint = destinationPoint - (float)slidingPlane.signedDistanceTo(ref destinationPoint) * slidePlaneNormal;
            // The remaining velocity runs from the contact to the original destination projected
            // onto the sliding plane, so the part of the motion going into the surface is removed.
            newVelocityVector = newDestinationPoint - collisionStatus.intersectionPoint;



            // 当たり判定を行ったポリゴンの傾斜角度を求める
            // 軸をR3に置いて考えると
            // R3は菱形になっているので
            // R3座標にしたポリゴン平面法線単位ベクトル比較するための、
            // 法線を持つベクトルを作る。
            Vector3 unitNormal = slidePlaneNormal;
            // Scaling the sphere-space normal by 1/eRadius turns it back toward the world-space
            // surface normal before it is compared with Up.
            unitNormal.X *= (1 / collisionStatus.eRadius.X);
            unitNormal.Y *= (1 / collisionStatus.eRadius.Y);
            unitNormal.Z *= (1 / collisionStatus.eRadius.Z);
            unitNormal.Normalize();
            // planeSloap runs from 0 for a floor facing straight up, through 1 for a vertical
            // wall, to 2 for a ceiling facing down; a 45-degree floor gives about 0.29.
            collisionStatus.planeSloap = 1.0f - Vector3.Dot(unitNormal, Vector3.Up);

            //// 進行方向によって衝突判定を行って良いかどうかを判定
            // マックスの角度が最大ではないなら
            // このポリゴンを使って再帰呼出しの当たり判定を行っていく
            // ポリゴンからも力は生じないとする
            if(collisionStatus.maxSloap == -1.0f) {
                // A maxSloap of -1 disables sliding, so the sphere stops at the contact for this
                // call.
                return newBasePoint;
            }

            // 移動量が小さいならば
            // このポリゴンを使って再帰呼出しの当たり判定を行っていく
            // ポリゴンからも力は生じないとする
            if(newVelocityVector.LengthSquared() < 2.5e-5f) { // 0.000025
                // Stops when the remaining slide is shorter than 0.005 units, the square root of
                // this threshold.
                return newBasePoint;
            }

            // four cases:
            // form of movement
            // ground
            //     slopes            walks the slope, or not
            //     cliffs            according to low/narrowfalls
            // hill
            //     upslope           according to invalid/valid
            //     downslopes        according to invalid/valid

            // when determining sloap, uses planeSloap calculated from collPlaneNormal,
            // not intersectionPoint -> basePoint.

            if(collisionStatus.maxSloap > 0.0f) {
                // 移動時「登れない角度のポリゴン」
                // 移動判定を行っていき、傾斜角度がMaxSloapを越えている
                // 平面はプレイヤーを水平にさせる（Ｙ方向に移動させないようにする）
                // マックス角度を越えているなら
                // 移動量Ｙを０にしてしまう
                float testMaxSloap = (collisionStatus.edgeCollision ? collisionStatus.maxSloapEdge : collisionStatus.maxSloap);

                // constant falldown feelng
                if(collisionStatus.planeSloap > 1.2f) {
                    // ある程度角度があるならば
                    // とにかく滑り落ちろ的な法線移動ベクトルを作る
                    // このままだと、ガンガン滑り落ちていくだけで力が伝わっていない
                    Vector3 hn = slidePlaneNormal;
                    // Reached when planeSloap exceeds 1.2, a surface tilted past vertical toward
                    // facing down; zeroing Y and normalizing gives the direction the surface faces
                    // horizontally.
                    hn.Y = 0.0f;
                    hn.Normalize();

                    // 面の水平法線ベクトルと垂直（Z軸方向）に突っ切ってるベクトルを作る
                    Vector3 walkVector = Vector3.Cross(Vector3.Up, hn);

                    // その滑り落ち力ベクトルがWalkVectorの値に垂直な力になるように計算する

                    // (尚、滑り落ち力ベクトルは面にほぼ垂直になるように再校正されるので
                    // 壁や天井などは登れないようになっている
                    // ONに近いほど、垂直に登れるようになる。
                    // そのほか庇や軒、床裏といた構造のものも登れるようになる)
                    Vector3 nnv = newVelocityVector;
                    nnv.Normalize();
                    float s = Vector3.Dot(nnv, walkVector);
                    // Keeps only the velocity's component along the horizontal walk direction,
                    // because length times the cosine s is that projection; vertical motion and
                    // motion into the surface are dropped. Example: velocity (0,1,1) with walk
                    // direction (0,0,1) becomes (0,0,1).
                    newVelocityVector = walkVector * newVelocityVector.Length() * s;
                }
                // no constant falldown and walk the slope
                else if(collisionStatus.planeSloap > testMaxSloap) {
                    // 角度が小さい「なだらかな坂、坂道である」場合は、
                    // Y方向に移動させないことで水平のようにみたて移動を可能にさせる
                    if (newVelocityVector.Y > 0.0f) {
                        // For a slope steeper than the limit but not overhanging, upward motion is
                        // cut to horizontal while downward motion is kept; the limit is
                        // maxSloapEdge when the hit was flagged as an edge.
                        newVelocityVector.Y = 0.0f;
                    }
                }
            }
            // |		 /	→→		|
            // |		〃	→→		|
            // |			→→		|
            // /|↓↓↓↓↓↓↓↓↓↓↓/|
            // |		 /		|
            // 「進行方向が下向きなら
            // このポリゴンを使って再帰呼出しの当たり判定を行っていく
            // ポリゴンからも力は生じないとする」
            // |		 /	↑↑		|
            // |		〃	↑↑		|
            // |			↑↑		|
            // /|					/|
            // |		 /		|
            // 「進行方向が上向きで、
            // 下り坂から立ち上がれる性質を維持したくないなら
            // このポリゴンを使って再帰呼出しの当たり判定を行っていく
            // ポリゴンからも力は生じないとする」
            else if(!collisionStatus.slideupValid) {
                // if its moving up
                if(newVelocityVector.Y > veryCloseDistance) {
                    // ある程度角度があるならば
                    // とにかく滑り落ちろ的な法線移動ベクトルを作る

                    Vector3 hn = slidePlaneNormal;
                    // Reached when maxSloap is zero or negative other than -1 and the hit surface
                    // forbids sliding up; only velocity rising by more than veryCloseDistance is
                    // redirected, by the same horizontal projection as above.
                    hn.Y = 0.0f;
                    hn.Normalize();

                    // 面の水平法線ベクトルと垂直（Z軸方向）に突っ切ってるベクトルを作る
                    Vector3 walkVector = Vector3.Cross(Vector3.Up, hn);

                    // その滑り落ち力ベクトルがWalkVectorの値に垂直な力になるように計算する

                    // (尚、滑り落ち力ベクトルは面にほぼ垂直になるように再校正されるので
                    // 壁や天井などは登れないようになっている
                    // ONに近いほど、垂直に登れるようになる。
                    // そのほか庇や軒、床裏といた構造のものも登れるようになる)
                    Vector3 nnv = newVelocityVector;
                    nnv.Normalize();
                    float s = Vector3.Dot(nnv, walkVector);
                    newVelocityVector = walkVector * newVelocityVector.Length() * s;
                }
            }

            // 再帰処理
            collisionRecursionDepth++;
            // Recurses from the stopped position with the adjusted velocity; the status object
            // carries the last hit's fields into the next pass.
            return CollideWithWorld(ref collisionStatus, ref newBasePoint, ref newVelocityVector);
        }

        /// <summary>
        /// Tests every triangle against the unit sphere moving from basePoint by velocity in sphere
        /// space, writing the nearest hit into the status. The face is tried first; if it misses or
        /// the sphere is embedded, all three vertices and edges are solved as swept-sphere
        /// quadratics, each limited to hits earlier than the best time found so far.
        /// </summary>
        private void CheckCollisionTriangles(ref SvEllipsoidColStatus collisionStatus, int triangleCount, SvTriangle[] triangles)
        {
            float eRadiusInvX = 1 / collisionStatus.eRadius.X;
            float eRadiusInvY = 1 / collisionStatus.eRadius.Y;
            float eRadiusInvZ = 1 / collisionStatus.eRadius.Z;
            Vector3 v1, v2, v3;
            for (int index = 0; index < triangleCount;index++ ) {
                SvTriangle triangle = triangles[index];
                // 面の３Dポイント
                v1 = triangle.origin;
                // Assigning origin+edge1 to v3 and origin+edge2 to v2 makes the plane normal
                // cross(edge2, edge1), which fixes which side is treated as front.
                v3 = triangle.origin + triangle.edge1;
                v2 = triangle.origin + triangle.edge2;
                // 頂点をＲ３空間に変換
                v1.X *= eRadiusInvX;
                v1.Y *= eRadiusInvY;
                v1.Z *= eRadiusInvZ;
                v2.X *= eRadiusInvX;
                v2.Y *= eRadiusInvY;
                v2.Z *= eRadiusInvZ;
                v3.X *= eRadiusInvX;
                v3.Y *= eRadiusInvY;
                v3.Z *= eRadiusInvZ;
                // 平面のＲ３への投影
                trianglePlane.PlaneFromPoints(ref v1, ref v2, ref v3);

                // Only planes whose normal opposes the motion or is perpendicular to it are
                // tested, so the back side of a triangle never blocks.
                if (trianglePlane.isFrontFacingTo(ref collisionStatus.normalizedVelocity))
                {
                    // motion直線が面を切る時間が計算
                    // 1         : (1) a球の中心が、面と接触する時間
                    // 0         : (2) a球の中心と面が接触してから離れるまでの時間
                    // -1        : (3) a球の中心が面から離れる時間
                    double t0, t1;
                    bool embeddedInPlane = false;

                    // ellipsodiusの中心→対象触れてる三角ポリゴンの平面までの符合あり距離を得る
                    double signedDistToTrianglePlane = trianglePlane.signedDistanceTo(ref collisionStatus.basePoint);

                    float normalDotVelocity = Vector3.Dot(trianglePlane.normal, collisionStatus.velocity);
                    // ellipsodiusの移動方向と衝突ポリゴンの法線が垂直なら
                    // 球が衝突ポリゴン平面にしかめり込まない状態
                    if (normalDotVelocity == 0.0f)
                    {
                        // 衝突ポリゴン平面から１以上離れてるなら
                        // 対象ポリゴンと衝突している状態ではない
                        if (Math.Abs(signedDistToTrianglePlane) >= 1.0d) {
                            // Moving parallel to the plane and at least one unit from it, the
                            // sphere cannot touch the plane during this move.
                            continue;
                        }
                        // 衝突ポリゴン平面から１未満離れていたら
                        // 対象ポリゴンと衝突している状態
                        else {
                            // 状態保持してgo
                            embeddedInPlane = true;
                            t0 = 0.0;
                            // Overlapping the plane while moving parallel: the whole move counts
                            // as contact, and the face test below is skipped, leaving only the
                            // vertex and edge tests.
                            t1 = 1.0;
                        }
                    }
                    // ellipsodiusの移動方向と衝突ポリゴンの法線が垂直ではないなら
                    // 球は平面を横切る
                    // t0:　球の中心が面と接触する時間
                    // t1:　球の中心が面と離れる時間
                    else
                    {
                        t0 = (-1.0d - signedDistToTrianglePlane) / (double)normalDotVelocity;
                        // t0 and t1 are the fractions of the move at which the centre is one unit
                        // from the plane on either side. Example: distance 3 and normal·velocity
                        // -4 give t0 = 1 and t1 = 0.5, which the swap reorders to 0.5 and 1.
                        t1 = (1.0d - signedDistToTrianglePlane) / (double)normalDotVelocity;
                        // 衝突している条件を確認
                        if (t0 > t1) {double tc = t1; t1 = t0; t0 = tc; }
                        if (t0 > 1.0d || t1 < 0.0d) {
                            // Skips triangles whose plane is touched only before this move starts
                            // or after it ends.
                            continue;
                        }
                        // 衝突時間は0～1の範囲にする（一瞬だけめり込ませる）
                        if (t0 < 0.0d) { t0 = 0.0d; }
                        if (t1 < 0.0d) { t1 = 0.0d; }
                        // Clamping keeps both times within the move, so a sphere already touching
                        // the plane gets t0 = 0.
                        if (t0 > 1.0d) { t0 = 1.0d; }
                        if (t1 > 1.0d) { t1 = 1.0d; }
                    }

                    ///////////////////////
                    // collision ok 

                    // 衝突位置を初期化
                    Vector3 intersectionPoint = Vector3.Zero;
                    bool foundIntersection = false;
                    bool foundEdge = false;
                    // Hit times are fractions of the move, so starting at 1.0 admits only hits
                    // within this move, and each later test accepts only earlier times.
                    float nearestDistance = 1.0f;


                    // このテストは衝突点を数学上判定しているのであって、
                    // 衝突時間などは判定の決め手から付加的なものにすぎない
                    // 今の衝突時間で衝突点がポリゴンと当たっているかは未定

                    if (!embeddedInPlane) {
                        // ellipsodiusの球の公転中心座標 - triangle.polygonNormal＝実際に座標　近似点
                        Vector3 planeIntersectionBase = collisionStatus.basePoint - trianglePlane.normal;
                        // 球の公転中心座標と衝突平面の最近接点が、公転座標基準で何になるか
                        // we use intersectionbetween motion line and the triangle
                        Vector3 planeIntersectionPoint = planeIntersectionBase + (float)t0 * collisionStatus.velocity;
                        // The sphere first touches the plane one unit below its centre along the
                        // normal at time t0; if that point is inside the triangle it is taken as
                        // the contact and the vertex and edge tests are skipped.
                        if (CheckPointInTriangle(ref planeIntersectionPoint, ref v1, ref v2, ref v3)) {
                            foundIntersection = true;
                            nearestDistance = (float)t0;
                            intersectionPoint = planeIntersectionPoint;
                            foundEdge = false;
                        }
                    }

                    // 三角ポリゴンと衝突していない場合は
                    // 図形が線分と交差しているか、頂点と交差しているか
                    // のテストをする
                    if (!foundIntersection)
                    {
                        Vector3 ellipsodius_velocity = collisionStatus.velocity;
                        Vector3 ellipsodius_bp = collisionStatus.basePoint;

                        // 基本式　ellipsodiusの移動ベクトル　√　ellipsodius移動ベクトルの長さ・・・
                        float veryVelocityLengthSquared = 0.0f;
                        float velocityLengthSquared = ellipsodius_velocity.LengthSquared();
                        veryVelocityLengthSquared = velocityLengthSquared;
                        float a, b, c;
                        float root;

                        // Now we check for collision with the sphere placed at each triangle vertices
                        b = 2.0f * Vector3.Dot(ellipsodius_velocity, ellipsodius_bp - v1);
                        c = (v1 - ellipsodius_bp).LengthSquared() - 1.0f;
                        // The vertex test solves |base + t·velocity − vertex|² = 1 for t; passing
                        // nearestDistance as the limit makes each later vertex win only with an
                        // earlier time.
                        if (getLowestRoot(veryVelocityLengthSquared, b, c, nearestDistance, out root)) {
                            nearestDistance = root;
                            foundIntersection = true;
                            intersectionPoint = v1;
                        }

                        b = 2.0f * Vector3.Dot(ellipsodius_velocity, ellipsodius_bp - v2);
                        c = (v2 - ellipsodius_bp).LengthSquared() - 1.0f;
                        if (getLowestRoot(veryVelocityLengthSquared, b, c, nearestDistance, out root)) {
                            nearestDistance = root;
                            foundIntersection = true;
                            intersectionPoint = v2;
                        }

                        b = 2.0f * Vector3.Dot(ellipsodius_velocity, ellipsodius_bp - v3);
                        c = (v3 - ellipsodius_bp).LengthSquared() - 1.0f;
                        if (getLowestRoot(veryVelocityLengthSquared, b, c, nearestDistance, out root)) {
                            nearestDistance = root;
                            foundIntersection = true;
                            intersectionPoint = v3;
                        }

                        // lets check for collision with the sphere placed at each triangle edges
                        Vector3 edge;
                        Vector3 basePointToVertex;
                        float edgeLengthSquared;
                        float edgeDotVelocity;
                        float edgeDotBaseToVertex;

                        // ポリゴン辺１と衝突テスト
                        edge = v2 - v1;
                        basePointToVertex = v1 - ellipsodius_bp;
                        edgeLengthSquared = edge.LengthSquared();
                        edgeDotVelocity = Vector3.Dot(edge, ellipsodius_velocity);
                        edgeDotBaseToVertex = Vector3.Dot(edge, basePointToVertex);
                        a = edgeLengthSquared * (-veryVelocityLengthSquared) + edgeDotVelocity * edgeDotVelocity;
                        b = edgeLengthSquared * (2.0f * Vector3.Dot(ellipsodius_velocity, basePointToVertex)) - 2.0f * edgeDotVelocity * edgeDotBaseToVertex;
                        c = edgeLengthSquared * (1.0f - basePointToVertex.LengthSquared()) + edgeDotBaseToVertex * edgeDotBaseToVertex;
                        if (getLowestRoot(a, b, c, nearestDistance, out root)) {
                            // f gives where the contact falls along the edge, 0 at its start and 1
                            // at its end; roots outside that range touch the infinite line beyond
                            // the edge and are ignored.
                            float f = (edgeDotVelocity * root - edgeDotBaseToVertex) / edgeLengthSquared;
                            if (f >= 0.0d && f <= 1.0d) {
                                nearestDistance = root;
                                foundIntersection = true;
                                foundEdge = true;
                                intersectionPoint = v1 + f * edge;
                            }
                        }

                        // ポリゴン辺２と衝突テスト
                        edge = v3 - v2;
                        basePointToVertex = v2 - ellipsodius_bp;
                        edgeLengthSquared = edge.LengthSquared();
                        edgeDotVelocity = Vector3.Dot(edge, ellipsodius_velocity);
                        edgeDotBaseToVertex = Vector3.Dot(edge, basePointToVertex);
                        a = edgeLengthSquared * (-veryVelocityLengthSquared) + edgeDotVelocity * edgeDotVelocity;
                        b = edgeLengthSquared * (2.0f * Vector3.Dot(ellipsodius_velocity, basePointToVertex)) - 2.0f * edgeDotVelocity * edgeDotBaseToVertex;
                        c = edgeLengthSquared * (1.0f - basePointToVertex.LengthSquared()) + edgeDotBaseToVertex * edgeDotBaseToVertex;
                        if (getLowestRoot(a, b, c, nearestDistance, out root)) {
                            float f = (edgeDotVelocity * root - edgeDotBaseToVertex) / edgeLengthSquared;
                            if (f >= 0.0d && f <= 1.0d) {
                                nearestDistance = root;
                                foundIntersection = true;
                                foundEdge = true;
                                intersectionPoint = v2 + f * edge;
                            }
                        }

                        // ポリゴン辺３と衝突テスト
                        edge = v1 - v3;
                        basePointToVertex = v3 - ellipsodius_bp;
                        edgeLengthSquared = edge.LengthSquared();
                        edgeDotVelocity = Vector3.Dot(edge, ellipsodius_velocity);
                        edgeDotBaseToVertex = Vector3.Dot(edge, basePointToVertex);
                        a = edgeLengthSquared * (-veryVelocityLengthSquared) + edgeDotVelocity * edgeDotVelocity;
                        b = edgeLengthSquared * (2.0f * Vector3.Dot(ellipsodius_velocity, basePointToVertex)) - 2.0f * edgeDotVelocity * edgeDotBaseToVertex;
                        c = edgeLengthSquared * (1.0f - basePointToVertex.LengthSquared()) + edgeDotBaseToVertex * edgeDotBaseToVertex;
                        if (getLowestRoot(a, b, c, nearestDistance, out root))
                        {
                            float f = (edgeDotVelocity * root - edgeDotBaseToVertex) / edgeLengthSquared;
                            if (f >= 0.0d && f <= 1.0d)
                            {
                                nearestDistance = root;
                                foundIntersection = true;
                                foundEdge = true;
                                intersectionPoint = v3 + f * edge;
                            }
                        }
                        // After this block the edge flag is true for any vertex or edge hit, so
                        // vertex hits are also reported as edge collisions.
                        foundEdge = foundIntersection;
                    }

                    if (foundIntersection) {
                        // 実際の距離を計算
                        // （公転ベクトル分の距離空間なので、
                        // 公転ベクトルの長さをかけて実際の距離に変換する）
                        float distToCollocation = nearestDistance * collisionStatus.velocity.Length();
                        // そもコリジョンしてなかったら無視
                        // それもとnearestDistanceよりさらに近かったら採用
                        if (!collisionStatus.foundCollision || distToCollocation < collisionStatus.nearestDistance)
                        {
                            collisionStatus.nearestDistance = distToCollocation;
                            collisionStatus.intersectionPoint = intersectionPoint;
                            collisionStatus.foundCollision = true;
                            collisionStatus.collisionActive = true;
                            collisionStatus.edgeCollision = foundEdge;
                            // The winning triangle's slide-up flag and hardness are copied so the
                            // slope handling uses the surface that was actually hit.
                            collisionStatus.slideupValid = triangle.slideupvalid;
                            collisionStatus.hardness = triangle.hardness;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Treats each other ellipsoid as a sphere in the mover's unit-sphere space, enlarged by
        /// that ellipsoid's reach toward the mover plus one unit. A ray is cast from basePoint
        /// along normalizedVelocity against this enlarged sphere, and the hit is kept if it is
        /// nearer than any stored one.
        /// </summary>
        private void CheckCollisionEllipsodiuses(ref SvEllipsoidColStatus collisionStatus, int ellipsodiusCount, SvEllipsodius[] ellipsodiuses)
        {
            Vector3 q;

            for (int index = 0; index < ellipsodiusCount; index++) {
                // すべての悪いEllipsodiusをチェック
                SvEllipsodius member = ellipsodiuses[index];
                // 相手球体の座標のＲ３変換
                q = member.origin;
                // Centre of the other ellipsoid in the mover's sphere space.
                q.X /= collisionStatus.eRadius.X;
                q.Y /= collisionStatus.eRadius.Y;
                q.Z /= collisionStatus.eRadius.Z;
                // 相手球体の実座標
                Vector3 eq = member.origin;
                eq.X /= member.eRadius.X;
                eq.Y /= member.eRadius.Y;
                eq.Z /= member.eRadius.Z;

                // Ｒ３変換した相手球体から、Ｒ３変換したプレイヤー球体の距離
                Vector3 norm = collisionStatus.R3Position;
                norm.X /= member.eRadius.X;
                norm.Y /= member.eRadius.Y;
                norm.Z /= member.eRadius.Z;
                norm -= eq;
                // Direction from the other ellipsoid's centre toward the mover's world position,
                // measured in the other ellipsoid's scaled space.
                norm.Normalize();

                norm.X *= member.eRadius.X;
                norm.Y *= member.eRadius.Y;
                // Scaling back by the other ellipsoid's radii gives a vector whose length is taken
                // as that ellipsoid's reach toward the mover: radii (2,1,1) with the mover
                // straight along X give a length of 2.
                norm.Z *= member.eRadius.Z;

                Vector3 m = collisionStatus.velocity;
                Vector3 n = collisionStatus.normalizedVelocity;
                Vector3 o = collisionStatus.basePoint;
                float velocityLength = m.Length();
                float collisionDistance = norm.Length();

                // identify sphere
                Vector3 S = q - o;
                float A = S.Length();

                // early out
                if (velocityLength < (A - (collisionDistance + 1.0f))) {
                    // Skips ellipsoids too far away to reach within this move's length, even when
                    // heading straight at them.
                    continue;
                }

                float B = Vector3.Dot(n, S);
                if (B <= 0) {
                    // B is how far along the motion direction the other centre lies; zero or
                    // negative means it is beside or behind the mover.
                    continue;
                }

                float F = (A * A) - (B * B);
                float R = collisionDistance + 1.0f;
                R = R * R;
                if (F >= R) {
                    // F is the squared distance from the other centre to the motion line; at or
                    // beyond the squared combined radius R the line misses.
                    continue;
                }

                double T = R - F;
                if (T < 0.0f) {
                    continue;
                }

                // Distance along the motion to where the ray enters the enlarged sphere. Example:
                // B = 5, F = 0 and combined radius 2 give 5 − 2 = 3.
                float distToCollision = (float)(B - Math.Sqrt(T));
                if (velocityLength < distToCollision) {
                    continue;
                }

                // Centre at the collision distance along the unit direction; the contact lies one
                // unit from it toward the other ellipsoid.
                Vector3 point = (o + (distToCollision * n)) - q;
                point = point / point.Length();
                Vector3 newPoint = (o - point) + (distToCollision * n);

                // A hit on another ellipsoid is always flagged as an edge hit, with slide-up
                // disabled and hardness 0.5.
                if (!collisionStatus.foundCollision || distToCollision < collisionStatus.nearestDistance) {
                    collisionStatus.nearestDistance = distToCollision;
                    collisionStatus.intersectionPoint = newPoint;
                    collisionStatus.foundCollision = true;
                    collisionStatus.collisionActive = true;
                    collisionStatus.edgeCollision = true;
                    collisionStatus.slideupValid = false;
                    collisionStatus.hardness = 0.5f;
                }
            }
        }
        /// <summary>
        /// Barycentric test: u weights c − a and v weights b − a, and the point counts as inside
        /// only when both are positive and their sum is below 1, so points exactly on an edge or
        /// vertex return false and are left to the edge and vertex tests.
        /// </summary>
        private bool CheckPointInTriangle(ref Vector3 point, ref Vector3 a, ref Vector3 b, ref Vector3 c)
        {
            // ポリゴン三角形の中に点があるかを調べるスクリプト
            Vector3 v0 = c - a, v1 = b - a, v2 = point - a;
            float dot00 = Vector3.Dot(v0, v0);
            float dot01 = Vector3.Dot(v0, v1);
            float dot02 = Vector3.Dot(v0, v2);
            float dot11 = Vector3.Dot(v1, v1);
            float dot12 = Vector3.Dot(v1, v2);

            float denom = (dot00 * dot11 - dot01 * dot01);
            float denomInv = 1.0f / denom;
            float u = (dot11 * dot02 - dot01 * dot12) * denomInv;
            float v = (dot00 * dot12 - dot01 * dot02) * denomInv;
            return (u > 0) && (v > 0) && (u + v < 1);
        }
        /// <summary>
        /// Returns the smaller root of a·t² + b·t + c = 0 that lies strictly between 0 and maxR.
        /// Example: a = 1, b = −3, c = 2 has roots 1 and 2; with maxR 1.5 it returns 1, and with
        /// maxR 0.5 it returns false.
        /// </summary>
        private bool getLowestRoot(float a, float b, float c, float maxR, out float root)
        {
            // Check if a solution exists
            float determinant = b * b - 4.0f * a * c;
            // If determinant is negative it means no solutions.
            if (determinant < 0.0f) {
                root = 0.0f;
                return false;
            }
            // calculate the two roots: (if d == 0 then x1==x2 but lets disregard that slight optimization)
            float sqrtD = (float)Math.Sqrt((double)determinant);
            float r1 = (-b - sqrtD) / (2.0f * a);
            float r2 = (-b + sqrtD) / (2.0f * a);

            // Sort so x1 <= x2
            if (r1 > r2) {
                float temp = r2;
                r2 = r1;
                r1 = temp;
            }
            // Get lowest root;
            if (r1 > 0 && r1 < maxR) {
                root = r1;
                return true;
            }
            // それ以外なら小さい方、もしくは衝突なし
            if (r2 > 0 && r2 < maxR) {
                root = r2;
                return true;
            }

            // No (valid) solutions
            root = 0.0f;
            return false;
        }
        /// <summary>
        /// Returns t such that rOrigin + t·rVector lies on the plane, or -1 when the ray runs
        /// parallel to it.
        /// </summary>
        private float intersectRayPlane(ref Vector3 rOrigin, ref Vector3 rVector, ref Vector3 pOrigin, ref Vector3 pNormal)
        {
            float d = -Vector3.Dot(pNormal, pOrigin);
            float originDistance = Vector3.Dot(pNormal, rOrigin) + d;
            float normalDotVector = Vector3.Dot(pNormal, rVector);
            if (normalDotVector == 0.0f) // 接触していない
            {
                return -1.0f;
            }
            return -(originDistance / normalDotVector); // 近しかないので、遠い近いの判断はしなくていい
        }
        /// <summary>
        /// Expects rV to be unit length so that v is the projected distance; returns the distance
        /// to the first surface crossing, or -1 on a miss. Example: origin at 0, direction (0,0,1),
        /// sphere at (0,0,5) with radius 1 gives 5 − 1 = 4.
        /// </summary>
        private float intersectRaySphere(Vector3 rO, Vector3 rV, Vector3 sO, float sR)
        {
            Vector3 Q = sO - rO;
            float v = Vector3.Dot(Q, rV);
            float d = sR * sR - (Q.LengthSquared() - v * v);
            if (d < 0.0f) {
                return (-1.0f);
            }
            return (v - (float)Math.Sqrt(d));
        }

        /// <summary>
        /// Clamps the projection of p onto segment a–b to its ends, comparing d² with the squared
        /// length to avoid a square root. Example: a = (0,0,0), b = (2,0,0), p = (3,1,0) give d =
        /// 3, and 9 &gt; 4, so b is returned.
        /// </summary>
        private Vector3 closestPointOnLine(ref Vector3 a, ref Vector3 b, ref Vector3 p)
        {
            Vector3 ap = p - a;
            Vector3 ab = b - a;
            float abLengthSquared = ab.LengthSquared();
            ab.Normalize();
            float d = Vector3.Dot(ab, ap);
            if (d < 0.0f) {
                return a;
            }
            else if (d * d > abLengthSquared) {
                return b;
            }
            else {
                ab.X = ab.X * d;
                ab.Y = ab.Y * d;
                ab.Z = ab.Z * d;
                return a + ab;
            }
        }
        /// <summary>
        /// Picks whichever of the three edge-closest points is nearest to p, with earlier edges
        /// winning ties, so the result always lies on the triangle's boundary and never inside it.
        /// </summary>
        private Vector3 closestPointOnTriangle(ref Vector3 a, ref Vector3 b, ref Vector3 c, ref Vector3 p)
        {
            Vector3 cA = closestPointOnLine(ref a, ref b, ref p);
            Vector3 cB = closestPointOnLine(ref b, ref c, ref p);
            Vector3 cC = closestPointOnLine(ref c, ref a, ref p);
            float lengthA = (p - cA).Length();
            float lengthB = (p - cB).Length();
            float lengthC = (p - cC).Length();
            float minDist = lengthA;
            Vector3 cP = cA;
            if (lengthB < minDist) {
                minDist = lengthB;
                cP = cB;
            }
            if (lengthC < minDist) {
                cP = cC;
            }
            return cP;
        }
        /**
        点が球体より小さいか
        戻り値：指定点pointが、sphより小さいか
        trueで小さい
        */
        private bool CheckPointInSphere(Vector3 point, Vector3 sO, float sR)
        {
            // Points exactly on the surface count as inside.
            return ((point - sO).LengthSquared() <= (sR * sR));
        }

        /**
        楕円球体eShapeに対する空間上の任意の点pointの
        接平面（つまり三角形）法線を出す
        雑に説明すると
        空間内にある３Ｄの球（真球）をイメージして欲しい。
        座標：(0.0, 0.0, 0.0)からZ方向に1.0fの所に矢印があるとして
        その矢印に当たる平面（つまり真球の表面）がある。
        その平面を含むように切った三角形をハサミで切り出す。
        Ｙ軸基準で真球がほかよりデカくなるように楕円（ff）して
        ハサミで切り出した三角形で敷き詰めたのが、今回の楕円球体eShape
        とする。
        そして任意の点が、敷き詰めた三角形に矢印が刺さるものとして。
        尚、各座標が交わる箇所は絶対に頂点にしかならない。
        球体は切った分の断面面積が仮に０だとして、球体を構成する
        外輪の地図のようなものとして考えて欲しい。
        */
        private Vector3 tangentPlaneNormalOfEllipsoid(Vector3 point, Vector3 eO, Vector3 eR)
        {
            // The normal is the normalized gradient of the ellipsoid equation, each offset divided
            // by the squared radius on its axis. Example: radii (2,1,1) and offset (2,0,0) give
            // (0.5,0,0), normalized to (1,0,0).
            Vector3 v2 = (point - eO);
            float rr = eR.X * eR.X;
            float uu = eR.Y * eR.Y;
            float ff = eR.Z * eR.Z;

            Vector3 touch = Vector3.Zero;
            touch.X = v2.X / rr;
            touch.Y = v2.Y / uu;
            touch.Z = v2.Z / ff;
            touch.Normalize();

            return touch;
        }
        /// <summary>
        /// Finds the point of triangle a, b, c closest to p by testing its regions in turn using
        /// only dot products of edge vectors with p's offsets: vertex regions set intersectionType
        /// to 2, edge regions to 1 and the interior to 0.
        /// </summary>
        private Vector3 ClosestPtPointTriangle(Vector3 p, Vector3 a, Vector3 b, Vector3 c, ref int intersectionType)
        {
            float x, y;
            Vector3 ab = b - a;
            Vector3 ac = c - a;
            Vector3 ap = p - a;

            float d1 = Vector3.Dot(ab, ap);
            float d2 = Vector3.Dot(ac, ap);
            // p lies behind both edges leaving a, so a is nearest; e.g. a at the origin, b =
            // (1,0,0), c = (0,1,0) and p = (−1,−1,0) give d1 = d2 = −1.
            if (d1 <= 0.0f && d2 <= 0.0f) {
                intersectionType = 2;
                return a; //A
            }

            Vector3 bp = p - b;
            float d3 = Vector3.Dot(ab, bp);
            float d4 = Vector3.Dot(ac, bp);
            if (d3 >= 0.0f && d4 <= d3) {
                intersectionType = 2;
                return b; //B
            }

            float vc = d1 * d4 - d3 * d2;
            if (vc <= 0.0f && d1 >= 0.0f && d3 <= 0.0f) {
                x = d1 / (d1 - d3);
                intersectionType = 1;
                return a + x * ab;
            }

            Vector3 cp = p - c;
            float d5 = Vector3.Dot(ab, cp);
            float d6 = Vector3.Dot(ac, cp);
            if (d6 >= 0.0f && d5 <= d6) {
                intersectionType = 2;
                return c; //C
            }

            float vb = d5 * d2 - d1 * d6;
            if (vb <= 0.0f && d2 >= 0.0f && d6 <= 0.0f) {
                y = d2 / (d2 - d6);
                intersectionType = 1;
                return a + y * ac;
            }

            float va = d3 * d6 - d5 * d4;
            if (va <= 0.0f && (d4 - d3) >= 0.0f && (d5 - d6) >= 0.0f) {
                y = (d4 - d3) / ((d4 - d3) + (d5 - d6));
                intersectionType = 1;
                return b + y * (c - b); //BC
            }

            float denom = 1.0f / (va + vb + vc);
            x = vb * denom;
            y = vc * denom;
            intersectionType = 0;
            // Inside the face: vb and vc, divided by their sum with va, are the barycentric
            // weights of b and c.
            return a + ab * x + ac * y;
        }

    }
}
