// Skybox, pixel stage: the cube map in the direction of the pixel.
uniform samplerCube CubeMap;

varying vec3 direction;

void main()
{
    gl_FragColor = textureCube(CubeMap, direction);
}
