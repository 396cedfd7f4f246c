/*
 * Orthographic camera whose projection keeps a fixed vertical extent of OrthoSize world units and
 * widens it by the viewport aspect ratio that the renderer passes in.
 */
using OpenTK;

namespace MELDEREL.Graphics.Cameras
{
    public class OrthographicCamera : Camera
    {
        public float OrthoSize { get; set; }

        public OrthographicCamera(
            float orthoSize = 1.0f,
            float nearClipPlane = 0.1f,
            float farClipPlane = 100.0f,
            float viewportX = 0.0f,
            float viewportY = 0.0f,
            float viewportW = 1.0f,
            float viewportH = 1.0f) : base(nearClipPlane, farClipPlane, new Vector2(viewportX,viewportY), new Vector2(viewportW, viewportH))
        {
            this.OrthoSize = orthoSize;
        }
        public override Matrix4 GetProjectionMatrix(float aspectRatio)
        {
            // Width is OrthoSize times aspect, so OrthoSize 2 at aspect 1.5 gives a 3 by 2 unit
            // volume centred on the view axis.
            return Matrix4.CreateOrthographic(OrthoSize * aspectRatio, OrthoSize, NearClipPlane, FarClipPlane);
        }
    }
}
