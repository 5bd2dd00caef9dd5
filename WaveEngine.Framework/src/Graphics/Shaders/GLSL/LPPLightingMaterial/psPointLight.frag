// Light pass: the light's colour times its intensity, over the whole volume.
uniform vec3 LightColor;
uniform float LightIntensity;

void main()
{
    gl_FragColor = vec4(LightColor * LightIntensity, 1.0);
}
