/*
 * Pairs a shader program with the uniforms to set on it. The second constructor builds a new
 * UniformSet from the given set's uniforms instead of sharing that set object.
 */
using OpenTK.Graphics.OpenGL;

using MELDEREL.Graphics.Shaders;
using MELDEREL.Graphics.Textures;

namespace MELDEREL.Graphics.Materials
{
    public class Material : GraphicsResource
    {
        public UberProgram Program { get; set; }

        public UniformSet UniformSet { get; private set; }

        public Material()
        {
            Program = null;
            UniformSet = new UniformSet();
        }

        public Material(UberProgram program, UniformSet uniforms)
        {
            Program = program;
            UniformSet = new UniformSet(uniforms.Uniforms);
        }
    }
}
