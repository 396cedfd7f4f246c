/*
 * Builds a dictionary with one key for each value of an enum type, and maps every key to the same
 * default reference.
 */
using System;
using System.Collections.Generic;

namespace MELDEREL.Core.Helpers
{
    internal static class EnumHelper
    {
        public static Dictionary<TK, TV> CreateDictionary<TK, TV>(TV defaultValue = null)
            where TK : struct
            where TV : class
        {
            // The struct constraint still lets non-enum structs through, so the enum requirement
            // is checked at run time.
            if (!typeof(TK).IsEnum)
            {
                throw new ArgumentException("TK must be an enumerated type");
            }

            Dictionary<TK, TV> dictionary = new Dictionary<TK, TV>();

            foreach (TK key in Enum.GetValues(typeof(TK)))
            {
                dictionary[key] = defaultValue;
            }

            return dictionary;
        }
    }
}
