// Sprite batch: the texture tinted by the vertex colour and the diffuse colour.
uniform vec4 DiffuseColor;
uniform sampler2D Texture;

varying vec4 outColor;
varying vec2 outTexCoord;

void main()
{
    gl_FragColor = texture2D(Texture, outTexCoord) * outColor * DiffuseColor;
}
