// The shader demo's effect. One point goes in; the geometry shader turns it into a cube, turned by
// c_rotation and breathing with c_time, and the pixel shader lights its faces.
cbuffer Special
{
	float c_time;
	float4x4 c_rotation;
};

struct VSOutput
{
	float4 Position : SV_POSITION;
};

struct GSOutput
{
	float4 Position : SV_POSITION;
	float3 Normal : NORMAL;
};

VSOutput VS(uint id : SV_VertexID)
{
	VSOutput output;
	output.Position = float4(0.0, 0.0, 0.0, 1.0);
	return output;
}

// Each face of the cube is a strip of four corners around its normal.
static const float3 FaceNormals[6] = { float3(1, 0, 0), float3(-1, 0, 0), float3(0, 1, 0), float3(0, -1, 0), float3(0, 0, 1), float3(0, 0, -1) };
static const float3 FaceAxes[6] = { float3(0, 1, 0), float3(0, -1, 0), float3(0, 0, 1), float3(0, 0, -1), float3(1, 0, 0), float3(-1, 0, 0) };
static const float2 Corners[4] = { float2(-1, -1), float2(1, -1), float2(-1, 1), float2(1, 1) };

[maxvertexcount(24)]
void GS(point VSOutput input[1], inout TriangleStream<GSOutput> stream)
{
	float size = 0.4 + 0.05 * sin(2.0 * c_time);
	for (int face = 0; face < 6; face++)
	{
		float3 normal = FaceNormals[face];
		float3 u = FaceAxes[face];
		float3 v = cross(normal, u);
		for (int corner = 0; corner < 4; corner++)
		{
			float3 position = size * (normal + Corners[corner].x * u + Corners[corner].y * v);
			GSOutput output;
			output.Position = input[0].Position + mul(float4(position, 0.0), c_rotation);
			output.Position.z = 0.5 + 0.5 * output.Position.z;
			output.Normal = mul(float4(normal, 0.0), c_rotation).xyz;
			stream.Append(output);
		}
		stream.RestartStrip();
	}
}

float4 PS(GSOutput input) : SV_TARGET
{
	float light = saturate(dot(normalize(input.Normal), normalize(float3(-0.4, 0.6, -1.0))));
	return float4((0.2 + 0.8 * light) * float3(0.2, 0.5, 1.0), 1.0);
}

technique ShaderDemo
{
	pass P0
	{
		Profile = 10.1;
		VertexShader = VS;
		GeometryShader = GS;
		PixelShader = PS;
	}
}
