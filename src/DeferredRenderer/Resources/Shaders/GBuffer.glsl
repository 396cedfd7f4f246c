// The GBuffer as RendererDeferred binds it: view-space position (w is 1 where there is geometry),
// view-space normal, albedo, what the clear pass left, and depth; the image being processed is on
// unit 0.
layout(binding = 0) uniform sampler2D sImage;
layout(binding = 1) uniform sampler2D sPosition;
layout(binding = 2) uniform sampler2D sNormal;
layout(binding = 3) uniform sampler2D sAlbedo;
layout(binding = 4) uniform sampler2D sBackground;
layout(binding = 5) uniform sampler2D sDepth;

in vec2 vTexCoord;
out vec4 oColor;
