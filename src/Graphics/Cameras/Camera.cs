using System;
using System.Drawing;
using MELDEREL.Core.Maths;
using OpenTK;
using OpenTK.Graphics;

namespace MELDEREL.Graphics.Cameras
{
  /// <summary>
  /// Base class for cameras.
  /// </summary>
  public abstract class Camera
  {
    // Public properties

    /// <summary>
    /// Transform in space.
    /// </summary>
    public Transform Transform { get; private set; }

    /// <summary>
    /// View matrix.
    /// </summary>
    public Matrix4 ViewMatrix { get { return this.Transform.InvMatrix; } }

    /// <summary>
    /// Viewport coords.
    /// </summary>
    public Vector2 ViewportCoords { get; set; }

    /// <summary>
    /// Viewport size.
    /// </summary>
    public Vector2 ViewportSize { get; set; }

    /// <summary>
    /// Near clip plane plane.
    /// </summary>
    public float NearClipPlane { get; set; }

    /// <summary>
    /// Far clip plane plane.
    /// </summary>
    public float FarClipPlane { get; set; }

    /// <summary>
    /// Clear color.
    /// </summary>
    public Color4 ClearColor { get; set; }

    // Public functions

    /// <summary>
    /// Initialize a camera.
    /// Viewport cordinates and size specify how much space the camera
    /// occupies on a viewport. They are specified between 0.0 and 1.0.
    /// (0, 0) is the bottom left corner of the viewport.
    /// </summary>
    public Camera(
      float nearClipPlane,
      float farClipPlane,
      Vector2 viewportCoords,
      Vector2 viewportSize
    )
    {
      // Each camera owns a fresh transform, placed at the origin.
      this.Transform = new Transform();
      this.NearClipPlane = nearClipPlane;
      this.FarClipPlane = farClipPlane;
      this.ViewportCoords = viewportCoords;
      this.ViewportSize = viewportSize;
    }

    /// <summary>
    /// Retrieves the cameras viewport dimensions in screen coordinates.
    /// </summary>
    public Rectangle GetViewportRectangle(int screenWidth, int screenHeight)
    {
      // Each value is rounded up. For example, 640 wide with X 0.5 gives 320, and a 0.333 fraction
      // of 640 gives 214.
      return new Rectangle(
        (int)Math.Ceiling(screenWidth * ViewportCoords.X),
        (int)Math.Ceiling(screenHeight * ViewportCoords.Y),
        (int)Math.Ceiling(screenWidth * ViewportSize.X),
        (int)Math.Ceiling(screenHeight * ViewportSize.Y)
      );
    }

    /// <summary>
    /// Manually build a three dimensional transformation that
    /// transforms normalized device coordinates into screen space.
    /// </summary>
    public Matrix3 GetViewportMatrix()
    {
      // Scale is on the diagonal and offset in the third column, so the matrix acts on homogeneous
      // 2D points whose third component is 1.
      return new Matrix3(
        ViewportSize.X, 0.0f, ViewportCoords.X,
        0.0f, ViewportSize.Y, ViewportCoords.Y,
        0.0f, 0.0f, 1.0f
      );
    }

    /// <summary>
    /// Returns the projection matrix that is used to render the scene.
    /// </summary>
    public abstract Matrix4 GetProjectionMatrix(float aspectRatio);
  }
}
