// Standard material, vertex stage: the position to clip space, the world position and normal
// and the texture coordinate passed on (LIT and DIFFUSE are defined by the technique).
uniform mat4 WorldViewProj;
uniform mat4 World;

attribute vec3 Position0;

#ifdef LIT
attribute vec3 Normal0;
varying vec3 normalW;
varying vec3 positionW;
#endif

#ifdef DIFFUSE
attribute vec2 TextureCoordinate0;
varying vec2 texCoord;
#endif

void main()
{
    gl_Position = WorldViewProj * vec4(Position0, 1.0);

#ifdef LIT
    normalW = (World * vec4(Normal0, 0.0)).xyz;
    positionW = (World * vec4(Position0, 1.0)).xyz;
#endif

#ifdef DIFFUSE
    texCoord = TextureCoordinate0;
#endif
}
