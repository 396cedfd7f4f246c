/*
 * Loads an UberProgram from an XML description. Options are registered by name first. Each shader
 * file listed under shaders is then read, preprocessed and attached to the stage given by its file
 * extension. Generate runs last, after all options and sources are set. Preprocessing strips
 * comments and then replaces each include directive with the preprocessed content of the named
 * file, resolved against BasePath.
 */
using OpenTK.Graphics.OpenGL;
using MELDEREL.Core.Resources;
using MELDEREL.Graphics.Shaders;
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using MELDEREL.Core.Extensions;

namespace MELDEREL.Graphics.Managers {
    /// <summary>
    /// Uber program resource manager class.
    /// </summary>
    public class ProgramManager : ResourceManager<UberProgram> {
        private const string RegexBlockComments = @"/\*(.*?)\*/";
        /// <summary>
        /// A line comment match consumes its trailing newline, which the replacement in
        /// PreprocessorRemoveComments puts back.
        /// </summary>
        private const string RegexLineComments = @"//(.*?)\r?\n";
        /// <summary>
        /// Captures the path between quotes or angle brackets, so #include "light.glsl" yields
        /// light.glsl.
        /// </summary>
        private const string RegexInclude = @"\#include\s+[""<]([^"">]+)["">]";

        /// <summary>
        /// Loads an UberProgram from a file.
        /// </summary>
        /// <param name="fileName">The file's path relative to BasePath.</param>
        /// <returns>UberProgram object.</returns>
        protected override UberProgram LoadFromFile(string fileName) {
            XElement root = XElement.Load(fileName);

            return LoadUberProgram(root);
        }

        private UberProgram LoadUberProgram(XElement root) {
            UberProgram program = new UberProgram();

            LoadOptions(root.Element("options"), program);
            LoadShaders(root.Element("shaders"), program);

            program.Generate();

            return program;
        }

        private void LoadOptions(XElement subOptions, UberProgram program) {
            // Without an options element, no options are set and loading goes on with the shaders.
            if (subOptions == null) {
                return;
            }

            foreach (XElement subOption in subOptions.Elements("option")) {
                string name = XmlExtensions.Value(subOption.Attribute("name"), "");

                program.SetOption(name);
            }
        }

        private void LoadShaders(XElement subShaders, UberProgram program) {
            foreach (XElement subShader in subShaders.Elements("shader")) {
                // Shader paths in the XML are relative to BasePath.
                string fileName = Path.Combine(BasePath, XmlExtensions.Value(subShader.Attribute("filename"), ""));

                ShaderType type = FindShaderType(fileName);
                string sourceCode = LoadShaderSource(fileName);

                program.SetShaderSource(type, sourceCode);
            }
        }

        private string LoadShaderSource(string fileName) {
            string source = File.ReadAllText(fileName);

            source = Preprocessor(source);

            return source;
        }

        private ShaderType FindShaderType(string fileName) {
            string extension = Path.GetExtension(fileName);

            // The match is exact and case-sensitive, so ".VERT" or an unlisted extension throws.
            switch (extension) {
                case ".vert": return ShaderType.VertexShader;
                case ".frag": return ShaderType.FragmentShader;
                case ".geom": return ShaderType.GeometryShader;
                case ".tctrl": return ShaderType.TessControlShader;
                case ".teval": return ShaderType.TessEvaluationShader;
                case ".comp": return ShaderType.ComputeShader;
                default: throw new InvalidOperationException("Unknown shader type.");
            }
        }

        private string Preprocessor(string input) {
            // Comments are removed before includes are expanded, so a commented-out include is not
            // followed; each included file is cleaned by its own LoadShaderSource call.
            PreprocessorRemoveComments(ref input);
            PreprocessorInclude(ref input);

            return input;
        }

        private void PreprocessorRemoveComments(ref string input) {
            input = Regex.Replace(input, RegexBlockComments + "|" + RegexLineComments,
            me => {
                // Singleline lets block comments span lines. A line comment becomes a newline so
                // the following line isn't joined onto the code before it, while block comments
                // vanish entirely.
                return me.Value.StartsWith("//") ? Environment.NewLine : "";
            }, RegexOptions.Singleline);
        }

        private void PreprocessorInclude(ref string input) {
            // Each include goes back through LoadShaderSource, so nested includes are expanded
            // depth-first before being spliced in.
            input = Regex.Replace(input, RegexInclude, me => LoadShaderSource(Path.Combine(BasePath, me.Groups[1].Value)), RegexOptions.Multiline);
        }
    }
}
