using System;
using System.Reflection;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using LanveLio;
using NorroFenPlayLibrary;

namespace NorroFen
{
	/// <summary>
	/// The game: sets up the libraries, starts the saved-file loads and the world's background
	/// loader, and runs the screen manager every frame.
	/// </summary>
	public class SvMainGame : Game
	{
		/// <summary>
		/// MonoGame (OpenGL) runs the graphics calls of other threads on this thread, from a queue
		/// its run loop empties between frames. The loader thread makes them while it holds
		/// NorroFenLib.lockGDILoadContent, so this thread runs that queue before and while it waits
		/// for the lock, and holds the lock through each Update and Draw.
		/// </summary>
		static readonly MethodInfo runQueuedGraphicsCalls = typeof(Game).Assembly
			.GetType("Microsoft.Xna.Framework.Threading")
			.GetMethod("Run", BindingFlags.Static | BindingFlags.NonPublic);

		GraphicsDeviceManager graphics;
		SvScreenManager screenManager;

		public SvMainGame()
		{
			graphics = new GraphicsDeviceManager(this);
			// The console ran HiDef; the players' 32-bit index buffers need it.
			graphics.GraphicsProfile = GraphicsProfile.HiDef;
			graphics.PreferredBackBufferWidth = 1280;
			graphics.PreferredBackBufferHeight = 720;
			Content.RootDirectory = "Content";
		}

		static void EnterLoadContentLock()
		{
			runQueuedGraphicsCalls.Invoke(null, null);
			while (!Monitor.TryEnter(NorroFenLib.lockGDILoadContent, 1))
				runQueuedGraphicsCalls.Invoke(null, null);
		}

		protected override void Initialize()
		{
			SvRandom.InitRamdomSeed();
			NorroFenLib.Init(NorroFenLib.PLAY_GAME_SCALE, false);
			NorroFenLib.InitGraphic(GraphicsDevice, Content, Content);
			SvText3DTexture.Initialize(GraphicsDevice);

			// Saved options and profiles load in the background; the menu reads them when done.
			NorroFenFileStore.fileStoreWorkOptions = NorroFenOptions.StartLoadGameOptionsFromFile();
			NorroFenFileStore.fileStorePlayerProfiles = SvPlayerProfiles.StartLoadPlayerProfilesFromFile();

			NorroFenWorld.gameWorld = new NorroFenWorld(GraphicsDevice, Content);

			screenManager = new SvScreenManager(this, graphics);
			screenManager.Initialize();

			base.Initialize();
		}

		protected override void LoadContent()
		{
			// Starts the loader thread the title screen waits on.
			NorroFenWorld.gameWorld.LoadContent(GraphicsDevice, NorroFenWorld.gameWorld.content);

			EnterLoadContentLock();
			try
			{
				screenManager.LoadContent();
			}
			finally
			{
				Monitor.Exit(NorroFenLib.lockGDILoadContent);
			}
		}

		protected override void Update(GameTime gameTime)
		{
			EnterLoadContentLock();
			try
			{
				screenManager.Update(gameTime);
				SvSoundPlayList.Update(gameTime);
			}
			finally
			{
				Monitor.Exit(NorroFenLib.lockGDILoadContent);
			}
			base.Update(gameTime);
		}

		protected override void Draw(GameTime gameTime)
		{
			EnterLoadContentLock();
			try
			{
				GraphicsDevice.Clear(Color.Black);
				screenManager.Draw(gameTime);
			}
			finally
			{
				Monitor.Exit(NorroFenLib.lockGDILoadContent);
			}
			base.Draw(gameTime);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && NorroFenWorld.gameWorld != null)
			{
				// The loader stops between two loads; the one under way may still need this thread.
				NorroFenWorld.exitLoadContentThread = true;
				while (NorroFenWorld.gameState == WORLDSTATE.LOADCONTENT)
				{
					runQueuedGraphicsCalls.Invoke(null, null);
					Thread.Sleep(10);
				}
				NorroFenWorld.gameWorld.Dispose();
				NorroFenWorld.gameWorld = null;
			}
			base.Dispose(disposing);
		}
	}
}
