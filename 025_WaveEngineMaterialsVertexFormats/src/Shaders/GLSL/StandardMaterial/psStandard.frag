// Standard material, pixel stage: diffuse colour times the texture, lit by one directional light
// over the ambient colour, plus the emissive colour.
uniform vec4 DiffuseColor;
uniform vec4 AmbientColor;
uniform vec4 EmissiveColor;
uniform vec4 LightDirection;
uniform vec4 LightColor;

#ifdef LIT
varying vec3 normalW;
#endif

#ifdef DIFFUSE
uniform sampler2D Diffuse1;
varying vec2 texCoord;
#endif

void main()
{
    vec4 color = DiffuseColor;

#ifdef DIFFUSE
    color *= texture2D(Diffuse1, texCoord);
#endif

#ifdef LIT
    float lambert = max(dot(normalize(normalW), -LightDirection.xyz), 0.0);
    color.rgb *= AmbientColor.rgb + (LightColor.rgb * lambert);
#endif

    color.rgb += EmissiveColor.rgb;
    gl_FragColor = color;
}
