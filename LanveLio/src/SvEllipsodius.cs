using Microsoft.Xna.Framework;

namespace LanveLio
{
    /// <summary>
    /// An ellipsoid another ellipsoid can collide with: centre and radii. A struct, because the
    /// gathering code fills the elements of a shared array in place.
    /// </summary>
    public struct SvEllipsodius
    {
        public Vector3 origin;
        public Vector3 eRadius;

        public void FromVectors(Vector3 origin, Vector3 eRadius)
        {
            this.origin = origin;
            this.eRadius = eRadius;
        }
    }
}
