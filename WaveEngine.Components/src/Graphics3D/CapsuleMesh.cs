namespace WaveEngine.Components.Graphics3D
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using WaveEngine.Common.Graphics;
    using WaveEngine.Common.Math;
    using WaveEngine.Components.Shared.Graphics3D;

    /// <summary>
    /// A capsule mesh along Y (a cylinder closed by two half spheres), of unit height and half
    /// that diameter, centred on the origin.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Components.Graphics3D")]
    public class CapsuleMesh : MeshComponent
    {
        /// <summary>
        /// The number of rings of each half sphere, from its pole to the cylinder.
        /// </summary>
        private const int Rings = 8;

        /// <summary>
        /// The number of segments around Y.
        /// </summary>
        private const int Segments = 16;

        /// <summary>
        /// Creates the mesh of the shape: the rings of a sphere from the bottom pole up, the lower
        /// half moved down and the upper half moved up so the cylinder joins them.
        /// </summary>
        /// <returns>The mesh.</returns>
        protected override List<Mesh> CreateMeshes()
        {
            var result = new GeometricPrimitive();
            float radius = 0.25f;
            float halfCylinder = 0.5f - radius;
            int ringCount = (Rings + 1) * 2;

            for (int i = 0; i < ringCount; i++)
            {
                bool upper = i > Rings;
                float latitude = ((upper ? i - 1 : i) * MathHelper.PiOver2 / Rings) - MathHelper.PiOver2;
                float dy = (float)Math.Sin(latitude);
                float dxz = (float)Math.Cos(latitude);
                var offset = new Vector3(0, upper ? halfCylinder : -halfCylinder, 0);
                for (int j = 0; j <= Segments; j++)
                {
                    float longitude = j * MathHelper.TwoPi / Segments;
                    var normal = new Vector3((float)Math.Cos(longitude) * dxz, dy, (float)Math.Sin(longitude) * dxz);
                    Vector3 position = (normal * radius) + offset;
                    result.AddVertex(position, normal, new Vector2((float)j / Segments, 0.5f - position.Y));
                }
            }

            int stride = Segments + 1;
            for (int i = 0; i < ringCount - 1; i++)
            {
                for (int j = 0; j < Segments; j++)
                {
                    int a = (i * stride) + j;
                    result.AddTriangle(a, a + 1, a + stride);
                    result.AddTriangle(a + 1, a + stride + 1, a + stride);
                }
            }

            return new List<Mesh> { result.CreateMesh() };
        }
    }
}
