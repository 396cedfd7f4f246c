#version 440
#include "Common.glsl"
// Empties every GBuffer target and leaves the camera's clear colour where no geometry will be.
layout(location = 0) out vec4 oPosition;
layout(location = 1) out vec4 oNormal;
layout(location = 2) out vec4 oAlbedo;
layout(location = 3) out vec4 oBackground;

void main()
{
	oPosition = vec4(0.0);
	oNormal = vec4(0.0);
	oAlbedo = vec4(0.0);
	oBackground = vec4(uScene.ClearColor, 1.0);
	gl_FragDepth = 1.0;
}
