using MELDEREL.Graphics.Buffers;
using MELDEREL.Graphics.Shaders;
using MELDEREL.Graphics.Textures;
using MELDEREL.Graphics.Vertices;
using System.Collections.Generic;
using System.Threading;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;
using System;
using MELDEREL.Core.Helpers;

namespace MELDEREL.Graphics {

    /// <summary>
    /// Tracks the state of the currently bound OpenGL objects.
    /// </summary>
    /// <remarks>
    /// We don't support multi-threaded rendering, so this doesn't need to be thread-safe.
    /// </remarks>
    public static class GraphicsState {

        /// <summary>
        /// Gets the current thread.
        /// </summary>
        public static Thread ContextThread { get; private set; }

        /// <summary>
        /// Gets the current graphics context.
        /// </summary>
        public static GraphicsContext Context { get; private set; }

        /// <summary>
        /// Each cache mirrors what is bound in the GL context; it stays correct only if all binding
        /// goes through this class.
        /// </summary>
        private static Dictionary<BufferTarget, AbstractBuffer> Buffer;
        private static Dictionary<FramebufferTarget, Framebuffer> Framebuffer;
        private static Program Program;
        private static Dictionary<TextureUnit, TextureObject> Texture;
        private static VertexArrayObject VertexArray;

        /// <summary>
        /// Initializes the <see cref="GraphicsState" /> class.
        /// </summary>
        static GraphicsState() {
            // Runs on first use of the class, so a GL context must already be current on the
            // calling thread.
            Context = (GraphicsContext)GraphicsContext.CurrentContext;
            ContextThread = Thread.CurrentThread;

            GL.Enable(EnableCap.DepthTest);
            GL.DepthFunc(DepthFunction.Less);
            GL.ClearDepth(1.0f);

            // Every enum value starts mapped to null, so the indexer lookups below never throw for
            // a valid target or unit.
            Buffer = EnumHelper.CreateDictionary<BufferTarget, AbstractBuffer>(null);
            Texture = EnumHelper.CreateDictionary<TextureUnit, TextureObject>(null);
            Framebuffer = EnumHelper.CreateDictionary<FramebufferTarget, Framebuffer>(null);
        }

        /// <summary>
        /// Binds a buffer to a context.
        /// </summary>
        /// <param name="buffer">The buffer.</param>
        /// <exception cref="System.ArgumentNullException">buffer</exception>
        /// <exception cref="System.ObjectDisposedException">buffer</exception>
        public static void BindBuffer(AbstractBuffer buffer) {
            if (buffer == null) {
                throw new ArgumentNullException("buffer");
            }

            if (buffer.Disposed) {
                throw new ObjectDisposedException("buffer");
            }

            // No state change.
            if (buffer == Buffer[buffer.Target]) {
                return;
            }

            GL.BindBuffer(buffer.Target, buffer.Handle);

            Buffer[buffer.Target] = buffer;
        }

        /// <summary>
        /// Binds a framebuffer to a context.
        /// </summary>
        /// <param name="framebuffer">The framebuffer.</param>
        /// <exception cref="System.ArgumentNullException">framebuffer</exception>
        /// <exception cref="System.ObjectDisposedException">framebuffer</exception>
        /// <exception cref="System.InvalidOperationException"></exception>
        public static void BindFramebuffer(Framebuffer framebuffer) {
            if (framebuffer == null) {
                throw new ArgumentNullException("framebuffer");
            }

            if (framebuffer.Disposed) {
                throw new ObjectDisposedException("framebuffer");
            }

            // No state change.
            if (framebuffer == Framebuffer[framebuffer.Target]) {
                return;
            }

            // Completeness is checked only on an actual state change; an already cached
            // framebuffer is not re-checked.
            if (framebuffer.Status != FramebufferErrorCode.FramebufferComplete) {
                throw new InvalidOperationException(framebuffer.Status.ToString());
            }

            GL.BindFramebuffer(framebuffer.Target, framebuffer.Handle);

            Framebuffer[framebuffer.Target] = framebuffer;
        }

        /// <summary>
        /// Binds a program to a context.
        /// </summary>
        /// <param name="program">The program.</param>
        /// <exception cref="System.ArgumentNullException">program</exception>
        /// <exception cref="System.ObjectDisposedException">program</exception>
        public static void BindProgram(Program program) {
            if (program == null) {
                throw new ArgumentNullException("program");
            }

            if (program.Disposed) {
                throw new ObjectDisposedException("program");
            }

            // No state change.
            if (program == Program) {
                return;
            }

            GL.UseProgram(program.Handle);

            Program = program;
        }

        /// <summary>
        /// Binds a texture to a context.
        /// </summary>
        /// <param name="unit">The texture unit.</param>
        /// <param name="texture">The texture.</param>
        /// <exception cref="System.ArgumentNullException">texture</exception>
        /// <exception cref="System.ObjectDisposedException">texture</exception>
        public static void BindTexture(TextureUnit unit, TextureObject texture) {
            if (texture == null) {
                throw new ArgumentNullException("texture");
            }

            if (texture.Disposed) {
                throw new ObjectDisposedException("texture");
            }

            // No state change.
            if (texture == Texture[unit]) {
                return;
            }

            // First set active texture.
            GL.ActiveTexture(unit);
            // Bind texture to target.
            GL.BindTexture(texture.Target, texture.Handle);

            Texture[unit] = texture;
        }

        /// <summary>
        /// Binds a vertex array to a context.
        /// </summary>
        /// <param name="vertexArray">The vertex array.</param>
        /// <exception cref="System.ArgumentNullException">vertexArray</exception>
        /// <exception cref="System.ObjectDisposedException">vertexArray</exception>
        public static void BindVertexArray(VertexArrayObject vertexArray) {
            if (vertexArray == null) {
                throw new ArgumentNullException("vertexArray");
            }

            if (vertexArray.Disposed) {
                throw new ObjectDisposedException("vertexArray");
            }

            // No state change.
            if (vertexArray == VertexArray) {
                return;
            }

            GL.BindVertexArray(vertexArray.Handle);

            VertexArray = vertexArray;
        }

        /// <summary>
        /// Binds no Buffer object to the specified buffer target.
        /// </summary>
        /// <param name="target">The target.</param>
        public static void UnbindBuffer(BufferTarget target) {
            // No state change.
            if (Buffer[target] == null) {
                return;
            }

            GL.BindBuffer(target, 0);

            Buffer[target] = null;
        }

        /// <summary>
        /// Binds no Framebuffer object to the specified framebuffer target.
        /// </summary>
        /// <param name="target">The target.</param>
        public static void UnbindFramebuffer(FramebufferTarget target) {
            // No state change.
            if (Framebuffer[target] == null) {
                return;
            }

            GL.BindFramebuffer(target, 0);

            Framebuffer[target] = null;
        }

        /// <summary>
        /// Binds no program.
        /// </summary>
        public static void UnbindProgram() {
            // No state change.
            if (Program == null) {
                return;
            }

            GL.UseProgram(0);

            Program = null;
        }

        /// <summary>
        /// Binds no Texture object to the specified texture unit.
        /// </summary>
        /// <param name="unit">The texture unit.</param>
        public static void UnbindTexture(TextureUnit unit) {
            // No state change.
            if (Texture[unit] == null) {
                return;
            }

            // First set active texture.
            GL.ActiveTexture(unit);
            // Unbind texture from target.
            GL.BindTexture(Texture[unit].Target, 0);

            Texture[unit] = null;
        }

        /// <summary>
        /// Binds no vertex array.
        /// </summary>
        public static void UnbindVertexArray() {
            // No state change.
            if (VertexArray == null) {
                return;
            }

            GL.BindVertexArray(0);

            VertexArray = null;
        }

    }
}
