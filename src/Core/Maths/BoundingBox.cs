using System;
using OpenTK;

namespace MELDEREL.Core.Maths
{
  /// <summary>
  /// Represents an axis aligned bounding box.
  /// </summary>
  public struct BoundingBox
  {
    // Members

    /// <summary>
    /// Minimum extents.
    /// </summary>
    public Vector3 Min;

    /// <summary>
    /// Maximum extents.
    /// </summary>
    public Vector3 Max;

    // Accessors

    /// <summary>
    /// Returns the center of the box.
    /// </summary>
    public Vector3 Center { get { return (this.Min + this.Max) * 0.5f; } }

    /// <summary>
    /// Returns the left most point on the box.
    /// </summary>
    public float Left { get { return this.Min.X; } }

    /// <summary>
    /// Returns the right most point on the box.
    /// </summary>
    public float Right { get { return this.Max.X; } }

    /// <summary>
    /// Returns the bottom most point on the box.
    /// </summary>
    public float Bottom { get { return this.Min.Y; } }

    /// <summary>
    /// Returns the top most point on the box.
    /// </summary>
    public float Top { get { return this.Max.Y; } }

    /// <summary>
    /// Returns the front most point on the box.
    /// </summary>
    public float Front { get { return this.Min.Z; } }

    /// <summary>
    /// Returns the Back most point on the box.
    /// </summary>
    public float Back { get { return this.Max.Z; } }

    // Public functions

    /// <summary>
    /// Initialize the box as a single point.
    /// </summary>
    public BoundingBox(Vector3 point)
    {
      // A box of zero size. It still contains its own point, because the tests include the edges.
      this.Min = this.Max = point;
    }

    /// <summary>
    /// Initialize the box as the smallest box that contains both points.
    /// </summary>
    public BoundingBox(Vector3 pointA, Vector3 pointB)
    {
      // The corners can be given in any order; Min and Max are found per axis.
      this.Min = new Vector3(
        Math.Min(pointA.X, pointB.X),
        Math.Min(pointA.Y, pointB.Y),
        Math.Min(pointA.Z, pointB.Z)
      );

      this.Max = new Vector3(
        Math.Max(pointA.X, pointB.X),
        Math.Max(pointA.Y, pointB.Y),
        Math.Max(pointA.Z, pointB.Z)
      );
    }

    /// <summary>
    /// Return true if the box contains the point.
    /// </summary>
    public bool TestPoint(Vector3 point)
    {
      // Boundaries count as inside.
      return
        point.X >= this.Min.X &&
        point.Y >= this.Min.Y &&
        point.Z >= this.Min.Z &&
        point.X <= this.Max.X &&
        point.Y <= this.Max.Y &&
        point.Z <= this.Max.Z;
    }

    /// <summary>
    /// Return true if the supplied bounding box overlaps.
    /// </summary>
    public bool TestIntersection(BoundingBox other)
    {
      // Overlap on every axis. Boxes that only touch count as intersecting.
      return
        !(other.Left > this.Right) &&
        !(other.Right < this.Left) &&
        !(other.Bottom > this.Top) &&
        !(other.Top < this.Bottom) &&
        !(other.Front > this.Back) &&
        !(other.Back < this.Front);
    }
  }
}
