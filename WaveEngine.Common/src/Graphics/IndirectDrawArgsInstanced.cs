/*
 * Carries four unsigned values for an instanced draw: vertices per instance, instance count, and
 * the first vertex and first instance to start from.
 */
namespace WaveEngine.Common.Graphics
{
    public struct IndirectDrawArgsInstanced
    {
        public IndirectDrawArgsInstanced(uint vertexCountPerInstance, uint instanceCount, uint startVertexLocation, uint startInstanceLocation)
        {
            VertexCountPerInstance = vertexCountPerInstance;
            InstanceCount = instanceCount;
            StartVertexLocation = startVertexLocation;
            StartInstanceLocation = startInstanceLocation;
        }

        /// <summary>
        /// Field order matches the constructor's parameter order.
        /// </summary>
        public uint VertexCountPerInstance;
        public uint InstanceCount;
        public uint StartVertexLocation;
        public uint StartInstanceLocation;
    }
}
