/*
 * Shows a message centred on a dimmed screen inside a dark box, with a continue prompt under it,
 * and closes itself as a pop-up when select or back is pressed; it fades in and out over 0.2
 * seconds each.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace NorroFen
{
	/// <summary>
	/// Pop-up showing a message until select or back is pressed.
	/// </summary>
	public class SvMessageBoxScreen : SvScreenBase
	{
		const string textContinue = "Continue ¤25'";
		string message;

		public SvMessageBoxScreen(string message)
			: base(true)
		{
			this.message = message;
			TransitionOnTime = TimeSpan.FromSeconds(0.2);
			TransitionOffTime = TimeSpan.FromSeconds(0.2);
		}

		public override void UpdateGameInput(GameTime gameTime)
		{
			gameInput.ReadInputStatus();
			// The IsExiting check skips the exit call once the screen is already leaving, so a
			// press during the fade-out does not start it again.
			if (!IsExiting && (gameInput.MenuSelect || gameInput.MenuExit))
				ExitPopUpScreen();
		}

		public override void Draw(GameTime gameTime)
		{
			// TransitionAlpha runs 0 to 255 here (it is divided by 255f below), and two thirds of
			// it dims what lies beneath, e.g. 255 gives 170.
			screenManager.FadeBackBufferToBlack(TransitionAlpha * 2 / 3);

			Color color = Color.White * (TransitionAlpha / 255f);
			Vector2 textSize = menuFont.MeasureString(message) * scaleMenuFont;
			Vector2 textPosition = (new Vector2(rectScreen.Width, rectScreen.Height) - textSize) / 2;
			// The box reaches 32 px left and right of the text and 16 px above it; its extra 80 px
			// of height leave room for the continue line drawn 32 px under the text. Text of
			// 400x40 on 1280x720 sits at (440, 340) in a box of (408, 324, 464, 120).
			Rectangle box = new Rectangle((int)textPosition.X - 32, (int)textPosition.Y - 16, (int)textSize.X + 64, (int)textSize.Y + 80);
			screenManager.DrawRectangle(box, new Color(33, 33, 33) * (TransitionAlpha / 255f));

			spriteBatch.Begin();
			spriteBatch.DrawString(menuFont, message, textPosition, color, 0.0f, Vector2.Zero, scaleMenuFont, SpriteEffects.None, 0.0f);
			DrawControlTextCenter(new Vector2(rectScreen.Width / 2, textPosition.Y + textSize.Y + 32), textContinue, color, scaleMenuFont);
			spriteBatch.End();
		}
	}
}
