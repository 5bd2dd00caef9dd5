/*
 * Flags for showing a cube map on a sphere, as a skybox, or both (value 3).
 */
using System;

namespace WaveAssetViewer.Viewport.Scenes
{
    [Flags]
    public enum CubeMapVisualization : int
    {
        Sphere = 1,
        Skybox = 2,
    }
}
