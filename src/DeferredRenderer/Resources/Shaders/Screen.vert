#version 440
// The full-screen quad of VertexPU: clip-space corners and their texture coordinates.
layout(location = 0) in vec3 aPosition;
layout(location = 3) in vec2 aTexCoord;

out vec2 vTexCoord;

void main()
{
	vTexCoord = aTexCoord;
	gl_Position = vec4(aPosition.xy, 1.0, 1.0);
}
