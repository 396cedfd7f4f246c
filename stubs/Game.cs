// Stand-in for the SharpDX Toolkit's Game loop, which no registry serves, written from the calls
// of src/Shader. Direct3D does not run here, so no window opens: Run initializes the game, then
// draws a few frames of advancing game time on a GraphicsDevice that writes each call to the
// console.
using System;
using SharpDX.Direct3D;
using SharpDX.Toolkit.Graphics;

namespace SharpDX.Toolkit
{
	public class GameTime
	{
		public TimeSpan TotalGameTime { get; internal set; }
	}

	public class GameWindow
	{
		public string Title { get; set; }
	}

	public class ContentManager
	{
		public string RootDirectory { get; set; }
	}

	public class GraphicsDeviceManager
	{
		public DepthFormat PreferredDepthStencilFormat { get; set; }
		public int PreferredBackBufferWidth { get; set; }
		public int PreferredBackBufferHeight { get; set; }
		internal FeatureLevel[] Profile = { FeatureLevel.Level_9_1 };

		public GraphicsDeviceManager(Game game)
		{
			game.DeviceManager = this;
		}

		public void SetPreferredGraphicsProfile(params FeatureLevel[] levels)
		{
			Profile = levels;
		}
	}

	public class Game
	{
		/// <summary>
		/// The frames that Run draws, and the game time between them.
		/// </summary>
		public const int Frames = 3;
		public static readonly TimeSpan FrameTime = TimeSpan.FromSeconds(0.5);

		internal GraphicsDeviceManager DeviceManager;

		public ContentManager Content { get; private set; }
		public GameWindow Window { get; private set; }
		public GraphicsDevice GraphicsDevice { get; private set; }

		public Game()
		{
			Content = new ContentManager();
			Window = new GameWindow();
		}

		public void Run()
		{
			if (DeviceManager == null)
				throw new InvalidOperationException("No GraphicsDeviceManager for this game.");
			GraphicsDevice = new GraphicsDevice(DeviceManager.PreferredBackBufferWidth,
				DeviceManager.PreferredBackBufferHeight, DeviceManager.PreferredDepthStencilFormat, DeviceManager.Profile[0]);
			Initialize();
			Console.WriteLine("Window \"{0}\"", Window.Title);
			var time = new GameTime();
			for (int frame = 0; frame < Frames; frame++)
			{
				time.TotalGameTime = TimeSpan.FromTicks(FrameTime.Ticks * frame);
				Console.WriteLine("Frame {0} at {1} s", frame, time.TotalGameTime.TotalSeconds);
				Draw(time);
				GraphicsDevice.Present();
			}
		}

		protected virtual void Initialize()
		{
		}

		protected virtual void Draw(GameTime gameTime)
		{
		}
	}
}
