using System;

using OpenTK;
using OpenTK.Graphics;

namespace MELDEREL.Core.Helpers
{
    /// <summary>
    /// Helpers that build vectors from colours and spherical positions.
    /// </summary>
    public static class Vector3Helper
    {
        /// <summary>
        /// Converts an Color4 object to a vector representing a color.
        /// </summary>
        /// <param name="color">The color to convert.</param>
        /// <returns>Returns a vector3 representing a color.</returns>
        public static Vector3 FromColor(Color4 color)
        {
            // Alpha is dropped.
            return new Vector3(color.R, color.G, color.B);
        }

        /// <summary>
        /// Converts an HSV color to an RGB color vector.
        /// </summary>
        /// <param name="h">The hue angle of the color.</param>
        /// <param name="s">The saturation of the color.</param>
        /// <param name="v">The value for the color.</param>
        /// <returns>Returns an RGB color vector.</returns>
        public static Vector3 FromHSV(float h, float s, float v)
        {
            return FromHSV(new Vector3(h, s, v));
        }

        /// <summary>
        /// Converts an HSV color to an RGB color vector.
        /// </summary>
        /// <param name="HSV">The HSV color to convert.</param>
        /// <returns>Returns an RGB color vector.</returns>
        public static Vector3 FromHSV(Vector3 HSV)
        {
            Vector3 RGBprime = Vector3.Zero;
            Vector3 RGB = Vector3.Zero;
            float Min, C, H, X;

            // C is chroma. Saturation and value are expected in 0 to 1, and hue in degrees.
            C = HSV.Y * HSV.Z;
            // H is the hue sector, 0 to 6. For example, 150 degrees gives H = 2.5, so green is at
            // C.
            H = (HSV.X % 360) / 60;
            // X is the second-largest component. At H = 2.5, X = C * (1 - |0.5 - 1|) = C / 2.
            X = C * (1f - Math.Abs((H % 2) - 1f));

            // A negative hue keeps its sign under %, so H is below 0 and the first branch is
            // taken.
            if (H < 1f)
            {
                RGBprime.X = C;
                RGBprime.Y = X;
            }
            else if (H < 2)
            {
                RGBprime.X = X;
                RGBprime.Y = C;
            }
            else if (H < 3)
            {
                RGBprime.Y = C;
                RGBprime.Z = X;
            }
            else if (H < 4)
            {
                RGBprime.Y = X;
                RGBprime.Z = C;
            }
            else if (H < 5)
            {
                RGBprime.X = X;
                RGBprime.Z = C;
            }
            else if (H <= 6)
            {
                RGBprime.X = C;
                RGBprime.Z = X;
            }

            // Adding Min lifts all channels so the largest one equals value.
            Min = HSV.Z - C;
            RGB.X = RGBprime.X + Min;
            RGB.Y = RGBprime.Y + Min;
            RGB.Z = RGBprime.Z + Min;

            return RGB;
        }

        /// <summary>
        /// Generates a random point on a sphere.
        /// </summary>
        /// <param name="radius">The radius of the sphere.</param>
        /// <param name="random">The random generator to use for randomization. Gives you greater control.</param>
        /// <returns>A random point on a sphere.</returns>
        public static Vector3 SphericalRandom(float radius, Random random)
        {
            // A height drawn evenly from -1 to 1 (the cosine of theta) and an even turn spread the
            // points evenly over the whole sphere.
            return SphericalCoordinates((float)(random.NextDouble() * 2.0 * Math.PI), (float)Math.Acos(random.NextDouble() * 2.0 - 1.0), radius);
        }

        /// <summary>
        /// Gets the spherical coordinates on a unit sphere.
        /// </summary>
        /// <param name="phi">Specifies the latitude of the coordiantes.</param>
        /// <param name="theta">Specifies the longitude of the coordinates.</param>
        /// <param name="radius">Specifies the radius of the sphere.</param>
        /// <returns>Returns spherical coordinates on a unit sphere.</returns>
        public static Vector3 SphericalCoordinates(float phi, float theta, float radius)
        {
            // Y is the polar axis: theta is measured from +Y, and phi turns in the XZ plane. Both
            // are in radians.
            Vector3 coords = new Vector3((float)(Math.Cos(phi) * Math.Sin(theta)), (float)Math.Cos(theta), (float)(Math.Sin(phi) * Math.Sin(theta)));
            return radius * coords;
        }
    }
}
