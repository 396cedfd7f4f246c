using OpenTK;

namespace MELDEREL.Core.Maths
{
  /// <summary>
  /// A sphere that contains all sides.
  /// </summary>
  public struct BoundingSphere
  {
    // Members
    
    /// <summary>
    /// Position.
    /// </summary>
    public Vector3 Position;

    /// <summary>
    /// Size.
    /// </summary>
    public float Radius;

    // Public functions

    /// <summary>
    /// Initialize a sphere.
    /// </summary>
    public BoundingSphere(Vector3 position, float radius)
    {
      this.Position = position;
      this.Radius = radius;
    }

    /// <summary>
    /// Returns true if the point is within the sphere.
    /// </summary>
    public bool TestPoint(Vector3 point)
    {
      // Uses squared lengths to avoid a square root. A point exactly on the surface is outside.
      return (point - this.Position).LengthSquared < this.Radius * this.Radius;
    }

    /// <summary>
    /// Returns true if the supplied sphere overlaps.
    /// </summary>
    public bool TestIntersection(BoundingSphere other)
    {
      // Spheres that only touch do not count as intersecting.
      return (other.Position - this.Position).Length < this.Radius + other.Radius;
    }
  }
}
