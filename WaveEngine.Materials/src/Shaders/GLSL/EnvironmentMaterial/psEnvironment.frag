// Environment material, pixel stage: the cube map seen in the reflection of the view ray, mixed
// over white by the environment amount; LIT shades it by the scene's lights.
uniform vec4 CameraPosition;
uniform float EnvironmentAmount;
uniform samplerCube Environment;

varying vec3 positionW;
varying vec3 normalW;

#ifdef LIT
// Eight light slots, as the standard material takes them: Position (w: range, 0 for a
// directional light), Direction (w: cosine of half the spot's cone, -1 without a cone), Color.
uniform vec4 Light0Position, Light0Direction, Light0Color;
uniform vec4 Light1Position, Light1Direction, Light1Color;
uniform vec4 Light2Position, Light2Direction, Light2Color;
uniform vec4 Light3Position, Light3Direction, Light3Color;
uniform vec4 Light4Position, Light4Direction, Light4Color;
uniform vec4 Light5Position, Light5Direction, Light5Color;
uniform vec4 Light6Position, Light6Direction, Light6Color;
uniform vec4 Light7Position, Light7Direction, Light7Color;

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

void main()
{
    vec3 normal = normalize(normalW);
    vec3 view = normalize(positionW - CameraPosition.xyz);
    vec4 reflected = textureCube(Environment, reflect(view, normal));
    vec4 color = mix(vec4(1.0), reflected, EnvironmentAmount);

#ifdef LIT
    vec3 lit = light(Light0Position, Light0Direction, Light0Color, normal);
    lit += light(Light1Position, Light1Direction, Light1Color, normal);
    lit += light(Light2Position, Light2Direction, Light2Color, normal);
    lit += light(Light3Position, Light3Direction, Light3Color, normal);
    lit += light(Light4Position, Light4Direction, Light4Color, normal);
    lit += light(Light5Position, Light5Direction, Light5Color, normal);
    lit += light(Light6Position, Light6Direction, Light6Color, normal);
    lit += light(Light7Position, Light7Direction, Light7Color, normal);
    color.rgb *= lit;
#endif

    gl_FragColor = color;
}
