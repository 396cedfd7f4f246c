#version 440
#include "Common.glsl"
#include "GBuffer.glsl"
// Screen-space ambient occlusion: points in the hemisphere over the surface are projected into the
// GBuffer, and those that lie behind the stored surface darken the image.
const int Samples = 16;
const float Radius = 0.5;

void main()
{
	vec4 image = texture(sImage, vTexCoord);
	vec4 position = texture(sPosition, vTexCoord);
	if (position.w == 0.0)
	{
		oColor = image;
		return;
	}
	vec3 normal = normalize(texture(sNormal, vTexCoord).xyz);
	float occlusion = 0.0;
	for (int i = 0; i < Samples; i++)
	{
		// A fixed spiral of directions, turned per pixel, flipped into the normal's hemisphere.
		float angle = 2.39996 * float(i) + 6.2831 * fract(sin(dot(gl_FragCoord.xy, vec2(12.9898, 78.233))) * 43758.5453);
		float z = 1.0 - (float(i) + 0.5) / float(Samples);
		vec3 direction = vec3(sqrt(1.0 - z * z) * vec2(cos(angle), sin(angle)), z);
		direction *= sign(dot(direction, normal));
		vec3 probe = position.xyz + direction * Radius * (float(i + 1) / float(Samples));
		vec4 clip = uScene.Proj * vec4(probe, 1.0);
		vec2 uv = clip.xy / clip.w * 0.5 + 0.5;
		vec4 stored = texture(sPosition, uv);
		float range = smoothstep(0.0, 1.0, Radius / abs(position.z - stored.z));
		occlusion += (stored.w > 0.0 && stored.z >= probe.z + 0.02) ? range : 0.0;
	}
	oColor = vec4(image.rgb * (1.0 - occlusion / float(Samples)), image.a);
}
