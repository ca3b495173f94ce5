/*
 * Runs a fade as a small state machine on the inherited alpha. AnimState 0 is idle. In state 1
 * alpha rises by FadeSpeed per second until it reaches ActivateValue. State 2 counts Timer down
 * and then sets ScreenFlip. State 3 lowers alpha back to StartValue and sets Done. StartAnim
 * starts a cycle and Update advances it each frame. LoadContent resets every tuning field, so
 * custom values have to be set after it.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace NorroFen
{
	public class SvFadeAnimation : SvAnimation
	{
		Texture2D fadeTexture;
		public float StartValue;
		public float ActivateValue;
		public float FadeSpeed;
		public TimeSpan Timer;
		public int AnimState;
		public bool ScreenFlip;
		public bool Done;
		
		public SvFadeAnimation()
		{
			StartValue = 0.0f;
			ActivateValue = 0.0f;
			FadeSpeed = 0.0f;
			Timer = new TimeSpan(0, 0, 1);
			alpha = 0.0f;
			AnimState = 0;
			ScreenFlip = false;
			Done = false;
		}
		
		public void StartAnim()
		{
			// Done is cleared on every call, but a cycle already running is not restarted.
			Done = false;
			if(AnimState == 0)
			{
				ScreenFlip = false;
				alpha = StartValue;
				AnimState = 1;
			}
		}
		
		public void LoadContent(ContentManager Content, string strImageName, string text, Vector2 position)
		{
			lock (LanveLio.NorroFenLib.lockGDILoadContent)
			{
				fadeTexture = Content.Load<Texture2D>(strImageName);
			}
			base.LoadContent(Content, fadeTexture, text, position);
			// initialize values to defaults
			StartValue = 0.0f;
			// With these defaults a full rise takes one second, from alpha 0 to 1 at FadeSpeed 1,
			// followed by a one-second hold.
			ActivateValue = 1.0f;
			FadeSpeed = 1.0f;
			Timer = new TimeSpan(0, 0, 1);
			alpha = StartValue;
			AnimState = 0;
			ScreenFlip = false;
			Done = false;
		}
		
		public override void Update(GameTime gameTime)
		{
            if (AnimState == 0)
                return;

            switch (AnimState)
            {
                case 1:
                    // While fading out
                    alpha += FadeSpeed * (float)gameTime.ElapsedGameTime.TotalSeconds;
                    if (alpha >= ActivateValue)
                        AnimState++;
                    break;
                case 2:
                    // Counts down with real frame time. ScreenFlip marks the point between the
                    // rising fade and the falling fade.
                    Timer -= gameTime.ElapsedGameTime;
                    if (Timer.TotalSeconds <= 0)
                    {
                        ScreenFlip = true;
                        AnimState++;
                    }
                    break;
                case 3:
                    // While fading in
                    alpha -= FadeSpeed * (float)gameTime.ElapsedGameTime.TotalSeconds;
                    if (alpha <= StartValue)
                    {
                        // Reset everything
                        AnimState = 0;
                        Done = true;
                    }
                    break;
            }

            // make sure alpha stays within 0 and 1
            if (alpha <= 0f)
            {
                // Returning here at zero skips the upper clamp, which cannot apply in that case.
                alpha = 0f;
                return;
            }

            if (alpha >= 1f)
                alpha = 1f;
        }
	}
}
