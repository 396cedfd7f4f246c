using System;
using System.Runtime.InteropServices;
using OpenTK;
using OpenTK.Graphics.OpenGL;

namespace MELDEREL.Graphics.Vertices
{
    /// <summary>
    /// Implementing to a standard Vertex Per position and uvs only
    /// </summary>
    public struct VertexPU : IVertex
    {
        /// <summary>
        /// This is built once in the static constructor and shared by every VertexPU value.
        /// </summary>
        private static readonly VertexFormat format;

        /// <summary>
        /// The field names "position" and "texCoords" are looked up by string in Marshal.OffsetOf.
        /// Renaming them breaks the static constructor at runtime.
        /// </summary>
        public Vector3 position;
        public Vector2 texCoords;

        /// <summary>
        /// Format of this vertex representation containing the list and layout of the attribute fields.
        /// </summary>
        public VertexFormat Format { get { return format; } }

        /// <summary>
        /// Position of this vertex in local space.
        /// </summary>
        public Vector3 Position { get { return this.position; } set { this.position = value; } }

        /// <summary>
        /// Normal of this vertex in local space.
        /// Not supported by this VertexType. A runtime exception will be trown.
        /// </summary>
        public Vector3 Normal { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }

        /// <summary>
        /// Normalized vector representing the tangent of the surface at this vertex, and the 
        /// direction of the 'U' texture axis. The final W component is used by the hardware bitangnet calculations.
        /// Not supported by this VertexType. A runtime exception will be trown.
        /// </summary>
        public Vector4 Tangent { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }

        /// <summary>
        /// Surface 2D texture coordinates for this vertex.
        /// </summary>
        public Vector2 TexCoords { get { return this.texCoords; } set { this.texCoords = value; } }

        /// <summary>
        /// RGBA color values of this vertex. Each channel goes from [0 - 1] where 1 represents the color as the most luminant color represented in a 32bit back buffer.
        /// Not supported by this VertexType. A runtime exception will be trown.
        /// </summary>
        public Vector4 Color { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }


        public VertexPU(Vector3 position, Vector2 texCoords)
        {
            this.position = position;
            this.texCoords = texCoords;
        }

        static VertexPU()
        {
            var type = typeof(VertexPU);
            // The stride is the marshalled size of the whole struct, so any padding is included.
            var stride = Marshal.SizeOf(type);
            // The Position attribute uses index 0 and the TexCoord attribute uses index 3. Shaders
            // must bind to these attribute locations.
            format = new VertexFormat(type, new VertexAttribute[]
            {
                new VertexAttribute(0, VertexSemantics.Position,
                    typeof(Vector3), 3, VertexAttribPointerType.Float, false, (int)Marshal.OffsetOf(type, "position"),
                    stride),
                new VertexAttribute(3, VertexSemantics.TexCoord,
                    typeof(Vector2), 2, VertexAttribPointerType.Float, false, (int)Marshal.OffsetOf(type, "texCoords"),
                    stride),
            });
        }
    }
}
