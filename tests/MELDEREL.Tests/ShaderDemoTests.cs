/*
 * Runs the shader demo and its Helpers with Console output captured, checking the printed device,
 * window and per-frame calls rather than rendered pixels. Run swaps Console.Out for a
 * StringWriter, restores it even when the action throws, and returns the non-empty lines. The
 * helper tests check point transforms and the inverse transpose against hand-computed matrices.
 */
using System;
using System.IO;
using System.Linq;
using SharpDX;
using Xunit;

namespace MELDEREL.Tests
{
    public class ShaderDemoTests
    {
        static string[] Run(Action action)
        {
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try { action(); }
            finally { Console.SetOut(console); }
            return output.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
        }

        [Fact]
        public void TheDemoDrawsItsFrames()
        {
            // Relative paths then resolve against the folder of the test assembly.
            Environment.CurrentDirectory = Path.GetDirectoryName(typeof(ShaderDemoTests).Assembly.Location);
            // Invoke with null arguments works only for an entry point that takes no parameters.
            var lines = Run(() => typeof(Shader.Helpers).Assembly.EntryPoint.Invoke(null, null));

            Assert.Equal("Device 700x700, Depth32, Level_10_1", lines[0]);
            Assert.Equal("Window \"Shader Demo\"", lines[1]);
            var times = lines.Where(l => l.StartsWith("Set float Special.c_time = ")).Select(l => float.Parse(l.Split('=')[1])).ToList();
            // Three c_time lines, strictly increasing, mean three frames, each advancing time.
            Assert.Equal(3, times.Count);
            Assert.True(times[0] < times[1] && times[1] < times[2]);
            // The trailing space keeps "Frame 1 " from matching a later "Frame 10"; the five lines
            // after that header are checked in order.
            var frame = lines.SkipWhile(l => !l.StartsWith("Frame 1 ")).Skip(1).Take(5).ToArray();
            Assert.Equal("Clear (255, 144, 1)", frame[0]);
            Assert.StartsWith("Set float Special.c_time = 0.5", frame[1]);
            // The expected text comes from the same SharpDX rotation, so the comparison is on
            // Matrix.ToString output.
            var rotation = Matrix.RotationAxis(Vector3.Normalize(new Vector3(12, -6, -8)), 0.015f);
            Assert.Equal("Set float4x4 Special.c_rotation = " + rotation, frame[2]);
            Assert.Equal("Apply pass ShaderDemo.P0 (Profile = 10.1; VertexShader = VS; GeometryShader = GS; PixelShader = PS;)", frame[3]);
            Assert.Equal("Draw PointList 1", frame[4]);
        }

        [Fact]
        public void LoadEffectOfAMissingFilePrintsTheErrorAndGivesNull()
        {
            SharpDX.Toolkit.Graphics.Effect effect = null;
            // A missing file prints one line that begins with the file name and a colon, and
            // yields null.
            var lines = Run(() => effect = Shader.Helpers.LoadEffect(null, "missing.fx"));
            Assert.Null(effect);
            Assert.StartsWith("missing.fx: ", Assert.Single(lines));
        }

        [Fact]
        public void HelpersTransformPointsAndInvertTransposeTheLinearPart()
        {
            var matrix = Matrix.Scaling(2, 4, 8) * Matrix.Translation(10, 20, 30);
            // Scale then translate: (1·2+10, 2·4+20, 3·8+30) = (12, 28, 54).
            Assert.Equal(new Vector3(12, 28, 54), Shader.Helpers.Transform(new Vector3(1, 2, 3), ref matrix));

            var turn = Matrix.RotationZ(MathUtil.PiOverTwo) * Matrix.Translation(5, 5, 5);
            // A quarter turn about z maps (1, 2, 0) to (-2, 1, 0), and adding (5, 5, 5) gives (3,
            // 6, 5); the tolerance covers rounding in the rotation.
            Assert.True(Vector3.NearEqual(new Vector3(3, 6, 5), Shader.Helpers.Transform(new Vector3(1, 2, 0), ref turn), new Vector3(1e-5f)));

            var inverseTranspose = Shader.Helpers.CreateInverseTranspose(ref matrix);
            // The translation is dropped and the scale is inverted: 1/2, 1/4, 1/8.
            Assert.Equal(Matrix.Scaling(0.5f, 0.25f, 0.125f), inverseTranspose);

            var shear = new Matrix(1, 2, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 7, 8, 9, 1);
            // The shear's linear part has 2 at row 0, column 1; inverting makes it -2, transposing
            // moves it to row 1, column 0, and the 7, 8, 9 translation row becomes zeros.
            Assert.Equal(new Matrix(1, 0, 0, 0, -2, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1), Shader.Helpers.CreateInverseTranspose(ref shear));
        }
    }
}
