/*
 * Drives the deferred renderer program's own window through scene load, frames and unload, and
 * reads the back buffer after each step. One test checks that the model is lit over the gray clear
 * colour, that the pooled colour buffers do not grow over frames, and that the model turns dark
 * once every light is removed.
 */
using System.Collections.Generic;
using System.Linq;
using MELDEREL.Graphics;
using MELDEREL.Graphics.Lights;
using MELDEREL.Graphics.Textures;
using Xunit;

namespace MELDEREL.Tests
{
    public class DeferredRendererTests : GLTest
    {
        static bool IsGray(byte[] pixels, int i)
        {
            // Accepts 126 to 130 for each channel of the pixel starting at byte i.
            return Enumerable.Range(i, 3).All(c => pixels[c] >= 126 && pixels[c] <= 130);
        }

        [Fact]
        public void TheProgramsSceneIsLitOverTheClearColour()
        {
            Window.LoadScene();
            Window.Frame(0.1);
            var lit = ReadWindow();
            Assert.True(IsGray(lit, 0), "the background is the camera's gray: " + lit[0] + " " + lit[1] + " " + lit[2]);
            var model = Enumerable.Range(0, lit.Length / 3).Select(p => 3 * p).Where(i => !IsGray(lit, i)).ToList();
            Assert.True(model.Count > 2000, "the model covers part of the window: " + model.Count);
            Assert.True(model.Average(i => lit[i] + lit[i + 1] + lit[i + 2]) > 60, "the model is lit");

            // The pooled colour buffers are reused from frame to frame.
            int buffers = LiveResources<Colorbuffer>();
            for (int frame = 0; frame < 5; frame++)
                Window.Frame(0.1);
            // Five more frames must leave the count of live Colorbuffers unchanged, so each frame
            // reuses the pooled buffers instead of creating new ones.
            Assert.Equal(buffers, LiveResources<Colorbuffer>());

            // Reads the application's private renderer and lights fields by reflection.
            var renderer = Window.Field<Renderer>("renderer");
            foreach (var light in Window.Field<Light[]>("lights"))
                renderer.Remove(light);
            Window.Frame(0.1);
            var dark = ReadWindow();
            Assert.True(IsGray(dark, 0));
            // With every light removed, the average channel sum of the model pixels must be below
            // 10.
            Assert.True(model.Average(i => dark[i] + dark[i + 1] + dark[i + 2]) < 10, "without lights the model is dark");
            Window.UnloadScene();
        }
    }
}
