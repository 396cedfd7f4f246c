#version 440
#include "Common.glsl"
// A diffuse surface: its colour times its texture. The DEFERRED variant writes the GBuffer; the
// other one is lit here by the lights of the current batch.
struct MaterialInfo
{
	vec4 Color;
	sampler2D Texture;
};

uniform MaterialInfo uMaterial;

in vec3 vPosition;
in vec3 vNormal;
in vec2 vTexCoord;

#ifdef OPTION_DEFERRED
layout(location = 0) out vec4 oPosition;
layout(location = 1) out vec4 oNormal;
layout(location = 2) out vec4 oAlbedo;
layout(location = 3) out vec4 oBackground;
#else
out vec4 oColor;
#endif

void main()
{
	vec3 albedo = uMaterial.Color.rgb * texture(uMaterial.Texture, vTexCoord).rgb;
	vec3 normal = normalize(vNormal);
#ifdef OPTION_DEFERRED
	oPosition = vec4(vPosition, 1.0);
	oNormal = vec4(normal, 0.0);
	oAlbedo = vec4(albedo, 1.0);
	oBackground = vec4(0.0);
#else
	oColor = vec4(ShadeLights(vPosition, normal, albedo), 1.0);
#endif
}
