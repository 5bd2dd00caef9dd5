namespace WaveEngine.Components.Graphics3D
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using WaveEngine.Common.Graphics;
    using WaveEngine.Common.Math;
    using WaveEngine.Components.Shared.Graphics3D;

    /// <summary>
    /// A pyramid mesh along Y, its apex up, on a square base, of unit height and side, centred on
    /// the origin.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Components.Graphics3D")]
    public class PyramidMesh : MeshComponent
    {
        /// <summary>
        /// Creates the mesh of the shape: four flat sides and the base.
        /// </summary>
        /// <returns>The mesh.</returns>
        protected override List<Mesh> CreateMeshes()
        {
            var result = new GeometricPrimitive();
            var apex = new Vector3(0, 0.5f, 0);
            Vector3[] corners =
            {
                new Vector3(-0.5f, -0.5f, -0.5f),
                new Vector3(0.5f, -0.5f, -0.5f),
                new Vector3(0.5f, -0.5f, 0.5f),
                new Vector3(-0.5f, -0.5f, 0.5f),
            };

            for (int i = 0; i < 4; i++)
            {
                Vector3 left = corners[i];
                Vector3 right = corners[(i + 1) % 4];
                Vector3 normal = Vector3.Cross(right - apex, left - apex);
                normal.Normalize();
                int first = result.CurrentVertex;
                result.AddVertex(apex, normal, new Vector2(0.5f, 0));
                result.AddVertex(left, normal, new Vector2(0, 1));
                result.AddVertex(right, normal, new Vector2(1, 1));
                result.AddTriangle(first, first + 1, first + 2);
            }

            int bottom = result.CurrentVertex;
            foreach (Vector3 corner in corners)
            {
                result.AddVertex(corner, -Vector3.UnitY, new Vector2(corner.X + 0.5f, corner.Z + 0.5f));
            }

            result.AddTriangle(bottom, bottom + 2, bottom + 1);
            result.AddTriangle(bottom, bottom + 3, bottom + 2);
            return new List<Mesh> { result.CreateMesh() };
        }
    }
}
