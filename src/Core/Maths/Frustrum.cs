using OpenTK;

namespace MELDEREL.Core.Maths
{
  /// <summary>  
  /// Represents a view frustrum for culling purposes.
  /// </summary>
  public class Frustrum
  {
    // Public properties

    /// <summary>
    /// Planes extracted to represent the frustrum.
    /// </summary>
    public Plane[] Planes { get; private set; }

    // Public functions

    /// <summary>
    /// Create an empty frustrum.
    /// </summary>
    public Frustrum()
    {
      // All six planes start zeroed. Any point has distance 0 to them, so it passes TestPoint.
      this.Planes = new Plane[6];
    }

    /// <summary>
    /// Create a new frustrum using the given planes.
    /// </summary>
    public Frustrum(Vector4 left, Vector4 right, Vector4 bottom,
      Vector4 top, Vector4 far, Vector4 near)
    {
      // The order left, right, bottom, top, far, near matches the indices that ExtractPlanes uses.
      this.Planes = new Plane[6];
      this.Planes[0] = new Plane(left);
      this.Planes[1] = new Plane(right);
      this.Planes[2] = new Plane(bottom);
      this.Planes[3] = new Plane(top);
      this.Planes[4] = new Plane(far);
      this.Planes[5] = new Plane(near);
    }

    /// <summary>
    /// Create a new frustrum using the given projection matrix.
    /// </summary>
    public Frustrum(Matrix4 projection)
    {
      this.Planes = new Plane[6];
      this.ExtractPlanes(projection);
    }

    /// <summary>
    /// Extracts frustrum planes from the given projection matrix.
    /// </summary>
    public void ExtractPlanes(Matrix4 projection)
    {
      // The rows combine the fourth column with each of the other columns, plus then minus. A
      // view-projection matrix gives world-space planes. The planes are not normalised, so
      // distances are only good for their sign.
      this.Planes[0] = new Plane(
        projection.M14 + projection.M11,
        projection.M24 + projection.M21,
        projection.M34 + projection.M31,
        projection.M44 + projection.M41
      );

      this.Planes[1] = new Plane(
        projection.M14 - projection.M11,
        projection.M24 - projection.M21,
        projection.M34 - projection.M31,
        projection.M44 - projection.M41
      );

      this.Planes[2] = new Plane(
        projection.M14 + projection.M12,
        projection.M24 + projection.M22,
        projection.M34 + projection.M32,
        projection.M44 + projection.M42
      );

      this.Planes[3] = new Plane(
        projection.M14 - projection.M12,
        projection.M24 - projection.M22,
        projection.M34 - projection.M32,
        projection.M44 - projection.M42
      );

      // Index 4 is the plus-third-column plane, to match the far slot in the other constructor.
      this.Planes[4] = new Plane(
        projection.M14 + projection.M13,
        projection.M24 + projection.M23,
        projection.M34 + projection.M33,
        projection.M44 + projection.M43
      );

      this.Planes[5] = new Plane(
        projection.M14 - projection.M13,
        projection.M24 - projection.M23,
        projection.M34 - projection.M33,
        projection.M44 - projection.M43
      );
    }

    /// <summary>
    /// Returns true if the frustrum contains this point.
    /// </summary>
    public bool TestPoint(Vector3 point)
    {
      for (int i = 0; i < 6; i++)
      {
        // A point exactly on a plane counts as inside.
        if (!this.Planes[i].PointInPlane(point))
        {
          return false;
        }
      }
      return true;
    }

    /// <summary>
    /// Returns true if the entire sphere is representable in the frustrum.
    /// </summary>
    public bool TestSphere(BoundingSphere sphere)
    {
      for (int i = 0; i < 6; i++)
      {
        // Because the planes are unnormalised, comparing against the radius is only exact when the
        // normals have unit length.
        if (this.Planes[i].DistanceToPlane(sphere.Position) <= -sphere.Radius)
        {
          return false;
        }
      }
      return true;
    }

    /// <summary>
    /// Returns true if the box intersects the frustum.
    /// </summary>
    public bool TestBox(BoundingBox aabb)
    {
      for (int i = 0; i < 6; i++)
      {
        // A box is rejected only when all eight corners are on or behind one plane. A box that
        // straddles plane edges can still pass.
        if (
          !(this.Planes[i].DistanceToPlane(aabb.Min.X, aabb.Min.Y, aabb.Min.Z) > 0) &&
          !(this.Planes[i].DistanceToPlane(aabb.Min.X, aabb.Min.Y, aabb.Max.Z) > 0) &&
          !(this.Planes[i].DistanceToPlane(aabb.Min.X, aabb.Max.Y, aabb.Min.Z) > 0) &&
          !(this.Planes[i].DistanceToPlane(aabb.Min.X, aabb.Max.Y, aabb.Max.Z) > 0) &&
          !(this.Planes[i].DistanceToPlane(aabb.Max.X, aabb.Min.Y, aabb.Min.Z) > 0) &&
          !(this.Planes[i].DistanceToPlane(aabb.Max.X, aabb.Min.Y, aabb.Max.Z) > 0) &&
          !(this.Planes[i].DistanceToPlane(aabb.Max.X, aabb.Max.Y, aabb.Min.Z) > 0) &&
          !(this.Planes[i].DistanceToPlane(aabb.Max.X, aabb.Max.Y, aabb.Max.Z) > 0)
        )
        {
          return false;
        }
      }
      return true;
    }
  }
}
