/*
 * Renders the moped with the forward renderer, first with one full batch of red lights and then
 * with one more green light that needs a second batch. It reads the back buffer after each render
 * and checks that the second batch adds green without changing red.
 */
using System.Linq;
using MELDEREL.Graphics;
using MELDEREL.Graphics.Cameras;
using MELDEREL.Graphics.Lights;
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;
using Xunit;

namespace MELDEREL.Tests
{
    public class ForwardRendererTests : GLTest
    {
        static Light AddLight(Renderer renderer, Vector3 irradiance)
        {
            // A light of type 1 with radius 6, placed at (0, 1, 3) in front of the model.
            var light = new Light { LightType = 1, Radius = 6.0f, Irradiance = irradiance };
            light.Transform.Position = new Vector3(0.0f, 1.0f, 3.0f);
            renderer.Add(light);
            return light;
        }

        static byte[] Render(Renderer renderer)
        {
            renderer.Render();
            // Waits for GL to finish drawing before the pixels are read back.
            GL.Finish();
            return ReadWindow();
        }

        [Fact]
        public void LightBatchesAddUpOverTheClearColour()
        {
            var renderer = new RendererForward { Width = Window.Width, Height = Window.Height };
            var camera = new PerspectiveCamera(60.0f, 0.1f, 20.0f) { ClearColor = Color4.Gray };
            camera.Transform.LookAt(new Vector3(0.0f, 1.5f, 6.0f), new Vector3(0.0f, 1.5f, 0.0f), Vector3.UnitY);
            renderer.Add(camera);
            renderer.Add(new Entity("test", GraphicsManager.Models.Load("moped.mesh")));
            // Exactly MaxLightsPerBatch lights fill the first batch.
            for (int i = 0; i < renderer.MaxLightsPerBatch; i++)
                AddLight(renderer, new Vector3(3.0f, 0.0f, 0.0f));

            var red = Render(renderer);
            // Color4.Gray clears to 128 in each channel, and the first pixel must stay background.
            Assert.Equal(new byte[] { 128, 128, 128 }, red.Take(3));
            var model = Enumerable.Range(0, red.Length / 3).Select(p => 3 * p)
                .Where(i => red[i] != 128 || red[i + 1] != 128 || red[i + 2] != 128).ToList();
            Assert.True(model.Count > 2000, "the model covers part of the window: " + model.Count);
            Assert.True(model.Average(i => red[i]) > 60, "the first batch lights the model red");
            // The red lights have no green, so every model pixel must have a green value of 0.
            Assert.True(model.All(i => red[i + 1] == 0), "the first batch has no green");

            // One light more than a batch holds forces a second batch.
            AddLight(renderer, new Vector3(0.0f, 24.0f, 0.0f));
            var both = Render(renderer);
            Assert.True(model.Average(i => both[i + 1]) > 60, "the second batch adds green");
            // Red must match to zero decimal places, so the second batch adds its green on top
            // without changing the first batch's red.
            Assert.Equal(model.Average(i => red[i]), model.Average(i => both[i]), 0);
        }
    }
}
