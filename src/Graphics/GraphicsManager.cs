/*
 * Process-wide home for the resource managers and for a set of live graphics resources. The static
 * constructor creates the managers and points each one, except the colorbuffer pool, at its folder
 * under Resources/. Register and Unregister maintain the set. Dispose tears down the managers
 * first and then disposes whatever is still registered.
 */
using System.Collections.Generic;
using System.Linq;

using MELDEREL.Graphics.Managers;

namespace MELDEREL.Graphics
{
    public static class GraphicsManager
    {
        private static HashSet<GraphicsResource> Resources = new HashSet<GraphicsResource>();

        public static MaterialManager Materials { get; private set; }

        public static ModelManager Models { get; private set; }

        public static ProgramManager Programs { get; private set; }

        public static TextureManager Textures { get; private set; }

        public static ColorbufferPool Colorbuffer { get; private set; }
        
        static GraphicsManager()
        {
            Materials = new MaterialManager();
            Models = new ModelManager();
            Programs = new ProgramManager();
            Textures = new TextureManager();
            Colorbuffer = new ColorbufferPool();

            Materials.BasePath = "Resources/Materials/";
            Models.BasePath = "Resources/Models/";
            Programs.BasePath = "Resources/Shaders/";
            Textures.BasePath = "Resources/Textures/";
        }

        /// <summary>
        /// Returns false when the resource is already registered, since the set holds each one
        /// once.
        /// </summary>
        public static bool Register( GraphicsResource resource )
        {
            return Resources.Add( resource );
        }

        public static bool Unregister( GraphicsResource resource )
        {
            return Resources.Remove( resource );
        }

        public static void Dispose()
        {
            Materials.Dispose();
            Models.Dispose();
            Programs.Dispose();
            Textures.Dispose();

            // A copy is iterated so that a resource's Dispose can change the set without breaking
            // the loop.
            foreach ( GraphicsResource r in Resources.ToArray() ) {
                r.Dispose( true );
            }
        }
    }
}
