/*
 * Kinds of resource a shader can bind, stored in one byte, with the read-write kinds as separate
 * values.
 */
namespace WaveEngine.Common.Graphics
{
    public enum ResourceType : byte
    {
        ConstantBuffer = 0,
        StructuredBuffer = 1,
        StructuredBufferReadWrite = 2,
        Texture = 3,
        TextureReadWrite = 4,
        Sampler = 5,
    }
}
