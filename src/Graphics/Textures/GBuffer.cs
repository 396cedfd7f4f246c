/*
 * Multi-target render buffer: four color textures and one depth texture of a single size, attached
 * to one framebuffer. The sized constructor builds everything at once. The parameterless
 * constructor leaves Width, Height and all GL objects empty until Resize is called. Resize and
 * Dispose both go through Discard, which frees the framebuffer and the textures, and Resize then
 * rebuilds them at the new size. Created reports whether the objects currently exist.
 */
using System;

using OpenTK.Graphics.OpenGL;

namespace MELDEREL.Graphics.Textures
{
    public class GBuffer : GraphicsResource
    {
        public int Width { get; private set; }

        public int Height { get; private set; }

        public Framebuffer Framebuffer { get; private set; }

        public Texture2D Color1 { get; private set; }

        public Texture2D Color2 { get; private set; }

        public Texture2D Color3 { get; private set; }

        public Texture2D Color4 { get; private set; }

        public Texture2D Depth { get; private set; }

        public bool Created { get; private set; }

        public GBuffer()
        {
            Width = 0;
            Height = 0;

            // Nothing is allocated yet. A later Resize(800, 600) differs from 0 × 0, so it runs
            // Discard, which has nothing to free, and then Create.
            Created = false;
        }

        public GBuffer( int width, int height )
        {
            Width = width;
            Height = height;

            Created = Create();
        }

        protected override void Dispose( bool disposeManaged, bool disposeUnmanaged )
        {
            if ( disposeUnmanaged ) {
                Discard();
            }
            base.Dispose( disposeManaged, disposeUnmanaged );
        }

        /// <summary>
        /// Returns true once all objects are built.
        /// </summary>
        private bool Create()
        {
            // The first target has 32-bit float channels and the other three have 16-bit float
            // channels.
            Color1 = new Texture2D( Width, Height, (InternalFormat)PixelInternalFormat.Rgba32f, 0, PixelFormat.Rgba, PixelType.Byte );
            Color1.MagFilter = TextureMagFilter.Nearest;
            Color1.MinFilter = TextureMinFilter.Nearest;
            Color1.WrapModeS = TextureWrapMode.Clamp;
            Color1.WrapModeT = TextureWrapMode.Clamp;
            Color2 = new Texture2D( Width, Height, (InternalFormat)PixelInternalFormat.Rgba16f, 0, PixelFormat.Rgba, PixelType.Byte );
            Color2.MagFilter = TextureMagFilter.Nearest;
            Color2.MinFilter = TextureMinFilter.Nearest;
            Color2.WrapModeS = TextureWrapMode.Clamp;
            Color2.WrapModeT = TextureWrapMode.Clamp;
            Color3 = new Texture2D( Width, Height, (InternalFormat)PixelInternalFormat.Rgba16f, 0, PixelFormat.Rgba, PixelType.Byte );
            Color3.MagFilter = TextureMagFilter.Nearest;
            Color3.MinFilter = TextureMinFilter.Nearest;
            Color3.WrapModeS = TextureWrapMode.Clamp;
            Color3.WrapModeT = TextureWrapMode.Clamp;
            Color4 = new Texture2D( Width, Height, (InternalFormat)PixelInternalFormat.Rgba16f, 0, PixelFormat.Rgba, PixelType.Byte );
            Color4.MagFilter = TextureMagFilter.Nearest;
            Color4.MinFilter = TextureMinFilter.Nearest;
            Color4.WrapModeS = TextureWrapMode.Clamp;
            Color4.WrapModeT = TextureWrapMode.Clamp;
            // The depth texture uses a 32-bit depth format and goes to the depth point, not a
            // color point.
            Depth = new Texture2D( Width, Height, (InternalFormat)PixelInternalFormat.DepthComponent32, 0, PixelFormat.DepthComponent, PixelType.Int );
            Depth.MagFilter = TextureMagFilter.Nearest;
            Depth.MinFilter = TextureMinFilter.Nearest;
            Depth.WrapModeS = TextureWrapMode.Clamp;
            Depth.WrapModeT = TextureWrapMode.Clamp;
            Framebuffer = new Framebuffer( Width, Height, FramebufferTarget.Framebuffer );
            // Color1 to Color4 map to ColorAttachment0 to ColorAttachment3 in order, and Realize
            // then lists these four as the draw buffers.
            Framebuffer.Attach( FramebufferAttachment.ColorAttachment0, Color1 );
            Framebuffer.Attach( FramebufferAttachment.ColorAttachment1, Color2 );
            Framebuffer.Attach( FramebufferAttachment.ColorAttachment2, Color3 );
            Framebuffer.Attach( FramebufferAttachment.ColorAttachment3, Color4 );
            Framebuffer.Attach( FramebufferAttachment.DepthAttachment, Depth );
            Framebuffer.Realize();
            return true;
        }

        private void Discard()
        {
            // The framebuffer is disposed before the textures it references. The null checks let a
            // default-constructed GBuffer be discarded when nothing has been built.
            if ( Framebuffer != null ) {
                Framebuffer.Dispose();
            }
            if ( Color1 != null ) {
                Color1.Dispose();
            }
            if ( Color2 != null ) {
                Color2.Dispose();
            }
            if ( Color3 != null ) {
                Color3.Dispose();
            }
            if ( Color4 != null ) {
                Color4.Dispose();
            }
            if ( Depth != null ) {
                Depth.Dispose();
            }
            // The properties still reference the disposed objects, and only Created shows that
            // they are gone.
            Created = false;
        }

        public void Resize( int width, int height )
        {
            // A call with the same size keeps the existing objects and their contents.
            if ( Width != width || Height != height ) {
                Discard();

                Width = width;
                Height = height;

                Created = Create();
            }
        }
    }
}
