/*
 * Turns space-separated hexadecimal words into floats by reading each word as the raw bits of a
 * 32-bit float. It then fills OpenTK vectors from the leading values.
 */
using System;

using OpenTK;

namespace MELDEREL.Core.Helpers
{
    public static class StringHelper
    {
        public static bool ConvertHexFloats(string input, ref float[] output)
        {
            try
            {
                var splits = input.Split(' ');
                if (splits.Length == 0) { return false; }
                
                output = new float[splits.Length];
                for (int i = 0; i < splits.Length; i++) {
                    // Parses up to eight hex digits. Passing the same integer's bytes to ToSingle
                    // reinterprets the bits, so "3F800000" gives 1.0f.
                    var number = Convert.ToInt32(splits[i], 16);
                    var numberBytes = BitConverter.GetBytes(number);

                    output[i] = BitConverter.ToSingle(numberBytes, 0);
                }

                return true;
            }
            catch
            {
                // Double spaces, non-hex text or too many digits throw, so the whole parse fails
                // and the output array is set to null.
                output = null;
                return false;
            }
        }

        public static bool ConvertHexFloats(string input, ref Vector3 vector)
        {
            float[] converted = null;

            // Values beyond the needed count are ignored. On failure the vector is left unchanged.
            if (ConvertHexFloats(input, ref converted) && converted.Length >= 3)
            {
                vector.X = converted[0];
                vector.Y = converted[1];
                vector.Z = converted[2];

                return true;
            }

            return false;
        }

        public static bool ConvertHexFloats(string input, ref Vector2 vector)
        {
            float[] converted = null;

            if (ConvertHexFloats(input, ref converted) && converted.Length >= 2)
            {
                vector.X = converted[0];
                vector.Y = converted[1];

                return true;
            }

            return false;
        }
    }
}
