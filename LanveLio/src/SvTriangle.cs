/*
 * Stores a triangle as an origin corner plus two edge vectors, together with a unit normal derived
 * from them, a hardness value and a slide-up flag. Every constructor and SetFromPoints derive the
 * edges and normal the same way. GetPoint rebuilds corners from origin and edges, and GetSpan,
 * Centre, Edge3 and Plane are recomputed from those fields on each call.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace LanveLio
{
    //Saved together with the other Vertices
    //A Mesh Content Stored in separate Contentfile can contain more single Meshes.
    public struct SvTriangle
    {
        public Vector3 origin;
        public Vector3 edge1;
        public Vector3 edge2;
        public Vector3 normal;

        public float hardness;
        public bool slideupvalid;

        public SvTriangle(Vector3 pt0, Vector3 pt1, Vector3 pt2)
        {
            this.origin = pt0;
            this.edge1 = pt1 - pt0;
            this.edge2 = pt2 - pt0;
            // Because origin - (origin + edge2) is -edge2, the normal is cross(edge1, -edge2). For
            // example, corners (0,0,0), (1,0,0) and (0,0,1) give edge1 (1,0,0), edge2 (0,0,1) and
            // the normal (0,1,0). The normal is then normalized in place by NormalizeSafe.
            this.normal = Vector3.Cross(edge1, this.origin - (this.origin + this.edge2));
            NorroFenMath.NormalizeSafe(ref normal);
            this.hardness = 0.0f;
            this.slideupvalid = true;
        }

        /// <summary>
        /// Does the same computation as the constructor above. The points are taken by ref but are
        /// only read.
        /// </summary>
        public SvTriangle(ref Vector3 pt0, ref Vector3 pt1, ref Vector3 pt2)
        {
            this.origin = pt0;
            this.edge1 = pt1 - pt0;
            this.edge2 = pt2 - pt0;
            this.normal = Vector3.Cross(edge1, this.origin - (this.origin + this.edge2));
            NorroFenMath.NormalizeSafe(ref normal);
            this.hardness = 0.0f;
            this.slideupvalid = true;
        }

        public SvTriangle(ref Vector3 pt0, ref Vector3 pt1, ref Vector3 pt2, float hardness)
        {
            this.origin = pt0;
            this.edge1 = pt1 - pt0;
            this.edge2 = pt2 - pt0;
            this.normal = Vector3.Cross(edge1, this.origin - (this.origin + this.edge2));
            NorroFenMath.NormalizeSafe(ref normal);
            this.hardness = hardness;
            this.slideupvalid = true;
        }

        /// <summary>
        /// Unlike the constructors, this keeps the current hardness and slideupvalid values.
        /// </summary>
        public void SetFromPoints(ref Vector3 pt0, ref Vector3 pt1, ref Vector3 pt2)
        {
            this.origin = pt0;
            this.edge1 = pt1 - pt0;
            this.edge2 = pt2 - pt0;
            this.normal = Vector3.Cross(edge1, this.origin - (this.origin + this.edge2));
            NorroFenMath.NormalizeSafe(ref normal);
        }
        /// <summary>
        /// Index 1 and index 2 return the second and third corners. Any other index, including 0,
        /// negative numbers or values above 2, returns origin.
        /// </summary>
        public Vector3 GetPoint(int i)
        {
            if (i == 1)
                return origin + edge1;
            if (i == 2)
                return origin + edge2;
            return origin;
        }

        public void GetPoint(int i, out Vector3 point)
        {
            if (i == 1)
                point = origin + edge1;
            else if (i == 2)
                point = origin + edge2;
            else
                point = origin;
        }

        /// <summary>
        /// t0 and t1 weight the two edges. For example, (0.5, 0.5) gives the midpoint between the
        /// second and third corners, and (0, 0) gives origin.
        /// </summary>
        public Vector3 GetPoint(float t0, float t1)
        {
            return origin + t0 * edge1 + t1 * edge2;
        }

        /// <summary>
        /// Projects the three corners onto axis and returns the smallest and largest projections.
        /// The axis is not normalized, so the span scales with the axis length.
        /// </summary>
        public void GetSpan(out float min, out float max, Vector3 axis)
        {
            float proj0 = Vector3.Dot(GetPoint(0), axis);
            float proj1 = Vector3.Dot(GetPoint(1), axis);
            float proj2 = Vector3.Dot(GetPoint(2), axis);
            min = NorroFenMath.Min(proj0, proj1, proj2);
            max = NorroFenMath.Max(proj0, proj1, proj2);
        }

        public Vector3 Centre
        {
            get
            {
                // The average of the three corners, (pt0 + pt1 + pt2) / 3, written as origin plus
                // one third of the summed edges.
                return origin + 0.33333334f * (edge1 + edge2);
            }
        }

        public Vector3 Edge3
        {
            get
            {
                // The vector from the second corner to the third corner.
                return edge2 - edge1;
            }
        }

        public Plane Plane
        {
            get
            {
                // Builds a new Plane from the three rebuilt corners every time it is read.
                return new Plane(GetPoint(0), GetPoint(1), GetPoint(2));
            }
        }
    }
}
