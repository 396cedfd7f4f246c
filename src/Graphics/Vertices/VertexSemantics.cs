/*
 * The attribute roles a vertex layout can hold, matched when choosing a format.
 */
namespace MELDEREL.Graphics.Vertices
{
    public enum VertexSemantics
    {
        Position,
        Normal,
        Tangent,
        TexCoord,
        Color
    }
}
