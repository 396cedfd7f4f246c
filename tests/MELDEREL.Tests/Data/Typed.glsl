vec4 Included() { return vec4(1.0); }
