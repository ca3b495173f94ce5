/*
 * Represents an infinite plane as an origin, a normal and the coefficients a, b, c, d of ax + by +
 * cz + d = 0. It is built either from a point and a normal or from three points. The collision
 * code rebuilds instances in place through the two Plane-from methods, then asks which way a
 * direction faces the plane and how far a point lies from it.
 */
using System;
using Microsoft.Xna.Framework;

namespace LanveLio
{
    class PLANE
    {
        public Vector3 origin;
        public Vector3 normal;
        /// <summary>
        /// Holds a, b, c, d, with d chosen so the origin satisfies the equation; for example normal
        /// (0,1,0) and origin (0,2,0) give d = -2.
        /// </summary>
        public float[] equation = new float[4];

        public PLANE() {
        }
        public PLANE(ref Vector3 origin, ref Vector3 normal) {
            PlaneFromNormal(ref origin, ref normal);
        }
        public PLANE(ref Vector3 p1, ref Vector3 p2, ref Vector3 p3) {
            PlaneFromPoints(ref p1, ref p2, ref p3);
        }
        /// <summary>
        /// The normal is not normalized here, so signedDistanceTo gives a true distance only when
        /// the caller passes a unit normal.
        /// </summary>
        public void PlaneFromNormal(ref Vector3 origin, ref Vector3 normal) {
            // 平面の原点を入れる
            this.origin = origin;
            // 法線も
            this.normal = normal;

            // 平面がなす閉空間の広さを設定
            equation[0] = normal.X;
            equation[1] = normal.Y;
            equation[2] = normal.Z;
            equation[3] = -(normal.X * origin.X + normal.Y * origin.Y + normal.Z * origin.Z);
        }
        public void PlaneFromPoints(ref Vector3 p1, ref Vector3 p2, ref Vector3 p3)
        {
            /*
              　   p2
            ※_____(b1)
            　／｜    ／|
              /  |  平 /  |
            p1/   |    / (b2)|
              |(v1)_/___|
                  /  /  /  /
                　/  /  /   /  ←体積1単位空間の平面
            (v2)_/_／_／＿/
                / p3    /．←△（実際の面部分）
              /      / 
                    　←ただの透視法で高さ関係なく考えてみて欲しい
						・座標Ｘ０Ｙ０Ｚ０をp3
						・座標Ｘ１Ｙ１Ｚ１をp2
						・座標Ｘ２Ｙ２Ｚ２をp1
						・※のところをpplane.origin
						・(b1)(v1)から出てるベクトルを
						　前方ベクトルCrossProductじゃ
							先方ベクトルでもわかると思うけど
					　　	CrossProduct。二つのベクトルから
							平板化処理を行って　潰してる途中　
							平面を作り出すベクトルが生成される。
						・(b2)(v2)から出てるベクトルをpplane.normalCross。
						・実際の面(pppl)を作ってるのは
							＾＾＾＾＾^よりp3, p2, p1。
							
						※たとえば(x,z)=(0,0)→(1,0)→(0,1)
							に対して通る関数を作るときに使われるやつと
							似た、座標の決定方式。
						こんな感じで各ポリゴンに対する、
						平板化、代入式を作り出すのが
						PlaneFromPointsです。
            */
            this.origin = p1;
            // The normal follows the winding p1, p2, p3 through the right-hand cross product, so
            // swapping any two points flips which side counts as front.
            this.normal = Vector3.Cross(p2 - p1, p3 - p1);
            this.normal.Normalize();

            this.equation[0] = normal.X;
            this.equation[1] = normal.Y;
            this.equation[2] = normal.Z;
            this.equation[3] = -(normal.X * origin.X + normal.Y * origin.Y + normal.Z * origin.Z);
        }
        public bool isFrontFacingTo(ref Vector3 direction)
        {
            // True when the direction opposes the normal or lies in the plane; normal (0,1,0) with
            // direction (0,-1,0) gives -1, so true.
            return (Vector3.Dot(normal, direction) <= 0.0f);
        }
        public float signedDistanceTo(ref Vector3 point)
        {
            // Positive on the normal's side: with d = -2 as above, point (0,5,0) gives 5 - 2 = 3.
            return (Vector3.Dot(point, normal) + equation[3]);
        }
    }
}
