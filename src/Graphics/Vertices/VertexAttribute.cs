using System;
using System.Runtime.InteropServices;
using OpenTK.Graphics.OpenGL;

namespace MELDEREL.Graphics.Vertices
{
    /// <summary>
    /// A VertexAttribute represents a single element within a Vertex.
    /// </summary>
    public sealed class VertexAttribute
    {
        /// <summary>
        /// Unit storing the data for this vertex attribute in a vertex array.
        /// </summary>
        public int AttributeIndex { get; private set; }

        /// <summary>
        /// Semantic meaning of this attribute in the real world.
        /// </summary>
        public VertexSemantics AttributeSemantics { get; private set; }

        /// <summary>
        /// Specifies the data type of each element.
        /// </summary>
        public Type AttributeType { get; private set; }

        /// <summary>
        /// Specifies how many elements in a vertex the respective attribute has.
        /// </summary>
        public int Components { get; private set; }

        /// <summary>
        /// Specifies the data byte type of the respective attribute array.
        /// </summary>
        public VertexAttribPointerType ComponentsType { get; private set; }

        /// <summary>
        /// Specifies if the data must be normalized before accessing it by shader.
        /// </summary>
        public bool Normalized { get; private set; }

        /// <summary>
        /// Specifies the offset of the first vertex attribute of this type in a vertex.
        /// </summary>
        public int Offset { get; private set; }

        /// <summary>
        /// Size of the type acting as one element unit.
        /// </summary>
        public int SizeInBytes { get; private set; }

        /// <summary>
        /// Specifies the stride of the entire vertex.
        /// </summary>
        public int Stride { get; private set; }

        /// <summary>
        /// Create a new vertex attribute with the metadata description to send data
        /// from a single Vertex to GPU when using a data layout.
        /// </summary>
        /// <param name="attributeIndex">Unit storing the data for this vertex attribute in a vertex array.</param>
        /// <param name="attributeSemantics">Semantic meaning of this attribute in the real world.</param>
        /// <param name="attributeType">Specifies the data type of each element.</param>
        /// <param name="components">Specifies how many elements in a vertex the respective attribute has.</param>
        /// <param name="componentsType">Specifies the data byte type of the respective attribute array.</param>
        /// <param name="normalized">Specifies if the data must be normalized before accessing it by shader.</param>
        /// <param name="offset">Specifies the offset of the first vertex attribute of this type in a vertex.</param>
        /// <param name="stride">Specifies the stride of the entire vertex.</param>
        public VertexAttribute(int attributeIndex, VertexSemantics attributeSemantics, Type attributeType, int components,
                               VertexAttribPointerType componentsType, bool normalized, int offset, int stride)
        {
            this.AttributeIndex = attributeIndex;
            this.AttributeSemantics = attributeSemantics;
            this.AttributeType = attributeType;
            this.Components = components;
            this.ComponentsType = componentsType;
            this.Normalized = normalized;
            this.Offset = offset;
            this.Stride = stride;
            // SizeInBytes comes from the marshalled size of attributeType. For example, an OpenTK
            // Vector3 of three floats gives 12.
            this.SizeInBytes = Marshal.SizeOf(attributeType);
        }
    }
}
