/*
 * Holds a set of wind-animated billboard quads read from a map stream and draws them in two passes
 * through one effect. The stream constructor reads billboard items, then ready-made vertices and
 * indices, loads the texture and effect, and uploads the arrays into GPU buffers. The default
 * constructor leaves every array empty, so both draw passes return before touching the effect or
 * buffers. CalcBillboardVertex and CalculateNormal are static helpers that turn one billboard item
 * into four vertices and six indices. DrawPassOpaque must run before DrawPassAlpha in a frame,
 * because only the opaque pass computes the matrices both passes send to the shader.
 */
using System;
using System.Linq;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace LanveLio
{
    #region VertexGameBillboard
    /// <summary>
    /// Vertex layout for billboards: position, normal, one texture coordinate, and a selection flag
    /// passed to the shader as a second texture coordinate channel.
    /// </summary>
    public struct VertexGameBillboard
    {
        public Vector3 position;
        public Vector3 normal;
        public Vector2 textureCoordinate;
        /// <summary>
        /// Stored as a float, 1 for selected and 0 otherwise, because vertex elements have no bool
        /// format.
        /// </summary>
        public float selected;

        public VertexGameBillboard(Vector3 position, Vector3 normal, Vector2 textureCoordinate, bool selected)
        {
            this.position = position;
            this.normal = normal;
            this.textureCoordinate = textureCoordinate;
            this.selected = selected ? 1.0f : 0.0f;
        }

        /// <summary>
        /// Offsets follow the field sizes: a Vector3 takes 12 bytes, so the normal starts at 12 and
        /// the UV at 24; the Vector2 UV takes 8, putting the flag at 32 for a 36-byte stride. The
        /// struct's field order must match.
        /// </summary>
        public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration
            (
                  new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
                  new VertexElement(12, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0),
                  new VertexElement(24, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0),
                  new VertexElement(32, VertexElementFormat.Single, VertexElementUsage.TextureCoordinate, 1)
            );
    }
    #endregion

    public class NorroFenBillboard : NorroFenMapBase, IDisposable
    {
        public static int identityCounter;    // just for debugging
        public int identity;                  // just for debugging

        /// <summary>
        /// CPU-side copies kept after loading so UpdateVertexBuffers can push them to the GPU
        /// again.
        /// </summary>
        private VertexGameBillboard[] billboardVertices;
        private int[] billboardIndices;

        private VertexBuffer billboardVertexBuffer;
        private IndexBuffer billboardIndexBuffer;

        /// <summary>
        /// Numbers the billboards read from the stream, starting at 1.
        /// </summary>
        private int idCounter;
        public NorroFenBillboardItem[] billBoards;
        public Texture2D billboardTexture;
        private Effect effect;

        /// <summary>
        /// Sent to the shader as xWindAmount on every draw; SetParams replaces it.
        /// </summary>
        public float windAmount;

        /// <summary>
        /// Computed only in DrawPassOpaque and reused as-is by DrawPassAlpha.
        /// </summary>
        private Matrix worldMatrix;
        private Matrix worldViewMatrix;
        private Matrix worldViewProjectionMatrix;

        public int paintAddBillboard;
        public int paintWithBillboard;

        public NorroFenBillboard()
        {
            windAmount = 0f;

            // The 1x1 placeholder texture is made only when a graphics device exists.
            if (NorroFenLib.device != null)
                billboardTexture = new Texture2D(NorroFenLib.device, 1, 1);

            identityCounter++;
            identity = identityCounter;

            // Empty arrays here mean the effect stays unset, which is harmless because both draw
            // passes return on an empty vertex array.
            ClearAllBillboards();
        }

        public NorroFenBillboard(BinaryReader binaryReader)
        {
            string billboardTextureContentName = "";
            string effectContentName = "";

            identityCounter++;
            identity = identityCounter;

            // The read order is the stream format: texture name, effect name, wind amount,
            // billboard count and items, vertex count and vertices, index count and indices.
            // Reading any value out of order misaligns every value after it.
            billboardTextureContentName = binaryReader.ReadString();
            effectContentName = binaryReader.ReadString();
            windAmount = binaryReader.ReadSingle();
            idCounter = 0;
            int billBoardCount = binaryReader.ReadInt32();
            billBoards = new NorroFenBillboardItem[billBoardCount];
            for (int i = 0; i < billBoards.Length; i++)
            {
                idCounter++;
                billBoards[i].identity = idCounter;
                // Each item is seven vectors in a row followed by one int that is read and
                // discarded.
                NorroFenLib.VectorFromStream(binaryReader, ref billBoards[i].position, 1.0f);
                NorroFenLib.VectorFromStream(binaryReader, ref billBoards[i].corner1, 1.0f);
                NorroFenLib.VectorFromStream(binaryReader, ref billBoards[i].corner2, 1.0f);
                NorroFenLib.VectorFromStream(binaryReader, ref billBoards[i].corner3, 1.0f);
                NorroFenLib.VectorFromStream(binaryReader, ref billBoards[i].corner4, 1.0f);
                NorroFenLib.VectorFromStream(binaryReader, ref billBoards[i].rotation, 1.0f);
                NorroFenLib.VectorFromStream(binaryReader, ref billBoards[i].scale, 1.0f);
                int paint = binaryReader.ReadInt32();            // just reserved in the map file
                billBoards[i].selected = false;
            }
            int vertexCount = binaryReader.ReadInt32();
            billboardVertices = new VertexGameBillboard[vertexCount];
            for (int i = 0; i < billboardVertices.Length; i++)
            {
                // Vertices are stored ready-made, so CalcBillboardVertex is not run on load; the
                // per-vertex int is skipped and the selection flag stays 0.
                NorroFenLib.VectorFromStream(binaryReader, ref billboardVertices[i].position, 1.0f);
                NorroFenLib.VectorFromStream(binaryReader, ref billboardVertices[i].normal, 1.0f);
                NorroFenLib.VectorFromStream(binaryReader, ref billboardVertices[i].textureCoordinate, 1.0f);
                int selected = binaryReader.ReadInt32();         // just reserved in the map file
                // A NaN component makes the vector unequal to itself, so a corrupt normal is
                // replaced by Vector3.Up.
                if (billboardVertices[i].normal != billboardVertices[i].normal)
                    billboardVertices[i].normal = Vector3.Up;
            }
            int indexCount = binaryReader.ReadInt32();
            billboardIndices = new int[indexCount];
            for (int i = 0; i < billboardIndices.Length; i++)
            {
                billboardIndices[i] = binaryReader.ReadInt32();
            }
            // Content is loaded first, then the buffers are built from the arrays just read.
            LoadContent(billboardTextureContentName, effectContentName);
            CopyToBuffers(billboardVertices, billboardIndices);
        }

        public void LoadContent(String billboardTextureContentName, String effectContentName)
        {
            // An empty effect name falls back to the default billboard effect; the texture name
            // gets no such fallback.
            if (effectContentName == "")
                effectContentName = "Billboard/BillboardEffect";

            // Content loading is serialized on a lock shared with other loaders.
            lock (NorroFenLib.lockGDILoadContent)
            {
                billboardTexture = NorroFenMapBase.GetTexture2DFromRecourceName(NorroFenLib.mapContent, billboardTextureContentName, "Billboard/");
                effect = NorroFenLib.content.Load<Effect>(effectContentName);       // e.g. content/effects/BillboardEffect.fx
            }
            billboardTexture.Name = billboardTextureContentName;     // Just to be safe
            effect.Name = effectContentName;                       // Just to be safe
        }

        public void SetParams(float windAmount)
        {
            this.windAmount = windAmount;
        }

        private void CopyToBuffers(VertexGameBillboard[] vertices, Int32[] indices)
        {
            // With no vertices no buffers are created and both stay null; the draw passes avoid
            // them by checking the vertex array first.
            if (vertices.Length == 0)
                return;

            billboardVertexBuffer = new VertexBuffer(NorroFenLib.device, VertexGameBillboard.VertexDeclaration, vertices.Length, BufferUsage.WriteOnly);
            billboardVertexBuffer.SetData(vertices);

            // 32-bit indices, so vertex numbers above 65535 can be addressed.
            billboardIndexBuffer = new IndexBuffer(NorroFenLib.device, typeof(Int32), indices.Length, BufferUsage.WriteOnly);
            billboardIndexBuffer.SetData(indices);
        }

        /// <summary>
        /// Update VertexBuffers from the billboardVertices and billboardIndices Arrays
        /// </summary>
        public void UpdateVertexBuffers()
        {
            // Needs the buffers made by CopyToBuffers, which exist only after a stream load with
            // at least one vertex; the buffers keep the sizes read at load.
            billboardVertexBuffer.SetData(billboardVertices);
            billboardIndexBuffer.SetData(billboardIndices);
        }

        public void ClearAllBillboards()
        {
            // Empty arrays rather than null, so the length checks in the draw passes work; any GPU
            // buffers already made are left untouched.
            billboardVertices = new VertexGameBillboard[0];
            billboardIndices = new int[0];
            billBoards = new NorroFenBillboardItem[0];
        }


        private void SetEffectParams(ref Vector3 cameraPosition, GameTime gameTime)
        {
            // The technique and parameter names must match those declared in the loaded effect.
            effect.CurrentTechnique = effect.Techniques["GameBillboard"];

            effect.Parameters["xWorld"].SetValue(worldMatrix);
            effect.Parameters["xWorldViewProjection"].SetValue(worldViewProjectionMatrix);

            // Lighting values are static state on NorroFenMapBase, so every billboard set is lit
            // the same way.
            effect.Parameters["xAmbientColor"].SetValue(NorroFenMapBase.ambientColor);

            effect.Parameters["xEnableLighting"].SetValue(NorroFenMapBase.enableLightning);
            effect.Parameters["xLightDirection"].SetValue(NorroFenMapBase.lightDirection);
            effect.Parameters["xLightColor"].SetValue(NorroFenMapBase.lightBaseColor);
            effect.Parameters["xTexture"].SetValue(billboardTexture);
            // Wind time runs at a third of game time: after 30 seconds the shader receives about
            // 9.99.
            float xWindTime = (float)gameTime.TotalGameTime.TotalSeconds * 0.333f;
            effect.Parameters["xWindTime"].SetValue(xWindTime);
            effect.Parameters["xWindAmount"].SetValue(windAmount);
        }

        public void DrawPassOpaque(ref Matrix currentViewMatrix, ref Matrix currentProjection, ref Vector3 cameraPosition, GameTime gameTime)
        {
            if (billboardVertices == null || billboardVertices.Length == 0)
                return;

            // Vertices already carry world positions (CalcBillboardVertex applies the
            // translation), so the world matrix is identity and view times projection equals the
            // full world-view-projection.
            worldMatrix = Matrix.Identity;
            worldViewMatrix = worldMatrix * currentViewMatrix;
            worldViewProjectionMatrix = currentViewMatrix * currentProjection;

            SetEffectParams(ref cameraPosition, gameTime);

            // The opaque pass sends +1 and the alpha pass -1; the same geometry is drawn in both,
            // differing only in this sign and the render states.
            effect.Parameters["xAlphaTestDirection"].SetValue(1.0f);
            effect.CurrentTechnique.Passes[0].Apply();
            // Culling is off so quads show from both sides; blend and depth states are used as the
            // device already has them.
            NorroFenLib.device.RasterizerState = RasterizerState.CullNone;

            NorroFenLib.device.Indices = billboardIndexBuffer;
            NorroFenLib.device.SetVertexBuffer(billboardVertexBuffer);
            // Every three indices form one triangle, so two billboards (12 indices) draw 4
            // triangles.
            NorroFenLib.device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, billboardVertexBuffer.VertexCount, 0, billboardIndexBuffer.IndexCount / 3);
        }

        public void DrawPassAlpha(ref Vector3 cameraPosition, GameTime gameTime)
        {
            if (billboardVertices == null || billboardVertices.Length == 0)
                return;

            // Uses the matrices from the last DrawPassOpaque call, so calling this first or on its
            // own uses stale or zero matrices.
            SetEffectParams(ref cameraPosition, gameTime);

            effect.Parameters["xAlphaTestDirection"].SetValue(-1.0f);
            effect.CurrentTechnique.Passes[0].Apply();

            // Alpha blending with read-only depth lets the translucent parts blend over what is
            // already drawn without blocking each other; these states stay set on the device after
            // returning.
            NorroFenLib.device.BlendState = BlendState.AlphaBlend;

            NorroFenLib.device.DepthStencilState = DepthStencilState.DepthRead;
            NorroFenLib.device.RasterizerState = RasterizerState.CullNone;

            NorroFenLib.device.Indices = billboardIndexBuffer;
            NorroFenLib.device.SetVertexBuffer(billboardVertexBuffer);
            NorroFenLib.device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, billboardVertexBuffer.VertexCount, 0, billboardIndexBuffer.IndexCount / 3);
        }


        ~NorroFenBillboard()
        {
            // From the finalizer nothing is released, since the buffers are managed objects that
            // may already have been finalized.
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Each buffer is nulled after disposal, so a second Dispose call does nothing.
                lock (this)
                {
                    if (billboardVertexBuffer != null)
                    {
                        billboardVertexBuffer.Dispose();
                        billboardVertexBuffer = null;
                    }

                    if (billboardIndexBuffer != null)
                    {
                        billboardIndexBuffer.Dispose();
                        billboardIndexBuffer = null;
                    }

                }
            }
        }


        /// <summary>
        /// Writes billboard number index into vertices index*4 to index*4+3 and indices index*6 to
        /// index*6+5; for index 3 that is vertices 12 to 15 and indices 18 to 23. The caller must
        /// size both arrays, as nothing is resized here.
        /// </summary>
        public static void CalcBillboardVertex(int index, ref NorroFenBillboardItem billBoard, ref VertexGameBillboard[] vertices, ref int[] indices)
        {
            int index4 = index * 4;
            int index6 = index * 6;
            // Corners are scaled, then rotated (yaw from rotation.Y, pitch from X, roll from Z),
            // then moved to the billboard position.
            Matrix downTranslation = Matrix.CreateScale(billBoard.scale) *
                                     Matrix.CreateFromYawPitchRoll(billBoard.rotation.Y, billBoard.rotation.X, billBoard.rotation.Z) *
                                     Matrix.CreateTranslation(billBoard.position);
            // Only X and Y of each corner are used; Z is set to 0 so the quad is flat before
            // rotation. Normals start at zero and are filled in by CalculateNormal.
            vertices[index4 + 0] = new VertexGameBillboard(Vector3.Transform(new Vector3(billBoard.corner1.X, billBoard.corner1.Y, 0), downTranslation), Vector3.Zero, new Vector2(0.0f, 1.0f), billBoard.selected);
            vertices[index4 + 1] = new VertexGameBillboard(Vector3.Transform(new Vector3(billBoard.corner2.X, billBoard.corner2.Y, 0), downTranslation), Vector3.Zero, new Vector2(0.0f, 0.0f), billBoard.selected);
            vertices[index4 + 2] = new VertexGameBillboard(Vector3.Transform(new Vector3(billBoard.corner3.X, billBoard.corner3.Y, 0), downTranslation), Vector3.Zero, new Vector2(1.0f, 0.0f), billBoard.selected);
            vertices[index4 + 3] = new VertexGameBillboard(Vector3.Transform(new Vector3(billBoard.corner4.X, billBoard.corner4.Y, 0), downTranslation), Vector3.Zero, new Vector2(1.0f, 1.0f), billBoard.selected);
            // Two triangles share the 0-2 diagonal: (0,1,2) and (0,2,3).
            indices[index6 + 0] = index4 + 0;
            indices[index6 + 1] = index4 + 1;
            indices[index6 + 2] = index4 + 2;
            indices[index6 + 3] = index4 + 0;
            indices[index6 + 4] = index4 + 2;
            indices[index6 + 5] = index4 + 3;
            CalculateNormal(vertices, index4);
        }

        public static void CalculateNormal(VertexGameBillboard[] vertices, int index)
        {
            // The first cross product comes from corners 0, 1 and 3 and is assigned to those three
            // vertices.
            Vector3 u1 = vertices[index + 0].position - vertices[index + 3].position;
            Vector3 v1 = vertices[index + 0].position - vertices[index + 1].position;
            Vector3 n = Vector3.Cross(u1, v1);
            if (n != n)             // If not a Number
                n = Vector3.Up;
            vertices[index + 0].normal = n;
            vertices[index + 1].normal = n;
            vertices[index + 3].normal = n;
            // The second, from corners 1, 2 and 3, is added to vertices 0 and 3 and assigned to 2,
            // so corners 0 and 3 end with the sum of both.
            Vector3 u2 = vertices[index + 1].position - vertices[index + 3].position;
            v1 = vertices[index + 1].position - vertices[index + 2].position;
            n = Vector3.Cross(u2, v1);
            if (n != n)             // If not a Number
                n = Vector3.Up;
            vertices[index + 0].normal += n;
            vertices[index + 2].normal = n;
            vertices[index + 3].normal += n;
            // A zero-length normal, as from a degenerate quad, turns into NaN here, and the loop
            // below replaces it with Vector3.Up.
            vertices[index + 0].normal.Normalize();
            vertices[index + 1].normal.Normalize();
            vertices[index + 2].normal.Normalize();
            vertices[index + 3].normal.Normalize();
            for (int i = 0; i < 4; i++)
            {
                if (vertices[index + i].normal != vertices[index + i].normal)             // If not a Number
                    vertices[index + i].normal = Vector3.Up;
            }
        }

    }

}
