/*
 * Plays the title music and shows a full-screen background until shared resources have loaded far
 * enough. It then moves to the main menu when Start or A is pressed, or after about six seconds.
 * The timer runs during loading, so if loading took longer than the timeout, the menu opens as
 * soon as loading ends.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.GamerServices;
using NorroFenPlayLibrary;
using LanveLio;

namespace NorroFen
{
    class SvTitleScreen : SvScreenBase
    {
        Texture2D bkgTexture;

        private TimeSpan timoutScreen;

        public override void LoadContent()
        {
            // The music starts before content loading and does not loop.
            SvSoundPlayList.PlaySoundBackgroundNotLooped(GameSound.title_bkg.ToString());

            lock (LanveLio.NorroFenLib.lockGDILoadContent)
            {
                base.LoadContent();
                this.bkgTexture = screenManager.content.Load<Texture2D>("Background/FenrabexScreen");
            }
            this.timoutScreen = TimeSpan.Zero;
        }

        public override void UnloadContent()
        {
            base.UnloadContent();
        }

        public override void UpdateGameInput(GameTime gameTime)
        {
            this.timoutScreen += gameTime.ElapsedGameTime;

            LanveLio.SvPlayerStatus.GetSignedInStatus();
            // Read input status, update the player controllers                
            base.gameInput.ReadInputStatus();            

            // Input is ignored until loading reaches at least the COMM stage.
            if (NorroFenWorld.loadedResources >= LOADED.COMM)
            {
                // The select sound plays only if a button ended the wait rather than the timeout.
                // The background music stops before the menu screen is added without a fade.
                if (base.gameInput.GameStart || base.gameInput.btPressedButtonA() || this.timoutScreen.Seconds > 5)
                {
                    // We are done here
                    if (this.timoutScreen.Seconds <= 5)
                        NorroFenPlayLibrary.SvSoundPlayList.PlaySoundEffektPlayList(GameSound.button_select.ToString());
                    SvSoundPlayList.soundBackground.StopSound();
                    screenManager.AddScreen(new SvMenuScreen(), null);
                }
            }
        }

        public override void Draw(GameTime gameTime)
        {
            spriteBatch.Begin();
            spriteBatch.Draw(bkgTexture, rectScreen, Color.White);

            base.Draw(gameTime);

            spriteBatch.End();
            return;
        }
    }
}
