#version 440
#include "Common.glsl"
// The attributes of VertexPNTUC; position and normal go on in view space.
layout(location = 0) in vec3 aPosition;
layout(location = 1) in vec3 aNormal;
layout(location = 3) in vec2 aTexCoord;

out vec3 vPosition;
out vec3 vNormal;
out vec2 vTexCoord;

void main()
{
	vPosition = (uScene.ModelView * vec4(aPosition, 1.0)).xyz;
	vNormal = uScene.Normal * aNormal;
	vTexCoord = aTexCoord;
	gl_Position = uScene.ModelViewProj * vec4(aPosition, 1.0);
}
