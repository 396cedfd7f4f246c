// Stand-in for the SharpDX Toolkit's effects and their compiler, which no registry serves. The
// compiler reads an effect file and takes from its text the constant buffers with their
// parameters and the techniques with their passes; no shader code is compiled, since Direct3D
// does not run here. Applying a pass and setting a parameter are written to the console.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using SharpDX.Toolkit.Diagnostics;

namespace SharpDX.Toolkit.Diagnostics
{
	public class Logger
	{
		public List<string> Messages { get; private set; }

		public Logger()
		{
			Messages = new List<string>();
		}
	}
}

namespace SharpDX.Toolkit.Graphics
{
	[Flags]
	public enum EffectCompilerFlags
	{
		None = 0,
		Debug = 1,
		SkipOptimization = 2
	}

	/// <summary>
	/// What the compiler took from an effect file: each constant buffer's parameters as name and
	/// type, and each technique's passes as name and settings.
	/// </summary>
	public class EffectData
	{
		public Dictionary<string, Dictionary<string, string>> ConstantBuffers = new Dictionary<string, Dictionary<string, string>>();
		public Dictionary<string, Dictionary<string, string>> Techniques = new Dictionary<string, Dictionary<string, string>>();
	}

	public class EffectCompilerResult
	{
		public bool HasErrors { get { return Logger.Messages.Count > 0; } }
		public Logger Logger { get; private set; }
		public EffectData EffectData { get; internal set; }

		internal EffectCompilerResult()
		{
			Logger = new Logger();
		}
	}

	public class EffectCompiler
	{
		const string Block = @"\{((?:[^{}]|\{[^{}]*\})*)\}";

		/// <summary>
		/// The flags argument is ignored in this stub, while the Toolkit's compiler passes these
		/// flags on to shader compilation.
		/// </summary>
		public EffectCompilerResult CompileFromFile(string fileName, EffectCompilerFlags flags)
		{
			var result = new EffectCompilerResult();
			string text;
			try
			{
				text = File.ReadAllText(fileName);
			}
			catch (Exception e)
			{
				result.Logger.Messages.Add(fileName + ": " + e.Message);
				return result;
			}

			text = Regex.Replace(text, @"/\*.*?\*/|//[^\n]*", "", RegexOptions.Singleline);
			var data = new EffectData();
			foreach (Match buffer in Regex.Matches(text, @"cbuffer\s+(\w+)[^{]*" + Block))
			{
				data.ConstantBuffers[buffer.Groups[1].Value] = Regex.Matches(buffer.Groups[2].Value, @"(\w+)\s+(\w+)\s*(?:\[[^\]]*\])?\s*(?::[^;]*)?;")
					.Cast<Match>().ToDictionary(m => m.Groups[2].Value, m => m.Groups[1].Value);
			}
			foreach (Match technique in Regex.Matches(text, @"technique\w*\s+(\w+)\s*" + Block))
			{
				data.Techniques[technique.Groups[1].Value] = Regex.Matches(technique.Groups[2].Value, @"pass\s+(\w+)\s*\{([^}]*)\}")
					.Cast<Match>().ToDictionary(m => m.Groups[1].Value, m => Regex.Replace(m.Groups[2].Value.Trim(), @"\s+", " "));
			}
			if (data.Techniques.Count == 0 || data.Techniques.Values.Any(passes => passes.Count == 0))
				result.Logger.Messages.Add(fileName + ": an effect needs a technique with at least one pass.");
			else
				result.EffectData = data;
			return result;
		}
	}

	/// <summary>
	/// A collection that finds its items by name, and by index in file order.
	/// </summary>
	public class EffectCollection<T>
	{
		readonly List<KeyValuePair<string, T>> items;

		internal EffectCollection(IEnumerable<KeyValuePair<string, T>> items)
		{
			this.items = items.ToList();
		}

		public T this[string name]
		{
			get
			{
				foreach (var item in items)
					if (item.Key == name)
						return item.Value;
				throw new KeyNotFoundException("The effect has no " + name + ".");
			}
		}

		public T this[int index] { get { return items[index].Value; } }
	}

	public class EffectParameter
	{
		public string Name { get; private set; }
		public string Type { get; private set; }
		public object Value { get; private set; }

		internal EffectParameter(string name, string type)
		{
			Name = name;
			Type = type;
		}

		public void SetValue<T>(T value) where T : struct
		{
			Value = value;
			Console.WriteLine("Set {0} {1} = {2}", Type, Name, value);
		}
	}

	public class EffectConstantBuffer
	{
		public string Name { get; private set; }
		public EffectCollection<EffectParameter> Parameters { get; private set; }

		internal EffectConstantBuffer(string name, Dictionary<string, string> parameters)
		{
			Name = name;
			Parameters = new EffectCollection<EffectParameter>(parameters.Select(p =>
				new KeyValuePair<string, EffectParameter>(p.Key, new EffectParameter(name + "." + p.Key, p.Value))));
		}
	}

	public class EffectPass
	{
		public string Name { get; private set; }
		public string Settings { get; private set; }

		internal EffectPass(string name, string settings)
		{
			Name = name;
			Settings = settings;
		}

		public void Apply()
		{
			Console.WriteLine("Apply pass {0} ({1})", Name, Settings);
		}
	}

	public class EffectTechnique
	{
		public string Name { get; private set; }
		public EffectCollection<EffectPass> Passes { get; private set; }

		internal EffectTechnique(string name, Dictionary<string, string> passes)
		{
			Name = name;
			Passes = new EffectCollection<EffectPass>(passes.Select(p =>
				new KeyValuePair<string, EffectPass>(p.Key, new EffectPass(name + "." + p.Key, p.Value))));
		}
	}

	public class Effect
	{
		public EffectCollection<EffectConstantBuffer> ConstantBuffers { get; private set; }
		public EffectCollection<EffectTechnique> Techniques { get; private set; }
		public EffectTechnique CurrentTechnique { get; set; }

		/// <summary>
		/// The device argument is ignored in this stub, while the Toolkit's Effect creates its
		/// shaders and constant buffers on that device.
		/// </summary>
		public Effect(GraphicsDevice device, EffectData data)
		{
			ConstantBuffers = new EffectCollection<EffectConstantBuffer>(data.ConstantBuffers.Select(b =>
				new KeyValuePair<string, EffectConstantBuffer>(b.Key, new EffectConstantBuffer(b.Key, b.Value))));
			Techniques = new EffectCollection<EffectTechnique>(data.Techniques.Select(t =>
				new KeyValuePair<string, EffectTechnique>(t.Key, new EffectTechnique(t.Key, t.Value))));
			CurrentTechnique = Techniques[0];
		}
	}
}
