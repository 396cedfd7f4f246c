/*
 * Pairs a name and an optional model with a transform; the bounding sphere is rebuilt on each read
 * from the position and model radius, so it needs Model set.
 */
using MELDEREL.Core.Maths;
using MELDEREL.Graphics.Models;


namespace MELDEREL.Graphics
{
	public class Entity
	{
		public string Name { get; set; }
		public Transform Transform { get; private set; }
		public BoundingSphere BoundingSphere
			{ get { return new BoundingSphere(Transform.Position, Model.BoundingRadius); } }

		public Model Model { get; set; }


		public Entity (string name, Model model = null)
		{
			Name = name;
			Transform = new Transform(null);
			Model = model;
		}
	}
}
