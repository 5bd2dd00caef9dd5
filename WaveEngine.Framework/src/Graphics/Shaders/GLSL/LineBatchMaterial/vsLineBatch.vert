// Line batch: position through WorldViewProj; colour (0..255) passed on.
uniform mat4 WorldViewProj;

attribute vec3 Position0;
attribute vec4 Color0;

varying vec4 outColor;

void main()
{
    gl_Position = WorldViewProj * vec4(Position0, 1.0);
    outColor = Color0 / 255.0;
}
