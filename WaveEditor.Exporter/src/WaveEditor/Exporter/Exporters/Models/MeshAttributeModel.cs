/*
 * Pairs a vertex element's properties with the accessor that holds its data.
 */
using WaveEngine.Common.Graphics;

namespace WaveEditor.Exporter.Exporters.Models
{
    public class MeshAttributeModel
    {
        public VertexElementProperties VertexElementProperties;
        public AccessorModel Accessor;
    }
}
