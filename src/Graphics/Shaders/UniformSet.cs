/*
 * Keeps uniforms in a set and lets callers read or change them by name or by location, each lookup
 * requiring exactly one match. A uniform is keyed either by a name, with location -1, or by a
 * location, with an empty name. UniformSampler uploads the index of its texture unit, through its
 * location when it has one and otherwise through its name behind an optional prefix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using MELDEREL.Core;
using MELDEREL.Graphics.Materials;
using MELDEREL.Graphics.Textures;


namespace MELDEREL.Graphics.Shaders
{
	public class UniformSet
	{
		/// <summary>
		/// Lookups below use Single, so a name or location shared by two uniforms makes them throw
		/// InvalidOperationException, as does a lookup with no match.
		/// </summary>
		public HashSet<Uniform> Uniforms { get; private set; }


		public UniformSet ()
		{
			Uniforms = new HashSet<Uniform>();
		}

		public UniformSet (IEnumerable<Uniform> uniforms)
		{
			Uniforms = new HashSet<Uniform>(uniforms);
		}

		public UniformSet (params Uniform[] uniforms)
		{
			Uniforms = new HashSet<Uniform>(uniforms);
		}

		public void Add (Uniform uniform)
		{
			Uniforms.Add(uniform);
		}

		public void ForEachUniform <T> (Action<T> action) where T : Uniform
		{
			// The as cast yields null for uniforms of other types, which the where clause drops,
			// so only T instances reach action.
			foreach (var uniform in
				from u in Uniforms
				select u as T into t
				where t != null
				select t)
			{
				action(uniform);
			}
		}

		public T GetValue <T> (string name) where T : struct
		{
			// A uniform of another value type fails the cast with InvalidCastException, for
			// example asking for float from a Uniform<Vector3>.
			var uniform = (Uniform<T>)(from u in Uniforms
				where u.Name == name
				select u).Single();

			if (uniform == null)
				throw new KeyNotFoundException();

			return uniform.Value;
		}

		public T GetValue <T> (int location) where T : struct
		{
			// Name-only uniforms all have location -1, so a lookup by -1 matches every one of
			// them.
			var uniform = (Uniform<T>)(from u in Uniforms
				where u.Location == location
				select u).Single();

			if (uniform == null)
				throw new KeyNotFoundException();

			return uniform.Value;
		}

		public void GetSampler (string name, out TextureObject texture, out TextureUnit textureUnit)
		{
			var sampler = (UniformSampler)(from u in Uniforms
				where u.Name == name
				select u).Single();

			if (sampler == null)
				throw new KeyNotFoundException();

			texture = sampler.Texture;
			textureUnit = sampler.TextureUnit;
		}

		public void GetSampler (int location, out TextureObject texture, out TextureUnit textureUnit)
		{
			var sampler = (UniformSampler)(from u in Uniforms
				where u.Location == location
				select u).Single();

			if (sampler == null)
				throw new KeyNotFoundException();

			texture = sampler.Texture;
			textureUnit = sampler.TextureUnit;
		}

		public void SetValue <T> (string name, T value) where T : struct
		{
			var uniform = (Uniform<T>)(from u in Uniforms
				where u.Name == name
				select u).Single();

			if (uniform == null)
				throw new KeyNotFoundException();

			// Uniform<T> is a class, so this changes the stored object and every holder of it sees
			// the new value.
			uniform.Value = value;
		}

		public void SetSampler (string name, TextureObject texture, TextureUnit textureUnit)
		{
			var sampler = (UniformSampler)(from u in Uniforms
				where u.Name == name
				select u).Single();

			if (sampler == null)
				throw new KeyNotFoundException();

			sampler.Texture = texture;
			sampler.TextureUnit = textureUnit;
		}
	}

	public abstract class Uniform
	{
		public int Location { get; private set; }
		public string Name { get; private set; }
		public Type Type { get; private set; }
		/// <summary>
		/// -1 marks a uniform addressed by name.
		/// </summary>
		public bool HasLocation { get { return Location != -1; } }

		protected Uniform (string name, Type type)
		{
			Location = -1;
			Name = name;
			Type = type;
		}

		protected Uniform (int location, Type type)
		{
			Location = location;
			Name = "";
			Type = type;
		}

		public abstract void SetUniform (Program program, string baseName = "");
	}

	public class UniformSampler : Uniform
	{
		public TextureObject Texture { get; set; }
		public TextureUnit TextureUnit { get; set; }


		public UniformSampler (string name, TextureObject texture = null,
			TextureUnit textureUnit = TextureUnit.Texture0)
			: base(name, typeof(TextureObject))
		{
			Texture = texture;
			TextureUnit = textureUnit;
		}

		public UniformSampler (int location, TextureObject texture = null,
			TextureUnit textureUnit = TextureUnit.Texture0)
			: base(location, typeof(TextureObject))
		{
			Texture = texture;
			TextureUnit = textureUnit;
		}

		public override void SetUniform (Program program, string baseName = "")
		{
			// TextureUnit values are consecutive, so Texture3 minus Texture0 gives 3, the unit
			// index a sampler uniform expects.
			int value = TextureUnit - TextureUnit.Texture0;

			// A location, when set, wins over the name; otherwise baseName is prefixed, as with
			// uMaterial. from the renderers.
			if (HasLocation)
			{
				program.SetUniform(Location, value);
			}
			else
			{
				program.SetUniform(baseName + Name, value);
			}
		}
	}
}
