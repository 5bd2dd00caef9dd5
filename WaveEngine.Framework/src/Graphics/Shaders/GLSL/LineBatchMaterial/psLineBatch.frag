// Line batch: the vertex colour.
varying vec4 outColor;

void main()
{
    gl_FragColor = outColor;
}
