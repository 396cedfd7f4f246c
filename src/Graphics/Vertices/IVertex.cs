/*
 * Common vertex contract: a layout descriptor plus position, tangent, normal, texture coordinates
 * and color.
 */
using OpenTK;

namespace MELDEREL.Graphics.Vertices {
	public interface IVertex {
		VertexFormat Format { get; }

		Vector3 Position { get; set; }
        Vector4 Tangent { get; set; }
		Vector3 Normal { get; set; }

		Vector2 TexCoords { get; set; }
		Vector4 Color { get; set; }
	}
}
