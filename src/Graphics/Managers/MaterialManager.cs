/*
 * Builds a Material from an XML description. The program element names a shader file that is
 * loaded through the program manager, and each uniform element becomes a typed uniform added to
 * the material's set. Sampler uniforms also load their texture through the texture manager, so a
 * material depends on both managers' base paths.
 */
using System;

using OpenTK;
using OpenTK.Graphics.OpenGL;

using MELDEREL.Core.Extensions;
using MELDEREL.Core.Helpers;
using MELDEREL.Core.Resources;
using MELDEREL.Graphics.Materials;
using MELDEREL.Graphics.Shaders;
using MELDEREL.Graphics.Textures;

namespace MELDEREL.Graphics.Managers
{
    public class MaterialManager : ResourceManager<Material>
    {
        protected override Material LoadFromFile( string fileName )
        {
            System.Xml.Linq.XElement root = System.Xml.Linq.XElement.Load( fileName );
            return LoadMaterial( root );
        }

        public Material LoadMaterial( System.Xml.Linq.XElement root )
        {
            Material material = new Material();

            LoadProgram( root.Element( "program" ), material );
            LoadUniforms( root.Element( "uniforms" ), material );
            
            return material;
        }

        private void LoadProgram( System.Xml.Linq.XElement subProgram, Material material )
        {
            // A missing filename attribute yields an empty string, which is passed on to the
            // program manager.
            string fileName = (string)subProgram.Attribute( "filename" ) ?? "";
            material.Program = GraphicsManager.Programs.Load( fileName );
        }

        private void LoadUniforms( System.Xml.Linq.XElement subUniforms, Material material )
        {
            foreach ( var uniform in subUniforms.Elements( "uniform" ) ) {

                Uniform u = null;

                string type = (string)uniform.Attribute( "type" ) ?? "";
                string name = (string)uniform.Attribute( "name" ) ?? "";

                // Matching is exact and case-sensitive, so "Float" matches no case.
                switch ( type ) {
                    case "int":
                        // The nullable cast gives null for a missing value attribute, which then
                        // defaults to 0; text that is not a number makes the cast throw
                        // FormatException.
                        u = new Uniform<int>( name, (int?)uniform.Attribute( "value" ) ?? 0 );
                        break;
                    case "float":
                        u = new Uniform<float>( name, (float?)uniform.Attribute( "value" ) ?? 0f );
                        break;
                    case "vector2":
                        // The vector cases read their components from the attributes named x, y, z
                        // and w through extension helpers.
                        u = new Uniform<Vector2>( name, uniform.GetVector2( "x", "y" ) );
                        break;
                    case "vector3":
                        u = new Uniform<Vector3>( name, uniform.GetVector3( "x", "y", "z" ) );
                        break;
                    case "vector4":
                        u = new Uniform<Vector4>( name, uniform.GetVector4( "x", "y", "z", "w" ) );
                        break;
                    case "sampler":
                        string fileName = (string)uniform.Attribute( "filename" ) ?? "";
                        var texture = GraphicsManager.Textures.Load( fileName );
                        // Texture unit enum values are consecutive, so unit="3" gives Texture0 +
                        // 3, which is Texture3; with no unit attribute the result is Texture0.
                        var unit = TextureUnit.Texture0 + ((int?)uniform.Attribute( "unit" ) ?? 0);
                        u = new UniformSampler( name, texture, unit );
                        break;
                };

                material.UniformSet.Add( u );
            }
        }
    }
}
