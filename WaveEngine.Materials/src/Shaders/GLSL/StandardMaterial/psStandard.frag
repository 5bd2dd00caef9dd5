// Standard material, pixel stage: diffuse colour times the texture, lit by the scene's lights
// over the ambient colour, plus the emissive colour.
uniform vec4 DiffuseColor;
uniform vec4 AmbientColor;
uniform vec4 EmissiveColor;

#ifdef LIT
// Eight light slots: Position (w: range, 0 for a directional light), Direction (w: cosine of
// half the spot's cone, -1 without a cone), Color (times the intensity; zero in an empty slot).
uniform vec4 Light0Position, Light0Direction, Light0Color;
uniform vec4 Light1Position, Light1Direction, Light1Color;
uniform vec4 Light2Position, Light2Direction, Light2Color;
uniform vec4 Light3Position, Light3Direction, Light3Color;
uniform vec4 Light4Position, Light4Direction, Light4Color;
uniform vec4 Light5Position, Light5Direction, Light5Color;
uniform vec4 Light6Position, Light6Direction, Light6Color;
uniform vec4 Light7Position, Light7Direction, Light7Color;

varying vec3 normalW;
varying vec3 positionW;

// The light reaching a point: a directional light from its direction; a point or spot light
// from its position, fading to nothing at its range, a spot light only inside its cone.
vec3 light(vec4 position, vec4 direction, vec4 color, vec3 normal)
{
    vec3 toLight = -direction.xyz;
    float falloff = 1.0;
    if (position.w > 0.0)
    {
        toLight = position.xyz - positionW;
        float dist = length(toLight);
        toLight /= dist;
        falloff = max(1.0 - (dist / position.w), 0.0) * step(direction.w, dot(-toLight, direction.xyz));
    }

    return color.rgb * max(dot(normal, toLight), 0.0) * falloff;
}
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
    vec3 normal = normalize(normalW);
    vec3 lit = AmbientColor.rgb;
    lit += light(Light0Position, Light0Direction, Light0Color, normal);
    lit += light(Light1Position, Light1Direction, Light1Color, normal);
    lit += light(Light2Position, Light2Direction, Light2Color, normal);
    lit += light(Light3Position, Light3Direction, Light3Color, normal);
    lit += light(Light4Position, Light4Direction, Light4Color, normal);
    lit += light(Light5Position, Light5Direction, Light5Color, normal);
    lit += light(Light6Position, Light6Direction, Light6Color, normal);
    lit += light(Light7Position, Light7Direction, Light7Color, normal);
    color.rgb *= lit;
#endif

    color.rgb += EmissiveColor.rgb;
    gl_FragColor = color;
}
