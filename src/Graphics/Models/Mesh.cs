/*
 * Holds one drawable piece of geometry: an index buffer, a vertex buffer laid out by the given
 * format, and a vertex array object describing that layout. Both buffers get the same usage hint,
 * DynamicDraw when isDynamic is set and StaticDraw otherwise. BoundingRadius is left for the
 * caller to set.
 */
using OpenTK.Graphics.OpenGL;

using MELDEREL.Graphics.Buffers;
using MELDEREL.Graphics.Vertices;

namespace MELDEREL.Graphics.Models
{
    public class Mesh : GraphicsResource
    {
        public VertexFormat VertexFormat { get; private set; }

        public VertexBuffer VertexBuffer { get; private set; }

        public IndexBuffer IndexBuffer { get; private set; }

        public VertexArrayObject VertexArray { get; private set; }

        public float BoundingRadius { get; set; }

        public Mesh( VertexFormat vertexFormat, int vertexCount, PrimitiveType primitive, int indexCount, DrawElementsType indexType, bool isDynamic )
        {
            VertexFormat = vertexFormat;
            var hint = isDynamic ? BufferUsageHint.DynamicDraw : BufferUsageHint.StaticDraw;
            IndexBuffer = new IndexBuffer( primitive, indexCount, indexType, hint );
            VertexBuffer = new VertexBuffer( vertexFormat, vertexCount, hint );
            VertexArray = new VertexArrayObject();
            VertexArray.Attach( VertexBuffer, VertexFormat.VertexAttributes );
        }
    }
}
