// Skybox, vertex stage: the cube around the camera; its own position is the direction looked up.
uniform mat4 WorldViewProj;

attribute vec3 Position0;

varying vec3 direction;

void main()
{
    gl_Position = WorldViewProj * vec4(Position0, 1.0);
    direction = Position0;
}
