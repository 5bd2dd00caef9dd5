// Line material: position through WorldViewProj; colour (0..255) passed on; with DIFF the
// texture coordinate too, moved by TextureOffset. The axis (TextureCoordinate1) is not used.
uniform mat4 WorldViewProj;
uniform vec2 TextureOffset;

attribute vec3 Position0;
attribute vec4 Color0;
attribute vec2 TextureCoordinate0;

varying vec4 outColor;
varying vec2 outTexCoord;

void main()
{
    gl_Position = WorldViewProj * vec4(Position0, 1.0);
    outColor = Color0 / 255.0;
#ifdef DIFF
    outTexCoord = TextureCoordinate0 + TextureOffset;
#else
    outTexCoord = TextureCoordinate0;
#endif
}
