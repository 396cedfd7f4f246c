#version 440
layout(binding = 0) uniform sampler2D sImage;
in vec2 vTexCoord;
out vec4 oColor;

void main()
{
	oColor = texture(sImage, vTexCoord);
}
