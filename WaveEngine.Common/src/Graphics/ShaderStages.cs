/*
 * One bit per shader stage, so stages combine, and Vertex | Pixel gives 0x11.
 */
using System;

namespace WaveEngine.Common.Graphics
{
    [Flags]
    public enum ShaderStages : byte
    {
        Undefined = 0,
        Vertex = 0x01,
        Hull = 0x02,
        Domain = 0x04,
        Geometry = 0x08,
        Pixel = 0x10,
        Compute = 0x20
    }
}
