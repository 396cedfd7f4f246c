/*
 * Groups meshes with materials and reports the largest mesh bounding radius.
 */
using System.Collections.Generic;
using System.Linq;

using MELDEREL.Graphics.Materials;

namespace MELDEREL.Graphics.Models
{
    public class Model : GraphicsResource
    {
        public List<Material> Materials { get; private set; }

        public List<Mesh> Meshes { get; private set; }

        /// <summary>
        /// With no meshes, Max on the empty sequence throws InvalidOperationException.
        /// </summary>
        public float BoundingRadius { get { return Meshes.Select( m => m.BoundingRadius ).Max(); } }

        public Model()
        {
            Meshes = new List<Mesh>();
            Materials = new List<Material>();
        }
    }
}
