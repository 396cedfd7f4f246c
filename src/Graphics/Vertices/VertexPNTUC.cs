/*
 * Vertex struct carrying position, normal, tangent, texture coordinates and color as floats. Its
 * static constructor builds one VertexFormat shared by every instance, giving each field an
 * attribute index, component count and byte offset. VertexFormat's assembly scan picks that format
 * up through the Format property.
 */
using System.Runtime.InteropServices;

using OpenTK;
using OpenTK.Graphics.OpenGL;

namespace MELDEREL.Graphics.Vertices
{
	public struct VertexPNTUC : IVertex {
        static readonly VertexFormat format;
		public VertexFormat Format { get { return format; } }

		/// <summary>
		/// Field order fixes the layout: with packed floats the offsets are 0, 12, 24, 40 and 48,
		/// and the stride is 64. The field names are also passed as strings to OffsetOf, so
		/// renaming a field needs the same change below.
		/// </summary>
		public Vector3 position;
        public Vector3 normal;
        public Vector4 tangent;
        public Vector2 texCoords;
        public Vector4 color;

		public Vector3 Position { get { return position; } set { position = value; } }
		public Vector3 Normal { get { return normal; } set { normal = value; } }
        public Vector4 Tangent { get { return tangent; } set { tangent = value; } }
        public Vector2 TexCoords { get { return texCoords; } set { texCoords = value; } }
		public Vector4 Color { get { return color; } set { color = value; } }

        public VertexPNTUC(Vector3 position, Vector3 normal, Vector4 tangent, Vector2 texCoords, Vector4 color) {
			this.position = position;
            this.normal = normal;
            this.tangent = tangent;
            this.texCoords = texCoords;
            this.color = color;
		}

        static VertexPNTUC() {
            var type = typeof(VertexPNTUC);
            // The stride is computed once and given to every attribute, so each attribute agrees
            // with VertexFormat.Stride.
            var stride = Marshal.SizeOf(type);
            
            // Attribute indices 0 to 4 follow field order, and each component count matches its
            // vector's width.
            format = new VertexFormat(type,
                new VertexAttribute(0, VertexSemantics.Position, typeof(Vector3), 3, VertexAttribPointerType.Float, false, (int)Marshal.OffsetOf(type, "position"), stride),
                new VertexAttribute(1, VertexSemantics.Normal, typeof(Vector3), 3, VertexAttribPointerType.Float, false, (int)Marshal.OffsetOf(type, "normal"), stride),
                new VertexAttribute(2, VertexSemantics.Tangent, typeof(Vector4), 4, VertexAttribPointerType.Float, false, (int)Marshal.OffsetOf(type, "tangent"), stride),
                new VertexAttribute(3, VertexSemantics.TexCoord, typeof(Vector2), 2, VertexAttribPointerType.Float, false, (int)Marshal.OffsetOf(type, "texCoords"), stride),
                new VertexAttribute(4, VertexSemantics.Color, typeof(Vector4), 4, VertexAttribPointerType.Float, false, (int)Marshal.OffsetOf(type, "color"), stride)
            );
        }
    }
}
