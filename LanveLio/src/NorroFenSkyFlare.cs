using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace LanveLio
{
    /// <summary>
    /// Lens flares of the day sun for one view. CalcSkyFlares projects the sun, which lies
    /// opposite NorroFenMapBase.lightDirection, into the view and starts an occlusion query on a
    /// small far-plane quad there, so the flares fade as the scene hides the sun; the result is
    /// read a frame or more later. DrawSkyFlares then draws a glow on the sun and flares along the
    /// line from the sun through the view centre. Each view keeps its own instance because the
    /// query result and sun position belong to one camera.
    /// </summary>
    public class NorroFenSkyFlare
    {
        const float glowSize = 400;
        const float querySize = 100;

        /// <summary>
        /// Place of each flare on the line from the sun (0) to the view centre (1), its size in
        /// pixels and its colour.
        /// </summary>
        static readonly float[] flarePositions = { -0.5f, 0.3f, 1.2f, 1.5f };
        static readonly float[] flareSizes = { 280, 160, 400, 200 };
        static readonly Color[] flareColors = { new Color(50, 25, 50), new Color(100, 255, 200), new Color(50, 100, 25), new Color(50, 100, 200) };

        static readonly BlendState noColorWrite = new BlendState { ColorWriteChannels = ColorWriteChannels.None };

        Texture2D glowTexture;
        Texture2D flareTexture;
        SpriteBatch spriteBatch;
        BasicEffect queryEffect;
        OcclusionQuery occlusionQuery;
        bool queryActive;
        VertexPositionColor[] queryVertices;

        Vector2 sunPosition;
        bool sunVisible;
        float occlusionAlpha;

        public void LoadOcclusionContent()
        {
            glowTexture = NorroFenLib.LoadTextureThreadSafe(NorroFenLib.content, "SkyDome/Glow");
            flareTexture = NorroFenLib.LoadTextureThreadSafe(NorroFenLib.content, "SkyDome/Flare");
        }

        public void CalcSkyFlares(ref Matrix view, ref Matrix projection)
        {
            GraphicsDevice device = NorroFenLib.device;
            // Device objects are made here, on the drawing thread, not in LoadOcclusionContent,
            // which may run on the loader thread.
            if (queryEffect == null)
            {
                spriteBatch = new SpriteBatch(device);
                queryEffect = new BasicEffect(device);
                queryEffect.VertexColorEnabled = true;
                occlusionQuery = new OcclusionQuery(device);
                float h = querySize / 2;
                queryVertices = new VertexPositionColor[]
                {
                    new VertexPositionColor(new Vector3(-h, -h, -1), Color.White),
                    new VertexPositionColor(new Vector3(h, -h, -1), Color.White),
                    new VertexPositionColor(new Vector3(-h, h, -1), Color.White),
                    new VertexPositionColor(new Vector3(h, h, -1), Color.White),
                };
            }

            // The sun is infinitely far, so only the camera's rotation matters.
            Matrix rotationView = view;
            rotationView.Translation = Vector3.Zero;
            Viewport viewport = device.Viewport;
            Vector3 projected = viewport.Project(-NorroFenMapBase.lightDirection, projection, rotationView, Matrix.Identity);
            sunVisible = projected.Z >= 0 && projected.Z <= 1;
            if (!sunVisible)
                return;
            sunPosition = new Vector2(projected.X - viewport.X, projected.Y - viewport.Y);

            if (queryActive)
            {
                if (!occlusionQuery.IsComplete)
                    return;
                occlusionAlpha = Math.Min(occlusionQuery.PixelCount / (querySize * querySize), 1);
            }

            // The quad sits on the far plane, so it passes the depth test only where nothing but
            // sky was drawn.
            queryEffect.World = Matrix.CreateTranslation(sunPosition.X, sunPosition.Y, 0);
            queryEffect.View = Matrix.Identity;
            queryEffect.Projection = Matrix.CreateOrthographicOffCenter(0, viewport.Width, viewport.Height, 0, 0, 1);
            device.BlendState = noColorWrite;
            device.DepthStencilState = DepthStencilState.DepthRead;
            device.RasterizerState = RasterizerState.CullNone;
            queryEffect.CurrentTechnique.Passes[0].Apply();
            occlusionQuery.Begin();
            device.DrawUserPrimitives(PrimitiveType.TriangleStrip, queryVertices, 0, 2);
            occlusionQuery.End();
            queryActive = true;

            NorroFenMapBase.DrawBillBillboardEnd();
        }

        public void DrawSkyFlares()
        {
            if (!sunVisible || occlusionAlpha <= 0 || spriteBatch == null)
                return;
            Viewport viewport = NorroFenLib.device.Viewport;
            Vector2 flareVector = new Vector2(viewport.Width, viewport.Height) / 2 - sunPosition;

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive);
            spriteBatch.Draw(glowTexture, sunPosition, null, Color.White * occlusionAlpha,
                0, new Vector2(glowTexture.Width, glowTexture.Height) / 2, glowSize / glowTexture.Width, SpriteEffects.None, 0);
            for (int i = 0; i < flarePositions.Length; i++)
            {
                spriteBatch.Draw(flareTexture, sunPosition + flareVector * flarePositions[i], null, flareColors[i] * occlusionAlpha,
                    0, new Vector2(flareTexture.Width, flareTexture.Height) / 2, flareSizes[i] / flareTexture.Width, SpriteEffects.None, 0);
            }
            spriteBatch.End();

            NorroFenMapBase.DrawBillBillboardEnd();
        }
    }
}
