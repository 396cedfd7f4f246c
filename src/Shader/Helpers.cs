using SharpDX;
using SharpDX.Toolkit.Diagnostics;
using SharpDX.Toolkit.Graphics;
using System;

namespace Shader
{
	/// <summary> Class containing useful helper methods </summary>
	class Helpers
	{
		/// <summary> Transform a vector with a matrix </summary>
		public static Vector3 Transform(Vector3 _v, ref Matrix _m)
		{
			Vector4 temp;
			// Vector3.Transform treats the input as a point (w = 1), so translation is applied; w
			// is dropped without dividing.
			Vector3.Transform(ref _v, ref _m, out temp);
			return new Vector3(temp.X, temp.Y, temp.Z);
		}

		/// <summary> Creates the inverse transpose of a matrix </summary>
		public static Matrix CreateInverseTranspose(ref Matrix _m)
		{
			// Translation is cleared so only the 3x3 linear part is inverted and transposed, as
			// needed for transforming normals.
			Matrix res = _m;
			res.TranslationVector = new Vector3();
			res.Invert();
			res.Transpose();

			return res;
		}

		/// <summary> Helper function to load an effect and display debug messages </summary>
		public static Effect LoadEffect(GraphicsDevice _device, string _name)
		{
			EffectCompilerFlags flags = EffectCompilerFlags.None;

			EffectCompiler compiler = new EffectCompiler();
			EffectCompilerResult result = compiler.CompileFromFile(_name, flags);

			// On failure returns null after logging, so callers must handle a missing effect.
			if (result.HasErrors)
			{
				// show errors:
				foreach (var message in result.Logger.Messages)
				{
					Console.WriteLine(message);
				}

				// Pauses an attached debugger so compile errors can be read before continuing.
				System.Diagnostics.Debugger.Break();
				return null;
			}

			return new Effect(_device, result.EffectData);
		}
	}
}
