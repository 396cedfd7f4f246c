using System;
using System.Runtime.InteropServices;
using OpenTK.Graphics.OpenGL;

namespace MELDEREL.Graphics.Buffers
{
  /// <summary>
  /// Uniform buffer.
  /// </summary>
  public sealed class UniformBuffer<T> : AbstractBuffer where T : struct
  {
    // Public properties

    /// <summary>
    /// The number of data elements the buffer can hold.
    /// </summary>
    public int Count { get; private set; }

    /// <summary>
    /// The distance in bytes between data elements.
    /// </summary>
    public int Stride { get; private set; }

    // Public functions

    /// <summary>
    /// Creates a uniform buffer with the requested capacity.
    /// </summary>
    public UniformBuffer(int count, BufferUsageHint usageHint = BufferUsageHint.StreamDraw)
      : this(count, Marshal.SizeOf(typeof(T)), usageHint)
    {
    }

    /// <summary>
    /// Creates a uniform buffer with the requested capacity.
    /// </summary>
    public UniformBuffer(int count, int stride, BufferUsageHint usageHint = BufferUsageHint.StreamDraw)
      : base(BufferTarget.UniformBuffer, usageHint, count * stride)
    {
      // This check runs after the base constructor. A count of zero or less is normally caught
      // first by the size check there; if count times stride overflows, the size check throws
      // instead.
      if (count <= 0) { throw new ArgumentOutOfRangeException("count"); }

      this.Count = count;
      // The stride may be larger than the element size, to meet alignment rules; SetData and
      // GetData place each element at its stride.
      this.Stride = stride;
    }

    // Accessors

    /// <summary>
    /// Changes how much memory (in items) the buffer occupies.
    /// </summary>
    public void Resize(int count)
    {
      if (count <= 0) { throw new ArgumentOutOfRangeException("count"); }

      // Resizing throws away the existing contents.
      base.Resize(Stride * count);
      this.Count = count;
    }

    /// <summary>
    /// Copies data from the buffer to the given array.
    /// </summary>
    public void GetData(int index, T[] data)
    {
      if (data == null) { throw new ArgumentNullException("data"); }
      if (index < 0 || index >= this.Count) { throw new ArgumentException("index"); }

      // The byte offset is the stride times the index, for example index 3 at stride 64 gives byte
      // 192. Each element is then read from its own stride.
      var item = new T[1];
      for (int i = 0; i < data.Length; i++)
      {
        this.GetRawData<T>(this.Stride * (index + i), item);
        data[i] = item[0];
      }
    }

    /// <summary>
    /// Copies data from the given array to the buffer.
    /// </summary>
    public void SetData(int index, T[] data)
    {
      if (data == null) { throw new ArgumentNullException("data"); }
      if (index < 0 || index >= this.Count) { throw new ArgumentException("index"); }

      // The data runs from the index onwards. Writes past the end are rejected by the base class,
      // not by this method.
      this.SetRawStreamData<T>(this.Stride * index, this.Stride, data);
    }
  }
}
