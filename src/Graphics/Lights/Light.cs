/*
 * Holds a light's type, irradiance, radius and parameter vector with its own transform.
 */
using OpenTK;
using MELDEREL.Core.Maths;


namespace MELDEREL.Graphics.Lights
{
	public class Light
	{
		public int LightType { get; set; }
		public Transform Transform { get; private set; }
		public Vector3 Irradiance { get; set; }
		public float Radius { get; set; }
		public Vector3 Parameters { get; set; }
		/// <summary>
		/// Built anew on each read; a Radius of 5 gives a sphere of radius 10 at the transform
		/// position.
		/// </summary>
		public BoundingSphere BoundingSphere
			{ get { return new BoundingSphere(Transform.Position, 2f * Radius); } }


		public Light ()
		{
			Transform = new Transform(null);
		}
	}
}
