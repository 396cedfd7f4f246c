/*
 * Builds Model objects from an XML mesh description, where each submesh element becomes one Mesh
 * plus one Material. For each submesh, the vertex format is chosen from the flags on its
 * vertexbuffer elements. A Mesh is then allocated with that format and the declared counts, vertex
 * attributes are parsed and uploaded, and the triangle indices follow. Only triangle lists with
 * their own vertices are accepted; anything else throws NotSupportedException. The material is
 * loaded through the shared material manager by appending ".material" to the submesh's material
 * name.
 */
using OpenTK.Graphics.OpenGL;
using MELDEREL.Core.Extensions;
using MELDEREL.Core.Helpers;
using MELDEREL.Core.Resources;
using MELDEREL.Graphics.Materials;
using MELDEREL.Graphics.Models;
using MELDEREL.Graphics.Vertices;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace MELDEREL.Graphics.Managers {
    /// <summary>
    /// Model resource manager class.
    /// </summary>
    public class ModelManager : ResourceManager<Model> {
        #region Methods

        /// <summary>
        /// Loads a model from a file.
        /// </summary>
        /// <param name="fileName">The file's path relative to BasePath.</param>
        /// <returns>Model object.</returns>
        protected override Model LoadFromFile(string fileName) {
            XElement root = XElement.Load(fileName);

            return LoadModel(root);
        }

        private Model LoadModel(XElement root) {
            Model model = new Model();

            XElement subMeshes = root.Element("submeshes");

            foreach (XElement subMesh in subMeshes.Elements("submesh")) {
                LoadSubMesh(subMesh, model);
            }

            return model;
        }

        private void LoadSubMesh(XElement subMesh, Model model) {
            // Get sub-mesh elements
            XElement subMeshFaces = subMesh.Element("faces");
            XElement subMeshGeom = subMesh.Element("geometry");

            // Get sub-mesh data
            bool usesSharedVertices = subMesh.Attribute("usesharedvertices").Value<bool>(false);
            string material = subMesh.Attribute("material").Value;
            string operationType = subMesh.Attribute("operationtype").Value;

            // The mesh below is always built as PrimitiveType.Triangles with three indices per
            // face, so shared vertex pools and other operation types cannot be represented and are
            // rejected up front.
            if (usesSharedVertices || operationType != "triangle_list") {
                throw new NotSupportedException();
            }

            // Missing counts default to 0. For example, vertexcount=24 and count=12 create a mesh
            // with 24 vertices and 36 indices.
            int vertexCount = subMeshGeom.Attribute("vertexcount").Value<int>(0);
            int facesCount = subMeshFaces.Attribute("count").Value<int>(0);

            // Find suitable vertex format
            VertexFormat vertexFormat = FindSuitableFormat(subMeshGeom);
            // Create mesh
            Mesh mesh = new Mesh(vertexFormat, vertexCount, PrimitiveType.Triangles, 3 * facesCount, DrawElementsType.UnsignedInt, false);

            // Load geometry
            LoadSubMeshGeometry(subMeshGeom, vertexFormat, vertexCount, mesh);
            // Load faces
            LoadSubMeshFaces(subMeshFaces, facesCount, mesh);

            // The mesh is appended before its material is loaded, and the material is appended
            // right after, so Meshes[i] and Materials[i] come from the same submesh.
            model.Meshes.Add(mesh);

            // Load material
            Material mat = GraphicsManager.Materials.Load(material + ".material");

            model.Materials.Add(mat);
        }

        private void LoadSubMeshFaces(XElement subMeshFaces, int facesCount, Mesh mesh) {
            // Sized from the declared face count rather than from the number of face elements;
            // count=2 gives six slots.
            int[] indices = new int[3 * facesCount];

            int it = 0;

            // Each face writes its v1, v2 and v3 into consecutive slots, so face k fills indices
            // 3k to 3k+2; a missing attribute becomes 0.
            foreach (XElement face in subMeshFaces.Elements("face")) {
                indices[it++] = face.Attribute("v1").Value<int>(0);
                indices[it++] = face.Attribute("v2").Value<int>(0);
                indices[it++] = face.Attribute("v3").Value<int>(0);
            }

            // Written from offset 0 as ints, matching the DrawElementsType.UnsignedInt chosen when
            // the mesh was created.
            mesh.IndexBuffer.SetData(0, indices);
        }

        private void LoadSubMeshGeometry(XElement subMeshGeom, VertexFormat vertexFormat, int vertexCount, Mesh mesh) {
            // Creates an array of the format's concrete vertex type, so vertices can be filled
            // through IVertex without knowing that type at compile time.
            Array vertices = Array.CreateInstance(vertexFormat.VertexType, vertexCount);

            float maxRadius = 0f;

            foreach (XElement vertBuffer in subMeshGeom.Elements("vertexbuffer")) {
                // The index restarts at 0 for every vertexbuffer element, so several buffers fill
                // different attributes of the same vertices; one buffer with positions and another
                // with texcoords both address vertex i.
                int i = 0;

                foreach (XElement vertex in vertBuffer.Elements("vertex")) {
                    XElement position = vertex.Element("position");
                    XElement normal = vertex.Element("normal");
                    XElement tangent = vertex.Element("tangent");
                    XElement texCoord = vertex.Element("texcoord");
                    XElement colorDiffuse = vertex.Element("colour_diffuse");

                    // If the vertex type is a value type, GetValue yields a boxed copy, which is
                    // why the updated value is written back with SetValue below.
                    IVertex v = (IVertex)vertices.GetValue(i);

                    if (position != null) {
                        v.Position = XmlHelper.GetVector3(position, "x", "y", "z");
                        // The bounding radius is the largest distance of any position from the
                        // origin; positions (3,4,0) and (1,0,0) give 5.
                        maxRadius = Math.Max(maxRadius, v.Position.Length);
                    }

                    if (normal != null) {
                        v.Normal = XmlHelper.GetVector3(normal, "x", "y", "z");
                    }

                    if (tangent != null) {
                        v.Tangent = XmlHelper.GetVector4(tangent, "x", "y", "z", "w");
                    }

                    if (texCoord != null) {
                        v.TexCoords = XmlHelper.GetVector2(texCoord, "u", "v");
                    }

                    if (colorDiffuse != null) {
                        v.Color = XmlHelper.GetColor(colorDiffuse);
                    }

                    vertices.SetValue(v, i);

                    i++;
                }
            }

            // Stays 0 when no vertex has a position element.
            mesh.BoundingRadius = maxRadius;

            // Upload vertices to GPU.
            mesh.VertexBuffer.SetData(0, vertices);
        }

        private VertexFormat FindSuitableFormat(XElement subMeshGeom) {
            HashSet<VertexSemantics> semantics = new HashSet<VertexSemantics>();

            // Semantics are the union of the flags across all vertexbuffer elements, matching the
            // way geometry loading merges every buffer into one vertex array.
            foreach (XElement vertexBuffer in subMeshGeom.Elements("vertexbuffer")) {
                if (vertexBuffer.Attribute("positions").Value<bool>(false)) {
                    semantics.Add(VertexSemantics.Position);
                }

                if (vertexBuffer.Attribute("normals").Value<bool>(false)) {
                    semantics.Add(VertexSemantics.Normal);
                }

                if (vertexBuffer.Attribute("tangents").Value<bool>(false)) {
                    semantics.Add(VertexSemantics.Tangent);
                }

                // texture_coords is a count rather than a flag, and any value above 0 adds a
                // single TexCoord semantic.
                if (vertexBuffer.Attribute("texture_coords").Value<int>(0) > 0) {
                    semantics.Add(VertexSemantics.TexCoord);
                }

                if (vertexBuffer.Attribute("colours_diffuse").Value<bool>(false)) {
                    semantics.Add(VertexSemantics.Color);
                }
            }

            VertexFormat vertexFormat = VertexFormat.FromSemantics(semantics);

            // FromSemantics gives null when no known format matches the collected set, which is
            // reported as NotSupportedException.
            if (vertexFormat == null) {
                throw new NotSupportedException("No suitable vertex format found");
            }

            return vertexFormat;
        }
        #endregion Methods
    }
}
