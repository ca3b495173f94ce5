/*
 * Defines a 48-byte terrain vertex with position, normal, texture coordinate and four blend
 * weights, plus the matching declaration the graphics device uses to read it.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;
#endregion

namespace LanveLio
{
    public struct VertexTerrain
    {
        public Vector3 position;
        public Vector3 normal;
        public Vector2 textureCoordinate;
        public Vector4 texWeights;
        /// <summary>
        /// The offsets 0, 12, 24 and 32 must follow the field order above. The weights travel as
        /// texture coordinate usage index 1, so shaders read them from that semantic.
        /// </summary>
        public static readonly VertexDeclaration
            VertexDeclaration = new VertexDeclaration
            (
                    new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0)
                    , new VertexElement(sizeof(float) * 3, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0)
                    , new VertexElement(sizeof(float) * 6, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0)
                    , new VertexElement(sizeof(float) * 8, VertexElementFormat.Vector4, VertexElementUsage.TextureCoordinate, 1)
            );
    }
}
