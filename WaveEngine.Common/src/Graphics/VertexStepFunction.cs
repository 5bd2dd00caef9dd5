/*
 * Whether vertex data steps per vertex or per instance, with PerVertexData as zero.
 */
namespace WaveEngine.Common.Graphics
{
    public enum VertexStepFunction
    {
        PerVertexData = 0,
        PerInstanceData = 1,
    }
}
