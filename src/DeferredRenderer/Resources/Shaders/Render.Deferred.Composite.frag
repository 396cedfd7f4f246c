#version 440
#include "Common.glsl"
#include "GBuffer.glsl"
// The ambient variant writes the hemisphere light and the clear pass's colour; the other one adds
// the current batch of lights.
void main()
{
	vec4 position = texture(sPosition, vTexCoord);
	vec3 normal = normalize(texture(sNormal, vTexCoord).xyz + vec3(0.0, 0.0, 1e-6));
	vec3 albedo = texture(sAlbedo, vTexCoord).rgb;
#ifdef OPTION_AMBIENT_PASS
	float up = 0.5 + 0.5 * dot(normal, uAmbientLight.Up);
	vec3 ambient = albedo * mix(uAmbientLight.Ground, uAmbientLight.Sky, up);
	oColor = vec4(ambient * position.w + texture(sBackground, vTexCoord).rgb, 1.0);
#else
	oColor = vec4(position.w > 0.0 ? ShadeLights(position.xyz, normal, albedo) : vec3(0.0), 1.0);
#endif
}
