// Line material: the vertex colour, times the texture with DIFF.
#ifdef DIFF
uniform sampler2D Texture;
#endif

varying vec4 outColor;
varying vec2 outTexCoord;

void main()
{
#ifdef DIFF
    gl_FragColor = texture2D(Texture, outTexCoord) * outColor;
#else
    gl_FragColor = outColor;
#endif
}
