using System;
using OpenTK.Graphics.OpenGL;

namespace MELDEREL.Graphics.Textures
{
    /// <summary>
    /// Handlee to Texture 2D memory buffer. This handle is managed automatically by current active Graphics Device.
    /// </summary>
    public class Texture2D : TextureObject
    {
        /// <summary>
        /// Height of this texture.
        /// </summary>
        public int Height { get; private set; }

        /// <summary>
        /// Width of this texture.
        /// </summary>
        public int Width { get; private set; }

        /// <summary>
        /// Create a new Texture Object managed automatically by current active Graphics Device.
        /// </summary>
        /// <param name="width">Width of this texture.</param>
        /// <param name="height">Height of this texture.</param>
        /// <param name="format">Storage Format of this texture in memory.</param>
        /// <param name="numMipMaps">Number of Mipmaps in this texture in memory.</param>
        /// <param name="allocPixelFormat">Initial data pixel format.</param>
        /// <param name="allocPixelType">Initial data byte type.</param>
        public Texture2D(int width, int height, InternalFormat format, int numMipMaps, PixelFormat allocPixelFormat = PixelFormat.Rgba, PixelType allocPixelType = PixelType.Byte)
            : base(format, TextureTarget.Texture2D, numMipMaps)
        {
            // The size is stored first because the TextureImage2D call below reads Width and
            // Height.
            this.Width = width;
            this.Height = height;

            // These repeat the same defaults the base constructor already set, so they issue the
            // same GL calls a second time.
            this.WrapModeS = TextureWrapMode.Repeat;
            this.WrapModeT = TextureWrapMode.Repeat;
            this.MagFilter = TextureMagFilter.Linear;
            this.MinFilter = TextureMinFilter.Linear;

            // Each level from 0 to NumMipMaps gets storage at its shifted size, and IntPtr.Zero
            // allocates storage without uploading pixel data.
            for (int level = 0; level <= this.NumMipMaps; level++)
                GL.Ext.TextureImage2D(this.Handle, this.Target, level, (int)this.Format, this.Width >> level, this.Height >> level,
                    0, allocPixelFormat, allocPixelType, IntPtr.Zero);
        }

        /// <summary>
        /// Force to generate Mipmaps for the full texture.
        /// </summary>
        public void GenerateMipmaps()
        {
            GL.Ext.GenerateTextureMipmap(this.Handle, this.Target);
        }

        /// <summary>
        /// Read pixels from current texture storage into a data buffer.
        /// </summary>
        /// <param name="pixelFormat">Specifies the format of the pixel data.</param>
        /// <param name="pixelType">Specifies the data type for pixel data.</param>
        /// <param name="pixels">Returns the pixel data.</param>
        /// <param name="level">Specifies the level-of-detail number.</param>
        public void GetImage(PixelFormat pixelFormat, PixelType pixelType, IntPtr pixels, int level = 0)
        {
            // A null pointer is rejected here instead of being passed on to GL.
            if (pixels == IntPtr.Zero) { throw new ArgumentNullException("pixels"); }

            GL.Ext.GetTextureImage(this.Handle, this.Target, level, pixelFormat, pixelType, pixels);
        }

        /// <summary>
        /// Get Texture image from this texture.
        /// </summary>
        public System.Drawing.Bitmap GetImage(int level = 0)
        {
            // Levels up to and including NumMipMaps are accepted.
            if (level > NumMipMaps) { throw new ArgumentException("level"); }
            // Calcualte mipmap dimensions
            int width = this.Width >> level;
            // Each level halves the size by a right shift. For example, a 256x128 texture at level
            // 2 gives 64x32.
            int height = this.Height >> level;

            // Create bitmap and transfer pixels from texture
            var bitmap = new System.Drawing.Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            // The GL Bgra format with UnsignedByte matches the byte layout of Format32bppArgb, so
            // the pixels copy straight into the bitmap.
            var data = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, width, height), System.Drawing.Imaging.ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            GetImage(PixelFormat.Bgra, PixelType.UnsignedByte, data.Scan0, level);
            // UnlockBits must run before RotateFlip, because the bitmap stays locked until then.
            bitmap.UnlockBits(data);

            // Flip vertically
            bitmap.RotateFlip(System.Drawing.RotateFlipType.Rotate180FlipX);

            return bitmap;
        }

        /// <summary>
        /// Write pixels from a data buffer into the texture storage.
        /// </summary>
        /// <param name="pixelFormat">Specifies the format of the pixel data.</param>
        /// <param name="pixelType">Specifies the data type of pixel array.</param>
        /// <param name="pixels">Buffer containing the new pixel data.</param>
        /// <param name="level">Specifies the level-of-detail number.</param>
        public void SetImage(PixelFormat pixelFormat, PixelType pixelType, IntPtr pixels, int level = 0)
        {
            if (pixels == IntPtr.Zero) { throw new ArgumentNullException("pixels"); }

            // Setting pixels reallocates the level at its shifted size. For example, a 512-wide
            // texture at level 1 gives 256.
            GL.Ext.TextureImage2D(this.Handle, this.Target, level, (int)this.Format, this.Width >> level, this.Height >> level,
                0, pixelFormat, pixelType, pixels);
        }


        /// <summary>
        /// Set Texture from image read from a source image.
        /// </summary>
        public void SetImage(System.Drawing.Bitmap bitmap, int level = 0)
        {
            // Calcualte mipmap dimensions
            int width = this.Width >> level;
            // The level dimensions are computed before the checks because the size check below
            // compares the bitmap against them.
            int height = this.Height >> level;

            if (level > this.NumMipMaps) { throw new ArgumentException("level"); }
            if (bitmap == null) { throw new ArgumentNullException("bitmap"); }
            // The bitmap must match the level size exactly. No scaling is done.
            if (bitmap.Width != width || bitmap.Height != height) { throw new ArgumentOutOfRangeException("bitmap"); }

            // Copy bitmap into texture
            var data = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, width, height), System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            SetImage(PixelFormat.Bgra, PixelType.UnsignedByte, data.Scan0, level);
            // Unlike GetImage, no vertical flip is applied before the upload.
            bitmap.UnlockBits(data);
        }
    }
}
