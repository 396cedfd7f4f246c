/*
 * Reads OpenTK vectors from an element's per-component float attributes, whose names can be
 * overridden. It also reads a color from a space-separated "value" attribute.
 */
using System.Globalization;
using System.Xml.Linq;

using OpenTK;

using MELDEREL.Core.Extensions;

namespace MELDEREL.Core.Helpers
{
    public static class XmlHelper
    {
        /// <summary>
        /// A missing or unparsable attribute becomes 0 through Value&lt;float&gt;, so &lt;p
        /// x="2"/&gt; reads as (2, 0). A null element throws.
        /// </summary>
        public static Vector2 GetVector2(this XElement element, string x = "x", string y = "y")
        {
            return new Vector2(element.Attribute(x).Value<float>(), element.Attribute(y).Value<float>());
        }

        public static Vector3 GetVector3(this XElement element, string x = "x", string y = "y", string z = "z")
        {
            return new Vector3(element.Attribute(x).Value<float>(), element.Attribute(y).Value<float>(), element.Attribute(z).Value<float>());
        }

        public static Vector4 GetVector4(this XElement element, string x = "x", string y = "y", string z = "z", string w = "w")
        {
            return new Vector4(element.Attribute(x).Value<float>(), element.Attribute(y).Value<float>(), element.Attribute(z).Value<float>(), element.Attribute(w).Value<float>());
        }

        /// <summary>
        /// This one is a plain static method, unlike the extension methods above it.
        /// </summary>
        public static Vector4 GetColor(XElement element)
        {
            // Expects "r g b" or "r g b a", separated by single spaces, with dot decimals whatever
            // the locale. A missing attribute gives an empty string, so float.Parse throws.
            var split = element.Attribute("value").Value().Split(' ');
            // Alpha comes from the fourth token only when there are exactly four tokens; otherwise
            // it is 1, so "1 0.5 0" yields (1, 0.5, 0, 1). Fewer than three tokens throw on
            // indexing.
            return new Vector4(
                float.Parse(split[0], CultureInfo.InvariantCulture),
                float.Parse(split[1], CultureInfo.InvariantCulture),
                float.Parse(split[2], CultureInfo.InvariantCulture), split.Length == 4 ? float.Parse(split[3], CultureInfo.InvariantCulture) : 1f
            );
        }
    }
}
