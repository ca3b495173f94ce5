using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace NorroFenPlayLibrary
{
    /// <summary>
    /// A flat textured rectangle of two triangles, facing along normal, centred on origin.
    /// </summary>
    public class TexturedQuad
    {
        public VertexPositionNormalTexture[] Vertices = new VertexPositionNormalTexture[4];
        public short[] Indexes = { 0, 1, 2, 2, 1, 3 };

        /// <param name="sourceRect">part of the texture shown, in texels</param>
        public TexturedQuad(Vector3 origin, Vector3 normal, Vector3 up, Rectangle sourceRect, Vector2 size, Vector2 textureSize)
        {
            Vector3 left = Vector3.Cross(normal, up);
            Vector3 halfLeft = left * size.X * 0.5f;
            Vector3 halfUp = up * size.Y * 0.5f;
            float u0 = sourceRect.Left / textureSize.X;
            float u1 = sourceRect.Right / textureSize.X;
            float v0 = sourceRect.Top / textureSize.Y;
            float v1 = sourceRect.Bottom / textureSize.Y;

            //upper left, upper right, lower left, lower right: clockwise seen from the front
            Vertices[0] = new VertexPositionNormalTexture(origin + halfLeft + halfUp, normal, new Vector2(u0, v0));
            Vertices[1] = new VertexPositionNormalTexture(origin - halfLeft + halfUp, normal, new Vector2(u1, v0));
            Vertices[2] = new VertexPositionNormalTexture(origin + halfLeft - halfUp, normal, new Vector2(u0, v1));
            Vertices[3] = new VertexPositionNormalTexture(origin - halfLeft - halfUp, normal, new Vector2(u1, v1));
        }
    }
}
