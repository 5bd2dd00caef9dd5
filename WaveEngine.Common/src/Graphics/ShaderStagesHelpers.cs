/*
 * Maps the six shader stages to dense indices 0 to 5, in the order Vertex, Hull, Domain, Geometry,
 * Pixel, Compute. IndexOf returns the same position each stage has in ShaderStagesArray, so
 * per-stage data can live in arrays of ShaderStagesCount entries.
 */
namespace WaveEngine.Common.Graphics
{
    public static class ShaderStagesHelpers
    {
        public static readonly ShaderStages[] ShaderStagesArray =
        {
            ShaderStages.Vertex,
            ShaderStages.Hull,
            ShaderStages.Domain,
            ShaderStages.Geometry,
            ShaderStages.Pixel,
            ShaderStages.Compute,
        };

        /// <summary>
        /// Taken from the array's length, so it is 6 and changes if a stage is added to the array.
        /// </summary>
        public static readonly int ShaderStagesCount = ShaderStagesArray.Length;

        public static int IndexOf(ShaderStages stages)
        {
            // Only these six exact values map to an index. Any other value returns -1, which
            // callers must check before indexing.
            switch (stages)
            {
                case ShaderStages.Vertex:
                    return 0;
                case ShaderStages.Hull:
                    return 1;
                case ShaderStages.Domain:
                    return 2;
                case ShaderStages.Geometry:
                    return 3;
                case ShaderStages.Pixel:
                    return 4;
                case ShaderStages.Compute:
                    return 5;
                default:
                    return -1;
            }
        }
    }
}
