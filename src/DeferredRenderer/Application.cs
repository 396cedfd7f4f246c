using System;
using System.Diagnostics;
using MELDEREL.Core.Helpers;
using MELDEREL.Graphics;
using MELDEREL.Graphics.Cameras;
using MELDEREL.Graphics.Lights;
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;

namespace DeferredRenderer
{
  /// <summary>
  /// Demo window that renders a model lit by many orbiting lights.
  /// </summary>
  public class Application : GameWindow
  {
    // Member variables

    /// <summary>
    /// Displayed model.
    /// </summary>
    private Entity entity1;

    /// <summary>
    /// Scene camera.
    /// </summary>
    private Camera camera;

    /// <summary>
    /// Scene renderer.
    /// </summary>
    private Renderer renderer;

    /// <summary>
    /// Time elapsed since start in seconds.
    /// </summary>
    private float elapsedTime;

    /// <summary>
    /// Time since the frame rate was last updated.
    /// </summary>
    private float fpsTime;

    /// <summary>
    /// Accumulated render frequencies.
    /// </summary>
    private float fpsAccum;

    /// <summary>
    /// Last computed frame rate.
    /// </summary>
    private float fps;

    /// <summary>
    /// Frames counted since the frame rate was last updated.
    /// </summary>
    private int frameCount;

    /// <summary>
    /// Lights in the scene.
    /// </summary>
    private Light[] lights = new Light[48];

    /// <summary>
    /// Initial light positions.
    /// </summary>
    private Vector3[] lightsPosition = new Vector3[48];

    // Public functions

    /// <summary>
    /// Create the window and an OpenGL 4.4 context.
    /// </summary>
    public Application()
      : base(
        640,
        480,
        GraphicsMode.Default,
        "Deferred Renderer",
        GameWindowFlags.Default,
        DisplayDevice.Default,
        4,
        4,
        GraphicsContextFlags.Default
      )
    {
      // Frame rate is not capped to the display refresh, so the title shows how fast frames can
      // actually be rendered.
      this.VSync = VSyncMode.Off;
    }

    // Protected functions

    /// <summary>
    /// Sets up the scene.
    /// </summary>
    protected override void OnLoad(EventArgs e)
    {
      // The renderer must exist before the loop below, because every light is added to it as it is
      // created.
      this.renderer = new RendererDeferred();

      Random random = new Random();
      for (int index = 0; index < this.lights.Length; index++)
      {
        // Spreads the lights evenly over 64800 steps, which is 360 times 180. With 48 lights each
        // step is 1350 apart: light 1 gets theta 270 degrees and phi 3 degrees.
        int step = 64800 * index / this.lights.Length;
        float theta = MathHelper.DegreesToRadians((float)(step % 360));
        // Integer division turns each full turn of 360 steps into one degree of phi, so phi covers
        // 0 to 179 degrees as the index grows.
        float phi = MathHelper.DegreesToRadians((float)(step / 360));

        this.lights[index] = new Light();
        this.lights[index].LightType = 1;
        // A random brightness from 0 to 10 scales a random colour, so the lights differ in both
        // hue and strength.
        this.lights[index].Irradiance = (float)random.NextDouble() * 10.0f * new Vector3(
          (float)random.NextDouble(),
          (float)random.NextDouble(),
          (float)random.NextDouble()
        );
        this.lights[index].Radius = 6.0f;
        this.lights[index].Parameters = new Vector3(0.5f, 0.0f, 0.0f);
        // The spherical offset has radius 3.2 and is centred one unit above the origin. This is
        // the starting position that each frame rotates.
        this.lightsPosition[index] = Vector3.UnitY + Vector3Helper.SphericalCoordinates(theta, phi, 3.2f);
        this.renderer.Add(this.lights[index]);
      }

      this.entity1 = new Entity("test", GraphicsManager.Models.Load("moped.mesh"));
      this.entity1.Transform.Position = new Vector3(0.0f, 0.0f, 0.0f);
      this.renderer.Add(this.entity1);

      // The near plane is 0.1 and the far plane 20. The camera sits 6 units away, so the 3.2
      // radius light ring fits well inside that range.
      this.camera = new PerspectiveCamera(60.0f, 0.1f, 20.0f, 0.0f, 0.0f, 1.0f, 1.0f);
      this.camera.ClearColor = Color4.Gray;
      this.camera.Transform.LookAt(
        6.0f * Vector3.UnitZ + 1.5f * Vector3.UnitY,
        1.5f * Vector3.UnitY,
        Vector3.UnitY
      );
      this.renderer.Add(this.camera);
    }

    /// <summary>
    /// Animates and renders the scene, then updates the frame rate.
    /// </summary>
    protected override void OnRenderFrame(FrameEventArgs e)
    {
      this.elapsedTime += (float)e.Time;

      for (int index = 0; index < this.lights.Length; index++)
      {
        // Rotates the stored start position, not the current one, so rotation error does not build
        // up. The angle in radians equals the elapsed seconds.
        this.lights[index].Transform.Position = Vector3.Transform(
          this.lightsPosition[index],
          Quaternion.FromAxisAngle(Vector3.UnitY, this.elapsedTime)
        );
        this.lights[index].Transform.LookAt(Vector3.Zero, Vector3.UnitY);
      }

      // Turns the model the opposite way to the lights at a tenth of their speed.
      this.entity1.Transform.Rotation = Quaternion.FromAxisAngle(Vector3.UnitY, -this.elapsedTime * 0.1f);

      // Copied every frame so the renderer follows window resizes.
      this.renderer.Width = this.Width;
      this.renderer.Height = this.Height;
      this.renderer.Render();
      // Reads and throws away the OpenGL error flag, so an error raised during the frame is not
      // reported later by another call.
      GL.GetError();

      this.SwapBuffers();

      this.fpsTime += (float)e.Time;
      // Once a second the average of the reported render frequencies becomes the shown rate.
      // Subtracting 1 instead of resetting keeps the leftover time.
      if (this.fpsTime > 1.0f)
      {
        this.fps = this.fpsAccum / this.frameCount;
        this.fpsAccum = 0.0f;
        this.frameCount = 0;
        this.fpsTime -= 1.0f;
        this.Title = "FPS: " + this.fps;
        // The frame that updates the rate is not itself counted.
        return;
      }

      this.fpsAccum += (float)this.RenderFrequency;
      this.frameCount++;
    }

    /// <summary>
    /// Releases all graphics resources.
    /// </summary>
    protected override void OnUnload(EventArgs e)
    {
      // Runs on unload while the context still exists, so tracked graphics resources can be
      // released.
      GraphicsManager.Dispose();
    }

    /// <summary>
    /// Updates the scene.
    /// </summary>
    protected override void OnUpdateFrame(FrameEventArgs e)
    {
    }

    // Entry point

    /// <summary>
    /// Starts the application.
    /// </summary>
    private static void Main(string[] args)
    {
      // Sends Debug output to the console.
      Debug.Listeners.Add(new TextWriterTraceListener(Console.Out));

      Application application = new Application();
      application.Run();
    }
  }
}
