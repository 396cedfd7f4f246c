using System;
using OpenTK.Graphics.OpenGL;

namespace MELDEREL.Graphics.Textures
{
    /// <summary>
    /// Abstract handle to a texture memory buffer. This handle is managed automatically by current active Graphics Device.
    /// </summary>
    public abstract class TextureObject : GraphicsNamedResource
    {
        /// <summary>
        /// These fields mirror the last values sent to the GPU, so the getters never query the
        /// driver.
        /// </summary>
        private TextureMagFilter magFilter;
        private TextureMinFilter minFilter;

        private TextureWrapMode wrapModeS, wrapModeT;

        /// <summary>
        /// Storage Format of this texture in memory.
        /// </summary>
        public InternalFormat Format { get; protected set; }

        /// <summary>
        /// Get/Set the new scaling interpolation method for high resolutions.
        /// </summary>
        public TextureMagFilter MagFilter
        {
            get
            {
                return this.magFilter;
            }
            set
            {
                this.magFilter = value;
                // The enum is cast to int and passed by ref because TextureParameterI takes an int
                // reference.
                int param = (int)value;
                GL.Ext.TextureParameterI(this.Handle, this.Target, TextureParameterName.TextureMagFilter, ref param);
            }
        }

        /// <summary>
        /// Get/Set the new scaling interpolation method for low resolutions.
        /// </summary>
        public TextureMinFilter MinFilter
        {
            get
            {
                return this.minFilter;
            }
            set
            {
                this.minFilter = value;
                int param = (int)value;
                GL.Ext.TextureParameterI(this.Handle, this.Target, TextureParameterName.TextureMinFilter, ref param);
            }
        }

        /// <summary>
        /// Number of Mipmaps in this texture in memory.
        /// </summary>
        public int NumMipMaps { get; private set; }

        /// <summary>
        /// Texture target holding this texture.
        /// </summary>
        public TextureTarget Target { get; private set; }

        /// <summary>
        /// Get/Set the new texture wrap of the U axis,
        /// </summary>
        public TextureWrapMode WrapModeS
        {
            get
            {
                return this.wrapModeS;
            }
            set
            {
                this.wrapModeS = value;
                int param = (int)value;
                GL.Ext.TextureParameterI(this.Handle, this.Target, TextureParameterName.TextureWrapS, ref param);
            }
        }

        /// <summary>
        /// Get/Set the new texture wrap of the V axis,
        /// </summary>
        public TextureWrapMode WrapModeT
        {
            get
            {
                return this.wrapModeT;
            }
            set
            {
                this.wrapModeT = value;
                int param = (int)value;
                GL.Ext.TextureParameterI(this.Handle, this.Target, TextureParameterName.TextureWrapT, ref param);
            }
        }

        /// <summary>
        /// Create a new Texture Object managed automatically by current active Graphics Device.
        /// </summary>
        /// <param name="format">Storage Format of this texture in memory.</param>
        /// <param name="target">Texture target holding this texture.</param>
        /// <param name="numMipMaps">Number of Mipmaps in this texture in memory.</param>
        protected TextureObject(InternalFormat format, TextureTarget target, int numMipMaps)
        {
            // The handle must exist before the filter and wrap setters below run, because each
            // setter issues a GL call on Handle.
            this.Handle = GL.GenTexture();
            this.Format = format;
            this.Target = target;
            this.NumMipMaps = numMipMaps;

            // The defaults are linear filtering and repeat wrapping. Each assignment also writes
            // the parameter to the texture.
            this.MinFilter = TextureMinFilter.Linear;
            this.MagFilter = TextureMagFilter.Linear;

            this.WrapModeS = TextureWrapMode.Repeat;
            this.WrapModeT = TextureWrapMode.Repeat;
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
                GL.DeleteTexture(this.Handle);
            }

            base.Dispose(disposeManaged, disposeUnmanaged);
        }

        #endregion DISPOSABLE METHODS
    }
}
