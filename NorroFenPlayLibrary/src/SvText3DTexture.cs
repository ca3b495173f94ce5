/*
 * Turns a string into an outlined texture and draws it as a quad that is placed, turned and scaled
 * in 3D world space. Static helpers also build new textures by rendering into render targets.
 * Initialize must run first: it stores the GraphicsDevice and creates the SpriteBatch and
 * BasicEffect that all instances and helpers share. Each instance renders its texture once in the
 * constructor and reuses it on every Draw.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;

using LanveLio;

namespace NorroFenPlayLibrary
{
    public class SvText3DTexture
    {
        private static GraphicsDevice device;
        private static SpriteBatch spriteBatch;
        /// <summary>
        /// All instances share this effect. Draw sets World, View, Projection and Texture before
        /// every draw, so one instance's settings never carry over to the next.
        /// </summary>
        private static BasicEffect basicEffect;
        private Texture2D texture;
        private TexturedQuad sprite;
        private Vector3 textPosition;
        /// <summary>
        /// This is added to the anchor position's Y in Draw, raising the text above that point.
        /// </summary>
        private float textTopHeight;

        public static void Initialize(GraphicsDevice device)
        {
            SvText3DTexture.device = device;
            spriteBatch = new SpriteBatch(device);
            basicEffect = new BasicEffect(device);
            basicEffect.World = Matrix.Identity;
            basicEffect.FogEnd = 400.0f;
            basicEffect.TextureEnabled = true;
        }

        /// <summary>
        /// Rendering the texture and building the quad happen while holding
        /// NorroFenLib.lockGDILoadContent, so they cannot overlap other code that locks the same
        /// object.
        /// </summary>
        public SvText3DTexture(SpriteFont font, Color colorFront, Color colorBack, string text, float textTopHeight)
        {
            lock (NorroFenLib.lockGDILoadContent)
            {
                texture = SpriteFontTextToTexture(font, colorFront, colorBack, text);
                if (texture != null)
                {
                    sprite = new TexturedQuad(
                        new Vector3(0, 0, 0), 
                        Vector3.Backward, 
                        Vector3.Up, 
                        new Rectangle(0, 0, texture.Width, texture.Height),
                        new Vector2(texture.Width, texture.Height), 
                        new Vector2(texture.Width, texture.Height));
                }
            }
            this.textTopHeight = textTopHeight;
        }
       
        public void Draw(ref Vector3 position, float rotation, ref Matrix viewMatrix, ref Matrix projectionMatrix)
        {
            textPosition = position;
            textPosition.Y += textTopHeight;

            // XNA multiplies row vectors, so the quad is scaled first, then turned about Y, then
            // moved to textPosition. A quad 100 units wide ends up 0.6 world units wide.
            basicEffect.World = Matrix.CreateScale(0.006f) * Matrix.CreateRotationY(rotation) * Matrix.CreateTranslation(textPosition);
            basicEffect.View = viewMatrix;
            basicEffect.Projection = projectionMatrix;
            basicEffect.Texture = texture;

            foreach (EffectPass pass in basicEffect.CurrentTechnique.Passes)
            {
                pass.Apply();

                // Draws the quad's 4 vertices as 2 indexed triangles, once per effect pass.
                device.DrawUserIndexedPrimitives<VertexPositionNormalTexture>(PrimitiveType.TriangleList, sprite.Vertices, 0, 4, sprite.Indexes, 0, 2);
            }
        }

        /// <summary>
        /// Returns a new render target, sized to the measured text plus one border pixel on each
        /// side, so text measuring 50 by 20 gives 52 by 22. Forcing colorBack's alpha to 255 keeps
        /// the outline opaque whatever alpha the caller passes.
        /// </summary>
        public static Texture2D SpriteFontTextToTexture(SpriteFont font, Color colorFront, Color colorBack, String text)
        {
            Vector2 textMeasurements = font.MeasureString(text);
            int borderWidth = 1;
            colorBack.A = 255;

            RenderTarget2D renderTarget = new RenderTarget2D(
                device,
                (int)(textMeasurements.X + borderWidth * 2),
                (int)(textMeasurements.Y + borderWidth * 2),
                true, SurfaceFormat.Color, DepthFormat.None);

            device.SetRenderTarget(renderTarget);
            device.Clear(Color.Transparent);

            // With an alpha blend, each string is blended over the pixels it covers, so the
            // front-colour pass drawn last wins where the glyphs overlap.
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);

            // create a border with the back color, then write in the front color
            spriteBatch.DrawString(font, text, new Vector2(-borderWidth, 0), colorBack);
            spriteBatch.DrawString(font, text, new Vector2(0, -borderWidth), colorBack);
            spriteBatch.DrawString(font, text, new Vector2(0, borderWidth), colorBack);
            spriteBatch.DrawString(font, text, new Vector2(borderWidth, 0), colorBack);

            spriteBatch.DrawString(font, text, Vector2.Zero, colorFront);

            spriteBatch.End();

            // Like the other texture helpers here, this switches back to the back buffer rather
            // than to any target the caller had set, so a caller drawing into its own target must
            // set it again.
            device.SetRenderTarget(null);

            return renderTarget;
        }

        public static Texture2D ApplyEffect(Texture2D texture, Effect effect)
        {
            // The result matches the source size. Each pass draws the whole texture again over the
            // previous pass's result.
            RenderTarget2D renderTarget = new RenderTarget2D(device, texture.Width, texture.Height);

            device.SetRenderTarget(renderTarget);
            device.Clear(Color.Transparent);

            // SpriteBatch.Begin sets its own shaders. In immediate mode they are set at Begin, so
            // applying the pass after Begin keeps the custom effect for the draw.
            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
                pass.Apply();
                spriteBatch.Draw(texture, Vector2.Zero, null, Color.White, 0f, Vector2.Zero, Vector2.One, SpriteEffects.None, 1f);
                spriteBatch.End();
            }

            device.SetRenderTarget(null);

            return renderTarget;
        }

        public static Texture2D JoinTextures(Texture2D texture1, Texture2D texture2, Vector2 texture2Position)
        {
            // The result takes texture1's size, so any part of texture2 beyond its edges is
            // clipped. Because texture2 is drawn second, it covers texture1 where the two overlap.
            RenderTarget2D renderTarget = new RenderTarget2D(device, texture1.Width, texture1.Height);

            device.SetRenderTarget(renderTarget);
            device.Clear(Color.Transparent);

            spriteBatch.Begin();
            spriteBatch.Draw(texture1, Vector2.Zero, Color.White);
            spriteBatch.Draw(texture2, texture2Position, Color.White);
            spriteBatch.End();

            device.SetRenderTarget(null);

            return renderTarget;
        }

        public static Texture2D ResizeTexture(Texture2D texture, Vector2 size)
        {
            // The int casts truncate the size, so 63.9 becomes 63.
            RenderTarget2D renderTarget = new RenderTarget2D(device, (int)size.X, (int)size.Y);

            device.SetRenderTarget(renderTarget);
            device.Clear(Color.Transparent);

            spriteBatch.Begin();
            spriteBatch.Draw(texture, Vector2.Zero, Color.White);
            spriteBatch.End();

            device.SetRenderTarget(null);

            return renderTarget;
        }

        /// <summary>
        /// Projects the world point through the shared device's viewport and draws the text in
        /// white at the screen X and Y. The caller's SpriteBatch must already be between Begin and
        /// End.
        /// </summary>
        public static void DrawString3D(SpriteBatch spriteBatch, SpriteFont font, string text, Vector3 source, Matrix projection, Matrix view, Matrix world)
        {
            Vector3 projected = device.Viewport.Project(source, projection, view, world);
            Vector2 position = new Vector2(projected.X, projected.Y);
            spriteBatch.DrawString(font, text, position, Color.White);
        }
    }
}
