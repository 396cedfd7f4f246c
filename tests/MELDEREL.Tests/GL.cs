using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DeferredRenderer;
using MELDEREL.Graphics;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using Xunit;

// One OpenGL context serves every test, and it is current on one thread at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MELDEREL.Tests
{
    /// <summary>
    /// The deferred renderer program's own window, whose context the GL tests share.
    /// </summary>
    public class TestApplication : Application
    {
        public void LoadScene() { OnLoad(EventArgs.Empty); }
        public void Frame(double seconds) { OnRenderFrame(new FrameEventArgs(seconds)); }
        public void UnloadScene() { OnUnload(EventArgs.Empty); }
        public T Field<T>(string name)
        {
            return (T)typeof(Application).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this);
        }
    }

    /// <summary>
    /// Base of the GL tests: makes the shared context current on the thread that runs the test, in
    /// the folder that holds Resources/.
    /// </summary>
    public abstract class GLTest : IDisposable
    {
        static TestApplication window;

        protected static TestApplication Window { get { return window; } }

        protected GLTest()
        {
            if (window == null)
            {
                Environment.CurrentDirectory = System.IO.Path.GetDirectoryName(typeof(GLTest).Assembly.Location);
                window = new TestApplication();
                window.Visible = true;
                window.ProcessEvents();
            }
            window.MakeCurrent();
            // GraphicsState takes the context that is current when it is first used.
            Assert.NotNull(GraphicsState.Context);
        }

        public void Dispose()
        {
            window.Context.MakeCurrent(null);
        }

        /// <summary>
        /// The RGB bytes of the window, bottom row first, read from the back buffer that Mesa keeps
        /// after the swap.
        /// </summary>
        protected static byte[] ReadWindow()
        {
            var pixels = new byte[window.Width * window.Height * 3];
            GL.ReadBuffer(ReadBufferMode.Back);
            GL.PixelStore(PixelStoreParameter.PackAlignment, 1);
            GL.ReadPixels(0, 0, window.Width, window.Height, PixelFormat.Rgb, PixelType.UnsignedByte, pixels);
            return pixels;
        }

        protected static int LiveResources<T>() where T : GraphicsResource
        {
            var resources = (HashSet<GraphicsResource>)typeof(GraphicsManager)
                .GetField("Resources", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            return resources.OfType<T>().Count(r => !r.Disposed);
        }
    }
}
