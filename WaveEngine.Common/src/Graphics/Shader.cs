/*
 * A shader resource that keeps a copy of its description and hashes exactly as that description
 * does, so shaders built from equal descriptions share a hash code.
 */
#pragma warning disable 1591

namespace WaveEngine.Common.Graphics
{
    public abstract class Shader : GraphicsResource
    {
        public readonly ShaderDescription Description;

        public abstract string Name { get; set; }

        protected Shader(GraphicsContext context, ref ShaderDescription description)
            : base(context)
        {
            this.Description = description;
        }

        public override int GetHashCode()
        {
            return this.Description.GetHashCode();
        }
    }
}
