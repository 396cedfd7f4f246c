/*
 * Render target made of one color texture attached to a framebuffer of the same size. The
 * constructor creates the texture with nearest filtering and clamped edges. It attaches the
 * texture as color attachment 0 and calls Realize so that attachment becomes the draw buffer. Size
 * and format are read back from the texture.
 */
using System;

using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;

using MELDEREL.Core.Helpers;
using MELDEREL.Graphics.Shaders;

namespace MELDEREL.Graphics.Textures
{
    public class Colorbuffer : GraphicsResource
    {
        public int Width
        {
            get { return Color.Width; }
        }

        public int Height
        {
            get { return Color.Height; }
        }

        public InternalFormat Format
        {
            get { return Color.Format; }
        }

        public Framebuffer Framebuffer { get; private set; }

        public Texture2D Color { get; private set; }

        public Colorbuffer( int width, int height, InternalFormat format )
        {
            Color = new Texture2D( width, height, format, 0, PixelFormat.Rgba, PixelType.Byte );
            Color.MagFilter = TextureMagFilter.Nearest;
            Color.MinFilter = TextureMinFilter.Nearest;
            Color.WrapModeS = TextureWrapMode.Clamp;
            Color.WrapModeT = TextureWrapMode.Clamp;
            Framebuffer = new Framebuffer( width, height, FramebufferTarget.Framebuffer );
            Framebuffer.Attach( FramebufferAttachment.ColorAttachment0, Color );
            Framebuffer.Realize();
        }

        protected override void Dispose( bool disposeManaged, bool disposeUnmanaged )
        {
            // The framebuffer is deleted before the texture attached to it, and the null checks
            // allow either one to be missing.
            if ( disposeUnmanaged ) {
                if ( Framebuffer != null ) {
                    Framebuffer.Dispose();
                }
                if ( Color != null ) {
                    Color.Dispose();
                }
            }
            base.Dispose( disposeManaged, disposeUnmanaged );
        }
    }
}
