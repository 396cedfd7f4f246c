/*
 * Reads element and attribute values from LINQ to XML. When the node is missing, or when a typed
 * overload cannot convert the text, it returns a default given by the caller instead of failing.
 */
using System;
using System.ComponentModel;
using System.Xml.Linq;

namespace MELDEREL.Core.Extensions
{
    public static class XmlExtensions
    {
        /// <summary>
        /// Only a null element takes the default. An element that exists but is empty returns its
        /// empty text.
        /// </summary>
        public static String Value(this XElement xelement, String defaultValue = "")
        {
            if (xelement == null) { return defaultValue; }
            return xelement.Value;
        }

        public static T Value<T>(this XElement xelement, T defaultValue = default(T))
        {
            if (xelement == null) { return defaultValue; }

            T result;

            try
            {
                // This uses TypeDescriptor conversion with the invariant culture, so a float takes a
                // dot decimal separator whatever the locale.
                result = (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(xelement.Value);
            }
            catch
            {
                // Every conversion failure ends here, such as empty text or "abc" read as a float,
                // so the caller cannot tell bad data from an absent node.
                result = defaultValue;
            }

            return result;
        }

        public static String Value(this XAttribute xattribute, String defaultValue = "")
        {
            if (xattribute == null) { return defaultValue; }
            return xattribute.Value;
        }

        public static T Value<T>(this XAttribute xattribute, T defaultValue = default(T))
        {
            if (xattribute == null) { return defaultValue; }

            T result;

            try
            {
                result = (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(xattribute.Value);
            }
            catch
            {
                result = defaultValue;
            }

            return result;
        }
    }
}
