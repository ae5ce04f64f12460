// SwfRendererEffect, pixel shader. stubs/tools/Mgfx declares ps_uniforms_vec4: ColourXForm 0-1 (multiply, add), FillColour 2,
// GradientType 3 (0 linear, 1 radial), GradientCount 4, GradientColours 5-20, GradientRatios 21-36.
// Colour = FillTexture * FillColour * gradient ramp, then the colour transform.
uniform sampler2D ps_s0;
varying vec4 vTexCoord0;
#define C ps_uniforms_vec4

void main()
{
	vec2 uv = vTexCoord0.xy;
	float t = C[3].x > 0.5 ? length(uv) : uv.x * 0.5 + 0.5;
	vec4 ramp = C[5];
	for (int i = 1; i < 16; i++)
		if (float(i) < C[4].x && t > C[20 + i].x)
			ramp = mix(C[4 + i], C[5 + i], clamp((t - C[20 + i].x) / (C[21 + i].x - C[20 + i].x), 0.0, 1.0));
	gl_FragColor = texture2D(ps_s0, uv) * C[2] * ramp * C[0] + C[1];
}
