/*
 * Builds a height-field terrain from a binary block, keeps its vertices for both drawing and
 * collision, and answers height queries. The reading constructor calls BuildVertices, which sets
 * originX, originZ and terrainVertices; every later method depends on those. Height lookups clamp
 * to the grid. GetTerrainHeight interpolates on the same two triangles per cell that
 * GetTerrainTriangleArray hands to collision and that Draw indexes. Draw creates its GPU buffers
 * and effect on its first call.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace LanveLio
{
    /// <summary>
    /// Height-map terrain centred on the origin: a grid of terrainWidth x terrainDepth vertices,
    /// terrainScale world units apart, each cell split into two triangles along the diagonal from
    /// (x+1, z) to (x, z+1). Drawn with a BasicEffect and one tiled texture; its triangles also
    /// serve the collision code.
    /// </summary>
    public class NorroFenTerrain
    {
        /// <summary>
        /// Vertex counts along X and Z, not cell counts; a grid needs at least 2 of each to have
        /// any cells.
        /// </summary>
        public int terrainWidth;
        public int terrainDepth;
        /// <summary>
        /// World distance between neighbouring vertices; every world-to-grid conversion divides by
        /// it.
        /// </summary>
        public float terrainScale = 1.0f;
        /// <summary>
        /// Row-major along X: vertex (x, z) is at [x + z * terrainWidth].
        /// </summary>
        public VertexTerrain[] terrainVertices;
        public NorroFenCollisionObject collisionObject;

        /// <summary>
        /// Hardness given to the collision object and to every terrain triangle.
        /// </summary>
        public const float terrainHardness = 1.0f;

        /// <summary>
        /// Same order as terrainVertices, with length terrainWidth * terrainDepth.
        /// </summary>
        private float[] heights;
        private string textureContentName = "";
        private float textureRepeat = 1.0f;
        /// <summary>
        /// World X and Z of vertex (0, 0), set by BuildVertices; both stay 0 after the
        /// parameterless constructor.
        /// </summary>
        private float originX;
        private float originZ;

        private Texture2D texture;
        private BasicEffect effect;
        private VertexBuffer vertexBuffer;
        private IndexBuffer indexBuffer;

        /// <summary>
        /// Empty terrain: Draw returns early, GetTerrainHeight gives 0 and GetTerrainTriangleArray
        /// adds nothing.
        /// </summary>
        public NorroFenTerrain()
        {
            heights = new float[0];
            terrainVertices = new VertexTerrain[0];
        }

        /// <summary>
        /// Reads the TERRAIN_MAP block: Int32 width and Int32 depth (vertex counts), Single scale
        /// (world units per cell), String texture content name ("" for none), Single texture repeat
        /// over the whole terrain, then width * depth Single heights in vertex order.
        /// </summary>
        public NorroFenTerrain(BinaryReader binaryReader)
        {
            terrainWidth = binaryReader.ReadInt32();
            terrainDepth = binaryReader.ReadInt32();
            terrainScale = binaryReader.ReadSingle();
            textureContentName = binaryReader.ReadString();
            textureRepeat = binaryReader.ReadSingle();
            heights = new float[terrainWidth * terrainDepth];
            for (int i = 0; i < heights.Length; i++)
            {
                heights[i] = binaryReader.ReadSingle();
            }
            BuildVertices();
        }

        private void BuildVertices()
        {
            // Centres the grid; for example, 5 vertices 2 units apart span 8 units, so originX is
            // -4 and the vertices sit at -4, -2, 0, 2 and 4.
            originX = -(terrainWidth - 1) * terrainScale / 2;
            originZ = -(terrainDepth - 1) * terrainScale / 2;
            terrainVertices = new VertexTerrain[heights.Length];
            for (int z = 0; z < terrainDepth; z++)
            {
                for (int x = 0; x < terrainWidth; x++)
                {
                    // Central differences, one-sided at the border.
                    float dx = Height(x + 1, z) - Height(x - 1, z);
                    float dz = Height(x, z + 1) - Height(x, z - 1);
                    // The height change over two cells is dx; (-dx, 2 * terrainScale, -dz) is
                    // perpendicular to that slope, so flat ground gives (0, 2s, 0), which
                    // normalises to straight up.
                    Vector3 normal = new Vector3(-dx, 2 * terrainScale, -dz);
                    normal.Normalize();

                    VertexTerrain v = new VertexTerrain();
                    v.position = new Vector3(originX + x * terrainScale, Height(x, z), originZ + z * terrainScale);
                    v.normal = normal;
                    // Runs from 0 to textureRepeat across the whole grid; Max(1, ...) keeps a side
                    // with one vertex from dividing by zero.
                    v.textureCoordinate = new Vector2((float)x / Math.Max(1, terrainWidth - 1), (float)z / Math.Max(1, terrainDepth - 1)) * textureRepeat;
                    v.texWeights = new Vector4(1, 0, 0, 0);
                    terrainVertices[x + z * terrainWidth] = v;
                }
            }
        }

        private float Height(int x, int z)
        {
            // Out-of-range neighbours repeat the edge vertex, which is what gives BuildVertices
            // its one-sided differences at the border.
            x = (int)MathHelper.Clamp(x, 0, terrainWidth - 1);
            z = (int)MathHelper.Clamp(z, 0, terrainDepth - 1);
            return heights[x + z * terrainWidth];
        }

        /// <summary>
        /// Height of the surface at a world position, on the same triangles the collision uses.
        /// Outside the terrain it is 0.
        /// </summary>
        public float GetTerrainHeight(float x, float z)
        {
            // Grid coordinates, running from 0 to terrainWidth - 1 across the terrain.
            float gx = (x - originX) / terrainScale;
            float gz = (z - originZ) / terrainScale;
            if (terrainWidth < 2 || terrainDepth < 2 || gx < 0 || gz < 0 || gx > terrainWidth - 1 || gz > terrainDepth - 1)
            {
                return 0;
            }
            // On the last row or column the cell is pulled back by one, so the fraction becomes 1
            // instead of reading past the grid; with width 5 and gx = 4, cx is 3 and fx is 1.
            int cx = Math.Min((int)gx, terrainWidth - 2);
            int cz = Math.Min((int)gz, terrainDepth - 2);
            float fx = gx - cx;
            float fz = gz - cz;
            float ha = Height(cx, cz), hb = Height(cx + 1, cz), hc = Height(cx, cz + 1), hd = Height(cx + 1, cz + 1);
            // fx + fz <= 1 is the half of the cell next to (cx, cz); for example, fx = 0.25 and fz
            // = 0.5 gives ha + 0.25 (hb - ha) + 0.5 (hc - ha). The other half is interpolated from
            // corner d.
            if (fx + fz <= 1)
            {
                return ha + (hb - ha) * fx + (hc - ha) * fz;
            }
            return hd + (hc - hd) * (1 - fx) + (hb - hd) * (1 - fz);
        }

        /// <summary>
        /// Height at the position moved onto the terrain's edge when it lies outside, plus offset.
        /// </summary>
        public float GetClippedHeightAt(float x, float z, float offset)
        {
            // Far corner of the grid; clamping keeps the lookup inside, so only grids smaller than
            // 2 x 2 reach the outside case.
            float maxX = originX + (terrainWidth - 1) * terrainScale;
            float maxZ = originZ + (terrainDepth - 1) * terrainScale;
            return GetTerrainHeight(MathHelper.Clamp(x, originX, maxX), MathHelper.Clamp(z, originZ, maxZ)) + offset;
        }

        public void AddCollisionObject()
        {
            float minHeight = 0, maxHeight = 0;
            if (heights.Length > 0)
            {
                minHeight = float.MaxValue;
                maxHeight = float.MinValue;
                foreach (float h in heights)
                {
                    minHeight = Math.Min(minHeight, h);
                    maxHeight = Math.Max(maxHeight, h);
                }
            }
            // Covers the whole grid in X and Z and one unit above and below the height range; an
            // empty terrain gets heights -1 to 1.
            BoundingBox box = new BoundingBox(
                new Vector3(originX, minHeight - 1, originZ),
                new Vector3(originX + Math.Max(0, terrainWidth - 1) * terrainScale, maxHeight + 1, originZ + Math.Max(0, terrainDepth - 1) * terrainScale));
            collisionObject = new NorroFenCollisionObject(this, box, terrainHardness);
        }

        /// <summary>
        /// Appends the triangles of the cells under the box, skipping cells wholly above or below
        /// it; grows the array when needed and returns the new count.
        /// </summary>
        public int GetTerrainTriangleArray(ref BoundingBox box, int startIndex, ref SvTriangle[] triangles)
        {
            if (terrainWidth < 2 || terrainDepth < 2)
                return startIndex;
            // Cell i spans vertices i and i + 1, so the upper end is capped at size - 2. With
            // origin -4, scale 2 and box X from -3 to 1, the range is cells 0 to 2.
            int x0 = Math.Max(0, (int)Math.Floor((box.Min.X - originX) / terrainScale));
            int x1 = Math.Min(terrainWidth - 2, (int)Math.Floor((box.Max.X - originX) / terrainScale));
            int z0 = Math.Max(0, (int)Math.Floor((box.Min.Z - originZ) / terrainScale));
            int z1 = Math.Min(terrainDepth - 2, (int)Math.Floor((box.Max.Z - originZ) / terrainScale));
            if (x1 < x0 || z1 < z0)
                return startIndex;

            // Two triangles per cell, counted before any cells are skipped, so the array can end
            // up longer than the returned count.
            int needed = startIndex + (x1 - x0 + 1) * (z1 - z0 + 1) * 2;
            if (triangles.Length < needed)
            {
                Array.Resize(ref triangles, needed);
            }
            int count = startIndex;
            for (int z = z0; z <= z1; z++)
            {
                for (int x = x0; x <= x1; x++)
                {
                    Vector3 a = terrainVertices[x + z * terrainWidth].position;
                    Vector3 b = terrainVertices[x + 1 + z * terrainWidth].position;
                    Vector3 c = terrainVertices[x + (z + 1) * terrainWidth].position;
                    Vector3 d = terrainVertices[x + 1 + (z + 1) * terrainWidth].position;
                    // A cell is skipped only when all four corners lie above the box or all lie
                    // below it.
                    if (Math.Min(Math.Min(a.Y, b.Y), Math.Min(c.Y, d.Y)) > box.Max.Y ||
                        Math.Max(Math.Max(a.Y, b.Y), Math.Max(c.Y, d.Y)) < box.Min.Y)
                        continue;
                    // The same split as GetTerrainHeight and the index buffer: (a, b, c), then (b,
                    // d, c).
                    triangles[count++] = new SvTriangle(ref a, ref b, ref c, terrainHardness);
                    triangles[count++] = new SvTriangle(ref b, ref d, ref c, terrainHardness);
                }
            }
            return count;
        }

        public void Draw(ref Matrix view, ref Matrix projection)
        {
            if (terrainWidth < 2 || terrainDepth < 2)
                return;
            GraphicsDevice device = NorroFenLib.device;
            // The buffers are filled once, so later changes to terrainVertices do not reach the
            // drawn mesh.
            if (effect == null)
            {
                if (textureContentName != "")
                {
                    lock (NorroFenLib.lockGDILoadContent)
                    {
                        texture = NorroFenMapBase.GetTexture2DFromRecourceName(NorroFenLib.mapContent, textureContentName, "Terrain/");
                    }
                }
                // Six indices per cell; 32-bit indices let grids with more than 65535 vertices
                // fit.
                int[] indices = new int[(terrainWidth - 1) * (terrainDepth - 1) * 6];
                int i = 0;
                for (int z = 0; z < terrainDepth - 1; z++)
                {
                    for (int x = 0; x < terrainWidth - 1; x++)
                    {
                        int a = x + z * terrainWidth;
                        indices[i++] = a; indices[i++] = a + 1; indices[i++] = a + terrainWidth;
                        indices[i++] = a + 1; indices[i++] = a + 1 + terrainWidth; indices[i++] = a + terrainWidth;
                    }
                }
                vertexBuffer = new VertexBuffer(device, VertexTerrain.VertexDeclaration, terrainVertices.Length, BufferUsage.WriteOnly);
                vertexBuffer.SetData(terrainVertices);
                indexBuffer = new IndexBuffer(device, IndexElementSize.ThirtyTwoBits, indices.Length, BufferUsage.WriteOnly);
                indexBuffer.SetData(indices);
                effect = new BasicEffect(device);
            }
            // Lighting is read from NorroFenMapBase on every draw.
            effect.World = Matrix.Identity;
            effect.View = view;
            effect.Projection = projection;
            effect.TextureEnabled = texture != null;
            effect.Texture = texture;
            effect.LightingEnabled = NorroFenMapBase.enableLightning;
            effect.AmbientLightColor = NorroFenMapBase.ambientColor;
            effect.DirectionalLight0.Enabled = true;
            effect.DirectionalLight0.Direction = NorroFenMapBase.lightDirection;
            effect.DirectionalLight0.DiffuseColor = NorroFenMapBase.lightBaseColor;
            effect.DirectionalLight0.SpecularColor = Vector3.Zero;

            // Wrap addressing lets coordinates above 1 tile the texture textureRepeat times.
            device.SamplerStates[0] = SamplerState.LinearWrap;
            device.SetVertexBuffer(vertexBuffer);
            device.Indices = indexBuffer;
            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                // Index count / 3 gives two triangles per cell.
                device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, indexBuffer.IndexCount / 3);
            }
        }
    }
}
