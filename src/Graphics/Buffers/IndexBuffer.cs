/*
 * Wraps a GPU element array buffer of int indices and records the primitive and index type beside
 * it. Sizes and offsets are in bytes, four per index. Both accessors check only the starting index
 * and then pass the byte offset to the base buffer's raw read or write.
 */
using System;

using OpenTK.Graphics.OpenGL;

namespace MELDEREL.Graphics.Buffers
{
    public sealed class IndexBuffer : AbstractBuffer
    {
        public PrimitiveType Primitive { get; private set; }

        public int IndexCount { get; private set; }

        public DrawElementsType IndexType { get; private set; }

        /// <summary>
        /// Allocates 4 bytes per index, so 6 indices give a 24-byte buffer.
        /// </summary>
        public IndexBuffer( PrimitiveType primitive, int indexCount, DrawElementsType indexType, BufferUsageHint usageHint )
            : base( BufferTarget.ElementArrayBuffer, usageHint, 4 * indexCount )
        {
            if ( indexCount <= 0 ) {
                throw new ArgumentOutOfRangeException( "indexCount" );
            }

            Primitive = primitive;
            IndexCount = indexCount;
            IndexType = indexType;
        }

        public void GetData( int index, int[] data )
        {
            if ( data == null ) {
                throw new ArgumentNullException( "data" );
            }
            if ( index < 0 || index >= IndexCount ) {
                throw new ArgumentException( "index" );
            }
            // Index 3 becomes byte offset 12.
            GetRawData<int>( 4 * index, data );
        }

        public void SetData( int index, int[] data )
        {
            if ( data == null ) {
                throw new ArgumentNullException( "data" );
            }
            if ( index < 0 || index >= IndexCount ) {
                throw new ArgumentException( "index" );
            }
            SetRawData<int>( 4 * index, data );
        }
    }
}
