// Sprite batch of an alpha-only texture (fonts): the vertex colour with the texture's alpha.
uniform vec4 DiffuseColor;
uniform sampler2D Texture;

varying vec4 outColor;
varying vec2 outTexCoord;

void main()
{
    gl_FragColor = vec4(outColor.rgb, outColor.a * texture2D(Texture, outTexCoord).a) * DiffuseColor;
}
