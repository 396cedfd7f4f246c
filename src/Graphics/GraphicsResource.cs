using MELDEREL.Core.Resources;

namespace MELDEREL.Graphics
{
  /// <summary>
  /// Base graphics resource.
  /// </summary>
  public abstract class GraphicsResource : Resource
  {
    // Public functions
    
    /// <summary>
    /// Create a new graphics resource.
    /// </summary>
    public GraphicsResource()
    {
      // Every graphics resource is tracked as soon as it is built, so GraphicsManager.Dispose can
      // reach it.
      GraphicsManager.Register(this);
    }

    /// <summary>
    /// Frees unmanaged resources and performs additional clean up steps.
    /// </summary>
    protected override void Dispose(bool disposeManaged, bool disposeUnmanaged)
    {
      // Only unregisters. Subclasses free their own handles before calling this.
      GraphicsManager.Unregister(this);
    }
  }
}
