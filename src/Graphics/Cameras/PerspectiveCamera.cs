/*
 * Perspective camera that stores its vertical field of view in degrees and builds a projection
 * matrix from it, the aspect ratio supplied per call and the inherited clip planes.
 */
using OpenTK;

namespace MELDEREL.Graphics.Cameras
{
    public class PerspectiveCamera : Camera
    {
        public float FieldOfView { get; set; }


        public PerspectiveCamera(
            float fov = 60.0f,
            float nearClipPlane = 0.1f,
            float farClipPlane = 100.0f,
            float viewportX = 0.0f,
            float viewportY = 0.0f,
            float viewportW = 1.0f,
            float viewportH = 1.0f) : base(nearClipPlane, farClipPlane,new Vector2(viewportX,viewportY), new Vector2(viewportW, viewportH))
        {
            this.FieldOfView = fov;
        }

        public override Matrix4 GetProjectionMatrix(float aspectRatio)
        {
            // FieldOfView is converted to radians here, and OpenTK throws if it falls outside 0 to
            // 180 degrees or if the clip planes are not positive with near below far.
            return Matrix4.CreatePerspectiveFieldOfView(MathHelper.DegreesToRadians(FieldOfView), aspectRatio, NearClipPlane, FarClipPlane);
        }
    }
}
