/*
 * Wraps an OpenGL framebuffer object through the direct-state-access extension, so attaching,
 * detaching and querying need no bind. A dictionary keyed by attachment point records what is
 * attached where, and Attach and Detach keep it in step with the GL object. Realize turns the
 * non-empty color points into the draw-buffer list. Resize and Discard replace the GL object and
 * empty the dictionary, so after a resize the caller must attach the textures again and call
 * Realize again.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using OpenTK.Graphics.OpenGL;

using MELDEREL.Core.Helpers;


namespace MELDEREL.Graphics.Textures
{
    public class Framebuffer : GraphicsNamedResource
    {
        public int Width { get; private set; }

        public int Height { get; private set; }

        public FramebufferTarget Target { get; private set; }

        /// <summary>
        /// Queried from GL on every read; FramebufferComplete means the attachments form a usable
        /// target.
        /// </summary>
        public FramebufferErrorCode Status { get { return (FramebufferErrorCode)GL.Ext.CheckNamedFramebufferStatus( Handle, Target ); } }

        public Dictionary<FramebufferAttachment, object> Attachments { get; private set; }

        public Framebuffer( int width, int height, FramebufferTarget target = FramebufferTarget.Framebuffer )
        {
            if ( width <= 0) {
                throw new ArgumentOutOfRangeException( "width" );
            }
            if ( height <= 0) {
                throw new ArgumentOutOfRangeException( "height" );
            }

            Width = width;
            Height = height;
            Target = target;

            // Attach and Detach index this dictionary directly, so every attachment point must
            // already be a key or the lookup throws KeyNotFoundException.
            Attachments = EnumHelper.CreateDictionary<FramebufferAttachment, object>( null );

            Handle = GL.GenFramebuffer();
        }

        protected override void Dispose( bool disposeManaged, bool disposeUnmanaged )
        {
            if ( disposeUnmanaged ) {
                GL.DeleteFramebuffer( Handle );
            }
            base.Dispose( disposeManaged, disposeUnmanaged );
        }

        public void Attach( FramebufferAttachment attachment, Texture2D texture )
        {
            if ( texture == null ) {
                throw new ArgumentNullException( "texture" );
            }
            if ( texture.Disposed ) {
                throw new ObjectDisposedException( "texture" );
            }
            // Every attachment must match the framebuffer's size exactly.
            if ( texture.Width != Width || texture.Height != Height ) {
                throw new ArgumentException( "texture" );
            }
            // Values are typed object, so this is a reference comparison, and attaching the same
            // texture again skips the GL call.
            if ( Attachments[attachment] == texture ) {
                return;
            }
            Attachments[attachment] = texture;
            GL.Ext.NamedFramebufferTexture2D( Handle, attachment, texture.Target, texture.Handle, 0 );
        }

        public void Detach( FramebufferAttachment attachment )
        {
            if ( Attachments[attachment] == null ) {
                return;
            }
            object rt = Attachments[attachment];
            // Only texture attachments are cleared; attaching name 0 removes the texture from that
            // GL point.
            if ( rt is Texture2D ) {
                Texture2D attachTexture = (Texture2D)rt;
                Attachments[attachment] = null;
                GL.Ext.NamedFramebufferTexture2D( Handle, attachment, attachTexture.Target, 0, 0 );
            }
        }

        public void Resize( int width, int height )
        {
            if ( width <= 0 ) {
                throw new ArgumentOutOfRangeException( "width" );
            }
            if ( height <= 0 ) {
                throw new ArgumentOutOfRangeException( "height" );
            }
            // Nothing happens when the size is unchanged, so existing attachments survive.
            if ( Width != width || Height != height ) {
                Width = width;
                Height = height;
                Discard();
            }
        }

        public void Discard()
        {
            GL.DeleteFramebuffer( Handle );
            Handle = GL.GenFramebuffer();
            // Every attachment point is emptied but kept as a key, so the caller can attach again.
            Attachments = EnumHelper.CreateDictionary<FramebufferAttachment, object>( null );
        }
        
        /// <summary>
        /// Only color points 0 to 15 that hold something are listed, so a depth attachment never
        /// becomes a draw buffer. A GBuffer with four color textures and a depth texture yields
        /// four entries.
        /// </summary>
        public void Realize()
        {
            var validAttachments = from kv in Attachments
                                    where kv.Key >= FramebufferAttachment.ColorAttachment0 && kv.Key <= FramebufferAttachment.ColorAttachment15 && kv.Value != null
                                    select ToDrawBuffer( kv );
            var drawBuffers = validAttachments.ToArray();
            GL.Ext.FramebufferDrawBuffers( Handle, drawBuffers.Length, drawBuffers );
        }

        private static DrawBufferMode ToDrawBuffer( KeyValuePair<FramebufferAttachment, object> attachment )
        {
            // Color attachment and draw buffer enums share their GL values, so the cast names the
            // same point.
            return (DrawBufferMode)attachment.Key;
        }
    }
}
