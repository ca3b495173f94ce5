/*
 * The per-vertex layout for terrain billboards. The field order matches the offsets in
 * VertexDeclaration, so an array of these structs can be uploaded to a vertex buffer as it is.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace LanveLio
{
    public struct VertexTerrainBillboard
    {
        public Vector3 position;
        public Vector3 normal;
        public Vector2 textureCoordinate;
        public float textureWeight;
        public float randomValue;

        public VertexTerrainBillboard(Vector3 position, Vector3 normal, Vector2 textureCoordinate, float textureWeight, float randomValue)
        {
            this.position = position;
            this.normal = normal;
            this.textureCoordinate = textureCoordinate;
            this.textureWeight = textureWeight;
            this.randomValue = randomValue;
        }

        /// <summary>
        /// The byte offsets are: position at 0, normal at 12, texture coordinate at 24,
        /// textureWeight at 32 as TEXCOORD1, and randomValue at 36 as TEXCOORD2, for a stride of
        /// 40. Reordering or adding fields requires matching changes here.
        /// </summary>
        public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration
        (
            new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
            new VertexElement(sizeof(float) * (3 + 0), VertexElementFormat.Vector3, VertexElementUsage.Normal, 0),
            new VertexElement(sizeof(float) * (3 + 3), VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0),
            new VertexElement(sizeof(float) * (3 + 3 + 2), VertexElementFormat.Single, VertexElementUsage.TextureCoordinate, 1),
            new VertexElement(sizeof(float) * (3 + 3 + 2 + 1), VertexElementFormat.Single, VertexElementUsage.TextureCoordinate, 2)
        );
    }
}
