using System;
using System.Collections.Generic;
using MELDEREL.Graphics.Buffers;
using OpenTK.Graphics.OpenGL;

namespace MELDEREL.Graphics.Vertices
{
    /// <summary>
    /// VertexArray stores data going into the vertex shader. Can reference any buffer in the system.
    /// There can be more than one VertexArrayObject per mesh to store the stream data in different manners.
    /// </summary>
    public sealed class VertexArrayObject : GraphicsNamedResource
    {
        private struct AttributeState
        {
            public VertexAttribute attribute;
            public AbstractBuffer buffer;
        }

        /// <summary>
        /// Records every attachment in call order. Only Clear empties it.
        /// </summary>
        private List<AttributeState> attributes = new List<AttributeState>();

        /// <summary>
        /// Create a new empty Vertex Array Object managed automatically by current active Graphics Device.
        /// </summary>
        public VertexArrayObject()
        {
            this.Handle = GL.GenVertexArray();
        }

        #region DISPOSABLE METHODS

        /// <summary>
        /// Allows for this class to execute code before being garbage-collected.
        /// </summary>
        /// <param name="disposeManaged">True, if the managed resources should be disposed as well, otherwise false.</param>
        /// <param name="disposeUnmanaged">True, if the unmanaged resources should be disposed, otherwise false.</param>
        protected override void Dispose(bool disposeManaged, bool disposeUnmanaged)
        {
            if (disposeUnmanaged)
            {
                GL.DeleteVertexArray(Handle);
            }

            base.Dispose(disposeManaged, disposeUnmanaged);
        }

        #endregion DISPOSABLE METHODS

        /// <summary>
        /// Connect current Buffer as a Vertex Attribute Specification.
        /// </summary>
        /// <param name="buffer">Buffer to attach as a Vertex Attribute.</param>
        /// <param name="attribute">Representation of the  Vertex Attribute.</param>
        public void Attach(AbstractBuffer buffer, VertexAttribute attribute)
        {
            // The struct is assigned field by field, which is definite assignment of the local.
            AttributeState attributeState;
            attributeState.buffer = buffer;
            attributeState.attribute = attribute;
            attributes.Add(attributeState);

            // The attribute is enabled on this VAO handle directly through the Ext call, so
            // nothing needs to be bound.
            GL.Ext.EnableVertexArrayAttrib(this.Handle, attribute.AttributeIndex);
            // The offset is cast to IntPtr because GL takes it as a byte offset into the buffer.
            GL.Ext.VertexArrayVertexAttribOffset(this.Handle, buffer.Handle, attribute.AttributeIndex,
                                                 attribute.Components, attribute.ComponentsType, attribute.Normalized,
                                                 attribute.Stride, (IntPtr)attribute.Offset);
        }

        /// <summary>
        /// Connect current Buffer as a the list of Vertex Attribute Specification.
        /// </summary>
        /// <param name="buffer">Buffer to attach as a Vertex Attribute.</param>
        /// <param name="attributes">Representation of the list of Vertex Attributes.</param>
        public void Attach(AbstractBuffer buffer, VertexAttribute[] attributes)
        {
            // Every attribute is attached with the same buffer, which suits interleaved layouts
            // like VertexPU.
            foreach (VertexAttribute attribute in attributes)
            {
                Attach(buffer, attribute);
            }
        }

        /// <summary>
        /// Clear this Vertex Array Object, removing all the Vertex Attributes currently attached to.
        /// </summary>
        public void Clear()
        {
            // Every index up to the device maximum is disabled, including ones that were never
            // attached.
            for (int unit = 0; unit < GraphicsCapabilities.MaxVertexAttribs; ++unit)
            {
                GL.Ext.DisableVertexArrayAttrib(this.Handle, unit);
            }

            // Only the local record is emptied. The VAO handle itself is kept and can be reused.
            this.attributes.Clear();
        }
    }
}
