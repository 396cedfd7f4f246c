using System;

namespace MELDEREL.Graphics
{
  /// <summary>
  /// Base graphics resource that requires a name or handle to function.
  /// </summary>
  public abstract class GraphicsNamedResource : GraphicsResource
  {
    // Member variables

    /// <summary>
    /// OpenGL handle.
    /// </summary>
    private int handle;

    // Public properties

    /// <summary>
    /// OpenGL handle.
    /// </summary>
    public int Handle
    {
      get
      {
        // Throws once disposed, so use after disposal fails here instead of reaching OpenGL.
        if (this.Disposed) { throw new ObjectDisposedException(this.GetType().Name); }

        return this.handle;
      }

      protected set { this.handle = value; }
    }

    // Public functions

    /// <summary>
    /// Return true if this resource can be disposed of.
    /// </summary>
    protected override bool AbleToDispose()
    {
      // GL objects can only be deleted while their context is current and alive.
      return GraphicsState.Context.IsCurrent && !GraphicsState.Context.IsDisposed;
    }
  }
}
