/*
 * Reads a fixed set of OpenGL implementation limits once and exposes them as read-only static
 * properties. The static constructor fills private fields with GL.GetInteger and GL.GetFloat
 * queries the first time any member of the class is touched. An OpenGL context must therefore
 * already be current on the calling thread at that moment. Later reads return the cached values
 * without calling into GL.
 */
using OpenTK.Graphics.OpenGL;

namespace MELDEREL.Graphics {
    public static class GraphicsCapabilities {

        public static int MaxRenderbufferSize { get { return maxRenderbufferSize; } }

        public static int MaxCombinedTextureImageUnits { get { return maxCombinedTextureImageUnits; } }

        public static int MaxTextureSize { get { return maxTextureSize; } }

        public static int MaxArrayTextureLayers { get { return maxArrayTextureLayers; } }

        public static int MaxTexture3DSize { get { return maxTexture3DSize; } }

        public static int MaxCubeMapTextureSize { get { return maxCubeMapTextureSize; } }

        public static int MaxTextureBufferSize { get { return maxTextureBufferSize; } }

        public static float MaxTextureAnisotropy { get { return maxTextureAnisotropy; } }

        public static int MaxDrawBuffers { get { return maxDrawBuffers; } }

        public static int MaxVertexAttribs { get { return maxVertexAttribs; } }

        /// <summary>
        /// Backing fields for the properties above; they hold the driver-reported limits once the
        /// static constructor has run.
        /// </summary>
        private static int maxRenderbufferSize, maxCombinedTextureImageUnits, maxTextureSize, maxArrayTextureLayers, maxTexture3DSize, maxCubeMapTextureSize, maxTextureBufferSize, maxDrawBuffers, maxVertexAttribs;

        private static float maxTextureAnisotropy;

        /// <summary>
        /// Runs once, before the first property access, and never again, so a context created or
        /// switched later is not reflected in these values.
        /// </summary>
        static GraphicsCapabilities() {
            GL.GetInteger(GetPName.MaxRenderbufferSize, out maxRenderbufferSize);
            GL.GetInteger(GetPName.MaxCombinedTextureImageUnits, out maxCombinedTextureImageUnits);
            GL.GetInteger(GetPName.MaxTextureSize, out maxTextureSize);
            GL.GetInteger(GetPName.MaxArrayTextureLayers, out maxArrayTextureLayers);
            GL.GetInteger(GetPName.Max3DTextureSize, out maxTexture3DSize);
            GL.GetInteger(GetPName.MaxCubeMapTextureSize, out maxCubeMapTextureSize);
            GL.GetInteger(GetPName.MaxTextureBufferSize, out maxTextureBufferSize);
            // The anisotropy limit uses the EXT_texture_filter_anisotropic enum, cast to GetPName
            // because that enum lacks it, and is read as a float because GL reports it as a
            // floating-point value.
            GL.GetFloat((GetPName)ExtTextureFilterAnisotropic.MaxTextureMaxAnisotropyExt, out maxTextureAnisotropy);
            GL.GetInteger(GetPName.MaxDrawBuffers, out maxDrawBuffers);
            GL.GetInteger(GetPName.MaxVertexAttribs, out maxVertexAttribs);
        }
    }
}
