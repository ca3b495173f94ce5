/*
 * Manages one current screen, a list of popups and a stack of suspended screens, and drives their
 * loading, updating, drawing and fade transitions. AddScreen either swaps the current screen at
 * once or, when given a fade, keeps the new screen until Transition swaps it as the fade flips.
 * stackPopScreen picks the mode: 1 pushes the outgoing screen, 2 refocuses the incoming screen
 * instead of loading it, and 0 does neither. Update runs the current screen or the transition,
 * then the popups from last to first, with input going only to the topmost active one. Draw paints
 * the current screen, the fade overlay, and then the visible popups in list order.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Net;

using System.Collections.Generic;
using System.Linq;

using LanveLio;
#endregion

namespace NorroFen
{
	#region SvScreenManager Class

	public class SvScreenManager
	{
		/// <summary>
		/// Set by the constructor, so the manager constructed last is the one stored here.
		/// </summary>
		public static SvScreenManager instance;
		
		//Avoid name confusion between SvScreenManager and XNA Manager
		public Game gameInstance;
		public GraphicsDeviceManager graphicsManager;
		public GraphicsDevice device;
		public ContentManager content;
		public SpriteBatch spriteBatch;

		//Used to transition two screens by fading out the currently running screen and
		//Transition to a new screen.
		public SvScreenBase currentScreen;
		SvScreenBase newScreen;
		SvScreenBase oldScreen;
		/// <summary>
		/// Read later by Transition when a fade is running, so it holds the mode of the most recent
		/// AddScreen call.
		/// </summary>
		int stackPopScreen; //0-Not Popup screen, remove all 1-Add to stack 2-Remove from stack
		SvFadeAnimation screenAnimation = null;
		public Rectangle screenSize;
		
		/// <summary>
		/// Holds screens pushed with mode 1. They are not unloaded and come back through
		/// PopStackScreen.
		/// </summary>
		List<SvScreenBase> stackScreens = new List<SvScreenBase>();
		List<SvScreenBase> popupScreens = new List<SvScreenBase>();
		/// <summary>
		/// Copies of popupScreens taken each frame, so the loops work on a snapshot and a popup can
		/// add or remove popups during its own update or draw.
		/// </summary>
		List<SvScreenBase> popupScreensToUpdate = new List<SvScreenBase>();
		List<SvScreenBase> popupScreensToDraw = new List<SvScreenBase>();

		//Utility White Texture
		public Texture2D whiteTexture;

		//Title Safe Area
		public Rectangle titleSafeArea;
		/// <summary>
		/// Ratio of the safe width to the full screen width.
		/// </summary>
		public float titleSafeAreaScale;

		//Constructor
		public SvScreenManager(Game gameInstance, GraphicsDeviceManager graphicsManager)
		{
			instance = this;
			this.gameInstance = gameInstance;
			this.graphicsManager = graphicsManager;
			
			device = graphicsManager.GraphicsDevice;
			// Taken from the viewport once at construction and not refreshed later.
			screenSize = new Rectangle(0, 0, device.Viewport.Width, device.Viewport.Height);
			content = new ContentManager(gameInstance.Services, "Content");
		}

		public void Initialize()
		{
			//Add first empty screen
			currentScreen = new SvEmptyStartScreen();
			// Initialize must run before LoadContent, because LoadContent calls LoadContent on
			// this screen.
			currentScreen.screenManager = this;
			screenAnimation = null;
		}

		public void LoadContent()
		{
			device = graphicsManager.GraphicsDevice;
			spriteBatch = new SpriteBatch(device);

			lock (NorroFenLib.lockGDILoadContent)
			{
				whiteTexture = content.Load<Texture2D>(@"Misc/PixelWhite");
				SvScreenBase.LoadStaticContent(content);
			}

			currentScreen.LoadContent();
		}

		public void UnLoadContent()
		{
			lock (NorroFenLib.lockGDILoadContent)
			{
			}
		}

		// Updates this instance.
		public void Update(GameTime gameTime)
		{
			// Stays false while a fade runs, so the current screen gets no input during a
			// transition.
			bool currentScreenUpdated = false;
			// Update the first screen
			if (screenAnimation != null && screenAnimation.AnimState > 0)
				Transition(gameTime);
			else
			{
				currentScreen.Update(gameTime);
				currentScreenUpdated = true;
			}

			//Read Input only if first screen has focus
			bool coveredByOtherScreen = !gameInstance.IsActive;

			// Never set to true, so every popup is told it does not have focus.
			bool otherScreenHasFocus2 = false;
			if (popupScreens.Count() > 0)
			{
				//Update pop-up screens
				popupScreensToUpdate.Clear();
				foreach (SvScreenBase screen in popupScreens)
					popupScreensToUpdate.Add(screen);
				// Takes screens from the end, so the popup added last counts as the top. Example:
				// with [A,B], B updates first; if B is TransitionOn or Active, A is marked covered
				// and gets no input.
				while (popupScreensToUpdate.Count > 0)
				{
					//Pop the top screen
					SvScreenBase screen = popupScreensToUpdate[popupScreensToUpdate.Count - 1];
					popupScreensToUpdate.RemoveAt(popupScreensToUpdate.Count - 1);

					screen.Update(gameTime, coveredByOtherScreen, otherScreenHasFocus2);

					if (!coveredByOtherScreen)
					{
						if (screen.ScreenState == ScreenState.TransitionOn || screen.ScreenState == ScreenState.Active)
						{
							screen.UpdateGameInput(gameTime);
							screen.UpdateGamerPresenceMode();

							// Once a popup takes input, every popup below it and the current
							// screen are treated as covered.
							coveredByOtherScreen = true;
						}
					}
				}
			}

			//Update Input only if currentscreen has focus
			if (currentScreenUpdated && !coveredByOtherScreen)
			{
				currentScreen.UpdateGameInput(gameTime);
				currentScreen.UpdateGamerPresenceMode();
			}
		}
 
		//Draws this instance.
		public void Draw(GameTime gameTime)
		{
			//Draw current screen
			currentScreen.Draw(gameTime);

			// The fade overlay is drawn over the current screen but under the popups.
			if (screenAnimation != null && screenAnimation.AnimState > 0)
				screenAnimation.Draw(gameTime, spriteBatch);

			if (popupScreens.Count() > 0)
			{
				//Draw all popup screens
				popupScreensToDraw.Clear();
				foreach (SvScreenBase screen in popupScreens)
					popupScreensToDraw.Add(screen);
				foreach (SvScreenBase screen in popupScreensToDraw)
				{
					// Hidden popups stay in the list but are not drawn.
					if (screen.ScreenState != ScreenState.Hidden)
						screen.Draw(gameTime);
				}
			}
		}

		//Adding screens without using the screen stack
		public void AddScreen(SvScreenBase screen, SvFadeAnimation fade)
		{
			AddScreen(screen, fade, 0);
		}

		/// <summary>
		/// Shows the last pushed screen again with mode 2, so it gets FocusAfterPop instead of
		/// LoadContent. The entry is removed right after AddScreen, even when a fade delays the
		/// swap. An empty stack does nothing.
		/// </summary>
		public void PopStackScreen(SvFadeAnimation fade)
		{
			if (stackScreens.Count()> 0)
			{
				int lastIndexOfStack = stackScreens.Count() - 1;
				AddScreen(stackScreens[lastIndexOfStack], fade, 2);
				stackScreens.RemoveAt(lastIndexOfStack);
			}
		}
		
		public void AddScreen(
			SvScreenBase screen, 
			SvFadeAnimation fade, 
			int stackPopScreen) //0-Not Popup screen, remove all 1-Add to stack 2-Remove from stack
		{
			screen.screenManager = this;
			// Stored so that Transition can apply the mode later when a fade is given.
			this.stackPopScreen = stackPopScreen;
			
			if (fade != null)
			{
				//Setup the fade animation
				screenAnimation = fade;
				newScreen = screen;
				// Start the fade animation
				screenAnimation.StartAnim();
			}
			else
			{
				// Without a fade, the push and swap happen at once, and the outgoing screen is not
				// unloaded on this path.
				if (stackPopScreen == 1)
					stackScreens.Add(currentScreen);
				//Replace the current screen with the new one
				currentScreen = screen;
				if (stackPopScreen!=2)
					this.currentScreen.LoadContent();
				else
					this.currentScreen.FocusAfterPop();
			}
		}

		//Transition animation
		void Transition(GameTime gameTime)
		{
			screenAnimation.Update(gameTime);

			// ScreenFlip marks the point where the screens swap; clearing it afterwards makes the
			// swap happen only once.
			if (screenAnimation.ScreenFlip)
			{
				oldScreen = currentScreen;
				currentScreen = newScreen;

				//Replace the current screen with the new one
				if (stackPopScreen != 2)
					this.currentScreen.LoadContent();
				else
					this.currentScreen.FocusAfterPop();

				screenAnimation.ScreenFlip = false;
				
				if (stackPopScreen == 1)
					stackScreens.Add(oldScreen);
			}
			else
			{
				// When the fade is done, the outgoing screen is unloaded unless it was pushed
				// (mode 1), because the stack keeps it for later.
				if (screenAnimation.Done)
				{
					if (stackPopScreen != 1)
						oldScreen.UnloadContent();

					//Nullify the transition effect
					oldScreen = null;
					screenAnimation = null;
				}
			}
		}

		// Calculates the title safe area size
		public void CalculateTitleSafeAreaHeightFromWidth()
		{
			// Needs titleSafeArea.X set first and a nonzero screen width. Example: 1280x720 with
			// X=64 gives a width of 1152, a height of 1152*720/1280=648, Y=(720-648)/2=36, and a
			// scale of 0.9, which keeps the screen's aspect ratio.
			titleSafeArea.Width = screenSize.Width - titleSafeArea.X*2;
			titleSafeArea.Height = titleSafeArea.Width*screenSize.Height/screenSize.Width;
			titleSafeArea.Y = (screenSize.Height - titleSafeArea.Height)/2;
			titleSafeAreaScale = (float)titleSafeArea.Width/(float)screenSize.Width;

			//Set Common TitleSafeArea
			NorroFenLib.titleSafeArea = titleSafeArea;
			NorroFenLib.titleSafeAreaScale = titleSafeAreaScale;
		}

		public void AddPopUpScreen(SvScreenBase screen)
		{
			screen.screenManager = this;
			// Content is loaded only when the graphics objects exist; the popup is added to the
			// list either way.
			if (graphicsManager!= null && device!= null)
				screen.LoadContent();
			popupScreens.Add(screen);
		}

		public void RemovePopUpScreen(SvScreenBase screen)
		{
			if (graphicsManager != null && device != null)
				screen.UnloadContent();
			popupScreens.Remove(screen);
		}

		/// <summary>
		/// Each call opens and closes its own sprite batch.
		/// </summary>
		public void DrawRectangle(Rectangle rectangle, Color color)
		{
			spriteBatch.Begin();
			spriteBatch.Draw(whiteTexture, rectangle, color);
			spriteBatch.End();
		}

		/// <summary>
		/// The border lies outside the rectangle, and the top and bottom strips cover the corners.
		/// Example: for rect (10,10,100,50) and border 2, top (8,8,104,2), bottom (8,60,104,2),
		/// left (8,8,2,54), right (110,8,2,54).
		/// </summary>
		public void DrawBorder(Rectangle rectangle,int borderSize,Color colorBorder)
		{
			//Top
			DrawRectangle(new Rectangle(
				rectangle.X - borderSize, 
				rectangle.Y - borderSize,
				rectangle.Width + 2 * borderSize,
				borderSize),
				colorBorder);

			//Bottom - Width = menuWidth + 2 * borderSize
			DrawRectangle(new Rectangle(
				rectangle.X - borderSize,
				rectangle.Y + rectangle.Height,
				rectangle.Width + 2 * borderSize,
				borderSize),
				colorBorder);

			//Left = borderSize, Height = menuWidth + 2 x borderSize
			DrawRectangle(new Rectangle(
				rectangle.X - borderSize,
				rectangle.Y -borderSize,
				borderSize,
				rectangle.Height + 2 * borderSize),
				colorBorder);

			//Right = borderSize, Height = menuWidth + 2 x borderSize
			DrawRectangle(new Rectangle(
				rectangle.X + rectangle.Width,
				rectangle.Y - borderSize,
				borderSize,
				rectangle.Height + 2 * borderSize),
				colorBorder);
		}

		/// <summary>
		/// Alpha is cast to byte, so values outside 0-255 wrap (256 becomes 0). The call covers the
		/// whole viewport with black at that alpha.
		/// </summary>
		public void FadeBackBufferToBlack(int alpha)
		{
			Viewport viewport = device.Viewport;

			spriteBatch.Begin();

			spriteBatch.Draw(whiteTexture,
					new Rectangle(0, 0, viewport.Width, viewport.Height),
					new Color(0, 0, 0, (int)(byte)alpha));

			spriteBatch.End();
		}
	}
	#endregion

	#region SvEmptyStartScreen
	/// <summary>
	/// A black placeholder screen that hands over to the splash screen with a fade.
	/// </summary>
	class SvEmptyStartScreen : SvScreenBase
	{
		//Textures
		Texture2D bkgTexture;
		SvFadeAnimation fade;

		public override void LoadContent()
		{
			lock (NorroFenLib.lockGDILoadContent)
			{
				base.LoadContent();

				// Texture
				bkgTexture = screenManager.content.Load<Texture2D>(@"Misc/PixelBlack");
			}
		}

		public override void UnloadContent()
		{
			base.UnloadContent();
		}

		/// <summary>
		/// Builds a new fade and requests the splash screen on each call. The manager skips
		/// currentScreen.Update while the fade's AnimState is above 0, and this fade is given
		/// AnimState 2.
		/// </summary>
		public override void Update(GameTime gameTime)
		{
			//Fade out
			fade = new SvFadeAnimation();
			//Loads the fade animation content
			fade.LoadContent(content,
							@"Misc/PixelBlack",
							"",
							Vector2.Zero);
					 
			fade.StartValue = 0;
			fade.ActivateValue = 1;
			fade.FadeSpeed = 1.0f;
			fade.Timer = new TimeSpan(0, 0, 0);
			fade.Scale = screenManager.screenSize.Width;
			fade.Alpha = 1;
			fade.AnimState = 2;
			//Load Splash Screen
			screenManager.AddScreen(new SvSplashScreen(), fade);
		}

		public override void Draw(GameTime gameTime)
		{
			//Start-End GDI
			spriteBatch.Begin();
			// Fills rectScreen with the black texture.
			spriteBatch.Draw(bkgTexture, rectScreen, Color.White);
			base.Draw(gameTime);
			spriteBatch.End();
		}
	}
	#endregion
}
