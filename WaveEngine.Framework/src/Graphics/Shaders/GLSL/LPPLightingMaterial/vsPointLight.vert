// Light pass: the light volume's position through WorldViewProj.
uniform mat4 WorldViewProj;

attribute vec3 Position0;

void main()
{
    gl_Position = WorldViewProj * vec4(Position0, 1.0);
}
