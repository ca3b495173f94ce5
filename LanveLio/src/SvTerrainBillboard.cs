/*
 * Keeps a set of billboard quads on a terrain, both as CPU arrays of vertices and indices and as
 * matching GPU buffers. Billboards come either from a saved stream, through the reading
 * constructor, or from CreateBillboard. CreateBillboard samples the red channel of a density map
 * for each terrain cell, picks random ground positions, and appends four vertices and six indices
 * per billboard; CopyToBuffers then re-uploads the whole arrays. DrawPassOpaque must run before
 * DrawPassAlpha in each frame, because only DrawPassOpaque computes the matrices the two passes
 * share. AddToMemoryStream writes the layout that the reading constructor reads, and LoadContent
 * must have run first so that the names it writes exist.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace LanveLio
{
    public class SvTerrainBillboard : NorroFenMapBase, IDisposable
    {
        /// <summary>
        /// GenerateBillboardPositions reads this terrain's vertices and heights, so it must be set
        /// before CreateBillboard is called.
        /// </summary>
        NorroFenTerrain terrain; //Ref to Terrain, can be null, if not null, the terrain will be updates after hitting somthing

        //Simple Effect, CCW, Vertex with Normal
        VertexTerrainBillboard[] billboardVertices;
        /// <summary>
        /// CPU copies of the geometry. Each billboard owns 4 consecutive vertices and 6 consecutive
        /// indices. These arrays are what gets saved and what CopyToBuffers uploads.
        /// </summary>
        public int[] billboardIndices;

        /// <summary>
        /// GPU copies of the arrays. CopyToBuffers disposes and replaces them. They stay null until
        /// the first upload of a non-empty array, and Dispose sets them back to null.
        /// </summary>
        VertexBuffer billboardVertexBuffer;
        IndexBuffer billboardIndexBuffer;

        /// <summary>
        /// The four textures are passed to the effect as xBillboard1Texture to xBillboard4Texture.
        /// LoadContent replaces them and sets their Name, and AddToMemoryStream saves that Name.
        /// </summary>
        public Texture2D billboardTexture1;
        public Texture2D billboardTexture2;
        public Texture2D billboardTexture3;
        public Texture2D billboardTexture4;

        /// <summary>
        /// Billboard size, sent to the effect as xBillboardWidth and xBillboardHeight and stored in
        /// the map stream.
        /// </summary>
        public float widthTexture = 1.0f;
        public float heightTexure = 1.0f;

        /// <summary>
        /// Set only by LoadContent. It stays null after the parameterless constructor, so
        /// LoadContent must run before any draw or save.
        /// </summary>
        Effect effect;

        public float windAmount = 0.0f; //0.0=No Movement, 1.0 good Movement..
        /// <summary>
        /// This is read only while positions are generated, where it chooses the normal stored in
        /// each new vertex. Changing it later does not alter billboards that already exist.
        /// </summary>
        public bool useTerrainNormals = false; //true = slightly better ground animation, false = better n-terrain animation

        /// <summary>
        /// Subtracted from the sampled ground height, so each billboard's base sits 0.05 below the
        /// terrain surface.
        /// </summary>
        const float adjustToTerrainHeight = 0.05f;

        /// <summary>
        /// DrawPassOpaque fills these matrices and DrawPassAlpha reuses them without recomputing
        /// them.
        /// </summary>
        Matrix worldMatrix;
        Matrix worldViewMatrix;
        Matrix worldViewProjectionMatrix;

        //Paint Mode - Vars not used while editing (not in File)
        public int paintAddBillboard = 0;     //0 = Add or Erase, != 0 = Add
        public int paintWithBillboard = 0;    //0 = Paint Random, != 0 = Use Textures


        //########################             Init /  Load             ##################################
        //########################                                      ##################################

        public SvTerrainBillboard(NorroFenTerrain terrain)
        {
            // These repeat the field initializers, so both constructors start from a 1.0 by 1.0
            // billboard size.
            widthTexture  = 1.0f;
            heightTexure = 1.0f;

            //Set default Billboard Settings
            windAmount= 0.0f;
            useTerrainNormals = false;

            // Without a graphics device no placeholder textures are made, and all four texture
            // fields stay null.
            if (NorroFenLib.device != null)
            {
                // Each texture slot gets its own 1x1 texture until LoadContent loads the real
                // assets. Their pixel data is not set here.
                billboardTexture1 = new Texture2D(NorroFenLib.device, 1, 1);
                billboardTexture2 = new Texture2D(NorroFenLib.device, 1, 1);
                billboardTexture3 = new Texture2D(NorroFenLib.device, 1, 1);
                billboardTexture4 = new Texture2D(NorroFenLib.device, 1, 1);
            }

            // Vertex and index arrays stay null here. Both draw methods then return early, and
            // CreateBillboard treats null arrays as empty.
            this.terrain = terrain;
        }

        /// <summary>
        /// Reads the fields in the exact order that AddToMemoryStream writes them. First the
        /// texture names, then the effect name, width, height, wind, the normals flag, the vertex
        /// count and vertices, and the index count and indices. It then loads content and uploads
        /// the buffers.
        /// </summary>
        public SvTerrainBillboard(NorroFenTerrain terrain, BinaryReader binaryReader, int version)
        {
            string billboardTextureContentName1 = "";
            string billboardTextureContentName2 = "";
            string billboardTextureContentName3 = "";
            string billboardTextureContentName4 = "";

            this.terrain = terrain;

            // A version 1 stream holds only one texture name. The other three stay empty, and
            // LoadContent then fills them from the first name.
            billboardTextureContentName1 = binaryReader.ReadString();
            if (version > 1)
            {
                billboardTextureContentName2 = binaryReader.ReadString();
                billboardTextureContentName3 = binaryReader.ReadString();
                billboardTextureContentName4 = binaryReader.ReadString();
            }
            
            
            string effectContentName = binaryReader.ReadString();

            widthTexture = binaryReader.ReadSingle();
            heightTexure = binaryReader.ReadSingle();
            windAmount = binaryReader.ReadSingle();
            useTerrainNormals = binaryReader.ReadBoolean();

            // Each vertex holds three vectors, read through VectorFromStream with scale 1.0, then
            // randomValue, then (only when version > 1) an Int32 texture weight.
            billboardVertices = new VertexTerrainBillboard[binaryReader.ReadInt32()];
            for (int i = 0; i < billboardVertices.Length; i++)
            {
                NorroFenLib.VectorFromStream(binaryReader, ref billboardVertices[i].position, 1.0f);
                NorroFenLib.VectorFromStream(binaryReader, ref billboardVertices[i].normal, 1.0f);
                NorroFenLib.VectorFromStream(binaryReader, ref billboardVertices[i].textureCoordinate, 1.0f);

                billboardVertices[i].randomValue = binaryReader.ReadSingle();

                if (version > 1)
                {
                    Int32 testureWeightInt32 = binaryReader.ReadInt32();
                    // Only the low four bits are kept, so a stored 19 becomes 3. Version 1
                    // vertices get weight 0.
                    billboardVertices[i].textureWeight = testureWeightInt32 & 15;
                }
                else
                {
                    billboardVertices[i].textureWeight = 0.0f;
                }
            }
            // Indices are read exactly as stored and have to point into the vertex array that was
            // just read.
            billboardIndices = new int[binaryReader.ReadInt32()];
            for (int i = 0; i < billboardIndices.Length; i++)
            {
                billboardIndices[i] = binaryReader.ReadInt32();
            }

            // LoadContent resolves empty texture names and the default effect. With zero vertices,
            // CopyToBuffers returns at once and no GPU buffers are created.
            LoadContent(  billboardTextureContentName1, billboardTextureContentName2, billboardTextureContentName3, billboardTextureContentName4, effectContentName);

            CopyToBuffers(billboardVertices, billboardIndices);
        }

        /// <summary>
        /// Only the CPU arrays are emptied; the GPU buffers keep their old data. Both draw methods
        /// return early on an empty vertex array, so nothing is drawn. A later CreateBillboard
        /// appends to these empty arrays.
        /// </summary>
        public void EraseAllBillboards()
        {
            billboardVertices = new VertexTerrainBillboard[0];  
            billboardIndices = new int[0]; 
        }

        public void LoadContent(string billboardTextureContentName1, string billboardTextureContentName2, string billboardTextureContentName3, string billboardTextureContentName4, string effectContentName)
        {
            //There are situations in which the XNA Framework states that 
            //two ContentManager instances or two threads cannot access the same asset. 
            //This happens when you call the same asset into memory from two places at the same time. 
            //For example, if you called ContentManager.Load for the same asset from two different threads 
            //at the same time, you would encounter this error.
            
            //Replace missing Textures by previous Textures
            billboardTextureContentName2 = (billboardTextureContentName2 != "") ? billboardTextureContentName2 : billboardTextureContentName1;
            // An empty name falls back along the chain 1, 2, 3, 4. For example, the names "a", "",
            // "", "d" become "a", "a", "a", "d", because slot 3 copies slot 2 after slot 2 has
            // already been filled.
            billboardTextureContentName3 = (billboardTextureContentName3 != "") ? billboardTextureContentName3 : billboardTextureContentName2;
            billboardTextureContentName4 = (billboardTextureContentName4 != "") ? billboardTextureContentName4 : billboardTextureContentName3;
                
            // An empty effect name selects the default asset Billboard/BillboardEffect.
            if (effectContentName == "")
                effectContentName = "Billboard/BillboardEffect";

            // Textures are loaded from NorroFenLib.mapContent and the effect from
            // NorroFenLib.content. All four texture loads and the effect load happen inside the
            // shared lockGDILoadContent, so other code that locks the same object cannot load at
            // the same time.
            lock (NorroFenLib.lockGDILoadContent)
            {
                billboardTexture1 = GetTexture2DFromRecourceName(NorroFenLib.mapContent, billboardTextureContentName1, "Billboard/");
                billboardTexture2 = GetTexture2DFromRecourceName(NorroFenLib.mapContent, billboardTextureContentName2, "Billboard/");
                billboardTexture3 = GetTexture2DFromRecourceName(NorroFenLib.mapContent, billboardTextureContentName3, "Billboard/");
                billboardTexture4 = GetTexture2DFromRecourceName(NorroFenLib.mapContent, billboardTextureContentName4, "Billboard/");
                effect = NorroFenLib.content.Load<Effect>(effectContentName);
            }

            // The resolved names are written onto the loaded objects. AddToMemoryStream saves them
            // from there, so a reloaded map already has the fallback names filled in.
            billboardTexture1.Name = billboardTextureContentName1;
            billboardTexture2.Name = billboardTextureContentName2;
            billboardTexture3.Name = billboardTextureContentName3;
            billboardTexture4.Name = billboardTextureContentName4;
            effect.Name = effectContentName;
        }

        /// <summary>
        /// Only fields change here. The new width, height and wind reach the GPU as effect
        /// parameters on the next draw. Vertex normals that already exist are not touched.
        /// </summary>
        public void SetParams(float widthTexture, float heightTexure, float windAmount, bool useTerrainNormals)
        {
            this.widthTexture = widthTexture;
            this.heightTexure = heightTexure;
            this.windAmount = windAmount;
            this.useTerrainNormals = useTerrainNormals;
        }

        //Create the Trees
        //Load from a bitmap..
        public void CreateBillboard(string billboardMapContentName, float densityMaxCountScale, int randomizeTexture)
        {   
            // Loading the density map and building the vertices happen under the content lock, and
            // the upload happens after it. New billboards are added after any existing ones, and
            // then the whole arrays are uploaded again.
            lock (NorroFenLib.lockGDILoadContent)
            {
                Texture2D billboardMap = GetTexture2DFromRecourceName(NorroFenLib.mapContent, billboardMapContentName, "Billboard/");
                List<Vector3> normalList = new List<Vector3>();
                List<Vector3> positionList = GenerateBillboardPositions(billboardMap, densityMaxCountScale, terrain, normalList);
                CreateBillboardVerticesFromList(positionList, normalList, randomizeTexture);
            }
            CopyToBuffers(billboardVertices, billboardIndices);
        }

        //Setup Tree Positions
        List<Vector3> GenerateBillboardPositions(Texture2D billboardMap, float densityMaxCountScale, NorroFenTerrain terrain, List<Vector3> normalList)
        {
            //dataArray of the map
            Color[] billboardMapData = new Color[billboardMap.Width * billboardMap.Height];

            //Read the billboard map into the array....
            billboardMap.GetData<Color>(billboardMapData);
            // Each cell gets the red channel of pixel data index y + x * Height. GetData returns
            // rows in order, at index row * Width + column, so for a square map this swaps rows
            // and columns.
            int[,] billboardMapValues = new int[billboardMap.Width, billboardMap.Height];

            //Copy the values out into some more suitable form (and flip the image at the same time)
            for (int x = 0; x < billboardMap.Width; x++)
            {
                for (int y = 0; y < billboardMap.Height; y++)
                {
                    billboardMapValues[x, y] = (int)billboardMapData[y + (x * billboardMap.Height)].R;
                }
            }

            //Setup Lists..
            List<Vector3> positionList = new List<Vector3>();

            //The following loop creates the tree positions..
            for (int zi = 0; zi < terrain.terrainWidth - 1; zi++)
            {
                // zi runs to terrainWidth - 1 and xi runs to terrainDepth - 1. This keeps the
                // diagonal neighbour (zi + 1, xi + 1) inside the vertex array.
                for (int xi = 0; xi < terrain.terrainDepth - 1; xi++)
                {
                    // vertextL is grid point (zi, xi) and vertextU is the diagonally opposite
                    // corner of the same cell. Together they bound the cell's X and Z extent.
                    VertexTerrain vertextL = terrain.terrainVertices[zi + (xi * terrain.terrainWidth)];
                    VertexTerrain vertextU = terrain.terrainVertices[(zi + 1) + ((xi + 1) * terrain.terrainWidth)];

                    //show smaller trees at 0% and grow to "densityMaxCountScale" by 100% 
                    // e.g: densityMaxCountScale = 10 -> 0..10 Tree by randowm..
                    float densityValue = (float)(billboardMapValues[(int)((float)zi / terrain.terrainWidth * billboardMap.Width), (int)((float)xi / terrain.terrainDepth * billboardMap.Height)]) / 200.0f;
        
                    // The map is sampled at the grid index scaled to pixels; for example, zi 32 on
                    // a 64-wide terrain with a 256-pixel map reads column 128. The red value
                    // divided by 200 is cut to 0 below 0.2 (red under 40) and capped at 1.0 (red
                    // over 200). So red 100 gives 0.5.
                    if (densityValue < 0.20f) //100 = 0.5f Same Size than Map - 200 = 1.00f Double Size
                        densityValue = 0.0f;
                    else if( densityValue > 1.00f)
                        densityValue = 1.00f;

                    // The loop below runs while gg < densityValue, so fractions round up. With
                    // scale 10, red 100 gives 5.0 and 5 billboards, while 5.3 would give 6.
                    densityValue *= densityMaxCountScale;

                    //one but also two, three or more trees per "terrain data point" are possible..
                    for (int gg = 0; gg < densityValue; gg++)
                    {
                        // Next(1000) yields 0 to 999, so each offset is between 0 and 0.999 of the
                        // cell's X or Z extent, measured from L toward U. Y is taken from the
                        // terrain afterwards.
                        float randomNumberX = (vertextU.position.X - vertextL.position.X) * NorroFenLib.random.Next(1000) / 1000.0f;
                        float randomNumberZ = (vertextU.position.Z - vertextL.position.Z) * NorroFenLib.random.Next(1000) / 1000.0f;
                  
                        //Trees are only placed randomly along 
                        //the grid lines of the terrain...
                        Vector3 position = new Vector3(vertextL.position.X + randomNumberX, 0, vertextL.position.Z + randomNumberZ);

                        //Set Tree height to the Ground
                        position.Y = terrain.GetTerrainHeight(position.X, position.Z) - adjustToTerrainHeight;

                        //Add the tree position to the list ...
                        positionList.Add(position);

                        // One normal is added for each position, so normalList[i] always belongs
                        // to positionList[i]. CreateBillboardVerticesFromList depends on that
                        // pairing.
                        if (useTerrainNormals)
                        {
                            normalList.Add(vertextL.normal);    //Use terrain Normals
                        }
                        else
                        {
                            normalList.Add(Vector3.Up);         //Plain Groundmapping  
                        }
                    }
                }
            }

            return positionList;
        }

        /// <summary>
        /// This appends rather than replaces. The old arrays are copied into new ones that are 4
        /// vertices and 6 indices larger per position. For example, 8 old vertices, 12 old indices
        /// and 3 positions give 20 vertices and 30 indices, with writing starting at vertex 8 and
        /// index 12.
        /// </summary>
        void CreateBillboardVerticesFromList(List<Vector3> positionList, List<Vector3> normalList, int randomizeTexture)
        {
            // A null array, meaning nothing has been loaded or created yet, is treated as empty.
            if (billboardVertices == null)
            {
                this.billboardVertices = new VertexTerrainBillboard[0];
                this.billboardIndices = new int[0];
            }

            VertexTerrainBillboard[] oldVertices = this.billboardVertices;
            int[] oldIndices = this.billboardIndices;

            this.billboardVertices = new VertexTerrainBillboard[oldVertices.Length + positionList.Count * 4];
            this.billboardIndices = new int[oldIndices.Length + positionList.Count * 6];

            oldVertices.CopyTo(this.billboardVertices, 0);
            oldIndices.CopyTo(this.billboardIndices, 0);

            // A mask of 0 or anything above 15 becomes 1, which allows only weight 0. For example,
            // 16 becomes 1.
            if (randomizeTexture == 0 || randomizeTexture > 15)
                randomizeTexture = 1;

            // Create four vertices and six indices for each billboard in the positionList
            int vertexPointer = oldVertices.Length;
            int indexPointer = oldIndices.Length;
            int countPos = 0;

            // the random value
            int textureWeight = 0;
            // randomValue lies in [-1, 1). Like textureWeight, it is drawn once per billboard and
            // shared by all four corners.
            float randomValue;

            foreach (Vector3 position in positionList)
            {
                // We use Parameters.xRandom value in the shader to make pseudorandom animations
                // for each tree; calculate the random value here and insert it into the vertices
                randomValue = ((float)NorroFenLib.random.NextDouble() * 2 - 1);

                //Calculate the random TextureWeight           
                textureWeight = GetRandomTextureWeight(randomizeTexture);

                //Create the Billboard Vertices..
                billboardVertices[vertexPointer + 0] = new VertexTerrainBillboard(position, normalList[countPos], new Vector2(0, 0), textureWeight, randomValue);
                // All four vertices carry the same position and normal. Only their texture
                // coordinates, (0,0), (1,0), (0,1) and (1,1), tell the corners apart.
                billboardVertices[vertexPointer + 1] = new VertexTerrainBillboard(position, normalList[countPos], new Vector2(1, 0), textureWeight, randomValue);
                billboardVertices[vertexPointer + 2] = new VertexTerrainBillboard(position, normalList[countPos], new Vector2(0, 1), textureWeight, randomValue);
                billboardVertices[vertexPointer + 3] = new VertexTerrainBillboard(position, normalList[countPos], new Vector2(1, 1), textureWeight, randomValue);

                //Counter Clock Wise
                billboardIndices[indexPointer + 0] = vertexPointer + 0;
                // Two triangles make up each quad: vertices 0, 1, 3 and vertices 0, 3, 2. By
                // texture coordinate, these are (0,0), (1,0), (1,1) and then (0,0), (1,1), (0,1).
                billboardIndices[indexPointer + 1] = vertexPointer + 1;
                billboardIndices[indexPointer + 2] = vertexPointer + 3;
                billboardIndices[indexPointer + 3] = vertexPointer + 0;
                billboardIndices[indexPointer + 4] = vertexPointer + 3;
                billboardIndices[indexPointer + 5] = vertexPointer + 2;

                vertexPointer += 4;
                indexPointer += 6;
                // countPos advances with the foreach, so it picks the normal that was generated
                // for this position.
                countPos += 1;
            }
        }

        /// <summary>
        /// randomizeTexture is a mask of allowed weights, where bits 1, 2, 4 and 8 allow weights 0,
        /// 1, 2 and 3. The method returns 0 when none of those bits is set. Otherwise it draws 0 to
        /// 3 evenly and retries until the bit for the drawn weight is set, so every allowed weight
        /// is equally likely. For example, mask 12 allows only 2 and 3, each half the time.
        /// </summary>
        int GetRandomTextureWeight(int randomizeTexture)
        {
            //Paint(!= 0)(15) or a single Texture 
            //e.g. 12.. (only nr 3 is active) (12 = 15 - (1+2)) 

            if ((randomizeTexture & 15) == 0)
                return 0;

            int textureWeight;

            // This loop ends because the early return above guarantees that at least one of the
            // four low bits is set.
            while (true)
            {
                textureWeight = NorroFenLib.random.Next(4);

                if (textureWeight == 0 && (randomizeTexture & 1) > 0)
                    return 0;

                if (textureWeight == 1 && (randomizeTexture & 2) > 0)
                    return 1;

                if (textureWeight == 2 && (randomizeTexture & 4) > 0)
                    return 2;

                if (textureWeight == 3 && (randomizeTexture & 8) > 0)
                    return 3;
            }
        }

        /// <summary>
        /// An empty array would make the buffer constructors throw, so nothing is created and the
        /// old buffers are kept. Each call disposes the previous buffers before replacing them.
        /// </summary>
        void CopyToBuffers(VertexTerrainBillboard[] vertices, int[] indices)
        {
            //to avoid the exception
            if (vertices.Length == 0)
                return;
                
            // Recreating the buffers sizes them to the current array lengths. This matters because
            // appending billboards makes the arrays longer than the previous buffers.
            if (billboardVertexBuffer != null)
                billboardVertexBuffer.Dispose();
            billboardVertexBuffer = new VertexBuffer(NorroFenLib.device, VertexTerrainBillboard.VertexDeclaration, vertices.Length, BufferUsage.WriteOnly);
            billboardVertexBuffer.SetData<VertexTerrainBillboard>(vertices);

            if (billboardIndexBuffer != null)
                billboardIndexBuffer.Dispose();
            // Indices are 32-bit ints, and XNA 4 accepts 32-bit index buffers only under the HiDef
            // graphics profile.
            billboardIndexBuffer = new IndexBuffer(NorroFenLib.device, typeof(int), indices.Length, BufferUsage.WriteOnly);
            billboardIndexBuffer.SetData<int>(indices);
        }

        /// <summary>
        /// Refills the existing buffers without resizing them. The buffers must already exist,
        /// which needs an earlier non-empty CopyToBuffers, and the arrays must fit their element
        /// counts.
        /// </summary>
        public void UpdateBuffers(VertexTerrainBillboard[] vertices, int[] indices)
        {
            billboardVertexBuffer.SetData<VertexTerrainBillboard>(vertices);

            billboardIndexBuffer.SetData<int>(indices);
        }

        //########################            Draw /  Render            ##################################
        //########################                                      ##################################

        void SetEffectParams(ref Vector3 cameraPosition, GameTime gameTime)
        {
            // Both draw passes call this. Every parameter name used here must exist in the loaded
            // effect.
            effect.CurrentTechnique = effect.Techniques["CylBillboard"];

            effect.Parameters["xWorld"].SetValue(worldMatrix);
            effect.Parameters["xWorldViewProjection"].SetValue(worldViewProjectionMatrix);
            effect.Parameters["xCameraPosition"].SetValue(cameraPosition);

            effect.Parameters["xAmbientColor"].SetValue(ambientColor);

            //We use no light at all..(The Map is using pretty ambient light in the texture)
            effect.Parameters["xEnableLighting"].SetValue(false);

            // Wind time runs at 0.333 of game time, so 30 seconds of game time gives 9.99.
            effect.Parameters["xWindTime"].SetValue((float)gameTime.TotalGameTime.TotalSeconds * 0.333f);
            effect.Parameters["xWindAmount"].SetValue(windAmount);

            effect.Parameters["xBillboard1Texture"].SetValue(billboardTexture1);
            effect.Parameters["xBillboard2Texture"].SetValue(billboardTexture2);
            effect.Parameters["xBillboard3Texture"].SetValue(billboardTexture3);
            effect.Parameters["xBillboard4Texture"].SetValue(billboardTexture4);

            effect.Parameters["xBillboardWidth"].SetValue(widthTexture);
            effect.Parameters["xBillboardHeight"].SetValue(heightTexure);
        }

        /// <summary>
        /// Returns early when the CPU vertex array is null or empty. Otherwise it uses an identity
        /// world, stores the matrices, and draws every triangle with alpha test direction 1.0.
        /// </summary>
        public void DrawPassOpaque(ref Matrix currentViewMatrix, ref Matrix currentProjection, ref Vector3 cameraPosition, GameTime gameTime)
        {
            if (this.billboardVertices == null || this.billboardVertices.Length == 0)
                return;

            worldMatrix = Matrix.Identity;
            worldViewMatrix = worldMatrix * currentViewMatrix;
            // The product is built from view and projection alone. Since the world matrix set
            // above is the identity, this equals world * view * projection.
            worldViewProjectionMatrix = currentViewMatrix * currentProjection;

            SetEffectParams(ref cameraPosition, gameTime);

            effect.Parameters["xAlphaTestDirection"].SetValue(1.0f);    //draw Alpha 1.0

            effect.CurrentTechnique.Passes[0].Apply();

            // CullNone draws both faces of each quad. It stays set after this method, and
            // DrawPassAlpha draws under it without setting it again.
            NorroFenLib.device.RasterizerState = RasterizerState.CullNone;
            NorroFenLib.device.Indices = billboardIndexBuffer;
            NorroFenLib.device.SetVertexBuffer(billboardVertexBuffer);

            // The triangle count is the index count divided by 3. For example, 30 indices give 10
            // triangles, which is 5 billboards.
            NorroFenLib.device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, billboardVertexBuffer.VertexCount, 0, billboardIndexBuffer.IndexCount / 3);         
        }

        /// <summary>
        /// Stores no matrices of its own; it uses whatever DrawPassOpaque stored last, so with a
        /// moving camera the opaque pass has to run first in the same frame.
        /// </summary>
        public void DrawPassAlpha(ref Vector3 cameraPosition, GameTime gameTime)
        {
            if (this.billboardVertices == null || this.billboardVertices.Length == 0)
                return;

            SetEffectParams(ref cameraPosition, gameTime);

            effect.Parameters["xAlphaTestDirection"].SetValue(-1.0f);   //draw Alpha 0.0 .. 0.9

            effect.CurrentTechnique.Passes[0].Apply();

            // AlphaBlend and DepthRead stay set when this method returns, so later draws inherit
            // them unless they are reset.
            NorroFenLib.device.BlendState = BlendState.AlphaBlend;
            NorroFenLib.device.DepthStencilState = DepthStencilState.DepthRead;             //Disable Write to depthbuffer (but test)

            NorroFenLib.device.Indices = billboardIndexBuffer;
            NorroFenLib.device.SetVertexBuffer(billboardVertexBuffer);

            NorroFenLib.device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, billboardVertexBuffer.VertexCount, 0, billboardIndexBuffer.IndexCount / 3);
        }

        //########################           Save  to                   ##################################
        //########################           Memory  Stream             ##################################

        public void AddToMemoryStream(BinaryWriter binaryWriter)
        {
            // Writes in the order the reading constructor uses for version > 1: four texture
            // names, the effect name, width, height, wind, the normals flag, then the vertex and
            // index arrays. Texture and effect names come from LoadContent.
            binaryWriter.Write(billboardTexture1.Name);
            binaryWriter.Write(billboardTexture2.Name);
            binaryWriter.Write(billboardTexture3.Name);
            binaryWriter.Write(billboardTexture4.Name);

            binaryWriter.Write(effect.Name);

            binaryWriter.Write(widthTexture);
            binaryWriter.Write(heightTexure);
            binaryWriter.Write(windAmount);
            binaryWriter.Write(useTerrainNormals);

            // With no vertex array, two zero counts are written. The reader then creates an empty
            // vertex array and an empty index array.
            if(billboardVertices == null)
            { 
                binaryWriter.Write(0);
                binaryWriter.Write(0);
                return;
            }

            binaryWriter.Write(billboardVertices.Length);
            for (int i = 0; i < billboardVertices.Length; i++)
            {
                NorroFenLib.VectorToStream(binaryWriter, ref billboardVertices[i].position, 1.0f);
                NorroFenLib.VectorToStream(binaryWriter, ref billboardVertices[i].normal, 1.0f);
                NorroFenLib.VectorToStream(binaryWriter, ref billboardVertices[i].textureCoordinate, 1.0f);

                binaryWriter.Write(billboardVertices[i].randomValue);
                // textureWeight is stored in memory as a float but saved as an int masked to four
                // bits; for example, 2.0 is saved as 2. The reader applies the same mask.
                Int32 testureWeightInt32 = (int)(billboardVertices[i].textureWeight) & 15;
                binaryWriter.Write(testureWeightInt32); 
            }
            binaryWriter.Write(billboardIndices.Length);
            for (int i = 0; i < billboardIndices.Length; i++)
            {
                binaryWriter.Write(billboardIndices[i]);
            }
        }

        //########################       Destroy / Dispose              ##################################
        //########################                                      ##################################

        //Destructor
        ~SvTerrainBillboard()
        {
            // The finalizer passes false, so it disposes nothing and leaves the GPU buffers alone.
            Dispose(false);
        }

        //Public method to free resurces.
        public void Dispose()
        {
            // Releases the buffers now, and because that is done, the finalizer is no longer
            // needed.
            Dispose(true);
            // Suppress finalization of this disposed instance.
            GC.SuppressFinalize(this);
        }

        //Override to Free Resurces
        protected virtual void Dispose(bool disposing)
        {
            // Only the two GPU buffers are disposed; textures and the effect are not disposed
            // here. Nulling the fields makes a second Dispose call do nothing.
            if (disposing)
            {
                // Ensure all managed resources are owned by the current thread.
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

    }
}
