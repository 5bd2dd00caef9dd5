
/*
 * Describes one vertex shader input by vertex element format, usage and usage index; the
 * constructor leaves Location at 0 until something assigns it.
 */
namespace WaveEngine.OpenGL
{
    using Common = WaveEngine.Common.Graphics;
    public class ShaderAttribute
    {
        public Common.VertexElementFormat Format;

        public Common.VertexElementUsage Usage;

        public int UsageIndex;

        public int Location;

        public ShaderAttribute(Common.VertexElementFormat format, Common.VertexElementUsage usage, int usageIndex)
        {
            this.Usage = usage;
            this.Format = format;
            this.UsageIndex = usageIndex;
        }
    }
}
