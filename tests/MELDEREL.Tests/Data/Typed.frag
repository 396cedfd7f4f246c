// A comment before #version, and includes that only comments name: /* #include "Missing.glsl" */
#version 440
#include "Typed.glsl"
// #include "Missing.glsl"
out vec4 oColor;
void main() { oColor = Included(); }
