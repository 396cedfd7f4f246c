#version 440
#include "Common.glsl"
#include "GBuffer.glsl"
// Screen-space reflections: the view ray is reflected about the surface and marched through the
// GBuffer; where it passes behind a stored surface, the image there is added, weighted by Fresnel.
const int Steps = 32;
const float StepLength = 0.1;

void main()
{
	vec4 image = texture(sImage, vTexCoord);
	vec4 position = texture(sPosition, vTexCoord);
	oColor = image;
	if (position.w == 0.0)
		return;
	vec3 normal = normalize(texture(sNormal, vTexCoord).xyz);
	vec3 view = normalize(position.xyz);
	vec3 ray = reflect(view, normal);
	float fresnel = 0.04 + 0.96 * pow(1.0 - max(dot(-view, normal), 0.0), 5.0);
	vec3 point = position.xyz;
	for (int i = 0; i < Steps; i++)
	{
		point += ray * StepLength;
		vec4 clip = uScene.Proj * vec4(point, 1.0);
		vec2 uv = clip.xy / clip.w * 0.5 + 0.5;
		if (clip.w <= 0.0 || any(lessThan(uv, vec2(0.0))) || any(greaterThan(uv, vec2(1.0))))
			break;
		vec4 stored = texture(sPosition, uv);
		if (stored.w > 0.0 && stored.z > point.z && stored.z - point.z < 0.3)
		{
			oColor = vec4(image.rgb + fresnel * texture(sImage, uv).rgb, image.a);
			break;
		}
	}
}
