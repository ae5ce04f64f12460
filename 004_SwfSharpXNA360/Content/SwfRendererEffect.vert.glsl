// SwfRendererEffect, vertex shader. stubs/tools/Mgfx declares vs_uniforms_vec4: ViewProj 0-3, World 4-7, TextureMat 8-11, OffsetScale 12
// (matrices as columns). vs_v0: position in twips, vs_v1: line offset; vTexCoord0: the fill's texture or gradient coordinates.
uniform vec4 posFixup;
attribute vec4 vs_v0;
attribute vec4 vs_v1;
varying vec4 vTexCoord0;
#define C vs_uniforms_vec4

void main()
{
	vec4 local = vec4(vs_v0.xy + vs_v1.xy * C[12].xy, 0.0, 1.0);
	vec4 world = vec4(dot(local, C[4]), dot(local, C[5]), dot(local, C[6]), dot(local, C[7]));
	vTexCoord0 = vec4(dot(local, C[8]), dot(local, C[9]), 0.0, 1.0);
	gl_Position = vec4(dot(world, C[0]), dot(world, C[1]), dot(world, C[2]), dot(world, C[3]));
	gl_Position.y = gl_Position.y * posFixup.y;
	gl_Position.xy += posFixup.zw * gl_Position.ww;
}
