using System;
using System.Runtime.InteropServices;
using OpenTK.Graphics.OpenGL;

namespace MELDEREL.Graphics.Buffers
{
  /// <summary>
  /// Base class for all implemented buffers.
  /// </summary>
  public abstract class AbstractBuffer : GraphicsNamedResource
  {
    // Public properties

    /// <summary>
    /// Buffer target.
    /// </summary>
    public BufferTarget Target { get; private set; }

    /// <summary>
    /// Buffer usage hint.
    /// </summary>
    public BufferUsageHint UsageHint { get; private set; }

    /// <summary>
    /// Size of the buffer in bytes.
    /// </summary>
    public int SizeInBytes { get; private set; }

    /// <summary>
    /// Returns true if the buffer is currently mapped in memory.
    /// </summary>
    public bool Mapped { get { return this.Mapping != IntPtr.Zero; } }

    /// <summary>
    /// Returns a pointer to the allocated buffer memory.
    /// </summary>
    public IntPtr Mapping { get; private set; }

    /// <summary>
    /// Returns information about how the buffer can be accessed.
    /// </summary>
    public BufferAccess Access
    {
      // Reads the access policy from the driver on every call; it is not cached.
      get
      {
        int accessKind;
        GL.Ext.GetNamedBufferParameter(this.Handle, (ExtDirectStateAccess)BufferParameterName.BufferAccess, out accessKind);
        return (BufferAccess)accessKind;
      }
    }

    // Public functions

    /// <summary>
    /// Create a new buffer with the requested properties.
    /// </summary>
    public AbstractBuffer(BufferTarget target, BufferUsageHint usageHint, int sizeInBytes)
    {
      if (sizeInBytes <= 0) { throw new ArgumentOutOfRangeException("sizeInBytes"); }

      // The handle is created before Resize, because Resize allocates storage through this handle.
      this.Handle = GL.GenBuffer();
      this.Target = target;
      this.UsageHint = usageHint;
      // Resize allocates the storage with no data, so the contents start undefined.
      this.Resize(sizeInBytes);
    }

    /// <summary>
    /// Deletes the buffer and casues the resource manager to stop tracking it.
    /// </summary>
    protected override void Dispose(bool disposeManaged, bool disposeUnmanaged)
    {
      if (disposeUnmanaged)
      {
        // Only the unmanaged pass deletes the GL buffer. The base call still runs in both passes,
        // so the manager stops tracking this buffer.
        GL.DeleteBuffer(this.Handle);
      }

      base.Dispose(disposeManaged, disposeUnmanaged);
    }

    // Accessors

    /// <summary>
    /// Changes how much memory the buffer occupies.
    /// </summary>
    protected void Resize(int sizeInBytes)
    {
      if (sizeInBytes <= 0) { throw new ArgumentOutOfRangeException("sizeInBytes"); }

      this.SizeInBytes = sizeInBytes;
      // Re-specifying the data store throws away any earlier contents.
      GL.Ext.NamedBufferData(this.Handle, (IntPtr)this.SizeInBytes, IntPtr.Zero, this.UsageHint);
    }

    /// <summary>
    /// Copies data from the buffer to the specified memory address.
    /// </summary>
    protected void GetRawData(int offset, int length, IntPtr data)
    {
      if (data == IntPtr.Zero) { throw new ArgumentNullException("data"); }
      // An offset equal to the size is rejected, so even a zero-length read must start inside the
      // buffer.
      if (offset < 0 || offset >= this.SizeInBytes) { throw new ArgumentOutOfRangeException("offset"); }
      if (length > this.SizeInBytes) { throw new ArgumentOutOfRangeException("length"); }
      // Range check for the read. For example, a size of 256, offset 200 and length 64 gives 264
      // and is rejected.
      if (offset + length > this.SizeInBytes) { throw new ArgumentOutOfRangeException("length"); }

      GL.Ext.GetNamedBufferSubData(this.Handle, (IntPtr)offset, (IntPtr)length, data);
    }

    /// <summary>
    /// Copies data from the buffer to the given array.
    /// </summary>
    protected void GetRawData(int offset, Array data)
    {
      if (data == null) { throw new ArgumentNullException("data"); }

      Type elementType = data.GetType().GetElementType();
      // Uses the marshalled size of the element type, which must be blittable because the array is
      // pinned below.
      int elementSizeInBytes = Marshal.SizeOf(elementType);
      int dataLengthInBytes = elementSizeInBytes * data.Length;
      if (offset < 0 || offset >= this.SizeInBytes) { throw new ArgumentOutOfRangeException("offset"); }
      if (dataLengthInBytes > this.SizeInBytes) { throw new ArgumentOutOfRangeException("data"); }
      if (offset + dataLengthInBytes > this.SizeInBytes) { throw new ArgumentOutOfRangeException("data"); }

      // Pins the array so the GC cannot move it while OpenGL writes into its memory.
      GCHandle pin = GCHandle.Alloc(data, GCHandleType.Pinned);
      IntPtr pointer = pin.AddrOfPinnedObject();
      GL.Ext.GetNamedBufferSubData(this.Handle, (IntPtr)offset, (IntPtr)dataLengthInBytes, pointer);
      // If the GL call throws, the pin is never freed.
      pin.Free();
    }

    /// <summary>
    /// Copies data from the buffer to the given array.
    /// </summary>
    protected void GetRawData<T>(int offset, T[] data) where T : struct
    {
      if (data == null) { throw new ArgumentNullException("data"); }

      // The byte count is the marshalled element size times the array length. For example, 10
      // elements of 16 bytes read 160 bytes.
      int elementSizeInBytes = Marshal.SizeOf(default(T));
      int dataLengthInBytes = elementSizeInBytes * data.Length;
      if (offset < 0 || offset >= this.SizeInBytes) { throw new ArgumentOutOfRangeException("offset"); }
      if (dataLengthInBytes > this.SizeInBytes) { throw new ArgumentOutOfRangeException("data"); }
      if (offset + dataLengthInBytes > this.SizeInBytes) { throw new ArgumentOutOfRangeException("data"); }

      GL.Ext.GetNamedBufferSubData<T>(this.Handle, (IntPtr)offset, (IntPtr)dataLengthInBytes, data);
    }

    /// <summary>
    /// Copies data from the specified memory address to the buffer.
    /// </summary>
    protected void SetRawData(int offset, int length, IntPtr data)
    {
      if (data == IntPtr.Zero) { throw new ArgumentNullException("data"); }
      if (offset < 0 || offset >= this.SizeInBytes) { throw new ArgumentOutOfRangeException("offset"); }
      if (length > this.SizeInBytes) { throw new ArgumentOutOfRangeException("length"); }
      if (offset + length > this.SizeInBytes) { throw new ArgumentOutOfRangeException("length"); }

      // Uploads synchronously from the caller's memory, which can be reused after this returns.
      GL.Ext.NamedBufferSubData(this.Handle, (IntPtr)offset, (IntPtr)length, data);
    }

    /// <summary>
    /// Copies data from the given array to the buffer.
    /// </summary>
    protected void SetRawData(int offset, Array data)
    {
      if (data == null) { throw new ArgumentNullException("data"); }

      Type elementType = data.GetType().GetElementType();
      int elementSizeInBytes = Marshal.SizeOf(elementType);
      int dataLengthInBytes = elementSizeInBytes * data.Length;
      if (offset < 0 || offset >= this.SizeInBytes) { throw new ArgumentOutOfRangeException("offset"); }
      if (dataLengthInBytes > this.SizeInBytes) { throw new ArgumentOutOfRangeException("data"); }
      if (offset + dataLengthInBytes > this.SizeInBytes) { throw new ArgumentOutOfRangeException("data"); }

      // Pinned for the duration of the upload only.
      GCHandle pin = GCHandle.Alloc(data, GCHandleType.Pinned);
      IntPtr pointer = pin.AddrOfPinnedObject();
      GL.Ext.NamedBufferSubData(this.Handle, (IntPtr)offset, (IntPtr)dataLengthInBytes, pointer);
      pin.Free();
    }

    /// <summary>
    /// Copies data from the given array to the buffer.
    /// </summary>
    protected void SetRawData<T>(int offset, T[] data) where T : struct
    {
      if (data == null) { throw new ArgumentNullException("data"); }

      int elementSizeInBytes = Marshal.SizeOf(default(T));
      int dataLengthInBytes = elementSizeInBytes * data.Length;
      /* NOTE: Strongly typed managed arrays are pinned automatically. */
      if (offset < 0 || offset >= this.SizeInBytes) { throw new ArgumentOutOfRangeException("offset"); }
      if (dataLengthInBytes > this.SizeInBytes) { throw new ArgumentOutOfRangeException("data"); }
      if (offset + dataLengthInBytes > this.SizeInBytes) { throw new ArgumentOutOfRangeException("data"); }

      GL.Ext.NamedBufferSubData<T>(this.Handle, (IntPtr)offset, (IntPtr)dataLengthInBytes, data);
    }

    /// <summary>
    /// Copies data from the given array to the buffer using the array's
    /// own stride.
    /// </summary>
    protected unsafe void SetRawStreamData<T>(int offset, int stride, T[] data) where T : struct
    {
      if (data == null) { throw new ArgumentNullException("data"); }

      int item_count = data.Length;
      int item_size = Marshal.SizeOf(default(T));
      // The last item needs only its own size, not a full stride. For example, 4 items of 12 bytes
      // at stride 16 need 16 * 3 + 12 = 60 bytes. An empty array gives a negative total.
      int total_size = stride * (item_count - 1) + item_size;
      if (offset < 0 || offset >= this.SizeInBytes) { throw new ArgumentOutOfRangeException("offset"); }
      // The stride must hold a whole item, or items would overlap in the buffer.
      if (item_size > stride) { throw new ArgumentOutOfRangeException("stride"); }
      if (offset + total_size > this.SizeInBytes) { throw new ArgumentOutOfRangeException("data"); }

      // Maps only the target range, write-only. Map throws if the buffer is already mapped.
      IntPtr mapping = this.Map(offset, total_size, BufferAccessMask.MapWriteBit);
      GCHandle pin = GCHandle.Alloc(data, GCHandleType.Pinned);
      IntPtr input_ptr = pin.AddrOfPinnedObject();
      byte* dst = (byte*)mapping;
      byte* src = (byte*)input_ptr;
      // Copies each item to the start of its slot. Padding bytes between items are left as they
      // were.
      for (int item_offset = 0; item_offset < item_count; item_offset++)
      {
        for (int byte_offset = 0; byte_offset < item_size; byte_offset++)
        {
          dst[byte_offset] = src[byte_offset];
        }
        src += item_size;
        dst += stride;
      }
      pin.Free();
      // Unmapping is required before the GPU uses the buffer again. If the copy throws, the buffer
      // stays mapped.
      this.Unmap();
    }

    /// <summary>
    /// Maps the buffer's data store into memory.
    /// </summary>
    public IntPtr Map(int offset, int length, BufferAccessMask access)
    {
      if (offset < 0 || offset >= this.SizeInBytes) { throw new ArgumentOutOfRangeException("offset"); }
      if (length > this.SizeInBytes) { throw new ArgumentOutOfRangeException("length"); }
      if (offset + length > this.SizeInBytes) { throw new ArgumentOutOfRangeException("length"); }
      // A mapping that is already open must be unmapped first; a buffer cannot be mapped twice.
      if (this.Mapped) { throw new InvalidOperationException("Buffer is already mapped."); }

      this.Mapping = GL.Ext.MapNamedBufferRange(
        this.Handle,
        (IntPtr)offset,
        (IntPtr)length,
        access
      );

      // A null pointer from the driver means the mapping failed. The Mapped flag stays false.
      if (this.Mapping == IntPtr.Zero) { throw new InvalidOperationException("Unable to map buffer."); }

      return this.Mapping;
    }

    /// <summary>
    /// Unmaps a previously mapped buffer.
    /// </summary>
    public void Unmap()
    {
      if (!this.Mapped) { throw new InvalidOperationException("Buffer is not mapped."); }

      GL.Ext.UnmapNamedBuffer(this.Handle);
      // Clearing the pointer is what marks the buffer as unmapped.
      this.Mapping = IntPtr.Zero;
    }
  }
}
