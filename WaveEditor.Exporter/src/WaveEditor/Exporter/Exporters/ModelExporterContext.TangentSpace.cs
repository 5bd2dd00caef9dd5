using WaveEngine.Common.Graphics;
using WaveEngine.Common.Math;

namespace WaveEditor.Exporter.Exporters
{
    /// <summary>
    /// Model exporter context: tangent space generation.
    /// </summary>
    partial class ModelExporterContext
    {
        /// <summary>
        /// Fills the tangent and binormal of each vertex from the triangles' positions and first
        /// texture coordinates: the per-triangle directions of increasing U and V are summed at
        /// each vertex, the U direction is made orthogonal to the normal (the tangent) and the
        /// binormal is the cross of normal and tangent, turned to point along increasing V.
        /// </summary>
        /// <param name="vertexBuffer">The vertex buffer, with Position, Normal, TextureCoordinate0, Tangent and Binormal elements.</param>
        /// <param name="indexBuffer">The triangle list indices.</param>
        private unsafe void GenerateTangentSpace(VertexBuffer vertexBuffer, IndexBuffer indexBuffer)
        {
            VertexBufferFormat format = vertexBuffer.VertexBufferFormat;
            int position = format.VertexElements[format.FindVertexElementIndexByUsage(VertexElementUsage.Position)].Offset;
            int normal = format.VertexElements[format.FindVertexElementIndexByUsage(VertexElementUsage.Normal)].Offset;
            int texCoord = format.VertexElements[format.FindVertexElementIndexByUsage(VertexElementUsage.TextureCoordinate, 0)].Offset;
            int tangent = format.VertexElements[format.FindVertexElementIndexByUsage(VertexElementUsage.Tangent)].Offset;
            int binormal = format.VertexElements[format.FindVertexElementIndexByUsage(VertexElementUsage.Binormal)].Offset;

            int vertexCount = vertexBuffer.VertexCount;
            int stride = format.Stride;
            byte* data = (byte*)vertexBuffer.Data;

            if (this.uvDirectionSums == null || this.uvDirectionSums.Length < vertexCount * 2)
            {
                this.uvDirectionSums = new Vector3[vertexCount * 2];
            }
            else
            {
                System.Array.Clear(this.uvDirectionSums, 0, vertexCount * 2);
            }

            // uvDirectionSums holds the summed U directions in [0, vertexCount) and the V directions after.
            ushort[] indices = indexBuffer.Data;
            for (int i = 0; i + 2 < indices.Length; i += 3)
            {
                int i1 = indices[i];
                int i2 = indices[i + 1];
                int i3 = indices[i + 2];

                Vector3 v1 = *(Vector3*)(data + (i1 * stride) + position);
                Vector3 v2 = *(Vector3*)(data + (i2 * stride) + position);
                Vector3 v3 = *(Vector3*)(data + (i3 * stride) + position);
                Vector2 w1 = *(Vector2*)(data + (i1 * stride) + texCoord);
                Vector2 w2 = *(Vector2*)(data + (i2 * stride) + texCoord);
                Vector2 w3 = *(Vector2*)(data + (i3 * stride) + texCoord);

                Vector3 e1 = v2 - v1;
                Vector3 e2 = v3 - v1;
                float s1 = w2.X - w1.X;
                float s2 = w3.X - w1.X;
                float t1 = w2.Y - w1.Y;
                float t2 = w3.Y - w1.Y;

                float denominator = (s1 * t2) - (s2 * t1);
                if (denominator == 0)
                {
                    continue;
                }

                float r = 1.0f / denominator;
                Vector3 sdir = ((e1 * t2) - (e2 * t1)) * r;
                Vector3 tdir = ((e2 * s1) - (e1 * s2)) * r;

                this.uvDirectionSums[i1] += sdir;
                this.uvDirectionSums[i2] += sdir;
                this.uvDirectionSums[i3] += sdir;
                this.uvDirectionSums[vertexCount + i1] += tdir;
                this.uvDirectionSums[vertexCount + i2] += tdir;
                this.uvDirectionSums[vertexCount + i3] += tdir;
            }

            for (int v = 0; v < vertexCount; v++)
            {
                byte* vertex = data + (v * stride);
                Vector3 n = *(Vector3*)(vertex + normal);
                Vector3 t = this.uvDirectionSums[v];

                // Gram-Schmidt: the U direction without its part along the normal.
                Vector3 orthogonal = t - (n * Vector3.Dot(n, t));
                if (orthogonal.LengthSquared() > 0)
                {
                    orthogonal.Normalize();
                }

                Vector3 b = Vector3.Cross(n, orthogonal);
                if (Vector3.Dot(b, this.uvDirectionSums[vertexCount + v]) < 0)
                {
                    b = -b;
                }

                *(Vector3*)(vertex + tangent) = orthogonal;
                *(Vector3*)(vertex + binormal) = b;
            }
        }
    }
}
