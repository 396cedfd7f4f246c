/*
 * Tests that content loaded through the graphics managers comes back as expected: models with
 * their mesh, material and radius, materials with each uniform type, programs typed by shader
 * extension, and uber programs with one variant per option set. ContentTests derives from GLTest,
 * so its tests run on the shared, current GL context. AmbientTests does not derive from it and
 * only checks the uniform values that AmbientBind copies from the renderer.
 */
using System;
using System.Drawing;
using System.Linq;
using MELDEREL.Graphics;
using MELDEREL.Graphics.Managers;
using MELDEREL.Graphics.Shaders;
using MELDEREL.Graphics.Textures;
using MELDEREL.Graphics.Vertices;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using Xunit;

namespace MELDEREL.Tests
{
    public class ContentTests : GLTest
    {
        [Fact]
        public void ModelsLoadTheirMeshesFormatsMaterialsAndRadius()
        {
            // Models come from the shared GraphicsManager cache, so later loads of the same names
            // return the same instances.
            var model = GraphicsManager.Models.Load("moped.mesh");
            var mesh = Assert.Single(model.Meshes);
            Assert.Same(VertexFormat.FromType<VertexPNTUC>(), mesh.VertexFormat);
            // The test expects 72 indices, which is 24 triangles, over 48 vertices.
            Assert.Equal(72, mesh.IndexBuffer.IndexCount);
            // The test expects the radius to equal the length of (0.8, 1.4, 0.3), which is
            // sqrt(2.69) ≈ 1.6401, compared to four decimal places.
            Assert.Equal(new Vector3(0.8f, 1.4f, 0.3f).Length, model.BoundingRadius, 4);
            // Assert.Same requires the model's only material to be the cached instance, not a
            // second copy of the same file.
            Assert.Same(GraphicsManager.Materials.Load("moped.material"), Assert.Single(model.Materials));

            var vertices = new VertexPNTUC[48];
            mesh.VertexBuffer.GetData(0, vertices);
            Assert.Equal(new Vector3(1, 0, -0.4f), vertices[0].Position);
            Assert.Equal(Vector3.UnitX, vertices[0].Normal);
            Assert.Equal(new Vector2(1, 0), vertices[1].TexCoords);
        }

        [Fact]
        public void MaterialsReadEachUniformType()
        {
            var material = new MaterialManager { BasePath = "Data/" }.Load("Uniforms.material");
            Assert.Same(GraphicsManager.Programs.Load("Material.Diffuse.prog"), material.Program);
            var uniforms = material.UniformSet;
            Assert.Equal(3, uniforms.GetValue<int>("Count"));
            Assert.Equal(0.5f, uniforms.GetValue<float>("Shine"));
            Assert.Equal(new Vector2(1, 2), uniforms.GetValue<Vector2>("Scale"));
            Assert.Equal(new Vector3(1, 2, 3), uniforms.GetValue<Vector3>("Tint"));
            Assert.Equal(new Vector4(1, 2, 3, 4), uniforms.GetValue<Vector4>("Color"));
            // The sampler gives back both the texture and its unit, and the test expects the unit
            // to be Texture2.
            uniforms.GetSampler("Texture", out TextureObject texture, out TextureUnit unit);
            Assert.Equal(TextureUnit.Texture2, unit);
            var image = ((Texture2D)texture).GetImage();
            Assert.Equal(Color.White.ToArgb(), image.GetPixel(1, 1).ToArgb());
        }

        [Fact]
        public void ProgramsTypeShadersByExtensionStripCommentsAndExpandIncludes()
        {
            var programs = new ProgramManager { BasePath = "Data/" };
            var program = programs.Load("Typed.prog").Get();
            Assert.NotNull(program.FindAttachment(ShaderType.VertexShader));
            Assert.NotNull(program.FindAttachment(ShaderType.FragmentShader));
            // A program naming a shader whose type cannot be found fails on load with exactly this
            // message.
            var unknown = Assert.Throws<InvalidOperationException>(() => programs.Load("Unknown.prog"));
            Assert.Equal("Unknown shader type.", unknown.Message);
        }

        [Fact]
        public void UberProgramsBuildOneVariantPerOptionSet()
        {
            var uber = new UberProgram();
            uber.SetOption("RED");
            uber.SetOption("GREEN");
            uber.SetShaderSource(ShaderType.VertexShader, GpuTests.VertexSource);
            // Fragment compilation relies on SHADER_FRAGMENT being defined, or the #error stops
            // it. The OPTION_ defines decide which uniforms the shader reads.
            uber.SetShaderSource(ShaderType.FragmentShader, "#version 440\n#ifndef SHADER_FRAGMENT\n#error\n#endif\n" +
                "uniform float uRed;\nuniform float uGreen;\nout vec4 oColor;\nvoid main() {\noColor = vec4(0.0);\n" +
                "#ifdef OPTION_RED\noColor.r = uRed;\n#endif\n#ifdef OPTION_GREEN\noColor.g = uGreen;\n#endif\n}\n");
            // Get throws before Generate has built any variant.
            Assert.Throws<InvalidOperationException>(() => uber.Get());

            uber.Generate();
            // Two options give 2 × 2 = 4 sets. The test expects them to give four distinct
            // programs, with the option order not mattering.
            var variants = new[] { uber.Get(), uber.Get("RED"), uber.Get("GREEN"), uber.Get("GREEN", "RED") };
            Assert.Equal(4, variants.Distinct().Count());
            // The indexer ignores BLUE, which was never set as an option, and returns the RED
            // variant.
            Assert.Same(variants[1], uber["RED", "BLUE"]);
            // A uniform the compiled shader does not use has no location, so FindUniform gives -1.
            // uRed is found only in the variants that define OPTION_RED.
            Assert.Equal(new[] { false, true, false, true }, variants.Select(v => v.FindUniform("uRed") != -1));
            Assert.Equal(new[] { false, false, true, true }, variants.Select(v => v.FindUniform("uGreen") != -1));

            uber.SetOption("BLUE");
            // An option added after Generate has no variant yet, so asking for it throws until
            // Clear and Generate rebuild the set.
            Assert.Throws<InvalidOperationException>(() => uber.Get("BLUE"));
            uber.Clear();
            uber.Generate();
            Assert.NotEqual(-1, uber.Get("BLUE", "RED").FindUniform("uRed"));
            uber.Dispose();
        }
    }

    public class AmbientTests
    {
        class AmbientRenderer : Renderer
        {
            public override void Render() { }
            /// <summary>
            /// Exposes the protected ambient uniform set so the test can read its values.
            /// </summary>
            public UniformSet Ambient { get { return UAmbientLight.UniformSet; } }
        }

        [Fact]
        public void AmbientUniformsCarrySkyAndGroundUnderTheirOwnNames()
        {
            var renderer = new AmbientRenderer { SkyColor = new Vector3(1, 0, 0), GroundColor = new Vector3(0, 0, 1) };
            renderer.AmbientBind();
            // AmbientBind copies SkyColor and GroundColor into the uniforms uAmbientLight.Sky and
            // uAmbientLight.Ground.
            Assert.Equal(renderer.SkyColor, renderer.Ambient.GetValue<Vector3>("uAmbientLight.Sky"));
            Assert.Equal(renderer.GroundColor, renderer.Ambient.GetValue<Vector3>("uAmbientLight.Ground"));
        }
    }
}
