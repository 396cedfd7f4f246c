using OpenTK;

namespace MELDEREL.Core.Maths
{
  /// <summary>
  /// Represents a plane in two dimensional or three dimensional space.
  /// </summary>
  public struct Plane
  {
    // Members

    /// <summary>
    /// The normal.
    /// </summary>
    public Vector3 Normal;

    /// <summary>
    /// The distance to the plane along the normal.
    /// </summary>
    public float Distance;

    // Public functions

    /// <summary>
    /// Construct a plane using the coefficents of the general plane equation.
    /// </summary>
    public Plane(float x, float y, float z, float w)
    {
      // Stores a, b, c, d of ax + by + cz + d = 0. Nothing here normalises them.
      this.Normal = new Vector3(x, y, z);
      this.Distance = w;
    }
    /// <summary>
    /// Construct a plane from a normal and distance to the plane.
    /// </summary>
    public Plane(Vector3 normal, float distance)
    {
      this.Normal = normal;
      this.Distance = distance;
    }

    /// <summary>
    /// Construct a plane using a normal vector and a point in the plane.
    /// </summary>
    public Plane(Vector3 normal, Vector3 pointInPlane)
    {
      this.Normal = normal;
      // Chosen so the point gives a distance of zero. For example, normal (0,1,0) through (0,2,0)
      // gives -2.
      this.Distance = -Vector3.Dot(pointInPlane, normal);
    }

    /// <summary>
    /// Construct a plane from a vector containing the coefficents of the general plane equation.
    /// </summary>
    public Plane(Vector4 plane)
    {
      this.Normal = plane.Xyz;
      this.Distance = plane.W;
    }

    /// <summary>
    /// Return true if the point lies on the side of the plane the normal is pointing towards.
    /// </summary>
    public bool PointInPlane(float x, float y, float z)
    {
      return DistanceToPlane(x, y, z) >= 0;
    }

    /// <summary>
    /// Return true if the given point lies on the side of the plane the normal is pointing towards.
    /// </summary>
    public bool PointInPlane(Vector3 point)
    {
      return DistanceToPlane(point) >= 0;
    }

    /// <summary>
    /// Return the distance between the given point and the plane. Gives 0 if it is located on the plane.
    /// </summary>
    public float DistanceToPlane(Vector3 point)
    {
      // This is a signed, true distance only when the normal is unit length.
      return Vector3.Dot(point, this.Normal) + this.Distance;
    }

    /// <summary>
    /// Return the distance between the points and the plane. Gives 0 if it is located on the plane.
    /// </summary>
    public float DistanceToPlane(float x, float y, float z)
    {
      return x * this.Normal.X + y * this.Normal.Y + z * this.Normal.Z + this.Distance;
    }

    /// <summary>
    /// Return the point if projected on the plane.
    /// </summary>
    public Vector3 ProjectOntoPlane(float x, float y, float z)
    {
      return this.ProjectOntoPlane(new Vector3(x, y, z));
    }

    /// <summary>
    /// Return the point if projected on the plane.
    /// </summary>
    public Vector3 ProjectOntoPlane(Vector3 point)
    {
      // Correct projection only for a unit normal.
      return point - this.Normal * this.DistanceToPlane(point);
    }
  }
}
