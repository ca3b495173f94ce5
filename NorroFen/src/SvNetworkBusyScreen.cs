/*
 * Keeps a dimmed pop-up with a message and a spinning busy texture on screen, polling an
 * IAsyncResult on each update. Once IsCompleted is true, it clears its reference, raises
 * OperationCompleted with the finished result and exits. Drawing does not depend on the operation,
 * so the spinner keeps turning until the pop-up has faded out.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NorroFenPlayLibrary;

namespace NorroFen
{
	/// <summary>
	/// Pop-up shown while a network operation runs; when the operation completes it raises
	/// OperationCompleted once and closes.
	/// </summary>
	public class SvNetworkBusyScreen : SvScreenBase
	{
		string message;
		IAsyncResult pendingOperation;

		public event EventHandler<OperationCompletedEventArgs> OperationCompleted;

		public SvNetworkBusyScreen(string message, IAsyncResult pendingOperation)
			: base(true)
		{
			this.message = message;
			this.pendingOperation = pendingOperation;
			TransitionOnTime = TimeSpan.FromSeconds(0.1);
			TransitionOffTime = TimeSpan.FromSeconds(0.2);
		}

		public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
		{
			base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

			if (pendingOperation != null && pendingOperation.IsCompleted)
			{
				// The local keeps the finished result for the handler. Clearing the field first
				// makes the updates during the fade-out skip this block, so the event is raised
				// once and ExitPopUpScreen is called once.
				IAsyncResult completed = pendingOperation;
				pendingOperation = null;
				// The event is null when no handler is attached, and the screen then closes
				// without notifying anyone.
				if (OperationCompleted != null)
					OperationCompleted(this, new OperationCompletedEventArgs(completed));
				ExitPopUpScreen();
			}
		}

		public override void Draw(GameTime gameTime)
		{
			screenManager.FadeBackBufferToBlack(TransitionAlpha * 2 / 3);

			Color color = Color.White * (TransitionAlpha / 255f);
			Vector2 textSize = menuFont.MeasureString(message) * scaleMenuFont;
			Vector2 textPosition = (new Vector2(rectScreen.Width, rectScreen.Height) - textSize) / 2;
			// The spinner's centre is at the horizontal middle of the screen, one texture height
			// below the text. The origin given at the texture's centre makes it turn in place.
			Vector2 busyPosition = new Vector2(rectScreen.Width / 2, textPosition.Y + textSize.Y + busyTexture.Height);
			// Three radians per second of total game time is about one turn every 2.1 seconds.
			float rotation = (float)gameTime.TotalGameTime.TotalSeconds * 3;

			spriteBatch.Begin();
			spriteBatch.DrawString(menuFont, message, textPosition, color, 0.0f, Vector2.Zero, scaleMenuFont, SpriteEffects.None, 0.0f);
			spriteBatch.Draw(busyTexture, busyPosition, null, color, rotation, new Vector2(busyTexture.Width / 2, busyTexture.Height / 2), 1.0f, SpriteEffects.None, 0.0f);
			spriteBatch.End();
		}
	}
}
