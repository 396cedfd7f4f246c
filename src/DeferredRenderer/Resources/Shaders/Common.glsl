// Declarations shared by the engine's shaders: the uniforms that Renderer sets, and the light
// model that the deferred light pass and the forward material share.
struct SceneInfo
{
	float Time;
	mat4 Model;
	mat4 View;
	mat4 Proj;
	mat4 ViewProj;
	mat4 ModelView;
	mat4 ModelViewProj;
	mat3 Normal;
	mat3 ViewNormal;
	float NearClipPlane;
	float FarClipPlane;
	vec2 PixelSize;
	vec3 ClearColor;
};

struct AmbientLightInfo
{
	vec3 Sky;
	vec3 Ground;
	vec3 Up;
};

// Position is in view space with the light type in w; Parameters.x is the radius.
struct LightInfo
{
	vec4 Position;
	vec3 Normal;
	vec3 Tangent;
	vec3 Irradiance;
	vec4 Parameters;
};

uniform SceneInfo uScene;
uniform AmbientLightInfo uAmbientLight;
uniform LightInfo uLight[8];
uniform int uNumLights;

// Diffuse light that reaches a view-space point: type 0 shines along its normal from afar, every
// other type from its position, fading out to nothing at its radius. A light whose position is
// not a number (a light that looks along its up vector has none) fails the range test and adds
// nothing.
vec3 ShadeLights(vec3 position, vec3 normal, vec3 albedo)
{
	vec3 result = vec3(0.0);
	for (int i = 0; i < uNumLights; i++)
	{
		bool directional = int(uLight[i].Position.w) == 0;
		vec3 toLight = directional ? -uLight[i].Normal : uLight[i].Position.xyz - position;
		float distance = directional ? 0.0 : length(toLight);
		if (directional || distance < uLight[i].Parameters.x)
		{
			float fade = 1.0 - distance / uLight[i].Parameters.x;
			float attenuation = directional ? 1.0 : fade * fade / (1.0 + distance * distance);
			float lambert = max(dot(normal, normalize(toLight)), 0.0);
			result += albedo * uLight[i].Irradiance * lambert * attenuation;
		}
	}
	return result;
}
