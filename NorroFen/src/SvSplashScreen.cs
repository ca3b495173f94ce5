/*
 * Shows a logo on black until the player presses Start or A, or about three seconds pass, then
 * adds the title screen with a fade from black. Input and the timer are skipped while the system
 * guide is open. Content loading holds the shared content lock used by the other screens.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using NorroFenPlayLibrary;


namespace NorroFen
{
    public class SvSplashScreen : SvScreenBase
    {
        private Texture2D titleTexture;
        private SvFadeAnimation fade;
        private TimeSpan timoutScreen;

        public override void LoadContent()
        {
            lock (LanveLio.NorroFenLib.lockGDILoadContent)
            {
                base.LoadContent();
                this.titleTexture = screenManager.content.Load<Texture2D>("Misc/FenrabexLogo");
            }
            // Reset here so the wait counts from when content is loaded.
            this.timoutScreen = TimeSpan.Zero;
        }        

        public override void UnloadContent()
        {
            base.UnloadContent();
        }

        public override void UpdateGameInput(GameTime gameTime)
        {
            // While the guide overlay is open, neither input nor the timer advances.
            if (Guide.IsVisible)
                return;

            LanveLio.SvPlayerStatus.GetSignedInStatus();                
            // Read input status, update the player controllers                
            base.gameInput.ReadInputStatus();
           
            this.timoutScreen += gameTime.ElapsedGameTime;
            // Seconds is the whole-second part, so the timeout fires once three full seconds have
            // passed. The select sound plays only when a button ended the wait.
            if (base.gameInput.GameStart || base.gameInput.btPressedButtonA() ||  this.timoutScreen.Seconds > 2)
            {
                // We are done here
                if (this.timoutScreen.Seconds <= 2)
                    NorroFenPlayLibrary.SvSoundPlayList.PlaySoundEffektPlayList(GameSound.button_select.ToString());

                // A fade from a black pixel that runs from 0 to 1 at speed 2, scaled to the screen
                // width.
                this.fade = new SvFadeAnimation();
                this.fade.LoadContent(this.content, "Misc/PixelBlack", "", Vector2.Zero);
                this.fade.StartValue = 0.0f;
                this.fade.ActivateValue = 1.0f;
                this.fade.FadeSpeed = 2.0f;
                this.fade.Timer = new TimeSpan(0, 0, 0);
                this.fade.Scale = this.rectScreen.Width;

                screenManager.AddScreen(new SvTitleScreen(), this.fade);               
            }
        }

        public override void Draw(GameTime gameTime)
        {
            device.Clear(ClearOptions.Target, Color.Black, 1.0f, 0);
            
            // Draw the background rectangle.
            spriteBatch.Begin();
            // The logo is centred on its own midpoint, 30 pixels above the screen centre, at 1.3
            // times its size.
            spriteBatch.Draw(titleTexture, new Vector2(this.rectScreen.Width / 2,  (this.rectScreen.Height / 2) -30), null, Color.White, 0f, new Vector2(this.titleTexture.Width / 2, this.titleTexture.Height / 2), 1.3f, SpriteEffects.None, 0.0f);

            base.Draw(gameTime);

            spriteBatch.End();
            return;
        }
    }
}
