/*
 * Describes a vertex struct's memory layout as attributes plus a byte stride, and keeps a static
 * registry of the layouts found in this assembly. The static constructor collects each vertex
 * struct's Format. Lookups then go by type, or by the set of semantics needed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace MELDEREL.Graphics.Vertices
{
    public sealed class VertexFormat
    {
        public static List<VertexFormat> AvailableFormats { get; private set; }
        public static Dictionary<Type, VertexFormat> FormatCache { get; private set; }

        public Type VertexType { get; private set; }
        public VertexAttribute[] VertexAttributes { get; private set; }
        public int Stride { get; private set; }

        static VertexFormat()
        {
            // Finds value types that implement an interface whose simple name is IVertex. Each
            // one's Format is read from a default instance, so the format must come from the
            // struct's static state.
            var types = System.Reflection.Assembly.GetExecutingAssembly().GetTypes().Where(m => m.IsValueType && m.GetInterface("IVertex") != null);
            AvailableFormats = new List<VertexFormat>();
            FormatCache = new Dictionary<Type, VertexFormat>();

            foreach (var type in types)
            {
                var v = (IVertex)Activator.CreateInstance(type);
                AvailableFormats.Add(v.Format);
                FormatCache.Add(type, v.Format);
            }
        }

        public VertexFormat(Type vertexType, params VertexAttribute[] attributes)
        {
            VertexType = vertexType;
            // The attributes are cloned so that later edits to the caller's array do not alter
            // this format.
            VertexAttributes = attributes.Clone() as VertexAttribute[];
            // Stride is the struct's unmanaged size, the byte distance between consecutive
            // vertices in a buffer.
            Stride = Marshal.SizeOf(vertexType);
        }

        public static VertexFormat FromSemantics(ICollection<VertexSemantics> semantics)
        {
            VertexFormat format = null;

            foreach (var available in AvailableFormats)
            {
                var match = true;
                foreach (var usage in semantics)
                {
                    if (!available.ContainsSemantics(usage))
                    {
                        match = false;
                        break;
                    }
                }

                // Among formats that hold every requested semantic, the smallest stride wins and
                // the first one found is kept on ties. An empty request matches all formats, and
                // no match returns null.
                if (match)
                {
                    if (format == null) { format = available; }
                    else if (format.Stride > available.Stride) { format = available; }
                }
            }

            return format;
        }

        public static VertexFormat FromType<T>() where T : IVertex
        {
            // An unregistered type throws KeyNotFoundException.
            return FormatCache[typeof(T)];
        }

        public static VertexFormat FromType(Type type)
        {
            if (type == null) { throw new ArgumentNullException("type"); }
            return FormatCache[type];
        }

        public bool ContainsSemantics(VertexSemantics semantics)
        {
            return VertexAttributes.Any(a => a.AttributeSemantics == semantics);
        }

        public VertexAttribute FindAttribute(VertexSemantics semantics)
        {
            // Throws when the semantic is absent, so check ContainsSemantics first.
            return VertexAttributes.Where(a => a.AttributeSemantics == semantics).First();
        }
    }
}
