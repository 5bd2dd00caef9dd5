// Environment material, pixel stage: the cube map seen in the reflection of the view ray, mixed
// over white by the environment amount; LIT shades it by one directional light.
uniform vec4 CameraPosition;
uniform vec4 LightDirection;
uniform vec4 LightColor;
uniform float EnvironmentAmount;
uniform samplerCube Environment;

varying vec3 positionW;
varying vec3 normalW;

void main()
{
    vec3 normal = normalize(normalW);
    vec3 view = normalize(positionW - CameraPosition.xyz);
    vec4 reflected = textureCube(Environment, reflect(view, normal));
    vec4 color = mix(vec4(1.0), reflected, EnvironmentAmount);

#ifdef LIT
    color.rgb *= max(dot(normal, -LightDirection.xyz), 0.0) * LightColor.rgb;
#endif

    gl_FragColor = color;
}
