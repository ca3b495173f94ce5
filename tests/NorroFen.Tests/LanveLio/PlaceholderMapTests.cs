/*
 * Loads the shipped placeholder map on a real graphics device and checks its spawn points,
 * objects, billboard, terrain and the full set of asset names it requests. BlankContent is handed
 * to NorroFenLib.InitGraphic as both content managers. For any name it returns a white 1×1
 * texture, a BasicEffect or a one-triangle model, and it records each name. DrawCentre renders
 * terrain and after-effects into a 64×64 target and samples the centre pixel, so the test can tell
 * whether the terrain and the sun glow reached the image.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using LanveLio;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace NorroFen.Tests.LanveLio
{
    [Collection("LanveLio map")]
    public class PlaceholderMapTests
    {
        /// <summary>
        /// Hands out a one-triangle model, a white texture or a BasicEffect for any name, and
        /// records the names asked for.
        /// </summary>
        class BlankContent : ContentManager
        {
            /// <summary>
            /// Every requested name is added, duplicates included; the test compares a SortedSet of
            /// them, so order and repeats don't matter.
            /// </summary>
            public readonly List<string> names = new List<string>();
            readonly GraphicsDevice device;

            /// <summary>
            /// An empty service container is enough because the override of Load never calls the
            /// base loader.
            /// </summary>
            public BlankContent(GraphicsDevice device) : base(new GameServiceContainer()) { this.device = device; }

            public override T Load<T>(string assetName)
            {
                names.Add(assetName);
                // T is compared with exact types, so any request that is neither Texture2D nor
                // Effect gets the model.
                if (typeof(T) == typeof(Texture2D))
                {
                    Texture2D texture = new Texture2D(device, 1, 1);
                    texture.SetData(new[] { Color.White });
                    return (T)(object)texture;
                }
                if (typeof(T) == typeof(Effect)) return (T)(object)new BasicEffect(device);
                VertexBuffer vertices = new VertexBuffer(device, VertexPositionNormalTexture.VertexDeclaration, 3, BufferUsage.None);
                vertices.SetData(new[] { new VertexPositionNormalTexture(Vector3.Zero, Vector3.Up, Vector2.Zero),
                    new VertexPositionNormalTexture(Vector3.UnitX, Vector3.Up, Vector2.Zero), new VertexPositionNormalTexture(Vector3.UnitZ, Vector3.Up, Vector2.Zero) });
                IndexBuffer indices = new IndexBuffer(device, IndexElementSize.SixteenBits, 3, BufferUsage.None);
                indices.SetData(new short[] { 0, 1, 2 });
                ModelMeshPart part = new ModelMeshPart { VertexBuffer = vertices, IndexBuffer = indices, NumVertices = 3, PrimitiveCount = 1 };
                ModelBone bone = new ModelBone { Transform = Matrix.Identity };
                ModelMesh mesh = new ModelMesh(device, new List<ModelMeshPart> { part }) { ParentBone = bone };
                return (T)(object)new Model(device, new List<ModelBone> { bone }, new List<ModelMesh> { mesh });
            }
        }

        /// <summary>
        /// CallerFilePath fills in the compile-time path of this source file, so the map is found
        /// relative to the source tree rather than the test output folder.
        /// </summary>
        static string SourceFolder([CallerFilePath] string path = "") => Path.GetDirectoryName(path);

        static Color DrawCentre(GraphicsDevice device, NorroFenMap map, Vector3 eye, Vector3 target, int frames)
        {
            RenderTarget2D image = new RenderTarget2D(device, 64, 64, false, SurfaceFormat.Color, DepthFormat.Depth24);
            Matrix view = Matrix.CreateLookAt(eye, target, Vector3.Up);
            Matrix projection = Matrix.CreatePerspectiveFieldOfView(1f, 1f, 0.1f, 2000f);
            // The whole frame is drawn frames times because some output, such as the sun glow,
            // depends on results from earlier frames; only the last pass is read back.
            for (int i = 0; i < frames; i++)
            {
                device.SetRenderTarget(image);
                device.Clear(Color.Black);
                map.mapTerrain.Draw(ref view, ref projection);
                map.CalcAfterEffects(ref view, ref projection);
                map.DrawAfterEffects();
                device.SetRenderTarget(null);
            }
            Color[] pixels = new Color[64 * 64];
            image.GetData(pixels);
            // Index 32 × 64 + 32 = 2080 is row 32, column 32, the centre of the 64×64 image.
            return pixels[32 * 64 + 32];
        }

        [Fact]
        public void ShippedPlaceholderMapLoadsWithItsSpawnPoints()
        {
            string file = Path.Combine(SourceFolder(), "../../../NorroFen/Content/Maps/placeholder.map");
            using (Game game = new Game())
            {
                // CreateDevice is called directly, so a device exists without running the game
                // loop.
                GraphicsDeviceManager graphics = new GraphicsDeviceManager(game) { GraphicsProfile = GraphicsProfile.HiDef };
                ((IGraphicsDeviceManager)graphics).CreateDevice();
                BlankContent content = new BlankContent(graphics.GraphicsDevice);
                NorroFenLib.InitGraphic(graphics.GraphicsDevice, content, content);

                NorroFenMap map = MapFileTests.Load(File.ReadAllBytes(file));

                Assert.Equal(new[] { 20, 14, 12 }, new[] { map.mapSpawnPlayerPoints.Count, map.mapSpawnItemPoints.Count, map.mapSpawnEnemyPoints.Count });
                for (int team = 0; team <= 3; team++)
                    Assert.Contains(map.mapSpawnPlayerPoints, p => p.optionTeam == team);
                Assert.Contains(map.mapSpawnItemPoints, p => p.optionTeam == 1);
                Assert.Equal(10, map.mapObjects.Count);
                Assert.Single(map.mapBillboards);
                Assert.Equal(0f, map.mapTerrain.GetTerrainHeight(10, 10));
                Assert.Equal(260, NorroFenMapBase.mapWidth);

                // Drawn from above, the terrain covers the clear colour; looking at the unhidden
                // day sun, its glow shows once the occlusion query has answered (a few frames, more on a busy machine).
                Assert.True(DrawCentre(graphics.GraphicsDevice, map, new Vector3(0, 50, 1), Vector3.Zero, 1).G > 50);
                // The negated light direction points from the origin toward the sun.
                Assert.True(DrawCentre(graphics.GraphicsDevice, map, Vector3.Zero, -NorroFenMapBase.lightDirection, 30).R > 50);
                Assert.Equal(new[] { "Billboard/BillboardEffect", "Billboard/PlaceholderTree", "Models/placeholder/crate", "Models/placeholder/wall",
                    "SkyDome/Flare", "SkyDome/Glow", "SkyDome/SkyDomeCloudMap", "SkyDome/SkyDomeEffects", "SkyDome/SkyDomeModel", "SkyDomeStarsMap", "Terrain/PlaceholderGround" },
                    new SortedSet<string>(content.names));
                // InitGraphic set these statics to this test's device and content; clearing them
                // keeps later tests in the collection from picking them up.
                NorroFenLib.device = null; NorroFenLib.content = NorroFenLib.mapContent = null;
            }
        }
    }
}
