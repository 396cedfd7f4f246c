using System.Collections.Generic;
using System.Linq;
using System;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using MELDEREL.Core;
using MELDEREL.Core.Extensions;


namespace MELDEREL.Graphics.Shaders
{
	public sealed class UberProgram : GraphicsResource
	{
		struct UberVariant
		{
			public Program Program;
			public List<Shader> Shaders;


			public UberVariant (Program program, List<Shader> shaders)
			{
				Program = program;
				Shaders = shaders;
			}
		}

		/// <summary>
		/// Limit option count to 32.
		/// </summary>
		const int MaxAvailableOptions = 32;

		/// <summary>
		/// Gets a value indicating whether this global shader program has been changed.
		/// </summary>
		public bool Changed { get; private set; }

		/// <summary>
		/// Gets the number of available options for this global shader program.
		/// </summary>
		public int Count { get { return Options.Count; } }

		/// <summary>
		/// Gets the program with specified requested options.
		/// </summary>
		/// <param name="requestedOptions">Requested options.</param>
		public Program this[params string[] requestedOptions]
			{ get { return Get(requestedOptions); } }

		List<string> Options;
		/// <summary>
		/// Keyed by the option bit mask; with n options, Generate fills indices 0 to 2^n - 1.
		/// </summary>
		Dictionary<int, UberVariant> Variants;
		Dictionary<ShaderType, string> Sources;


		public UberProgram () : base()
		{
			Options = new List<string>();
			Variants = new Dictionary<int, UberVariant>();
			Sources = new Dictionary<ShaderType, string>();
		}

		protected override void Dispose (bool disposeManaged, bool disposeUnmanaged)
		{
			if (disposeUnmanaged)
				Clear();
		}

		/// <summary>
		/// Include an option for current global shader program.
		/// </summary>
		/// <param name="name">Option name.</param>
		public void SetOption (string name)
		{
			if (string.IsNullOrEmpty(name))
				throw new ArgumentNullException("name");

			// The check runs before the duplicate test, so re-adding an existing option also
			// throws once 32 options are set.
			if (Options.Count == MaxAvailableOptions)
				throw new ArgumentOutOfRangeException();

			if (!Options.Contains(name))
			{
				Options.Add(name);
				// Any change in options or sources shifts the meaning of the indices, so Get
				// refuses to work until Generate runs again.
				Changed = true;
			}
		}

		/// <summary>
		/// Removes an option from current global shader program.
		/// </summary>
		/// <param name="name">Option name.</param>
		public void UnsetOption (string name)
		{
			if (string.IsNullOrEmpty(name))
				throw new ArgumentNullException("name");

			Options.Remove(name);
			Changed = true;
		}

		/// <summary>
		/// Set shader source to current global shader program.
		/// </summary>
		/// <param name="shaderType">Shader type.</param>
		/// <param name="sourceCode">Shader source code.</param>
		public void SetShaderSource (ShaderType shaderType, string sourceCode)
		{
			if (string.IsNullOrEmpty(sourceCode))
				throw new ArgumentNullException("sourceCode");

			Sources[shaderType] = sourceCode;
			Changed = true;
		}

		/// <summary>
		/// Unsets the shader source from current global shader program.
		/// </summary>
		/// <param name="shaderType">Shader type.</param>
		public void UnsetShaderSource (ShaderType shaderType)
		{
			Sources.Remove(shaderType);
			Changed = true;
		}

		/// <summary>
		/// Recompiles all shaders in this global shader program.
		/// </summary>
		public void Generate ()
		{
			// Each option is on/off - as 0/1 - so n options give 2^n variants,
			// and the bits of the variant index tell which options it contains.
			for (long i = 0; i < (1L << Options.Count); i++)
				Generate((int)i);

			Changed = false;
		}

		/// <summary>
		/// Recompiles shader for the specified program index.
		/// </summary>
		/// <param name="index">Program index.</param>
		public void Generate (int index)
		{
			// Macro header code containing all options selected for this index.
			var optionsBlock = IndexToMacroBlock(index);

			// The program instance for this index.
			var program = new Program();

			// All shaders for this index.
			var shaders = new List<Shader>();

			try
			{
				// Each shader's code begins with the source's own #version line, which must stay
				// first, then the option defines, then the stage define, then the rest of the source.
				foreach (var shaderDescription in Sources)
				{
					var type = shaderDescription.Key;
					var source = shaderDescription.Value.TrimStart();
					var version = source.StartsWith("#version") ? source.Substring(0, source.IndexOf('\n') + 1) : "";
					var code = version + optionsBlock + TypeToMacroBlock(type) + source.Substring(version.Length);
					var shader = new Shader(type, code);
					shaders.Add(shader);

					if (!shader.IsCompiled)
						throw new GraphicsException("Unable to compile shader: " + shader.InfoLog);

					program.Attach(shader);
				}

				program.Link();

				if (!program.IsLinked)
					throw new GraphicsException("Unable to link program: " + program.InfoLog);

				// Add throws if the index was already generated; use Clear before calling Generate
				// again.
				Variants.Add(index, new UberVariant(program, shaders));
			}
			catch (Exception e)
			{
				program.Dispose();
				foreach (var shader in shaders)
					shader.Dispose();

				throw e;
			}
		}

		/// <summary>
		/// Purge all shader program variants.
		/// </summary>
		public void Clear ()
		{
			foreach (var variant in Variants.Values)
			{
				variant.Program.Dispose();

				foreach (var shader in variant.Shaders)
					shader.Dispose();
			}

			Variants.Clear();
			Changed = true;
		}

		/// <summary>
		/// Gets the program that matches the requested options.
		/// </summary>
		/// <param name="requestedOptions">Requested options.</param>
		public Program Get (params string[] requestedOptions)
		{
			if (Changed)
				throw new InvalidOperationException();

			int index = OptionsToIndex(requestedOptions);
			return Variants[index].Program;
		}

		int OptionsToIndex (string[] requestedOptions)
		{
			// Requested names that are not options are ignored; for example, with options [A, B] a
			// request for "B" gives index 2.
			int index = 0;

			for (int i = 0; i < Options.Count; i++)
			{
				if (requestedOptions.Contains(Options[i]))
				{
					index = index.SetBit(i, true);
				}
			}

			return index;
		}

		string IndexToMacroBlock (int index)
		{
			string block = "";

			for (int i = 0; i < Options.Count; i++)
			{
				if (index.GetBit(i))
				{
					block = string.Concat(block,
						"#define OPTION_", Options[i], "\r\n");
				}
			}

			return block;
		}

		string TypeToMacroBlock (ShaderType type)
		{
			switch (type)
			{
			case ShaderType.VertexShader:
				return "#define SHADER_VERTEX\r\n";
			case ShaderType.FragmentShader:
				return "#define SHADER_FRAGMENT\r\n";
			case ShaderType.GeometryShader:
				return "#define SHADER_GEOMETRY\r\n";
			case ShaderType.TessControlShader:
				return "#define SHADER_TESS_CONTROL\r\n";
			case ShaderType.TessEvaluationShader:
				return "#define SHADER_TESS_EVAL\r\n";
			case ShaderType.ComputeShader:
				return "#define SHADER_COMPUTE\r\n";
			}

			throw new ArgumentException("type");
		}
	}
}
