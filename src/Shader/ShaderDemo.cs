/*
 * Runs a SharpDX Toolkit game that compiles one effect during Initialize, then, every frame in
 * Draw, clears a 700x700 back buffer to orange, writes elapsed seconds and a time-based rotation
 * matrix into the effect's "Special" constant buffer, and draws a single point with the effect's
 * first pass.
 */
using SharpDX;
using SharpDX.Toolkit;
using SharpDX.Toolkit.Graphics;

namespace Shader
{
	/// <summary>
	/// Static minimal shader demo example.
	/// </summary>
	class ShaderDemo : Game
	{
		private GraphicsDeviceManager m_graphicsDeviceManager;

		private Effect m_Shader1;

		private static void Main()
		{
			var game = new ShaderDemo();
			game.Run();
		}

		private ShaderDemo()
		{
			m_graphicsDeviceManager = new GraphicsDeviceManager(this);
			m_graphicsDeviceManager.PreferredDepthStencilFormat = DepthFormat.Depth32;

			// Setup frame buffer:
			m_graphicsDeviceManager.PreferredBackBufferWidth = 700;
			m_graphicsDeviceManager.PreferredBackBufferHeight = 700;

			// Use highest feature level supported
			m_graphicsDeviceManager.SetPreferredGraphicsProfile(SharpDX.Direct3D.FeatureLevel.Level_10_1);

			Content.RootDirectory = "content";
		}

		protected override void Initialize()
		{
			base.Initialize();

			// title
			Window.Title = "Shader Demo";

			m_Shader1 = Helpers.LoadEffect(GraphicsDevice, "shader1.fx");
		}

		protected override void Draw(GameTime gameTime)
		{
			GraphicsDevice.Clear(new SharpDX.Color(255, 144, 1));

			EffectConstantBuffer cbSpecial = m_Shader1.ConstantBuffers["Special"];
			cbSpecial.Parameters["c_time"].SetValue((float)gameTime.TotalGameTime.TotalSeconds);

			// Setup initial model transform (rotate)
			Vector3 rotationAxis = new Vector3(12, -6, -8);
			// Matrix.RotationAxis expects a unit-length axis, so the vector must be normalized
			// first.
			rotationAxis.Normalize();
			// The angle grows by 0.03 radians per second, so after 10 seconds it is 0.3 radians.
			cbSpecial.Parameters["c_rotation"].SetValue(Matrix.RotationAxis(rotationAxis, 0.03f * (float)gameTime.TotalGameTime.TotalSeconds));

			// Apply runs after both parameters are set, so the pass uses this frame's values.
			m_Shader1.CurrentTechnique.Passes[0].Apply();

			GraphicsDevice.Draw(SharpDX.Toolkit.Graphics.PrimitiveType.PointList, 1);

			base.Draw(gameTime);
		}
	}
}
