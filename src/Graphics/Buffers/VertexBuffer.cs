/*
 * Wraps a GPU array buffer holding VertexCount vertices of one VertexFormat. Reads and writes take
 * a starting vertex index and reject an index outside [0, VertexCount). They also require the
 * caller's array element type to map to the buffer's own format. They then pass the byte offset
 * Stride × index to the base buffer's raw transfer. The System.Array overloads find the format
 * from the array's runtime element type, while the generic overloads get it from T at compile
 * time.
 */
using System;

using OpenTK.Graphics.OpenGL;

using MELDEREL.Graphics.Vertices;

namespace MELDEREL.Graphics.Buffers
{
    public sealed class VertexBuffer : AbstractBuffer
    {
        public int VertexCount { get; private set; }

        public VertexFormat VertexFormat { get; private set; }

        /// <summary>
        /// Buffer size is Stride × vertexCount bytes, so a 32-byte stride and 100 vertices give
        /// 3200 bytes.
        /// </summary>
        public VertexBuffer( VertexFormat vertexFormat, int vertexCount, BufferUsageHint usageHint )
            : base( BufferTarget.ArrayBuffer, usageHint, vertexFormat.Stride * vertexCount )
        {
            if ( vertexCount <= 0 ) {
                throw new ArgumentOutOfRangeException( "vertexCount" );
            }

            VertexFormat = vertexFormat;
            VertexCount = vertexCount;
        }

        public void GetData( int index, System.Array data )
        {
            if ( data == null ) {
                throw new ArgumentNullException( "data" );
            }
            if ( index < 0 || index >= VertexCount ) {
                throw new ArgumentException( "index" );
            }

            // GetElementType gives the type stored in the array, so an array of some vertex struct
            // yields that struct, which FromType maps to a format for comparison with the buffer's
            // own.
            Type dataType = data.GetType().GetElementType();
            if ( VertexFormat != VertexFormat.FromType( dataType ) ) {
                throw new ArgumentException( "Vertex formats mismatch." );
            }

            // With a 32-byte stride, vertex 10 starts at byte 320.
            GetRawData( VertexFormat.Stride * index, data );
        }

        public void GetData<T>( int index, T[] data ) where T : struct, IVertex
        {
            if ( data == null ) {
                throw new ArgumentNullException( "data" );
            }
            if ( index < 0 || index >= VertexCount ) {
                throw new ArgumentException( "index" );
            }
            // A T[] whose format differs from the buffer's is refused here, so the bytes are not
            // read back under another layout.
            if ( VertexFormat != VertexFormat.FromType<T>() ) {
                throw new ArgumentException( "Vertex formats mismatch." );
            }
            GetRawData<T>( VertexFormat.Stride * index, data );
        }

        public void SetData( int index, System.Array data )
        {
            if ( data == null ) {
                throw new ArgumentNullException( "data" );
            }
            if ( index < 0 || index >= VertexCount ) {
                throw new ArgumentException( "index" );
            }
            
            Type dataType = data.GetType().GetElementType();
            if ( VertexFormat != VertexFormat.FromType( dataType ) ) {
                throw new ArgumentException( "Vertex formats mismatch." );
            }
            
            SetRawData( VertexFormat.Stride * index, data );
        }

        public void SetData<T>( int index, T[] data ) where T : struct, IVertex
        {
            if ( data == null ) {
                throw new ArgumentNullException( "data" );
            }
            if ( index < 0 || index >= VertexCount ) {
                throw new ArgumentException( "index" );
            }
            if ( VertexFormat != VertexFormat.FromType<T>() ) {
                throw new ArgumentException( "Vertex formats mismatch." );
            }
            SetRawData<T>( VertexFormat.Stride * index, data );
        }
    }
}
