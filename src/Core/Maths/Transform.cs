using OpenTK;

namespace MELDEREL.Core.Maths
{
  /// <summary>
  /// Represents a transformation from local space to world space or
  /// from the local space of one game object to the next.
  /// </summary>
  public class Transform
  {
    // Public properties

    /// <summary>
    /// The parent transform.
    /// </summary>
    public Transform Parent { get; set; }

    /// <summary>
    /// The transform's local position.
    /// </summary>
    public Vector3 LocalPosition { get; set; }

    /// <summary>
    /// The transform's local rotation.
    /// </summary>
    public Quaternion LocalRotation { get; set; }

    /// <summary>
    /// Recompose the transformation matrix.
    /// </summary>
    public Matrix4 Matrix
    {
      // Rebuilt on every access, walking up through all parents. Rotation is applied before
      // translation.
      get
      {
        Matrix4 result =
          Matrix4.CreateFromQuaternion(this.LocalRotation) *
          Matrix4.CreateTranslation(this.LocalPosition);

        if (this.Parent != null)
        {
          // OpenTK multiplies row vectors, so the local transform comes first and the parent's
          // follows: the local transform is expressed in the parent's space.
          result = result * this.Parent.Matrix;
        }

        return result;
      }
    }

    /// <summary>
    /// Recompose the inverse transformation matrix.
    /// </summary>
    public Matrix4 InvMatrix { get { return Matrix4.Invert(this.Matrix); } }

    /// <summary>
    /// The transform's position.
    /// </summary>
    public Vector3 Position
    {
      get { return Vector3.TransformPosition(Vector3.Zero, this.Matrix); }
      set
      {
        // Converts the world position into the parent's space, so the world position is kept if
        // the parent moves.
        Matrix4 parentInvMatrix = this.Parent != null ? this.Parent.InvMatrix : Matrix4.Identity;
        this.LocalPosition = Vector3.TransformPosition(value, parentInvMatrix);
      }
    }

    /// <summary>
    /// The transform's rotation.
    /// </summary>
    public Quaternion Rotation
    {
      get
      {
        Quaternion result = this.LocalRotation;

        if (this.Parent != null)
        {
          // Parent times local turns by the local rotation first, as Matrix does.
          result = this.Parent.Rotation * result;
        }

        return result;
      }
      set
      {
        this.LocalRotation = value;

        if (this.Parent != null)
        {
          // The inverse of Rotation's get. After setting, Rotation returns the given value.
          this.LocalRotation = Quaternion.Invert(this.Parent.Rotation) * this.LocalRotation;
        }
      }
    }

    /// <summary>
    /// The transform's right direction vector.
    /// </summary>
    public Vector3 Right
    {
      get { return Vector3.Transform(new Vector3(1.0f, 0.0f, 0.0f), this.Rotation); }
    }

    /// <summary>
    /// The transform's up direction vector.
    /// </summary>
    public Vector3 Up
    {
      get { return Vector3.Transform(new Vector3(0.0f, 1.0f, 0.0f), this.Rotation); }
    }

    /// <summary>
    /// The transform's forward direction vector.
    /// </summary>
    public Vector3 Forward
    {
      // Forward is negative Z, as in OpenGL.
      get { return Vector3.Transform(new Vector3(0.0f, 0.0f, -1.0f), this.Rotation); }
    }

    // Public functions

    /// <summary>
    /// Constructor.
    /// </summary>
    public Transform(Transform parent = null)
    {
      this.Parent = parent;
      this.LocalPosition = Vector3.Zero;
      this.LocalRotation = Quaternion.Identity;
    }

    /// <summary>
    /// Rotate to face the target by rotating around the up vector.
    /// </summary>
    public void LookAt(Vector3 target, Vector3 up)
    {
      // LookAt builds a view matrix, and its 3x3 part becomes this rotation. It uses the current
      // world position.
      Matrix3 orientation = new Matrix3(Matrix4.LookAt(this.Position, target, up));
      this.Rotation = Quaternion.FromMatrix(orientation);
    }

    /// <summary>
    /// Move to the origin and then rotate to face a target around the given up vector.
    /// </summary>
    public void LookAt(Vector3 origin, Vector3 target, Vector3 up)
    {
      // The position is set first, because the two-argument LookAt reads it.
      this.Position = origin;
      this.LookAt(target, up);
    }
  }
}
