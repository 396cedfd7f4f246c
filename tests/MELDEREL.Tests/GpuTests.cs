/*
 * Exercises the GPU wrappers through GL calls: index, vertex and uniform buffers, textures,
 * framebuffers, the G-buffer, renderbuffers, the colorbuffer pool, the binding checks in
 * GraphicsState, and shader compilation and program linking. Each test builds objects and drives
 * them through their public calls. It then reads state back either through the wrapper or straight
 * from GL with GL and GL.Ext queries, so a wrapper whose own getters agree with it but whose GL
 * state is wrong still fails. VertexFormatTests checks vertex layouts and does not derive from
 * GLTest.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using MELDEREL.Graphics;
using MELDEREL.Graphics.Buffers;
using MELDEREL.Graphics.Managers;
using MELDEREL.Graphics.Shaders;
using MELDEREL.Graphics.Textures;
using MELDEREL.Graphics.Vertices;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using Xunit;
using Program = MELDEREL.Graphics.Shaders.Program;
using GLShader = MELDEREL.Graphics.Shaders.Shader;

namespace MELDEREL.Tests
{
    public class GpuTests : GLTest
    {
        [Fact]
        public void BuffersSetReadAndMapWithinTheirRange()
        {
            // Six 32-bit indices; SetData and GetData count their offset in elements, so writing
            // 7, 8, 9 at 2 fills elements 2 to 4, and reading two from 3 yields 8 and 9.
            var indices = new IndexBuffer(PrimitiveType.Triangles, 6, DrawElementsType.UnsignedInt, BufferUsageHint.StaticDraw);
            indices.SetData(2, new[] { 7, 8, 9 });
            var read = new int[2];
            indices.GetData(3, read);
            Assert.Equal(new[] { 8, 9 }, read);
            // An offset equal to the count (6) raises ArgumentException, while an in-range start
            // whose data runs past the end (4 + 3 = 7 > 6) raises ArgumentOutOfRangeException
            // instead.
            Assert.Throws<ArgumentException>(() => indices.SetData(6, new[] { 1 }));
            Assert.Throws<ArgumentOutOfRangeException>(() => indices.SetData(4, new[] { 1, 2, 3 }));

            // Four VertexPU vertices; vertex 1 is written and read back through the same element
            // offset.
            var vertices = new VertexBuffer(VertexFormat.FromType<VertexPU>(), 4, BufferUsageHint.StaticDraw);
            vertices.SetData(1, new[] { new VertexPU(new Vector3(1, 2, 3), new Vector2(4, 5)) });
            var vertex = new VertexPU[1];
            vertices.GetData(1, vertex);
            Assert.Equal(new Vector2(4, 5), vertex[0].TexCoords);
            // Data whose vertex type differs from the buffer's format is refused, whether passed
            // as a typed array or through the untyped Array overload.
            Assert.Throws<ArgumentException>(() => vertices.SetData(0, new VertexPNTUC[1]));
            Assert.Throws<ArgumentException>(() => vertices.SetData(0, (Array)new VertexPNTUC[1]));

            // Map counts in bytes, unlike SetData: offset 8 with 4-byte indices is element 2,
            // which holds 7 from the write above.
            var pointer = indices.Map(8, 8, BufferAccessMask.MapReadBit);
            Assert.Equal(7, System.Runtime.InteropServices.Marshal.ReadInt32(pointer));
            // Mapping a buffer that is already mapped throws, so Unmap must come before a second
            // Map.
            Assert.Throws<InvalidOperationException>(() => indices.Map(0, 4, BufferAccessMask.MapReadBit));
            indices.Unmap();
            Assert.False(indices.Mapped);
            // Unmap on a buffer that is not mapped throws as well.
            Assert.Throws<InvalidOperationException>(() => indices.Unmap());
            // Bytes 20 to 28 overrun the 24 bytes that six indices occupy.
            Assert.Throws<ArgumentOutOfRangeException>(() => indices.Map(20, 8, BufferAccessMask.MapReadBit));

            // A uniform buffer places each element at its stride, as std140 pads a vec3 to 16 bytes.
            var uniforms = new UniformBuffer<Vector3>(2, 16);
            uniforms.SetData(0, new[] { new Vector3(1, 2, 3), new Vector3(4, 5, 6) });
            var raw = new float[7];
            // Reads 28 bytes straight from GL: element 1 starts at byte 16 and its 12 bytes end at
            // 28, so float 3 is padding and floats 4 to 6 are the second vector.
            GL.Ext.GetNamedBufferSubData(uniforms.Handle, IntPtr.Zero, (IntPtr)28, raw);
            Assert.Equal(new[] { 1f, 2f, 3f }, raw.Take(3));
            Assert.Equal(new[] { 4f, 5f, 6f }, raw.Skip(4));
            var uniform = new Vector3[2];
            // GetData removes the padding again and returns packed vectors.
            uniforms.GetData(0, uniform);
            Assert.Equal(new Vector3(4, 5, 6), uniform[1]);
        }

        [Fact]
        public void TexturesTakeAndGiveImagesAndFramebuffersTheirAttachments()
        {
            // Left two columns red, right two blue, so pixels (0,0) and (3,1) tell the halves
            // apart after the round trip.
            var bitmap = new Bitmap(4, 2);
            for (int x = 0; x < 4; x++)
                for (int y = 0; y < 2; y++)
                    bitmap.SetPixel(x, y, x < 2 ? Color.Red : Color.Blue);
            var texture = new Texture2D(4, 2, InternalFormat.Rgba8, 0);
            texture.SetImage(bitmap);
            var image = texture.GetImage();
            // Colors are compared through ToArgb because System.Drawing's Color equality also
            // looks at whether a color is a named one, so Color.Red would not equal the unnamed
            // color GetPixel returns.
            Assert.Equal(Color.Red.ToArgb(), image.GetPixel(0, 0).ToArgb());
            Assert.Equal(Color.Blue.ToArgb(), image.GetPixel(3, 1).ToArgb());
            // This texture was made with 0 as its last argument, and both reading and writing
            // level 1 throw ArgumentException.
            Assert.Throws<ArgumentException>(() => texture.GetImage(1));
            Assert.Throws<ArgumentException>(() => texture.SetImage(new Bitmap(2, 1), 1));
            // Every mip level has storage at its own size.
            var mipmapped = new Texture2D(4, 2, InternalFormat.Rgba8, 2);
            GL.Ext.GetTextureLevelParameter(mipmapped.Handle, mipmapped.Target, 0, GetTextureParameter.TextureWidth, out int width0);
            GL.Ext.GetTextureLevelParameter(mipmapped.Handle, mipmapped.Target, 2, GetTextureParameter.TextureWidth, out int width2);
            // With 2 as the last argument, level 2 exists, and its width halves from 4 to 2 to 1.
            Assert.Equal(new[] { 4, 1 }, new[] { width0, width2 });

            var framebuffer = new Framebuffer(4, 2);
            // An attachment whose size differs from the framebuffer's 4x2 is refused.
            Assert.Throws<ArgumentException>(() => framebuffer.Attach(FramebufferAttachment.ColorAttachment0, new Texture2D(2, 2, InternalFormat.Rgba8, 0)));
            framebuffer.Attach(FramebufferAttachment.ColorAttachment0, texture);
            // Attachment 1 stays empty, so the draw buffers checked below have to skip the gap.
            framebuffer.Attach(FramebufferAttachment.ColorAttachment2, new Texture2D(4, 2, InternalFormat.Rgba8, 0));
            framebuffer.Realize();
            Assert.Equal(FramebufferErrorCode.FramebufferComplete, framebuffer.Status);
            GraphicsState.BindFramebuffer(framebuffer);
            // Binding sets the draw buffers in attachment order with the gap closed: draw buffer 0
            // is attachment 0, and draw buffer 1 is attachment 2.
            Assert.Equal((int)DrawBufferMode.ColorAttachment0, GL.GetInteger(GetPName.DrawBuffer0));
            Assert.Equal((int)DrawBufferMode.ColorAttachment2, GL.GetInteger(GetPName.DrawBuffer1));
            GraphicsState.UnbindFramebuffer(framebuffer.Target);

            // Resizing drops every attachment, which leaves the framebuffer incomplete and
            // unbindable.
            framebuffer.Resize(8, 4);
            Assert.True(framebuffer.Attachments.Values.All(a => a == null));
            Assert.NotEqual(FramebufferErrorCode.FramebufferComplete, framebuffer.Status);
            Assert.Throws<InvalidOperationException>(() => GraphicsState.BindFramebuffer(framebuffer));
            // One attachment of the new size makes Status complete again, with no further Realize
            // call.
            framebuffer.Attach(FramebufferAttachment.ColorAttachment0, new Texture2D(8, 4, InternalFormat.Rgba8, 0));
            Assert.Equal(FramebufferErrorCode.FramebufferComplete, framebuffer.Status);

            var gbuffer = new GBuffer();
            // Resize creates the G-buffer, including a depth texture of the new width.
            gbuffer.Resize(64, 32);
            Assert.True(gbuffer.Created);
            Assert.Equal(FramebufferErrorCode.FramebufferComplete, gbuffer.Framebuffer.Status);
            Assert.Equal(64, gbuffer.Depth.Width);

            var renderbuffer = new Renderbuffer(4, 4, PixelInternalFormat.Rgba16f);
            // Resize keeps the internal format; both format and width are read back from GL.
            renderbuffer.Resize(8, 2);
            GL.Ext.GetNamedRenderbufferParameter(renderbuffer.Handle, RenderbufferParameterName.RenderbufferInternalFormat, out int format);
            Assert.Equal((int)PixelInternalFormat.Rgba16f, format);
            GL.Ext.GetNamedRenderbufferParameter(renderbuffer.Handle, RenderbufferParameterName.RenderbufferWidth, out int width);
            Assert.Equal(8, width);
        }

        [Fact]
        public void ThePoolReusesBuffersOfOneSizeAndFormatAndDisposesUnusedOnes()
        {
            var pool = new ColorbufferPool();
            // A released buffer is handed out again only for the same width, height and format;
            // the two mismatched requests below get fresh buffers and keep them.
            var first = pool.Acquire(16, 8, InternalFormat.Rgba8);
            pool.Release(first);
            Assert.NotSame(first, pool.Acquire(16, 8, (InternalFormat)PixelInternalFormat.Rgba16f));
            Assert.NotSame(first, pool.Acquire(8, 16, InternalFormat.Rgba8));
            Assert.Same(first, pool.Acquire(16, 8, InternalFormat.Rgba8));

            // A released buffer survives four Recollect calls and is disposed on the fifth, after
            // which the same request creates a new buffer.
            pool.Release(first);
            for (int frame = 0; frame < 4; frame++)
                pool.Recollect();
            Assert.False(first.Disposed);
            pool.Recollect();
            Assert.True(first.Disposed);
            Assert.NotSame(first, pool.Acquire(16, 8, InternalFormat.Rgba8));
        }

        [Fact]
        public void TheBindingCacheRefusesNullDisposedAndIncompleteObjects()
        {
            // Each bind checks its argument first: null throws ArgumentNullException, a disposed
            // texture throws ObjectDisposedException, and a framebuffer with no attachments throws
            // InvalidOperationException.
            Assert.Throws<ArgumentNullException>(() => GraphicsState.BindTexture(TextureUnit.Texture0, null));
            Assert.Throws<ArgumentNullException>(() => GraphicsState.BindProgram(null));
            var texture = new Texture2D(2, 2, InternalFormat.Rgba8, 0);
            texture.Dispose();
            Assert.Throws<ObjectDisposedException>(() => GraphicsState.BindTexture(TextureUnit.Texture0, texture));
            var empty = new Framebuffer(2, 2);
            Assert.Throws<InvalidOperationException>(() => GraphicsState.BindFramebuffer(empty));
        }

        /// <summary>
        /// A minimal vertex shader passing aPosition through with w = 1; it is internal, so other
        /// classes in the assembly can use it.
        /// </summary>
        internal const string VertexSource = "#version 440\nlayout(location = 0) in vec3 aPosition;\nvoid main() { gl_Position = vec4(aPosition, 1.0); }\n";

        [Fact]
        public void ShadersReportTheirLogsAndProgramsTakeUniforms()
        {
            // A compile error does not throw; the shader reports IsCompiled as false and keeps the
            // compiler log, which names the bad identifier.
            var broken = new GLShader(ShaderType.FragmentShader, "#version 440\nvoid main() { undeclared = 1.0; }\n");
            Assert.False(broken.IsCompiled);
            Assert.Contains("undeclared", broken.InfoLog);

            var unlinked = new Program();
            // helper is declared but never defined, so the shader compiles and only Link fails,
            // throwing GraphicsException whose message is the program's info log.
            unlinked.Attach(new GLShader(ShaderType.FragmentShader, "#version 440\nvoid helper();\nout vec4 o;\nvoid main() { helper(); o = vec4(1.0); }\n"));
            var link = Assert.Throws<GraphicsException>(() => unlinked.Link());
            Assert.Contains("helper", link.Message);
            Assert.Equal(unlinked.InfoLog, link.Message);

            var program = new Program();
            program.Attach(new GLShader(ShaderType.VertexShader, VertexSource));
            // Every uniform feeds the output, because a uniform the linker finds unused may be
            // removed, and FindUniform would then return -1.
            program.Attach(new GLShader(ShaderType.FragmentShader, "#version 440\nuniform vec3 uTint;\nuniform float uScale;\n" +
                "uniform mat4 uMatrix;\nuniform int uCount;\nout vec4 o;\nvoid main() { o = uMatrix * vec4(uTint * uScale, float(uCount)); }\n"));
            program.Link();
            Assert.True(program.IsLinked);

            program.SetUniform("uTint", new Vector3(1, 2, 3));
            program.SetUniform(program.FindUniform("uScale"), 0.5f);
            var matrix = Matrix4.CreateTranslation(1, 2, 3);
            // A UniformSet can mix uniforms addressed by name and by location in one call.
            program.SetUniform(new UniformSet(new Uniform<Matrix4>("uMatrix", matrix), new Uniform<int>(program.FindUniform("uCount"), 4)));
            // Setting an unknown name does not throw; FindUniform reports that name as -1.
            program.SetUniform("uMissing", 1.0f);
            Assert.Equal(-1, program.FindUniform("uMissing"));

            var tint = new float[3];
            GL.GetUniform(program.Handle, program.FindUniform("uTint"), tint);
            Assert.Equal(new[] { 1f, 2f, 3f }, tint);
            GL.GetUniform(program.Handle, program.FindUniform("uScale"), out float scale);
            Assert.Equal(0.5f, scale);
            var column = new float[16];
            GL.GetUniform(program.Handle, program.FindUniform("uMatrix"), column);
            // GL returns the matrix column-major, so floats 12 to 15 are the fourth column, where
            // the translation (1, 2, 3) and the trailing 1 land.
            Assert.Equal(new[] { 1f, 2f, 3f, 1f }, column.Skip(12));
            GL.GetUniform(program.Handle, program.FindUniform("uCount"), out int count);
            Assert.Equal(4, count);

            // A second shader of one type takes the first one's place.
            program.Attach(new GLShader(ShaderType.VertexShader, VertexSource.Replace("1.0)", "2.0)")));
            // After relinking, GL counts 2 attached shaders, not 3.
            program.Link();
            GL.GetProgram(program.Handle, GetProgramParameterName.AttachedShaders, out int attached);
            Assert.Equal(2, attached);
        }
    }

    public class VertexFormatTests
    {
        [Fact]
        public void FormatsComeByTypeAndAsTheSmallestThatHoldsTheSemantics()
        {
            var pu = VertexFormat.FromType<VertexPU>();
            // FromType caches one format per type, so the generic and Type overloads return the
            // same instance.
            Assert.Same(pu, VertexFormat.FromType(typeof(VertexPU)));
            // Stride 20 is a 12-byte Vector3 position plus an 8-byte Vector2 texture coordinate;
            // the attribute indices are 0 and 3, not consecutive.
            Assert.Equal(20, pu.Stride);
            Assert.Equal(new[] { 0, 3 }, pu.VertexAttributes.Select(a => a.AttributeIndex));
            Assert.Equal(64, VertexFormat.FromType<VertexPNTUC>().Stride);
            // Normal sits at offset 12, straight after the 12-byte position.
            Assert.Equal(12, VertexFormat.FromType<VertexPNTUC>().FindAttribute(VertexSemantics.Normal).Offset);

            // FromSemantics returns the smallest format that holds every requested semantic, in
            // any order: Position and TexCoord fit VertexPU, while Normal needs VertexPNTUC.
            Assert.Same(pu, VertexFormat.FromSemantics(new[] { VertexSemantics.Position, VertexSemantics.TexCoord }));
            Assert.Same(VertexFormat.FromType<VertexPNTUC>(), VertexFormat.FromSemantics(new[] { VertexSemantics.TexCoord, VertexSemantics.Normal }));
            // A semantic that no format holds gives null, while an unregistered type throws
            // KeyNotFoundException.
            Assert.Null(VertexFormat.FromSemantics(new[] { VertexSemantics.Position, (VertexSemantics)99 }));
            Assert.Throws<KeyNotFoundException>(() => VertexFormat.FromType(typeof(int)));
        }
    }
}
