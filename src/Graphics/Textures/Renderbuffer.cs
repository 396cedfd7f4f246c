using System;
using OpenTK.Graphics.OpenGL;

namespace MELDEREL.Graphics.Textures
{
    /// <summary>
    /// Render buffer. Can be used as an off-screen buffer for reading and/or writing. This handle is managed automatically by current active Graphics Device.
    /// </summary>
    public class Renderbuffer : GraphicsNamedResource
    {
        /// <summary>
        /// Width of this render buffer in pixels.
        /// </summary>
        public int Width { get; private set; }

        /// <summary>
        /// Height of this render buffer in pixels.
        /// </summary>
        public int Height { get; private set; }

        /// <summary>
        /// Format of this render buffer in internal storage.
        /// </summary>
        public PixelInternalFormat Format { get; private set; }

        /// <summary>
        /// Create a new Render buffer object managed automatically by current active Graphics Device.
        /// </summary>
        /// <param name="width">Width of this render buffer in pixels.</param>
        /// <param name="height">Height of this render buffer in pixels.</param>
        /// <param name="format">Format of this render buffer in internal storage.</param>
        public Renderbuffer(int width, int height, PixelInternalFormat format)
        {
            // The size checks run before any GL object is created, so invalid sizes never leave a
            // handle allocated.
            if (width <= 0) { throw new ArgumentOutOfRangeException("width"); }
            if (height <= 0) { throw new ArgumentOutOfRangeException("height"); }

            this.Width = width;
            this.Height = height;
            this.Format = format;

            // Generate Render buffer handle.
            this.Handle = GL.GenRenderbuffer();
            // Storage is allocated on the handle straight away through the Ext named call, without
            // binding.
            GL.Ext.NamedRenderbufferStorage(this.Handle, this.Format, this.Width, this.Height);
        }

        #region DISPOSABLE METHODS

        /// <summary>
        /// Allows for this class to execute code before being garbage-collected.
        /// </summary>
        /// <param name="disposeManaged">True, if the managed resources should be disposed as well, otherwise false.</param>
        /// <param name="disposeUnmanaged">True, if the unmanaged resources should be disposed, otherwise false.</param>
        protected override void Dispose(bool disposeManaged, bool disposeUnmanaged)
        {
            if (disposeUnmanaged)
            {
                GL.DeleteRenderbuffer(this.Handle);
            }

            base.Dispose(disposeManaged, disposeUnmanaged);
        }

        #endregion DISPOSABLE METHODS

        /// <summary>
        /// Change Width, Height or Format of this renderbuffer if they are provided.
        /// </summary>
        /// <param name="width">New Width of this RenderBuffer.</param>
        /// <param name="height">New Height of this RenderBuffer.</param>
        /// <param name="format">New Format of this RenderBuffer.</param>
        public void Resize(int width, int height, PixelInternalFormat format = 0)
        {
            if (width <= 0) { throw new ArgumentOutOfRangeException("width"); }
            if (height <= 0) { throw new ArgumentOutOfRangeException("height"); }
            // A format of 0 means "keep the current format", so a call that passes only width and
            // height preserves it.
            if (format == 0) { format = this.Format; }

            // Storage is reallocated only when something actually changed. Reallocating discards
            // the previous contents.
            if (this.Width != width || this.Height != height || this.Format != format)
            {
                this.Width = width;
                this.Height = height;
                this.Format = format;

                GL.Ext.NamedRenderbufferStorage(this.Handle, this.Format, this.Width, this.Height);
            }
        }
    }
}
