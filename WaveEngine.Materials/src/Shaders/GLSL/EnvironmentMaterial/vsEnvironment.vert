// Environment material, vertex stage: the world position and normal for the reflection.
uniform mat4 WorldViewProj;
uniform mat4 World;

attribute vec3 Position0;
attribute vec3 Normal0;

varying vec3 positionW;
varying vec3 normalW;

void main()
{
    gl_Position = WorldViewProj * vec4(Position0, 1.0);
    positionW = (World * vec4(Position0, 1.0)).xyz;
    normalW = (World * vec4(Normal0, 0.0)).xyz;
}
