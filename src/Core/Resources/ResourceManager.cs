using System;
using System.Collections.Generic;
using System.IO;

namespace MELDEREL.Core.Resources
{
  /// <summary>
  /// Base objcet that an engine resource manager inherits from.
  /// </summary>
  public abstract class ResourceManager<T> where T : Resource
  {
    /// <summary>
    /// Data about resources is stored.
    /// </summary>
    private class ResourceTracker
    {
      public String Name { get; set; }
      public T Resource { get; set; }
      public int RefCount { get; set; }
    }

    // Public properties

    /// <summary>
    /// Resource base directory.
    /// </summary>
    public string BasePath { get; set; }

    // Member variables

    /// <summary>
    /// Tracker indexed by name.
    /// </summary>
    private Dictionary<string, ResourceTracker> ResourcesByName;

    /// <summary>
    /// Tracker indexed by the resource.
    /// </summary>
    private Dictionary<T, ResourceTracker> ResourcesByRef;

    // Public functions
    
    /// <summary>
    /// Initialize a resource manager.
    /// </summary>
    public ResourceManager()
    {
      // Two indexes over the same trackers: by name for Load and by reference for Release.
      this.ResourcesByName = new Dictionary<string, ResourceTracker>();
      this.ResourcesByRef = new Dictionary<T, ResourceTracker>();
    }

    /// <summary>
    /// Dispose all resources.
    /// </summary>
    public void Dispose()
    {
      // Dispose all resources
      foreach (ResourceTracker tracker in this.ResourcesByName.Values)
      {
        // Disposes every tracked resource no matter what its count is. Both indexes are cleared
        // afterwards.
        tracker.Resource.Dispose(true);
      }

      // Clear the dictionaries
      this.ResourcesByName.Clear();
      this.ResourcesByRef.Clear();
    }

    /// <summary>
    /// Registers a created resource to be disposed of and tracked.
    /// </summary>
    public void Register(string name, T resource)
    {
      if (resource == null) { throw new ArgumentNullException("resource"); }
      if (resource.Disposed) { throw new ObjectDisposedException("resource"); }
      // Names must be unique. Registering the same resource under a second name throws in the
      // by-reference Add, after the by-name entry has already been added.
      if (this.ResourcesByName.ContainsKey(name)) { throw new ArgumentException("name"); }

      ResourceTracker tracker = new ResourceTracker();
      tracker.Name = name;
      tracker.Resource = resource;
      // Registering counts as the first reference.
      tracker.RefCount = 1;

      this.ResourcesByName.Add(name, tracker);
      this.ResourcesByRef.Add(resource, tracker);
    }

    /// <summary>
    /// Loads (or retrieves if already loaded) a resource.
    /// </summary> 
    public T Load(string name)
    {
      // Get the full path of the resource
      string filePath = Path.Combine(this.BasePath, name);

      // Maybe we already have this resource
      ResourceTracker tracker = null;
      // Looked up by name, not full path, so a change to BasePath does not reload a name that is
      // already cached.
      if (!this.ResourcesByName.TryGetValue(name, out tracker))
      {
        // If not in our list, let's load it
        try
        {
          // LoadFromFile is only called on a cache miss.
          T resource = this.LoadFromFile(filePath);
          this.Register(name, resource);
          return resource;
        }
        catch (Exception e)
        {
          // Rethrowing with throw e resets the exception's stack trace.
          throw e;
        }
      }
      else
      {
        // If resource is in our list, count the new holder and return it
        tracker.RefCount++;
        return tracker.Resource;
      }
    }

    /// <summary>
    /// Releases a resource. When all references are released, the resource 
    /// is disposed of.
    /// </summary>
    public void Release(T resource)
    {
      // Try to get tracker
      ResourceTracker tracker = null;
      if (this.ResourcesByRef.TryGetValue(resource, out tracker))
      {
        // Found it. Decrement the reference counter. If 0, 
        // delete resource
        if (--tracker.RefCount == 0)
        {
          // Both indexes are cleared before disposal so the name can be loaded again.
          ResourcesByName.Remove(tracker.Name);
          ResourcesByRef.Remove(tracker.Resource);
          resource.Dispose();
        }
      }
      else
      {
        // Releasing a resource this manager does not track throws.
        throw new ArgumentException("resource");
      }
    }

    /// <summary>
    /// Loads a resource from file. Implemented for every type of resource.
    /// </summary>
    protected abstract T LoadFromFile(string filePath);
  }
}
