using OpenTK.Graphics.OpenGL;
using System;

namespace MELDEREL.Graphics.Shaders {
    /// <summary>
    /// Represents an OpenGL shader object.
    /// </summary>
    public class Shader : GraphicsNamedResource {

        /// <summary>
        /// Gets the shader type.
        /// </summary>
        public ShaderType Type { get; private set; }

        /// <summary>
        /// Returns whether the compiling was successful.
        /// </summary>
        public bool IsCompiled {
            get {
                int compileStatus;
                GL.GetShader(Handle, ShaderParameter.CompileStatus, out compileStatus);

                // GL reports compile status as 1 for success and 0 for failure.
                return compileStatus == 1;
            }
        }

        /// <summary>
        /// Gets the shader information log.
        /// </summary>
        /// <value>
        /// The shader information log.
        /// </value>
        public string InfoLog { get { return GL.GetShaderInfoLog(Handle); } }

        /// <summary>
        /// Initializes a new instance of the <see cref="Shader" /> class.
        /// </summary>
        /// <param name="type">The shader type.</param>
        /// <param name="sourceCode">The shader source code.</param>
        public Shader(ShaderType type, string sourceCode) {
            Type = type;

            // Compiling happens in the constructor; a failure does not throw, so callers must
            // check IsCompiled and read InfoLog.
            Handle = GL.CreateShader(Type);

            GL.ShaderSource(Handle, sourceCode);
            GL.CompileShader(Handle);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposeManaged"><c>true</c> to release managed resources.</param>
        /// <param name="disposeUnmanaged"><c>true</c> to release unmanaged resources.</param>
        protected override void Dispose(bool disposeManaged, bool disposeUnmanaged) {
            if (disposeUnmanaged) {
                // Deleting GL objects needs the owning context current, so unmanaged disposal
                // belongs on the context thread.
                GL.DeleteShader(Handle);
            }

            base.Dispose(disposeManaged, disposeUnmanaged);
        }
    }
}
