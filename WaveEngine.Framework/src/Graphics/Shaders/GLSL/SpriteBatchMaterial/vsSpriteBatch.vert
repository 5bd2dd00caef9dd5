// Sprite batch: position through WorldViewProj; colour (0..255) and texture coordinate passed on.
uniform mat4 WorldViewProj;

attribute vec3 Position0;
attribute vec4 Color0;
attribute vec2 TextureCoordinate0;

varying vec4 outColor;
varying vec2 outTexCoord;

void main()
{
    gl_Position = WorldViewProj * vec4(Position0, 1.0);
    outColor = Color0 / 255.0;
    outTexCoord = TextureCoordinate0;
}
